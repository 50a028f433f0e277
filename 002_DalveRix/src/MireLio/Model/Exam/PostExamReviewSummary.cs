using System.Collections.Generic;

namespace MireLio.Model.Exam
{
    /// <summary>
    /// PostExamReviewAnalyzer's findings for one course of a finished exam.
    /// </summary>
    public class PostExamReviewSummary
    {
        public string courseCode { get; set; }
        public int courseId { get; set; }
        public int totalQuestions { get; set; }
        public List<Question> wrongQuestions { get; set; }
        public List<Question> unattemptedQuestions { get; set; }
        public List<Question> slowQuestions { get; set; }
        public List<Question> slowButCorrectQuestions { get; set; }
        /// <summary>
        /// Ordered with the topic that lost the most marks first.
        /// </summary>
        public List<TopicMarksLost> topicsWhereMarksWereLost { get; set; }

        // SmartReviewDialog lists summaries without an item template.
        public override string ToString()
        {
            return courseCode;
        }
    }

    /// <summary>
    /// One topic's wrong or unattempted questions in a PostExamReviewSummary.
    /// </summary>
    public class TopicMarksLost
    {
        public int topicId { get; set; }
        public string topicTitle { get; set; }
        public int lostMarks { get; set; }
        public long timeSpentMs { get; set; }

        // SmartReviewDialog lists topics without an item template.
        public override string ToString()
        {
            return $"{topicTitle} ({lostMarks})";
        }
    }
}
