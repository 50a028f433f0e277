/*
 * A bookmark row for one question and one local user. It holds the ids that place the question in
 * its exam content, course, session and topic, plus display text and a creation timestamp kept as
 * a string.
 */
namespace MireLio.Model
{
    public class BookmarkedQuestion
    {
        public string local_user_id { get; set; }

        public int exam_content_id { get; set; }
        public int question_id { get; set; }
        public int course_id { get; set; }
        public string course_code { get; set; }
        public int course_session_id { get; set; }
        public int question_no { get; set; }
        public string question_text { get; set; }
        public string question { get; set; }
        public int topic_id { get; set; }
        public string topic { get; set; }
        public string session { get; set; }

        public string created_at { get; set; }

        public int id { get; set; }
    }
}
