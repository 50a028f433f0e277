/*
 * String constants naming the kinds of activity tracked for streaks. The last two values use
 * snake_case, unlike the others, so comparisons must match the exact strings.
 */
namespace MireLio.Model.Streak
{
    public static class StreakType
    {
        public const string EXAM = "Exam";
        public const string TOPIC_PRACTICE = "TopicPractice";
        public const string FLASHCARD = "Flashcard";
        public const string MISTAKE_REVIEW = "MistakeReview";
        public const string STUDY_NOTE = "study_note";
        public const string READ_NOVEL_SUMMARY = "read_novel_summary";
    }
}
