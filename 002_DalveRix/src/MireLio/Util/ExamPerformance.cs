/*
 * Maps a percentage to a label: below 41 is Poor, 41 up to below 71 is Good, and anything higher
 * is Excellent.
 */
namespace MireLio.Util {
    public static class ExamPerformance {
        public static string getLabel(double percent) {
            if (percent < 41)
                return "Poor";
            if (percent < 71)
                return "Good";
            return "Excellent";
        }
    }
}
