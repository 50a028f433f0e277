using System;
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Model.Exam
{
    /// <summary>
    /// One theory (written-answer) attempt with its questions and answers; stored whole as JSON in
    /// theory_exam_results.content.
    /// </summary>
    public class TheoryExamResult
    {
        public int id { get; set; }
        public string local_user_id { get; set; }
        public string username { get; set; }
        public string regNo { get; set; }
        public string reference { get; set; }
        public int course_id { get; set; }
        public string course_code { get; set; }
        public int course_session_id { get; set; }
        public List<TheoryQuestion> questions { get; set; }
        public bool isEvaluated { get; set; }
        public int timeSpentSeconds { get; set; }
        public double scorePercent { get; set; }
        public string created_at { get; set; }

        /// <summary>
        /// A new attempt with a fresh reference. scorePercent is the mean of the questions' scores,
        /// counting every question of the attempt (an ungraded one counts 0).
        /// </summary>
        public static TheoryExamResult generate(string username, string regNo, int courseId, string courseCode, int courseSessionId, List<TheoryQuestion> questions)
        {
            return new TheoryExamResult
            {
                username = username,
                regNo = regNo,
                reference = Guid.NewGuid().ToString(),
                course_id = courseId,
                course_code = courseCode,
                course_session_id = courseSessionId,
                questions = questions,
                scorePercent = questions.Count == 0 ? 0 : questions.Sum(q => Convert.ToDouble(q.score_percent)) / questions.Count
            };
        }
    }
}
