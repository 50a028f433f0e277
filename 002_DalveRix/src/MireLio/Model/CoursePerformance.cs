/*
 * Per-course attempt totals with a derived accuracy.
 */
namespace MireLio.Model
{
    // Per-course learner-performance aggregate — display model only.
    public class CoursePerformance
    {
        public int courseId { get; set; }
        public string courseCode { get; set; }
        public string courseTitle { get; set; }
        public int numOfAttempts { get; set; }
        public int numOfCorrectAttempts { get; set; }
        // Computed, never stored.
        public double accuracyPercent
        {
            // Zero attempts give 0 rather than dividing by zero. 7 correct of 20 gives 35.0.
            get { return numOfAttempts == 0 ? 0 : numOfCorrectAttempts * 100d / numOfAttempts; }
        }
    }
}
