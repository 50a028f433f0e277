/*
 * Keeps a running score and answer streak for one quiz run; they change only through the record
 * methods, and each method returns the points it applied.
 */
using MireLio.Model.Games;

namespace MireLio.Util.Games
{
    public class MathsSprintScoringService
    {
        private const int WRONG_PENALTY = 10;

        public int score { get; private set; }
        public int streak { get; private set; }
        public int highestStreak { get; private set; }

        private static int basePoints(MathsSprintDifficulty difficulty)
        {
            switch (difficulty)
            {
                case MathsSprintDifficulty.Medium: return 75;
                case MathsSprintDifficulty.Hard: return 100;
                default: return 50;
            }
        }

        /// <summary>
        /// Word problems get four extra seconds for the top bonus and six for the middle one, so a
        /// Medium word problem answered in 9 seconds still earns 50.
        /// </summary>
        private static int calculateSpeedBonus(MathsSprintCategory category, MathsSprintDifficulty difficulty, int timeSpentSeconds)
        {
            int fastLimit, goodLimit;
            switch (difficulty)
            {
                case MathsSprintDifficulty.Medium: fastLimit = 6; goodLimit = 12; break;
                case MathsSprintDifficulty.Hard: fastLimit = 10; goodLimit = 18; break;
                default: fastLimit = 4; goodLimit = 8; break;
            }
            if (category == MathsSprintCategory.WordProblems)
            {
                fastLimit += 4;
                goodLimit += 6;
            }

            if (timeSpentSeconds <= fastLimit) return 50;
            if (timeSpentSeconds <= goodLimit) return 30;
            return 10;
        }

        private static int calculateStreakBonus(int newStreak)
        {
            // Bonuses fire only at exact streak values and then at every multiple of five past
            // ten: 15 and 20 earn 100, while 4 or 11 earn nothing.
            if (newStreak == 3) return 25;
            if (newStreak == 5) return 60;
            if (newStreak == 10) return 150;
            if (newStreak > 10 && newStreak % 5 == 0) return 100;
            return 0;
        }

        public int recordCorrect(MathsSprintCategory category, MathsSprintDifficulty difficulty, int timeSpentSeconds)
        {
            // The streak is raised before the bonus is computed, so the third correct answer in a
            // row earns the 3-streak bonus: Medium in 5 seconds gives 75 + 50 + 25 = 150.
            streak++;
            if (streak > highestStreak) highestStreak = streak;

            var gained = basePoints(difficulty)
                       + calculateSpeedBonus(category, difficulty, timeSpentSeconds)
                       + calculateStreakBonus(streak);
            applyDelta(gained);
            return gained;
        }

        public int recordWrong()
        {
            streak = 0;
            applyDelta(-WRONG_PENALTY);
            // The full penalty is returned even when the score was already 0 and did not change.
            return -WRONG_PENALTY;
        }

        public void recordSkip()
        {
            // A skip breaks the streak but costs no points.
            streak = 0;
        }

        private void applyDelta(int delta)
        {
            /// score never drops below 0
            long updated = (long)score + delta;
            if (updated < 0) updated = 0;
            if (updated > int.MaxValue) updated = int.MaxValue;
            score = (int)updated;
        }
    }
}
