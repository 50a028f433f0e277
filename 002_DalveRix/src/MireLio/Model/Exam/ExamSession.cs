/*
 * Holds the settings and results of one exam session that spans several subject exams. The content
 * name given to the constructor maps to a numeric content id. The mode string, together with a
 * separate review flag, decides the display rules for the timer, radio buttons, markings and
 * explanations. processResult has each Exams score itself and then adds up the counts and
 * percentages, and setting mode posts a change event on the shared bus.
 */
using MireLio.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MireLio.Model.Exam
{
    public class ExamSession
    {
        public const string CONTENT_MODE_JAMB = "JAMB";
        public const string CONTENT_MODE_WAEC = "WAEC";
        public const string CONTENT_MODE_BECE = "BECE";
        public const string CONTENT_MODE_NCEE = "NCEE";
        public const string CONTENT_MODE_JAMB_LITERATURE = "JAMB Literature";
        public const string CONTENT_MODE_OTHER_CONTENT = "Other Content";

        public const string MODE_EXAM = "Exam";
        public const string MODE_PRACTICE = "Practice";
        public const string MODE_STUDY = "Study";
        public const string MODE_MOCK = "Mock";
        public const string MODE_REVIEW = "Review";
        public const string MODE_NONE = "None";

        /// <summary>
        /// Set only through setReview and independent of the Review mode, so isInReview and
        /// isReview can disagree.
        /// </summary>
        bool inReview = false;

        [JsonProperty("examCourses")]
        public List<Exams> examsList { get; set; }
        public string username { get; set; }
        public bool IsTutorExam { get; set; }
        public string eventCode { get; set; }
        public string reference { get; set; }
        [JsonProperty("reg_no")]
        public string regNo { get; set; }

        string _mode;

        [JsonProperty("examDuration")]
        public int duration { get; set; }

        public string activeContent { get; set; }
        public int examContentId { get; set; }
        public string examType { get; set; }

        public string mode { 
            get { return _mode; } 
            set { 
                _mode = value; 
                // Every assignment, even one that repeats the current value, posts a MODE_CHANGE
                // message carrying the new mode.
                MireLio.Util.MyEventBus.post(new EventMessage((int)Events.MODE_CHANGE, mode)); } }

        public ExamSession(string activeContent, bool isTutorExam = false)
        {
            this.activeContent = activeContent;
            this.IsTutorExam = isTutorExam;
            examContentId = examContentIdFor(activeContent);
        }

        /// <summary>
        /// JAMB and Other Content have no entry here, so both map to 1 and read back as JAMB; for
        /// example, examContentIdFor("BECE") is 4 and activeContentFor(4) is "BECE".
        /// </summary>
        private static readonly Dictionary<string, int> examContentIds = new Dictionary<string, int>
        {
            { CONTENT_MODE_WAEC, 3 },
            { CONTENT_MODE_BECE, 4 },
            { CONTENT_MODE_NCEE, 2 },
            { CONTENT_MODE_JAMB_LITERATURE, 5 }
        };

        /// <summary>
        /// Maps known content names to fixed ids; any other name, including null, maps to 1.
        /// </summary>
        public static int examContentIdFor(string activeContent)
        {
            // The null check is needed because a Dictionary lookup throws on a null key.
            return activeContent != null && examContentIds.TryGetValue(activeContent, out int id) ? id : 1;
        }

        /// <summary>
        /// The inverse of examContentIdFor: the content name of a saved id; 1 or any other id reads
        /// as JAMB.
        /// </summary>
        public static string activeContentFor(int examContentId)
        {
            foreach (var pair in examContentIds)
            {
                if (pair.Value == examContentId) return pair.Key;
            }
            return CONTENT_MODE_JAMB;
        }

        public static string displayLabelFor(string activeContent)
        {
            // Null or empty content is shown as "JAMB"; any other name is shown as given.
            return string.IsNullOrEmpty(activeContent) ? CONTENT_MODE_JAMB : activeContent;
        }

        /// <summary>
        /// If true, all JAMB Exams questions and option are shuffled when taking exam is started
        /// </summary>
        public bool shuffle { get; set; }

        /// <summary>
        /// If false, exam has not been calculated
        /// </summary>
        public bool isProcessed { get; set; }
        /// <summary>
        /// Sum of the percentage scores of all subjects selected
        /// </summary>
        public double examScore { get; set; }
        /// <summary>
        /// Total available percentage of all subjects selected (100 per subject)
        /// </summary>
        public int examTotalQuestions { get; set; }
        /// <summary>
        /// Total score of all subject selected in count, i.e the number of questions that the user scored correctly
        /// </summary>
        public int totalScore { get; set; }
        /// <summary>
        /// Total score of all subject selected in percentage
        /// </summary>
        public float totalScorePercent { get; set; }
        /// <summary>
        /// The total number of questions selected in all subject combined
        /// </summary>
        public int totalNumOfQuestions { get; set; }
        public int totalAttempted { get; set; }
        public int totalVisited { get; set; }
        public int elapsedSeconds { get; set; }
        public bool showResult { get; set; } = true;
        /// <summary>
        /// A session can be saved only until processResult marks it processed.
        /// </summary>
        public bool canSave { get { return !isProcessed; } }

        public void setReview(bool review = true)
        {
            inReview = review;
        }

        public bool showExplanation
        {
            get
            {
                // True in Study, or in Exam once setReview(true) has been called; Practice and
                // Mock never show explanations through this rule.
                return MODE_STUDY.Equals(mode) || (isInReview() && (MODE_EXAM.Equals(mode)));
            }
        }
        public bool useTimer
        {
            get
            {
                // Only Exam and Mock run against the clock.
                return MODE_EXAM.Equals(mode) || MODE_MOCK.Equals(mode);
            }
        }

        public bool isInReview()
        {
            return inReview;
        }

        public bool showRadioButtons
        {
            get
            {
                // Answer controls appear in Exam, Practice and Mock until review starts; Study,
                // Review, None and a null mode never show them.
                return !isInReview() && ((MODE_EXAM.Equals(mode)) || (MODE_PRACTICE.Equals(mode)) || (MODE_MOCK.Equals(mode)));
            }
        }

        public bool showMarkings()
        {
            // Markings need both the review flag and an Exam or Practice mode, so a Mock in review
            // shows none.
            return isInReview() && ((MODE_EXAM.Equals(mode)) || (MODE_PRACTICE.Equals(mode)));
        }

        public bool isPractice
        {
            get
            {
                return (MODE_PRACTICE.Equals(mode));
            }
        }

        public bool isStudy { get { return MODE_STUDY.Equals(mode); } }
        public bool isExam { get { return MODE_EXAM.Equals(mode); } }
        public bool isReview { get { return MODE_REVIEW.Equals(mode); } }

        /// <summary>
        /// A submitted session (mode Review) reveals every question; practice reveals a question once
        /// it is attempted.
        /// </summary>
        public bool shouldRevealExplanationForQuestion(Question question)
        {
            return showExplanation || isRevealedByProgress(question);
        }

        public bool shouldHighlightOptionsForQuestion(Question question)
        {
            return showMarkings() || isRevealedByProgress(question);
        }

        private bool isRevealedByProgress(Question question)
        {
            // A question is revealed when the mode is Review, or in Practice once an answer has
            // been set, because setting selectedOption marks the question attempted.
            return isReview || (isPractice && question.isAttempted);
        }

        public void processResult()
        {
            // All totals are reset first, so a second call recomputes them instead of adding to
            // the old values.
            totalAttempted = 0;
            totalNumOfQuestions = 0;
            totalScore = 0;
            totalVisited = 0;
            examScore = 0;
            examTotalQuestions = 0;
            foreach (Exams exam in examsList)
            {
                exam.processExam();
                totalScore += exam.scoreCount;
                totalNumOfQuestions += exam.selectedNumOfQuestion;
                totalAttempted += exam.totalAttempted;
                totalVisited += exam.totalVisited;
                examScore += exam.scorePercent;
                // Each exam adds 100 to the available percentage. For example, exams scored 30 of
                // 40 and 20 of 40 give examScore 125 of 200, totalScore 50 of 80 and
                // totalScorePercent 62.5.
                examTotalQuestions += 100;
            }
            // When no questions were selected, the division is skipped and totalScorePercent keeps
            // its earlier value.
            if (totalNumOfQuestions != 0)
            {
                totalScorePercent = (((float)totalScore / (float)totalNumOfQuestions) * 100);
            }
            isProcessed = true;
        }

        public static string getModeFromActiveProduct()
        {
            // Returns "WAEC" regardless of the product.
            return CONTENT_MODE_WAEC;
        }
        public override string ToString()
        {
            // Writes the counters to the console and returns the default type name.
            Console.WriteLine("username = " + username + ", duration = " + duration + ", mode = " + mode + ", shuffle = " + shuffle + ", totalScore = " + totalScore + ", totalNumOfQuestions = " + totalNumOfQuestions + ", totalAttempted = " + totalAttempted + ", totalVisited = " + totalVisited + ", examScore = " + examScore + ", examTotalQuestions = " + examTotalQuestions);
            return base.ToString();
        }
    }
}
