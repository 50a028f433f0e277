/*
 * Holds the output of a readiness check. Each SubjectReadiness gives one subject's attempts,
 * question total and percentages. ReadinessResult adds the overall figures, a displayed score, a
 * coverage flag and a warning text. No values are computed inside these classes.
 */
using System.Collections.Generic;

namespace MireLio.Model
{
    // One subject's readiness result.
    public class SubjectReadiness
    {
        public int courseId { get; set; }
        public string courseCode { get; set; }
        public string courseTitle { get; set; }
        public int numOfAttempts { get; set; }
        public int numOfQuestions { get; set; }
        public double readinessPercent { get; set; }
        public double coveragePercent { get; set; }
    }

    // Per-subject scores plus the coverage findings.
    public class ReadinessResult
    {
        public List<SubjectReadiness> subjects { get; set; } = new List<SubjectReadiness>();
        public double overallReadinessPercent { get; set; }
        public double overallCoveragePercent { get; set; }
        public double displayedScore { get; set; }
        public bool isCoverageAcceptable { get; set; }
        public string warningMessage { get; set; }
    }
}
