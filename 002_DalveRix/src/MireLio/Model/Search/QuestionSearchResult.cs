/*
 * Carries everything needed to show one search hit and open it, whether the hit is a question or a
 * topic.
 */
using MireLio.Model.Exam;

namespace MireLio.Model.Search
{
    // One search hit: a question of a course session, or a study-material topic.
    public class QuestionSearchResult
    {
        public QuestionSearchContentType contentType { get; set; }
        public int examContentId { get; set; }
        public Course course { get; set; }
        public CourseYear courseSession { get; set; }
        public Question question { get; set; }
        public Topic topic { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Kept as an int beside text; nothing shown here reads it.
        /// </summary>
        public int matchIndex { get; set; }

        /// <summary>
        /// Only the Questions content type counts; a topic hit gives false.
        /// </summary>
        public bool isQuestion => contentType == QuestionSearchContentType.Questions;
    }
}
