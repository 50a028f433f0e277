/*
 * Turns one topic's attempt counts, question pool and last attempt time into accuracy, coverage
 * and recency, then a combined mastery score and labels. Coverage can at most halve accuracy in
 * masteryPercent, and recency can trim it by up to 30 percent.
 */
using System;

namespace MireLio.Model
{
    // Per-topic learner-performance aggregate — display model only.
    // lastAttemptAt is null when the topic has never been attempted.
    public class TopicPerformance
    {
        public int topicId { get; set; }
        public string topicTitle { get; set; }
        public int numOfAttempts { get; set; }
        public int numOfCorrectAttempts { get; set; }

        // Denominator for coveragePercent.
        public int availableQuestions { get; set; }
        public DateTime? lastAttemptAt { get; set; }

        public double accuracyPercent
        {
            get { return numOfAttempts == 0 ? 0 : numOfCorrectAttempts * 100d / numOfAttempts; }
        }

        // Attempts relative to available questions, capped at 100.
        public double coveragePercent
        {
            get
            {
                // More attempts than questions still caps at 100, so 60 attempts on 40 questions
                // gives 100.
                return availableQuestions <= 0 ? 0 : Math.Min(100, numOfAttempts * 100d / availableQuestions);
            }
        }

        // 1.0 within 7 days, 0.9 within 30, 0.8 within 90, otherwise 0.7.
        // Never-attempted topics get the floor factor (0.7).
        public double recencyFactor
        {
            get
            {
                if (!lastAttemptAt.HasValue) return 0.7;
                // Compared with local DateTime.Now, so lastAttemptAt should be local time. The
                // boundaries are inclusive, so exactly 7.0 days still gives 1.0.
                var days = (DateTime.Now - lastAttemptAt.Value).TotalDays;
                if (days <= 7) return 1.0;
                if (days <= 30) return 0.9;
                if (days <= 90) return 0.8;
                return 0.7;
            }
        }

        // masteryPercent = accuracyPercent × (0.5 + 0.5 × coveragePercent/100)
        // × recencyFactor
        public double masteryPercent
        {
            get
            {
                // Example: 9 correct of 12 gives 75 accuracy, 12 of 40 questions gives coverage
                // 30, and a last try 10 days ago gives 0.9. The result is 75 × 0.65 × 0.9 =
                // 43.875.
                return accuracyPercent * (0.5 + 0.5 * coveragePercent / 100) * recencyFactor;
            }
        }

        public string recencyLabel
        {
            get
            {
                if (!lastAttemptAt.HasValue) return "not practiced";
                var days = (DateTime.Now - lastAttemptAt.Value).TotalDays;
                return days <= 7 ? "recent" : $"last practiced {Math.Max(1, (int)days)}d ago";
            }
        }

        public string masteryLabel
        {
            get
            {
                // Fewer than three attempts skip the score entirely. Otherwise 80 and up is
                // Mastered, and 60 to below 80 is Developing.
                if (numOfAttempts < 3) return "Not enough practice";
                return masteryPercent >= 80 ? "Mastered" : masteryPercent >= 60 ? "Developing" : "Needs focus";
            }
        }
    }
}
