using Dravitia.Calculator;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace MireLio.Model.Exam
{
    /// <summary>
    /// One subject within an exam session, holding its questions, the current position and the
    /// computed score.
    /// </summary>
    public class Exams
    {
        public Course course { get; set; }
        [JsonProperty("course_year")]
        public CourseYear courseYear { get; set; }

        /// <summary>
        /// The maximum number of questions that can be offered for this instance of exam
        /// </summary>
        public int totalNumOfQuestions { get; set; }
        /// <summary>
        /// The number of questions selected to be displayed for this instance of exam
        /// </summary>
        [JsonProperty("num_of_questions")]
        public int selectedNumOfQuestion { get; set; }
        /// <summary>
        /// This list indicates the list of questions offered for this instance of exam
        /// </summary>
        public List<Question> questionsList { get; set; }
        public List<Topic> topicsList { get; set; }
        public int currentQuestionIndex { get; set; }

        /// <summary>
        /// Returns null when there are no questions. An index past the end returns the last
        /// question instead of throwing.
        /// </summary>
        public Question getCurrentQuestion()
        {
            if (questionsList == null || questionsList.Count < 1)
                return null;
            if (questionsList.Count <= currentQuestionIndex)
                return questionsList.Last();
            return questionsList[currentQuestionIndex];
        }

        /// <summary>
        /// Sessions by id that supplied the questions of a mixed-session exam; null for one session.
        /// </summary>
        public Dictionary<int, CourseYear> sourceSessions { get; set; }

        public CourseYear getSourceSession(Question question)
        {
            return sourceSessions != null && sourceSessions.TryGetValue(getSourceSessionId(question), out CourseYear session) ? session : courseYear;
        }

        public int getSourceSessionId(Question question)
        {
            return question.course_session_id != 0 ? question.course_session_id : (courseYear != null ? courseYear.id : 0);
        }

        /// <summary>
        /// The number of questions the user got correctly
        /// </summary>
        public int scoreCount { get; set; }
        /// <summary>
        /// The percentage calculated based on selectedNumOfQuestion
        /// </summary>
        private string _UtmeScoreText;
        private float _ScorePercent;

        [JsonProperty("score")]
        public float scorePercent { 
            get { return _ScorePercent; }
            // Each assignment also overwrites utmeScoreText with the value rounded up, e.g. 66.67
            // gives "67". A value set directly on utmeScoreText is replaced by the next score.
            set 
            { 
                _ScorePercent = value;
                _UtmeScoreText = Math.Ceiling(value) + ""; } }
        /// <summary>
        /// The number of questions that the user answered or skipped. Questions not answered or skipped is not counted
        /// </summary>
        public int totalVisited { get; set; }
        /// <summary>
        /// The number of questions that the user answered correctly or wrongly. Questions not answered or skipped is not counted
        /// </summary>
        public int totalAttempted { get; set; }

        public string scoreText
        {
            get { return scoreCount.ToString() + "/" + selectedNumOfQuestion.ToString(); }
            // The setter ignores its value. The text is always derived from scoreCount and
            // selectedNumOfQuestion.
            set { }
        }

        public string utmeScoreText { get { return _UtmeScoreText; } set { _UtmeScoreText = value; } }


        public bool isExamProcessed;
        /// <summary>
        /// Recounts from zero on every call. A correct answer counts as visited and attempted, a
        /// wrong selection counts as both, and a visit with no selection counts as visited only.
        /// With a null list it returns early, so previous counts and isExamProcessed stay as they
        /// were.
        /// </summary>
        public void processExam()
        {
            if(questionsList == null)
            {
                return;
            }
            scoreCount = 0;
            totalVisited = 0;
            totalAttempted = 0;
            foreach (Question question in questionsList)
            {
                if (question.isCorrect())
                {
                    scoreCount++;
                    totalVisited++;
                    totalAttempted++;
                }
                else if (!string.IsNullOrEmpty(question.selectedOption))
                {
                    totalAttempted++;
                    totalVisited++;
                }
                else if (question.visited)
                {
                    totalVisited++;
                }
            }
            // The percentage is over selectedNumOfQuestion, not questionsList.Count. For example,
            // 30 correct of 40 gives 75. At zero, scorePercent keeps its previous value.
            if (selectedNumOfQuestion != 0)
            {
                scorePercent = ((float)scoreCount / (float)selectedNumOfQuestion) * 100;
            }
            isExamProcessed = true;
        }

        public override string ToString()
        {
            Console.WriteLine("totalNumOfQuestions = " + totalNumOfQuestions + ", selectedNumOfQuestion = " + selectedNumOfQuestion + ", currentQuestionIndex = "+ currentQuestionIndex + ", score = " + scoreCount + ", totalAttempted = " + totalAttempted + ", totalVisited = " + totalVisited);
            return base.ToString();
        }
    }
}
