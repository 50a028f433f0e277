/*
 * Holds a learner's study plan choices, a task record with an action type and target topics, and
 * weak-topic entries. practiceStyle takes one of the STYLE_ values, and actionType takes one of
 * the ACTION_ values.
 */
using System.Collections.Generic;

namespace MireLio.Model
{
    // Plain local display/input model for the study plan.
    public class StudyPlanSettings
    {
        public const string STYLE_TOPIC_STUDY = "TopicStudy";
        public const string STYLE_FULL_CBT = "FullCbt";
        public const string STYLE_QUICK_DRILLS = "QuickDrills";
        public const string STYLE_MIXED = "Mixed";

        /// <summary>
        /// A fresh object starts with no courses, so it reads as not configured until a course id
        /// is added.
        /// </summary>
        public bool isConfigured => selectedCourseIds.Count > 0;
        public List<int> selectedCourseIds { get; set; } = new List<int>();
        public int dailyMinutes { get; set; } = 30;
        public string practiceStyle { get; set; } = StudyPlanSettings.STYLE_MIXED;
        public List<int> weakSubjectIds { get; set; } = new List<int>();
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public List<int> studyDays { get; set; } = new List<int> { 1, 2, 3, 4, 5 };
    }

    public class StudyPlanTask
    {
        public const string ACTION_MISTAKE_REVIEW = "MistakeReview";
        public const string ACTION_TOPIC_PRACTICE = "TopicPractice";
        public const string ACTION_QUICK_DRILL = "QuickDrill";
        public const string ACTION_REST_DAY = "RestDay";
        public const string ACTION_NONE = "None";

        public string title { get; set; }
        public string description { get; set; }
        public string actionType { get; set; } = StudyPlanTask.ACTION_NONE;
        public int courseId { get; set; }
        /// <summary>
        /// No initializer, so topicIds is null until set.
        /// </summary>
        public int[] topicIds { get; set; }
    }

    // A topic paired with its subject and weakness score.
    public class WeakTopicInfo
    {
        public int courseId { get; set; }
        public string courseCode { get; set; }
        public TopicPerformance topic { get; set; }
        /// <summary>
        /// Not computed in this class.
        /// </summary>
        public double weaknessScore { get; set; }
    }
}
