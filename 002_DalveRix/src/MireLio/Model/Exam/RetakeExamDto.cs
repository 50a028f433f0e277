using System.Collections.Generic;

namespace MireLio.Model.Exam
{
    /// <summary>
    /// What PrepareRetakeExamPage needs to rebuild an exam from saved question attempts.
    /// </summary>
    public class RetakeExamDto
    {
        public string title { get; set; }
        public string subTitle { get; set; }
        public Topic topic { get; set; }
        public Course course { get; set; }
        public List<QuestionAttempt> questionAttempts { get; set; }
        public int examContentId { get; set; }
        public string activeContent { get; set; }
    }
}
