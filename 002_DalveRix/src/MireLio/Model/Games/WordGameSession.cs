/*
 * One word puzzle (daily or practice) as saved in the settings: its answer, the guesses so far,
 * its state and whether its result has been counted in the statistics.
 */
using System.Collections.Generic;

namespace MireLio.Model.Games
{
    public class WordGameSession
    {
        public int schemaVersion { get; set; } = 1;
        public string puzzleId { get; set; }
        public string answer { get; set; }
        public bool isPractice { get; set; }
        public WordGameStatus status { get; set; } = WordGameStatus.InProgress;
        public List<WordGuess> guesses { get; set; } = new List<WordGuess>();
        public bool statisticsCounted { get; set; }
    }
}
