/*
 * Compares the latest window of periodDays days with the window just before it, using the active
 * user's attempts. Overall and per-course stats for both windows come from the repository. One
 * pass over the current window's courses finds the strongest, weakest and most-improved course.
 * Focus topics and readiness are taken from StudyCoachContextBuilder and ReadinessCalculator, so
 * building a report also rebuilds the coach context and reads the content files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Util.Performance;
using MireLio.Util.Readiness;
using MireLio.Util.StudyCoach;
using MireLio.Util.Users;

namespace MireLio.Util.ProgressReport
{
    /// <summary>
    /// Builds a comparison between two consecutive periods of equal length (most recent vs. the one
    /// before it) from the recorded attempts: overall stats for each period, strongest/weakest course,
    /// most-improved course, the biggest weak areas by a single current-state snapshot rather than a
    /// period diff, and the readiness score now vs. at the start of the period.
    /// </summary>
    public static class ProgressReportGenerator
    {
        public static MireLio.Model.ProgressReport build(int periodDays = 7)
        {
            string activeUser = ActiveUserService.getInstance().activeLocalUserId;
            DateTime periodEnd = DateTime.UtcNow;
            // Both windows are in UTC and share periodStart as a boundary, e.g. with 7 days the
            // current window is the last 7 days and the previous window is the 7 days before that.
            DateTime periodStart = periodEnd.AddDays(-periodDays);
            DateTime previousPeriodStart = periodStart.AddDays(-periodDays);

            PeriodStats current = QuestionAttemptRepository.aggregateOverallInRange(activeUser, periodStart, periodEnd);
            PeriodStats previous = QuestionAttemptRepository.aggregateOverallInRange(activeUser, previousPeriodStart, periodStart);

            List<CoursePerformance> currentCourses = QuestionAttemptRepository.aggregateByCourseInRange(activeUser, periodStart, periodEnd);
            List<CoursePerformance> previousCourses = QuestionAttemptRepository.aggregateByCourseInRange(activeUser, previousPeriodStart, periodStart);

            // Strongest/weakest are absolute (this period alone); most-improved is the relative one -
            // it can genuinely differ from either, e.g. weakest-but-improving.
            string strongestCourseCode = null, weakestCourseCode = null, mostImprovedCourseCode = null;
            double strongestCourseAccuracy = 0, weakestCourseAccuracy = 0, mostImprovedCourseMovement = 0;
            // The first course with attempts seeds all three picks; with no such course the codes
            // stay null and every figure stays 0.
            bool first = true;

            foreach (CoursePerformance course in currentCourses.Where(c => c.numOfAttempts > 0))
            {
                // Strict comparisons keep the earlier course on a tie for strongest, weakest and
                // most improved.
                if (first || course.accuracyPercent > strongestCourseAccuracy)
                {
                    strongestCourseCode = course.courseCode;
                    strongestCourseAccuracy = course.accuracyPercent;
                }
                if (first || course.accuracyPercent < weakestCourseAccuracy)
                {
                    weakestCourseCode = course.courseCode;
                    weakestCourseAccuracy = course.accuracyPercent;
                }

                CoursePerformance priorCourse = previousCourses.FirstOrDefault(p => p.courseId == course.courseId);
                // A course not practised in the previous window counts as 0% there, so its
                // movement is its full current accuracy; e.g. 70% new beats 80% now against 60%
                // before, since +70 exceeds +20.
                double previousAccuracy = priorCourse?.accuracyPercent ?? 0;
                double movement = course.accuracyPercent - previousAccuracy;
                // Movement can be negative, so when every course dropped, the smallest drop is
                // reported as most improved.
                if (first || movement > mostImprovedCourseMovement)
                {
                    mostImprovedCourseCode = course.courseCode;
                    mostImprovedCourseMovement = movement;
                }

                first = false;
            }

            // Weak topics come from all recorded attempts, not just this window, ranked by the
            // coach's weakness score, and the top three are kept.
            List<TopicPerformance> topicsToFocusOn = StudyCoachContextBuilder.buildContext().weakTopics
                .Take(3)
                .Select(w => w.topic)
                .ToList();

            ReadinessResult currentReadiness = ReadinessCalculator.calculateForActiveUser();
            // Readiness as of periodStart counts only attempts up to then; both values are
            // rounded-up displayed scores, so either can be coverage rather than accuracy.
            ReadinessResult previousReadiness = ReadinessCalculator.calculateAsOf(periodStart);

            return new MireLio.Model.ProgressReport
            {
                periodStart = periodStart,
                periodEnd = periodEnd,
                periodDays = periodDays,
                current = current,
                previous = previous,
                strongestCourseCode = strongestCourseCode,
                strongestCourseAccuracy = strongestCourseAccuracy,
                weakestCourseCode = weakestCourseCode,
                weakestCourseAccuracy = weakestCourseAccuracy,
                mostImprovedCourseCode = mostImprovedCourseCode,
                mostImprovedCourseMovement = mostImprovedCourseMovement,
                topicsToFocusOn = topicsToFocusOn,
                currentReadinessScore = currentReadiness.displayedScore,
                previousReadinessScore = previousReadiness.displayedScore
            };
        }
    }
}
