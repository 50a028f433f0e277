/*
 * One finished maths sprint round: its mode, difficulty, score, best streak and every question's
 * result, with the counts and averages worked out from those results.
 */
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Model.Games
{
    public class MathsSprintResult
    {
        public MathsSprintMode mode { get; set; }
        public MathsSprintDifficulty difficulty { get; set; }
        public int score { get; set; }
        public int highestStreak { get; set; }
        public List<MathsSprintQuestionResult> questionResults { get; set; } = new List<MathsSprintQuestionResult>();

        public int correctCount { get { return questionResults.Count(r => r.wasCorrect); } }
        public int skippedCount { get { return questionResults.Count(r => r.wasSkipped); } }
        public int wrongCount { get { return questionResults.Count - correctCount - skippedCount; } }
        public double accuracyPercent { get { return questionResults.Count == 0 ? 0 : correctCount * 100.0 / questionResults.Count; } }
        public double averageTimeSeconds { get { return questionResults.Count == 0 ? 0 : questionResults.Average(r => r.timeSpentSeconds); } }
    }
}
