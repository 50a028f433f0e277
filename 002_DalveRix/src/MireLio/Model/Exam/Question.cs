/*
 * A multiple-choice question with up to five options, the correct answer and the learner's
 * selection. Exams.processExam counts each question as correct, attempted or visited from these
 * fields.
 */
using Newtonsoft.Json;
using System;

namespace MireLio.Model.Exam
{
    public class Question
    {
        public int id { get; set; }
        public int question_no { get; set; }
        public int topicId = 0;
        /// <summary>
        /// Empty text, null or "null" in any letter case gives 0; any other non-numeric text makes
        /// int.Parse throw.
        /// </summary>
        public string topic_id { get { return topicId + ""; } set { topicId = int.Parse(string.IsNullOrEmpty(value) || value.ToLower() == "null" ? "0" : value); } }
        public string question { get; set; }
        public int course_session_id { get; set; }
        public string option_a { get; set; }
        public string option_b { get; set; }
        public string option_c { get; set; }
        public string option_d { get; set; }
        public string option_e { get; set; }
        public string answer { get; set; }
        public string answer_meta { get; set; }
        public string video_link { get; set; }
        public int timeSpent { get; set; }
        public int arrangement_no { get; set; }
        public bool isCorrect()
        {
            // Uses case-sensitive ordinal equality, so "a" does not match "A".
            return answer.Equals(selectedOption);
        }
        string _SelectedOption;
        /// <summary>
        /// Any assignment marks the question attempted, even a null or empty value.
        /// </summary>
        public string selectedOption { get { return _SelectedOption; } set { _SelectedOption = value; isAttempted = true; } }

        public bool visited { get; set; }
        public bool isAttempted { get; set; }

        public bool showExamplanation { get; set; }


        public override string ToString()
        {
            Console.WriteLine("question_no = " + question_no + ", topic_id = " + topic_id + ", question = " + question + ", option_a = " + option_a + ", answer = " + answer + ", isAttempted = " + isAttempted);
            return base.ToString();
        }
    }
}
