/*
 * Splits an in-memory exam's questions into wrong, unattempted, slow and slow-but-correct lists,
 * then ranks topics by how many wrong or unattempted questions they hold. Topic names come from
 * buildTopicTitleLookup, and the exam itself is never modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MireLio.Model;
using MireLio.Model.Exam;

namespace MireLio.Util.SmartReview
{
    /// Analysis for Guided Post-Exam Review.
    /// Operates on an in-memory Exam.
    public static class PostExamReviewAnalyzer
    {
        /// Floor/cap for how long "slow" means, in case the user's attempt is unusually fast/slow overall.
        private const double MIN_SLOW_THRESHOLD_MS = 45_000;
        private const double MAX_SLOW_THRESHOLD_MS = 120_000;

        public static PostExamReviewSummary analyze(Exams exam)
        {
            List<Question> all = exam.questionsList ?? new List<Question>();

            List<Question> wrong = all.Where(q => q.isAttempted && !q.isCorrect()).ToList();
            List<Question> unattempted = all.Where(q => !q.isAttempted).ToList();

            // Questions with zero time are left out so they don't pull the average down; if none
            // remain, the average is 0 and the floor applies.
            List<double> attemptedTimes = all.Where(q => q.isAttempted && q.timeSpent > 0)
                                             .Select(q => (double)q.timeSpent)
                                             .ToList();
            double avg = attemptedTimes.Count > 0 ? attemptedTimes.Average() : 0;
            // Example: an average of 20,000 gives 30,000, raised to the 45,000 floor; 60,000 gives
            // 90,000 as is; 100,000 gives 150,000, capped at 120,000.
            double slowThreshold = Math.Min(Math.Max(avg * 1.5, MIN_SLOW_THRESHOLD_MS), MAX_SLOW_THRESHOLD_MS);

            List<Question> slow = all.Where(q => q.isAttempted && q.timeSpent >= slowThreshold).ToList();
            List<Question> slowButCorrect = slow.Where(q => q.isCorrect()).ToList();

            Dictionary<int, string> topicTitles = buildTopicTitleLookup(exam);

            // Each wrong or unattempted question counts as one lost mark, whatever it is worth;
            // ties in that count go to the topic with more time spent.
            List<TopicMarksLost> topics = wrong.Concat(unattempted)
                .GroupBy(q => q.topicId)
                .Select(g => new TopicMarksLost
                {
                    topicId = g.Key,
                    topicTitle = topicTitles.TryGetValue(g.Key, out string t) ? t
                               : (g.Key > 0 ? $"Topic {g.Key}" : "Untagged"),
                    lostMarks = g.Count(),
                    timeSpentMs = g.Sum(q => q.timeSpent)
                })
                .OrderByDescending(t => t.lostMarks)
                .ThenByDescending(t => t.timeSpentMs)
                .ToList();

            return new PostExamReviewSummary
            {
                courseCode = exam.course?.course_code,
                courseId = exam.course?.id ?? 0,
                totalQuestions = all.Count,
                wrongQuestions = wrong,
                unattemptedQuestions = unattempted,
                slowQuestions = slow,
                slowButCorrectQuestions = slowButCorrect,
                topicsWhereMarksWereLost = topics
            };
        }

        private static Dictionary<int, string> buildTopicTitleLookup(Exams exam)
        {
            if (exam.topicsList != null && exam.topicsList.Count > 0)
            {
                // Grouping by id before ToDictionary keeps the first title for a repeated id
                // instead of throwing on a duplicate key.
                return exam.topicsList
                    .GroupBy(t => t.id)
                    .ToDictionary(g => g.Key, g => g.First().title);
            }

            if (exam.course == null) return new Dictionary<int, string>();

            // Reached only when the exam carries no topics of its own.
            FileReader reader = new FileReader(ExamSession.getModeFromActiveProduct());
            List<Topic> allTopics = reader.readCourseTopicFile(exam.course.id);
            return allTopics
                .GroupBy(t => t.id)
                .ToDictionary(g => g.Key, g => g.First().title);
        }
    }
}
