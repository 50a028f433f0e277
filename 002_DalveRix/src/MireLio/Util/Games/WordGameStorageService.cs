/*
 * Stores the word game's per-puzzle sessions, the current practice puzzle id and cumulative
 * statistics in the shared settings. Each key is suffixed with the active user's local id, so each
 * profile keeps separate progress. Each save writes the value as a JSON string and persists
 * settings at once. recordResult only changes a statistics object in memory; the caller must pass
 * it to saveStatistics to keep it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MireLio.Model.Games;
using MireLio.Util.Users;

namespace MireLio.Util.Games
{
    public static class WordGameStorageService
    {
        private const string SESSION_KEY_PREFIX = "word_challenge_session_";
        private const string CURRENT_PRACTICE_KEY = "word_challenge_current_practice";
        private const string STATISTICS_KEY = "word_challenge_statistics";

        public static WordGameSession getSession(string puzzleId)
        {
            var settings = Settings.getInstance();
            // A puzzle id such as DailyWordSelector's daily- form becomes word_challenge_session_
            // plus that id, then an underscore and the active local user id.
            string key = ActiveUserService.getInstance().userKey(SESSION_KEY_PREFIX + puzzleId);
            JObject data = settings.getSettingsData();

            if (!data.ContainsKey(key))
            {
                return null;
            }

            // A stored value that fails to deserialize returns null, exactly as when no session
            // was ever saved.
            try
            {
                return JsonConvert.DeserializeObject<WordGameSession>(data[key].ToString());
            }
            catch
            {
                return null;
            }
        }

        public static void saveSession(WordGameSession session)
        {
            var settings = Settings.getInstance();
            string key = ActiveUserService.getInstance().userKey(SESSION_KEY_PREFIX + session.puzzleId);
            settings.getSettingsData()[key] = JsonConvert.SerializeObject(session);
            settings.saveSettings();
        }

        public static string getCurrentPracticePuzzleId()
        {
            var settings = Settings.getInstance();
            string key = ActiveUserService.getInstance().userKey(CURRENT_PRACTICE_KEY);
            JObject data = settings.getSettingsData();
            return data.ContainsKey(key) ? data[key].ToString() : null;
        }

        public static void setCurrentPracticePuzzleId(string puzzleId)
        {
            var settings = Settings.getInstance();
            string key = ActiveUserService.getInstance().userKey(CURRENT_PRACTICE_KEY);
            settings.getSettingsData()[key] = puzzleId;
            settings.saveSettings();
        }

        public static WordGameStatistics getStatistics()
        {
            var settings = Settings.getInstance();
            string key = ActiveUserService.getInstance().userKey(STATISTICS_KEY);
            JObject data = settings.getSettingsData();

            if (!data.ContainsKey(key))
            {
                return new WordGameStatistics();
            }

            // Unlike getSession, there is no catch here, so malformed stored statistics throw
            // instead of falling back to defaults.
            return JsonConvert.DeserializeObject<WordGameStatistics>(data[key].ToString()) ?? new WordGameStatistics();
        }

        public static void saveStatistics(WordGameStatistics statistics)
        {
            var settings = Settings.getInstance();
            string key = ActiveUserService.getInstance().userKey(STATISTICS_KEY);
            settings.getSettingsData()[key] = JsonConvert.SerializeObject(statistics);
            settings.saveSettings();
        }

        /// <summary>
        /// Mutates and returns the same statistics instance. Practice games only bump their own
        /// counter and never touch streaks, the last date or the guess distribution.
        /// </summary>
        public static WordGameStatistics recordResult(WordGameSession session, WordGameStatistics stats)
        {
            if (session.isPractice)
            {
                stats.practiceGamesPlayed++;
                return stats;
            }

            // The guard compares against today's date rather than the puzzle's date. A second
            // daily completed the same day, won or lost, therefore leaves every counter unchanged.
            string today = DailyWordSelector.dateKey(System.DateTime.Now);
            if (stats.lastCompletedDailyDate == today)
            {
                // Already counted; completing the same daily twice must not inflate statistics.
                return stats;
            }

            stats.gamesPlayed++;

            if (session.status == WordGameStatus.Won)
            {
                stats.gamesWon++;
                bool isConsecutiveDay = false;
                if (!string.IsNullOrEmpty(stats.lastCompletedDailyDate))
                {
                    System.DateTime lastDate;
                    if (System.DateTime.TryParseExact(stats.lastCompletedDailyDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out lastDate))
                    {
                        // The streak counts as consecutive only when the last counted daily was
                        // exactly yesterday. A win then extends the streak, while a gap of two or
                        // more days, an unparseable date or no prior date restarts it at 1.
                        isConsecutiveDay = (System.DateTime.Now.Date - lastDate.Date).Days == 1;
                    }
                }

                stats.currentDailyStreak = isConsecutiveDay ? stats.currentDailyStreak + 1 : 1;
                if (stats.currentDailyStreak > stats.maximumDailyStreak)
                {
                    stats.maximumDailyStreak = stats.currentDailyStreak;
                }

                // The distribution is keyed by guesses used. A win on the fourth guess adds one to
                // entry 4, creating that entry at 1 if it is absent.
                int guessCount = session.guesses.Count;
                int count;
                stats.guessDistribution[guessCount] = stats.guessDistribution.TryGetValue(guessCount, out count) ? count + 1 : 1;
            }
            else
            {
                // A loss resets the current streak but keeps the maximum. Wins and losses both
                // store today's date below, so a later completion the same day is ignored.
                stats.currentDailyStreak = 0;
            }

            stats.lastCompletedDailyDate = today;
            return stats;
        }
    }
}
