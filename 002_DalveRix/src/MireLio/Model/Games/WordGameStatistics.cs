/*
 * The word game's running totals: daily games played and won, the daily streaks, the day of the
 * last counted daily, wins by number of guesses, and practice games played.
 */
using System.Collections.Generic;

namespace MireLio.Model.Games
{
    public class WordGameStatistics
    {
        public int gamesPlayed { get; set; }
        public int gamesWon { get; set; }
        public int currentDailyStreak { get; set; }
        public int maximumDailyStreak { get; set; }
        public string lastCompletedDailyDate { get; set; }
        public Dictionary<int, int> guessDistribution { get; set; } = new Dictionary<int, int>();
        public int practiceGamesPlayed { get; set; }
    }
}
