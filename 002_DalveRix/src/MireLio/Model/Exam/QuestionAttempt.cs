/*
 * A data row with no behaviour. Its ids place one answered question within a saved result, a
 * course result, a course session and a topic.
 */
namespace MireLio.Model.Exam
{
    /// <summary>
    /// One question_attempts row: how one question of a saved exam result was answered.
    /// </summary>
    public class QuestionAttempt
    {
        public int id { get; set; }
        public int exam_result_id { get; set; }
        /// <summary>
        /// Links the attempt to the ExamCourseResult row of its course, as well as to the whole
        /// result through exam_result_id.
        /// </summary>
        public int exam_course_result_id { get; set; }
        public string local_user_id { get; set; }
        public int exam_content_id { get; set; }
        public int course_id { get; set; }
        public string course_code { get; set; }
        public int course_session_id { get; set; }
        public int question_id { get; set; }
        public int question_no { get; set; }
        public int topic_id { get; set; }
        /// <summary>
        /// Both options are stored as strings, next to flags for whether the question was attempted
        /// and answered correctly.
        /// </summary>
        public string selected_option { get; set; }
        public string correct_option { get; set; }
        public bool is_attempted { get; set; }
        public bool is_correct { get; set; }
        public int time_spent { get; set; }
        public string created_at { get; set; }
    }
}
