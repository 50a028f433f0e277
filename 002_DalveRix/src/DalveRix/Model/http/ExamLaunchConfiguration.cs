using System.Collections.Generic;

namespace DalveRix.Model.http
{
    /// <summary>
    /// The exam a shared link opens, as the exam-launch endpoint sends it.
    /// </summary>
    public class ExamLaunchConfiguration
    {
        public int id { get; set; }
        public int exam_content_id { get; set; }
        public string exam_type { get; set; }
        public int duration_minutes { get; set; }
        public bool shuffle { get; set; }
        public List<ExamLaunchCourse> courses { get; set; }
    }

    /// <summary>
    /// One course session of an ExamLaunchConfiguration and how many of its questions to ask.
    /// </summary>
    public class ExamLaunchCourse
    {
        public int course_id { get; set; }
        public int course_session_id { get; set; }
        public int number_of_questions { get; set; }
    }
}
