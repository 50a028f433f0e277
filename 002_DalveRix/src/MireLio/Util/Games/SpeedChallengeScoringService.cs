/*
 * Keeps a running score and answer streak for one speed-challenge run, and turns end-of-run
 * figures into a rating, badge and message. Each answer goes through one record method: a correct
 * answer adds base points plus speed and streak bonuses, a wrong one costs a fixed penalty and
 * resets the streak, and an unanswered one only resets the streak. badgeFor and messageFor
 * recognize only the exact strings ratingFor returns.
 */
using System;

namespace MireLio.Util.Games
{
    public class SpeedChallengeScoringService
    {
        private const int CORRECT_BASE_POINTS = 100;
        private const int WRONG_PENALTY = 20;

        public int score { get; private set; }
        public int streak { get; private set; }
        public int highestStreak { get; private set; }

        /// <summary>
        /// Both tiers compare seconds taken against a quarter and a half of the allowed average.
        /// With 40 allowed, 10 seconds or less earns 50, up to 20 earns 30, and anything slower
        /// still earns 10. A time exactly on a threshold falls into the faster tier.
        /// </summary>
        private static int calculateSpeedBonus(double averageAllowedSeconds, int timeSpentSeconds)
        {
            double fastThreshold = averageAllowedSeconds * 0.25;
            double moderateThreshold = averageAllowedSeconds * 0.50;

            if (timeSpentSeconds <= fastThreshold)
            {
                return 50;
            }

            if (timeSpentSeconds <= moderateThreshold)
            {
                return 30;
            }

            return 10;
        }

        /// <summary>
        /// Checks run from 10 down to 3, so the largest matching multiple wins. A streak of 10 or
        /// 30 gives 150, 15 gives 70, 6 gives 30, and 7 gives nothing.
        /// </summary>
        private static int calculateStreakBonus(int newStreak)
        {
            if (newStreak % 10 == 0)
            {
                return 150;
            }

            if (newStreak % 5 == 0)
            {
                return 70;
            }

            if (newStreak % 3 == 0)
            {
                return 30;
            }

            return 0;
        }

        /// <summary>
        /// The streak is bumped before the bonus so the answer that reaches a milestone gets it.
        /// With 40 allowed seconds, 8 taken and a new streak of 3, this returns 100 + 50 + 30 =
        /// 180.
        /// </summary>
        public int recordCorrect(double averageAllowedSeconds, int timeSpentSeconds)
        {
            streak++;
            if (streak > highestStreak)
            {
                highestStreak = streak;
            }

            int pointsEarned = CORRECT_BASE_POINTS + calculateSpeedBonus(averageAllowedSeconds, timeSpentSeconds) + calculateStreakBonus(streak);
            applyDelta(pointsEarned);

            return pointsEarned;
        }

        public int recordWrong()
        {
            streak = 0;
            applyDelta(-WRONG_PENALTY);

            // The returned value is the full penalty even when the clamp absorbed part of it. A
            // score of 10 drops to 0, yet this still reports -20.
            return -WRONG_PENALTY;
        }

        /// <summary>
        /// Breaks the streak without applying any points delta.
        /// </summary>
        public void recordUnanswered()
        {
            streak = 0;
        }

        private void applyDelta(int delta)
        {
            // Adding in long means a score near the int maximum plus a bonus cannot wrap before it
            // is clamped to the range 0 to Int32.MaxValue.
            long next = (long)score + delta;
            if (next < 0)
            {
                next = 0;
            }

            if (next > Int32.MaxValue)
            {
                next = Int32.MaxValue;
            }

            score = (int)next;
        }

        /// <summary>
        /// Excellent needs all three conditions, while the lower tiers look at accuracy alone. A
        /// run at 90% accuracy that was too slow, or never reached a streak of 5, therefore gets
        /// Good.
        /// </summary>
        public static string ratingFor(double accuracyPercent, double avgTimePerQuestion, double targetAverageSeconds, int highestStreak)
        {
            bool isFastEnough = avgTimePerQuestion <= (targetAverageSeconds * 0.75);

            if (accuracyPercent >= 85 && isFastEnough && highestStreak >= 5)
            {
                return "Excellent";
            }

            if (accuracyPercent >= 70)
            {
                return "Good";
            }

            if (accuracyPercent >= 50)
            {
                return "Fair";
            }

            return "Needs Practice";
        }

        public static string badgeFor(string rating)
        {
            switch (rating)
            {
                case "Excellent": return "Speed Champion";
                case "Good": return "Quick Solver";
                case "Fair": return "Steady Runner";
                default: return "Rising Challenger";
            }
        }

        public static string messageFor(string rating)
        {
            switch (rating)
            {
                case "Excellent": return "Blazing fast and accurate - top-tier CBT speed!";
                case "Good": return "Good pace and accuracy - a few more reps and you'll be elite.";
                case "Fair": return "Solid attempt. Focus on pace without sacrificing accuracy next time.";
                default: return "Keep drilling past questions - speed comes with repetition.";
            }
        }
    }
}
