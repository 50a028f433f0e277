/*
 * Builds the active user's task list for today from their study-plan settings. An unconfigured
 * plan gives no tasks, and a non-study day gives a single rest task. On a study day, tasks are
 * appended in priority order: due mistake reviews, the weakest qualifying topic across the
 * selected courses, a subject practice task, then a quick drill, with the list capped at four.
 * Weak topics come from AnalyzeTopicsPerformance per course, and course codes come from the
 * installed content reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util.Performance;
using MireLio.Util.Streak;

namespace MireLio.Util.StudyPlan
{
    public static class StudyPlanGenerator
    {
        private const int MAX_TASKS = 4;
        /// <summary>
        /// A topic needs at least this many attempts, and mastery below
        /// WEAK_TOPIC_ACCURACY_THRESHOLD percent, to count as weak, so one or two wrong answers
        /// cannot flag it.
        /// </summary>
        private const int MIN_ATTEMPTS_FOR_WEAK_TOPIC = 3;
        private const double WEAK_TOPIC_ACCURACY_THRESHOLD = 60;

        public static List<StudyPlanTask> build()
        {
            StudyPlanSettings settings = StudyPlanSettingsService.getForActiveUser();
            List<StudyPlanTask> tasks = new List<StudyPlanTask>();

            if (!settings.isConfigured)
            {
                return tasks;
            }

            // DayOfWeek counts from Sunday as 0 to Saturday as 6, and studyDays is compared on the
            // same numbers.
            int todayDay = (int)DateTime.Now.DayOfWeek;
            bool isStudyDay = settings.studyDays.Contains(todayDay);
            int dueReviewCount = MistakeReviewItemRepository.dueCountForActiveUser();

            if (!isStudyDay)
            {
                // The rest-day task points to mistake review only when reviews are due; otherwise
                // its action is None.
                tasks.Add(new StudyPlanTask
                {
                    title = "Rest day",
                    description = dueReviewCount > 0
                        ? $"Take it easy today. If you have a few minutes, review {dueReviewCount} due question(s)."
                        : "Take it easy today - no study scheduled.",
                    actionType = dueReviewCount > 0 ? "MistakeReview" : "None"
                });
                return tasks;
            }

            if (dueReviewCount > 0)
            {
                tasks.Add(new StudyPlanTask
                {
                    title = "Review missed questions",
                    description = $"You have {dueReviewCount} question(s) due for review.",
                    actionType = "MistakeReview"
                });
            }

            WeakTopicResult weakTopic = findWeakestTopic(settings.selectedCourseIds);
            if (weakTopic != null)
            {
                tasks.Add(new StudyPlanTask
                {
                    title = $"Strengthen: {weakTopic.topic.topicTitle}",
                    description = $"You're at {weakTopic.topic.accuracyPercent:N0}% accuracy on this topic in " +
                                  $"{weakTopic.courseCode} over {weakTopic.topic.numOfAttempts} questions. Practice it now.",
                    actionType = "TopicPractice",
                    courseId = weakTopic.courseId,
                    topicIds = new[] { weakTopic.topic.topicId }
                });
            }

            if (tasks.Count < MAX_TASKS)
            {
                // Rotates the fallback subject by weekday. For example, Wednesday (3) with two
                // selected courses gives index 1, the second course.
                int rotationIndex = todayDay % settings.selectedCourseIds.Count;
                // FirstOrDefault returns 0 when no selected course is also marked weak. 0 is then
                // read as "no weak subject", and the weekday rotation picks the course instead.
                int subjectId = settings.selectedCourseIds.FirstOrDefault(settings.weakSubjectIds.Contains);
                if (subjectId == 0)
                {
                    subjectId = settings.selectedCourseIds[rotationIndex];
                }

                tasks.Add(new StudyPlanTask
                {
                    title = "Today's subject practice",
                    description = "Work through a fresh set of practice questions for today's subject.",
                    actionType = "TopicPractice",
                    courseId = subjectId,
                    topicIds = new int[0]
                });
            }

            if (tasks.Count < MAX_TASKS)
            {
                // A new time-seeded Random picks the drill course independently of the subject
                // practice course, so both tasks can name the same course.
                Random random = new Random();
                int courseId = settings.selectedCourseIds[random.Next(settings.selectedCourseIds.Count)];
                int streakCount = StreakService.getCurrentStreakCount();
                // A running streak takes priority in the wording over pending reviews.
                string drillDescription = streakCount > 0
                    ? $"A fast round of practice questions - keep your {streakCount}-day streak alive!"
                    : dueReviewCount > 0
                        ? $"A fast round of practice questions - you still have {dueReviewCount} review(s) waiting after this."
                        : "A fast round of practice questions to keep your momentum going.";

                tasks.Add(new StudyPlanTask
                {
                    title = "Quick drill",
                    description = drillDescription,
                    actionType = "QuickDrill",
                    courseId = courseId,
                    topicIds = new int[0]
                });
            }

            // Take enforces the four-task cap on the final list.
            return tasks.Take(MAX_TASKS).ToList();
        }

        /// <summary>
        /// Pairs a topic's performance with the course it came from and that course's display code.
        /// </summary>
        private class WeakTopicResult
        {
            public int courseId;
            public string courseCode;
            public TopicPerformance topic;
        }

        /// <summary>
        /// Within each course, picks the lowest-mastery topic that qualifies as weak, then keeps
        /// the lowest-mastery candidate across courses. Because the comparison is strictly
        /// less-than, a tie keeps the earlier course. For example, candidates at 45% in the first
        /// course and 38% in the second give the second. Returns null when no course has a
        /// qualifying topic.
        /// </summary>
        private static WeakTopicResult findWeakestTopic(List<int> courseIds)
        {
            FileReader reader = new FileReader(ExamSession.getModeFromActiveProduct());
            // Grouping by id before ToDictionary keeps the first code when a course id appears
            // twice, where ToDictionary alone would throw a duplicate-key exception.
            Dictionary<int, string> courseCodes = reader.getCourses()
                .GroupBy(c => c.id)
                .ToDictionary(g => g.Key, g => g.First().course_code);

            WeakTopicResult weakest = null;

            foreach (int courseId in courseIds)
            {
                TopicPerformance candidate = AnalyzeTopicsPerformance.run(courseId)
                    .Where(t => t.numOfAttempts >= MIN_ATTEMPTS_FOR_WEAK_TOPIC && t.masteryPercent < WEAK_TOPIC_ACCURACY_THRESHOLD)
                    .OrderBy(t => t.masteryPercent)
                    .FirstOrDefault();

                if (candidate == null)
                {
                    continue;
                }

                if (weakest == null || candidate.masteryPercent < weakest.topic.masteryPercent)
                {
                    // A course missing from the reader's list gets a fallback label such as
                    // "Course 12".
                    weakest = new WeakTopicResult
                    {
                        courseId = courseId,
                        courseCode = courseCodes.TryGetValue(courseId, out string code) ? code : $"Course {courseId}",
                        topic = candidate
                    };
                }
            }

            return weakest;
        }
    }
}
