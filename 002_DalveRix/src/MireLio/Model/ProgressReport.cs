/*
 * Compares learner activity in one period with the period before it. Each PeriodStats holds raw
 * counts and study time in milliseconds. ProgressReport adds subject highlights, topics to focus
 * on and readiness scores, and derives the two movement values as differences.
 */
using System;
using System.Collections.Generic;

namespace MireLio.Model
{
    // Period-vs-prior-period progress model — display models only.
    public class PeriodStats
    {
        public int totalAttempted { get; set; }
        public int totalCorrect { get; set; }
        public long studyTimeMs { get; set; }

        /// <summary>
        /// No attempts give 0 rather than dividing by zero.
        /// </summary>
        public double accuracyPercent => totalAttempted == 0 ? 0 : totalCorrect * 100d / totalAttempted;
    }

    public class ProgressReport
    {
        public DateTime periodStart { get; set; }
        public DateTime periodEnd { get; set; }
        public int periodDays { get; set; }
        public PeriodStats current { get; set; } = new PeriodStats();
        public PeriodStats previous { get; set; } = new PeriodStats();

        /// <summary>
        /// A difference in percentage points: 18 of 24 (75) now against 12 of 20 (60) before gives
        /// +15. Both sides start as empty stats, so the default movement is 0.
        /// </summary>
        public double accuracyMovement => current.accuracyPercent - previous.accuracyPercent;

        // Best/worst/most-improved subject highlights.
        public string strongestCourseCode { get; set; }
        public double strongestCourseAccuracy { get; set; }
        public string weakestCourseCode { get; set; }
        public double weakestCourseAccuracy { get; set; }
        public string mostImprovedCourseCode { get; set; }
        public double mostImprovedCourseMovement { get; set; }

        public List<TopicPerformance> topicsToFocusOn { get; set; } = new List<TopicPerformance>();

        public double currentReadinessScore { get; set; }
        public double previousReadinessScore { get; set; }

        public double readinessMovement => currentReadinessScore - previousReadinessScore;
    }
}
