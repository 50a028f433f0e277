/*
 * One finished speed challenge run for a course, with the counts and averages worked out from its
 * question results; the average time counts only answered questions.
 */
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Model.Games
{
    public class SpeedChallengeResult
    {
        public SpeedChallengeMode mode { get; set; }
        public string courseCode { get; set; }
        public int score { get; set; }
        public int highestStreak { get; set; }
        public List<SpeedChallengeQuestionResult> questionResults { get; set; } = new List<SpeedChallengeQuestionResult>();

        public int correctCount { get { return questionResults.Count(r => r.wasCorrect); } }
        public int wrongCount { get { return questionResults.Count(r => !r.wasCorrect && !r.wasUnanswered); } }
        public double accuracyPercent { get { return questionResults.Count == 0 ? 0 : correctCount * 100.0 / questionResults.Count; } }
        public double averageTimeSeconds
        {
            get
            {
                var answered = questionResults.Where(r => !r.wasUnanswered).ToList();
                return answered.Count == 0 ? 0 : answered.Average(r => r.timeSpentSeconds);
            }
        }
    }
}
