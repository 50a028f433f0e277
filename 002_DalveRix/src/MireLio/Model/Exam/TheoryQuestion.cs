/*
 * A written-answer question that raises property-change notifications for the learner's answer and
 * holds the evaluator's score and comment. Its attempted and graded states are derived from the
 * answer and the score rather than stored.
 */
using MireLio.Util;
using Newtonsoft.Json;
using System;

namespace MireLio.Model.Exam
{
    public class TheoryQuestion : ObservableObject
    {
        public int id { get; set; }
        public string sub_question_no { get; set; }
        public string video_link { get; set; }
        public int question_no { get; set; }
        public int topicId = 0;
        /// <summary>
        /// Same rule as in Question: empty text or "null" becomes 0, and any other non-numeric text
        /// throws.
        /// </summary>
        public string topic_id { get { return topicId + ""; } set { topicId = int.Parse(string.IsNullOrEmpty(value) || value.ToLower() == "null" ? "0" : value); } }
        public string question { get; set; }
        public int course_session_id { get; set; }
        public string answer { get; set; }
        public string answer_meta { get; set; }

        string _providedAnswer;
        /// <summary>
        /// The learner's written answer; each change is announced so the window can save a draft.
        /// </summary>
        public string providedAnswer { get { return _providedAnswer; } set { SetProperty(ref _providedAnswer, value); } }
        /// <summary>
        /// Derived from providedAnswer and ignored by Json.NET; an answer made only of whitespace
        /// counts as not attempted.
        /// </summary>
        [JsonIgnore]
        public bool isAttempted { get { return !string.IsNullOrWhiteSpace(providedAnswer); } }
        /// <summary>
        /// 0 to 100 from the evaluator; null until graded.
        /// </summary>
        public double? score_percent { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// A question counts as graded as soon as a score is present, including a score of 0.
        /// </summary>
        [JsonIgnore]
        public bool isGraded { get { return score_percent.HasValue; } }
        /// <summary>
        /// Kept out of Json.NET serialization and deserialization.
        /// </summary>
        [JsonIgnore]
        public string instructionAndPassageHtml { get; set; }

        public override string ToString()
        {
            Console.WriteLine("question_no = " + question_no + ", topic_id = " + topic_id + ", question = " + question + ", answer = " + answer);
            return base.ToString();
        }
    }
}
