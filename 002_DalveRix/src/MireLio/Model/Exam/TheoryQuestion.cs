using System;

namespace MireLio.Model.Exam
{
    public class TheoryQuestion
    {
        public int id { get; set; }
        public string sub_question_no { get; set; }
        public string video_link { get; set; }
        public int question_no { get; set; }
        public int topicId = 0;
        /// <summary>
        /// Null, empty or "null" in any case becomes 0, e.g. "12" gives 12 and "NULL" gives 0. Any
        /// other non-numeric text throws from int.Parse.
        /// </summary>
        public string topic_id { get { return topicId + ""; } set { topicId = int.Parse(string.IsNullOrEmpty(value) || value.ToLower() == "null" ? "0" : value); } }
        public string question { get; set; }
        public int course_session_id { get; set; }
        public string answer { get; set; }
        public string answer_meta { get; set; }

        public override string ToString()
        {
            Console.WriteLine("question_no = " + question_no + ", topic_id = " + topic_id + ", question = " + question + ", answer = " + answer);
            return base.ToString();
        }
    }
}
