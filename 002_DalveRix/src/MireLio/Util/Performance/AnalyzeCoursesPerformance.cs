/*
 * Caches per-learner course performance and rebuilds it from attempts when missing.
 * PerformanceCache holds dictionaries shared with AnalyzeTopicsPerformance. Its static constructor
 * subscribes to the event bus so that either of two event ids clears both dictionaries. run
 * returns the cached list for the active user, or aggregates attempts by course, fills in titles
 * from the content files and stores the result.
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
    /// Shared in-memory cache for the two analysis entry points, keyed per active local user and invalidated
    /// whenever attempts change or a year's attempts are deleted.
    /// </summary>
    internal static class PerformanceCache
    {
        public static readonly Dictionary<string, List<CoursePerformance>> courses = new Dictionary<string, List<CoursePerformance>>();
        public static readonly Dictionary<string, List<TopicPerformance>> topics = new Dictionary<string, List<TopicPerformance>>();

        static PerformanceCache()
        {
            // The subscription is made by the static constructor, so it exists from the first use
            // of PerformanceCache onward.
            MyEventBus.subscribe(handleEvent);
        }

        private static void handleEvent(EventMessage eventMessage)
        {
            switch (eventMessage.eventId)
            {
                // Either event clears the whole cache for every user, not only the active one.
                case 12:
                case 13:
                    invalidate();
                    break;
            }
        }

        public static void invalidate()
        {
            courses.Clear();
            topics.Clear();
        }
    }

    /// <summary>
    /// Builds the per-course performance list from the recorded attempts (filtered to the active user),
    /// enriched with human course titles from the loaded content.
    /// </summary>
    public static class AnalyzeCoursesPerformance
    {
        public static List<CoursePerformance> run()
        {
            string attemptOwner = ActiveUserService.getInstance().activeLocalUserId;
            if (PerformanceCache.courses.TryGetValue(attemptOwner, out List<CoursePerformance> cached))
            {
                // The cached list object itself is returned, so every caller shares it and changes
                // made by one caller are seen by the others.
                return cached;
            }

            List<CoursePerformance> performance = QuestionAttemptRepository.aggregateByCourse(attemptOwner);

            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
            // Grouping by id keeps only the first course for each id, so duplicate ids in the
            // content do not make ToDictionary throw.
            Dictionary<int, string> courseTitlesById = fileReader.getCourses()
                .GroupBy(c => c.id)
                .ToDictionary(g => g.Key, g => g.First().course_title);

            foreach (CoursePerformance item in performance)
            {
                // The course code is used only when the id is missing from the content; a listed
                // course with an empty title keeps that empty title.
                item.courseTitle = courseTitlesById.TryGetValue(item.courseId, out string title) ? title : item.courseCode;
            }

            PerformanceCache.courses[attemptOwner] = performance;
            return performance;
        }
    }
}
