/*
 * Gathers a learner's local study figures: overall accuracy and attempts, bookmark count, subject
 * performance, weak topics, and the subjects and topics found in local content.
 */
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Model
{
    // A local-only study context.
    public class StudyCoachContext
    {
        public double overallAccuracyPercent { get; set; }
        public int overallAttempts { get; set; }
        public int bookmarkCount { get; set; }
        public string lastPracticeDate { get; set; }

        public List<StudyCoachLocalContent> localContents { get; set; } = new List<StudyCoachLocalContent>();
        /// <summary>
        /// Recomputed on every read. Blank subject names are dropped and repeats removed, so Math,
        /// empty, Math, Physics gives Math, Physics.
        /// </summary>
        public List<string> subjectNames => localContents.Select(c => c.subjectName).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();
        /// <summary>
        /// Only null topic names are dropped. Empty or whitespace names remain, unlike in
        /// subjectNames.
        /// </summary>
        public List<string> topicNames => localContents.Where(c => c.topicName != null).Select(c => c.topicName).Distinct().ToList();

        public List<CoursePerformance> subjectPerformance { get; set; } = new List<CoursePerformance>();
        public List<WeakTopicInfo> weakTopics { get; set; } = new List<WeakTopicInfo>();
    }

    public class StudyCoachLocalContent
    {
        public int courseId { get; set; }
        public string subjectName { get; set; }
        public int? topicId { get; set; }
        public string topicName { get; set; }
    }
}
