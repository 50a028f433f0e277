/*
 * A stored mistake-review record for one question and one local user. It holds the ids that place
 * the question, a missed count, an interval index, and the next review date and last outcome as
 * strings. The class holds no logic.
 */
namespace MireLio.Model
{
    // Display model only.
    public class MistakeReviewItem
    {
        public string local_user_id { get; set; }

        public int exam_content_id { get; set; }
        public int question_id { get; set; }
        public int course_id { get; set; }
        public string course_code { get; set; }
        public int course_session_id { get; set; }
        public int question_no { get; set; }
        public string question_text { get; set; }
        public int topic_id { get; set; }

        public int interval_index { get; set; }
        public int missed_count { get; set; }
        public string next_review_date { get; set; }
        public string last_outcome { get; set; }

        public string created_at { get; set; }
        public int id { get; set; }
    }
}
