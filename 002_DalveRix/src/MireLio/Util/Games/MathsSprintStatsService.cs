/*
 * Turns a finished run's accuracy, average time and best streak into a rating word, then maps that
 * word to a badge title and a message.
 */
using MireLio.Model.Games;

namespace MireLio.Util.Games
{
    public static class MathsSprintStatsService
    {
        /// <summary>
        /// Rating boundaries, tuneable in a single place:
        ///   Excellent    → accuracy &gt;= 85% AND averageTime &lt;= 10s AND highestStreak &gt;= 5
        ///   Good         → accuracy &gt;= 70%
        ///   Fair         → accuracy &gt;= 50%
        ///   Needs Practice → otherwise
        /// </summary>
        public static string ratingFor(MathsSprintResult result)
        {
            // Checks run top-down and the first match wins, so strong accuracy with a slow
            // average, such as 90% at 12 seconds, falls through to Good.
            if (result.accuracyPercent >= 85 && result.averageTimeSeconds <= 10 && result.highestStreak >= 5) return "Excellent";
            if (result.accuracyPercent >= 70) return "Good";
            if (result.accuracyPercent >= 50) return "Fair";
            return "Needs Practice";
        }

        public static string badgeFor(string rating)
        {
            // Matching is exact and case-sensitive; any other string, including Needs Practice,
            // gets the default badge.
            switch (rating)
            {
                case "Excellent": return "Maths Genius";
                case "Good": return "Fast Thinker";
                case "Fair": return "Calculation Warrior";
                default: return "Rising Mathematician";
            }
        }

        public static string messageFor(string rating)
        {
            // Uses the same rating keys and fallback as badgeFor.
            switch (rating)
            {
                case "Excellent": return "Outstanding! You're crunching numbers with real speed and accuracy.";
                case "Good": return "Nice work - solid accuracy and pace. Keep it up!";
                case "Fair": return "Decent run. A bit more practice will sharpen your speed and accuracy.";
                default: return "Keep practicing - every sprint builds your number sense.";
            }
        }
    }
}
