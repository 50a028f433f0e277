/*
 * Builds the topic list for one course and caches it per user and course in the shared
 * PerformanceCache. Topics listed in the content come first, each with its attempt figures or
 * zeros. Topics that have attempts but are not in the content are appended after them under a
 * generated title. Entries stay cached until the cache is invalidated by the event bus.
 */
using System.Collections.Generic;
using System.Linq;
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util.Users;

namespace MireLio.Util.Performance
{
    /// <summary>
    /// Builds every topic of a course with the learner's recorded performance against it (if any) - titles and
    /// availableQuestions filled in from the loaded content, the rest from the recorded attempts.
    /// </summary>
    public static class AnalyzeTopicsPerformance
    {
        public static List<TopicPerformance> run(int courseId)
        {
            string attemptOwner = ActiveUserService.getInstance().activeLocalUserId;
            // The key joins user and course, e.g. user "abc" and course 12 give "abc_12", so each
            // course is cached separately.
            string cacheKey = string.Format("{0}_{1}", attemptOwner, courseId);

            if (PerformanceCache.topics.TryGetValue(cacheKey, out List<TopicPerformance> cached))
            {
                return cached;
            }

            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            // Duplicate topic ids in the content file are reduced to their first entry.
            List<Topic> topics = fileReader.readCourseTopicFile(courseId)
                .GroupBy(t => t.id)
                .Select(g => g.First())
                .ToList();

            // ToDictionary throws if the repository returns two rows for the same topicId.
            Dictionary<int, TopicPerformance> recorded = QuestionAttemptRepository.aggregateByTopic(attemptOwner, courseId)
                .ToDictionary(item => item.topicId);

            // Every topic in the course, with recorded performance against it (if any).
            List<TopicPerformance> performance = topics.Select(topic =>
            {
                recorded.TryGetValue(topic.id, out TopicPerformance perf);
                // Listed topics get new objects with titles and question counts from the content;
                // attempts, correct count and last attempt come from the recorded row, or 0 and
                // null when there is none.
                return new TopicPerformance
                {
                    topicId = topic.id,
                    topicTitle = topic.title,
                    numOfAttempts = perf?.numOfAttempts ?? 0,
                    numOfCorrectAttempts = perf?.numOfCorrectAttempts ?? 0,
                    availableQuestions = topic.questions_count,
                    lastAttemptAt = perf?.lastAttemptAt
                };
            }).ToList();

            // Topics answered that are no longer listed by the content (e.g. renamed/removed) - keep the
            // learner's recorded performance visible rather than dropping it.
            foreach (TopicPerformance orphan in recorded.Values
                .Where(item => !performance.Any(topic => topic.topicId == item.topicId)))
            {
                orphan.topicTitle = string.Format("Topic {0}", orphan.topicId);
                performance.Add(orphan);
            }

            PerformanceCache.topics[cacheKey] = performance;
            return performance;
        }
    }
}
