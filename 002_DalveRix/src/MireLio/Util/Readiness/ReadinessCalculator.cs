/*
 * Turns the active learner's attempt totals into a single readiness score. The two public entry
 * points differ only in which attempt aggregate they fetch. Both hand it to calculateUsing, which
 * pairs each course in the loaded content with its attempts and question count to form one
 * SubjectReadiness per course. build then averages those per-subject figures and decides whether
 * the shown score is average accuracy or coverage, with a warning in the coverage case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util.Users;

namespace MireLio.Util.Readiness
{
    /// <summary>
    /// Exam readiness = how well the user has done on what they've tried, once enough of the course
    /// has been covered.
    ///
    /// A student with 6 attempts out of 4000 questions and 100% right would otherwise show "100% ready",
    /// which is noise, not signal. Confidence is anchored on bank coverage instead: below
    /// COVERAGE_ACCEPTABLE_THRESHOLD we don't trust accuracy alone to speak, so the score falls back
    /// to coverage and the UI flags it.
    /// </summary>
    public static class ReadinessCalculator
    {
        /// <summary>"acceptable coverage" cut-off - a constant in one place.</summary>
        public const double COVERAGE_ACCEPTABLE_THRESHOLD = 70.0;

        /// <summary>
        /// Computes readiness for the currently active user. Attempt data comes from
        /// QuestionAttemptRepository.
        /// </summary>
        public static ReadinessResult calculateForActiveUser()
        {
            return calculateUsing(QuestionAttemptRepository.aggregateByCourse(ActiveUserService.getInstance().activeLocalUserId));
        }

        /// <summary>Same as calculateForActiveUser, but only counts attempts made up to asOfUtc.</summary>
        public static ReadinessResult calculateAsOf(DateTime asOfUtc)
        {
            return calculateUsing(QuestionAttemptRepository.aggregateByCourseUpTo(ActiveUserService.getInstance().activeLocalUserId, asOfUtc));
        }

        private static ReadinessResult calculateUsing(List<CoursePerformance> courseAttempts)
        {
            FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());

            List<Course> courses = fileReader.getCourses();
            // ToDictionary throws if the aggregate holds two rows with the same courseId, so the
            // repository must return one row per course.
            Dictionary<int, CoursePerformance> attemptsByCourse = courseAttempts.ToDictionary(c => c.courseId);

            List<SubjectReadiness> subjects = new List<SubjectReadiness>();

            foreach (Course course in courses)
            {
                int totalQuestions = sumQuestionsForCourse(fileReader, course.id);
                // Courses whose year files list no questions are left out, so they neither lower
                // the averages nor divide the coverage by zero.
                if (totalQuestions < 1) continue;

                attemptsByCourse.TryGetValue(course.id, out CoursePerformance attemptInfo);

                int attempts = attemptInfo?.numOfAttempts ?? 0;
                int correct = attemptInfo?.numOfCorrectAttempts ?? 0;

                // Accuracy on the questions tried, e.g. 12 correct of 16 attempts gives 75.0; a
                // course never attempted gives 0.
                double readinessPercent = attempts == 0 ? 0.0 : correct * 100.0 / attempts;
                // Coverage counts attempts, not distinct questions, so repeated questions count
                // again; the cap stops it passing 100, e.g. 50 attempts on 200 questions gives
                // 25.0 and 300 attempts gives 100.
                double coveragePercent = Math.Min(100.0, attempts * 100.0 / totalQuestions);

                subjects.Add(new SubjectReadiness
                {
                    courseId = course.id,
                    courseCode = course.course_code,
                    courseTitle = course.course_title,
                    numOfAttempts = attempts,
                    numOfQuestions = totalQuestions,
                    readinessPercent = readinessPercent,
                    coveragePercent = coveragePercent
                });
            }

            return build(subjects);
        }

        /// <summary>Pure shaping step, split out so it can be tested without touching the filesystem.</summary>
        public static ReadinessResult build(List<SubjectReadiness> subjects)
        {
            // Both overall figures are plain means across subjects, so a small course weighs as
            // much as a large one; with no subjects both are 0, which falls below the cut-off and
            // produces the warning.
            double overallReadiness = subjects.Count > 0 ? subjects.Average(s => s.readinessPercent) : 0.0;
            double overallCoverage = subjects.Count > 0 ? subjects.Average(s => s.coveragePercent) : 0.0;

            // Once the overall coverage passes the acceptable-coverage cut-off, the score is the average
            // accuracy across the subjects; below it, the score is the coverage itself.
            bool coverageAcceptable = overallCoverage >= COVERAGE_ACCEPTABLE_THRESHOLD;
            // Example: coverage 65.0 and readiness 90.0 show 65; coverage 72.4 and readiness 80.2
            // show 80.2, which Math.Ceiling turns into 81.
            double displayedScore = coverageAcceptable ? overallReadiness : overallCoverage;

            return new ReadinessResult
            {
                subjects = subjects,
                overallReadinessPercent = overallReadiness,
                overallCoveragePercent = overallCoverage,
                displayedScore = Math.Ceiling(displayedScore),
                isCoverageAcceptable = coverageAcceptable,
                warningMessage = coverageAcceptable ? null :
                    string.Format("You've only covered {0:N0}% of the question bank across your subjects - ", overallCoverage)
                    + "practice more before we can give you a reliable readiness score. Showing your coverage instead."
            };
        }

        private static int sumQuestionsForCourse(FileReader fileReader, int courseId)
        {
            // A course's question total is the sum of questions_count over its year entries in the
            // content files.
            return fileReader.readCourseYearsFile(courseId.ToString()).Sum(s => s.questions_count);
        }
    }
}
