/*
 * A data row with no behaviour; its ids tie it to a saved exam result, a course and one session of
 * that course.
 */
namespace MireLio.Model.Exam
{
    /// <summary>
    /// One exam_course_results row: a course's scores within one saved exam result.
    /// </summary>
    public class ExamCourseResult
    {
        public int id { get; set; }
        /// <summary>
        /// Links this row to its parent saved exam result.
        /// </summary>
        public int exam_result_id { get; set; }
        public string local_user_id { get; set; }
        public int course_id { get; set; }
        public string course_code { get; set; }
        public int course_session_id { get; set; }
        /// <summary>
        /// score_count, total_attempted and total_visited sit beside this count of selected
        /// questions for the same course.
        /// </summary>
        public int selected_num_of_question { get; set; }
        public int score_count { get; set; }
        public float score_percent { get; set; }
        public int total_attempted { get; set; }
        public int total_visited { get; set; }
        public string created_at { get; set; }
    }
}
