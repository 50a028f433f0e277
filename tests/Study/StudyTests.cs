/*
 * Exercises the study features: topic and course performance figures, readiness, period progress,
 * the study coach's intent detection and replies, post-exam review, and settings saved as JSON.
 * Helpers build topics and questions in one line each, and the tests share no state.
 */
using System;
using System.Collections.Generic;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util.Readiness;
using MireLio.Util.SmartReview;
using MireLio.Util.StudyCoach;
using Newtonsoft.Json;
using Xunit;

namespace DalveRix.Tests.Study
{
    public class StudyTests
    {
        /// <summary>
        /// The last attempt lies the given number of days before now.
        /// </summary>
        static TopicPerformance topic(int id, string title, int attempts, int correct, int available, int daysAgo) =>
            new TopicPerformance { topicId = id, topicTitle = title, numOfAttempts = attempts, numOfCorrectAttempts = correct, availableQuestions = available, lastAttemptAt = DateTime.Now.AddDays(-daysAgo) };

        /// <summary>
        /// The correct answer is always "A"; a null choice leaves selectedOption unset, which the
        /// review counts as unattempted.
        /// </summary>
        static Question question(int topicId, string chosen, int ms)
        {
            var q = new Question { topicId = topicId, answer = "A", timeSpent = ms };
            if (chosen != null) q.selectedOption = chosen;
            return q;
        }

        [Fact]
        public void performanceFiguresWeighAccuracyByCoverageAndRecency()
        {
            // Algebra has 9 of 12 correct, which is 75 percent, yet with 12 of 40 questions
            // covered and 10 days idle its mastery is 43.875.
            var algebra = topic(4, "Algebra", 12, 9, 40, 10);
            Assert.Equal(43.875, algebra.masteryPercent, 6);
            Assert.Equal("Needs focus", algebra.masteryLabel);
            Assert.Equal(35.0, new CoursePerformance { numOfAttempts = 20, numOfCorrectAttempts = 7 }.accuracyPercent);
            // Two all-correct attempts are still too few, while 10 of 10, fully covered and tried
            // today, gives 100.
            Assert.Equal("Not enough practice", topic(5, "Sets", 2, 2, 2, 0).masteryLabel);
            Assert.Equal(100.0, topic(6, "Logs", 10, 10, 10, 0).masteryPercent);
        }

        [Fact]
        public void readinessShowsCoverageUntilEnoughOfTheBankIsCovered()
        {
            var covered = ReadinessCalculator.build(new List<SubjectReadiness> {
                new SubjectReadiness { readinessPercent = 80.2, coveragePercent = 80 },
                new SubjectReadiness { readinessPercent = 60, coveragePercent = 70 } });
            // Coverages of 80 and 70 count as acceptable, so there is no warning.
            Assert.True(covered.isCoverageAcceptable);
            Assert.Equal(71, covered.displayedScore);
            Assert.Null(covered.warningMessage);

            // At 64.2 percent coverage the display shows 65, the coverage rounded up, not the 90
            // readiness, and a warning is added.
            var thin = ReadinessCalculator.build(new List<SubjectReadiness> { new SubjectReadiness { readinessPercent = 90, coveragePercent = 64.2 } });
            Assert.Equal(65, thin.displayedScore);
            Assert.NotNull(thin.warningMessage);
            Assert.Equal(0, ReadinessCalculator.build(new List<SubjectReadiness>()).displayedScore);
        }

        [Fact]
        public void progressReportMovesByPercentagePoints()
        {
            var report = new ProgressReport {
                current = new PeriodStats { totalAttempted = 24, totalCorrect = 18 },
                previous = new PeriodStats(),
                currentReadinessScore = 55, previousReadinessScore = 40 };
            // An empty previous period counts as 0, so 18 of 24 correct moves the full 75 points.
            Assert.Equal(75, report.accuracyMovement);
            // Against 12 of 20, which is 60 percent, accuracy moves 15 points; readiness moves 55
            // minus 40.
            report.previous = new PeriodStats { totalAttempted = 20, totalCorrect = 12 };
            Assert.Equal(15, report.accuracyMovement);
            Assert.Equal(15, report.readinessMovement);
        }

        [Fact]
        public void coachPicksTheWeakestTopicAndTheNamedSubject()
        {
            // Algebra at 3 of 12 is the only weak topic, in Mathematics, the only subject with
            // performance data.
            var context = new StudyCoachContext {
                overallAttempts = 30, overallAccuracyPercent = 50,
                localContents = new List<StudyCoachLocalContent> {
                    new StudyCoachLocalContent { courseId = 1, subjectName = "Mathematics" },
                    new StudyCoachLocalContent { courseId = 1, subjectName = "Mathematics", topicId = 4, topicName = "Algebra" },
                    new StudyCoachLocalContent { courseId = 2, subjectName = "Physics" } },
                subjectPerformance = new List<CoursePerformance> { new CoursePerformance { courseId = 1, courseCode = "MTH", courseTitle = "Mathematics", numOfAttempts = 30, numOfCorrectAttempts = 15 } },
                weakTopics = new List<WeakTopicInfo> { new WeakTopicInfo { courseId = 1, courseCode = "MTH", topic = topic(4, "Algebra", 12, 3, 40, 1) } } };

            var today = StudyCoachIntentDetector.detect("What should I study today?", context.subjectNames, context.topicNames);
            Assert.Equal(StudyCoachIntent.WhatToStudyToday, today.type);
            // The daily suggestion quotes the weak topic together with its course code.
            Assert.Contains("\"Algebra\" in MTH", StudyCoachTemplateService.respond(today, context));

            // The informal "maths" resolves to the full subject name, and the reply starts with
            // that subject's weak topic.
            var revise = StudyCoachIntentDetector.detect("help me revise maths", context.subjectNames, context.topicNames);
            Assert.Equal(StudyCoachIntent.SubjectRevision, revise.type);
            Assert.Equal("Mathematics", revise.subjectName);
            Assert.Contains("Focus on Algebra first", StudyCoachTemplateService.respond(revise, context));
            Assert.Equal("Christian Religious Studies", StudyCoachIntentDetector.detect("help me revise christian religion", new[] { "Christian Religious Studies" }, null).subjectName);
        }

        /// <summary>
        /// The expected intents record the precedence: "hi there, what next?" is a greeting,
        /// "practice algebra now" names the known topic, and "show me questions" matches nothing.
        /// </summary>
        [Theory]
        [InlineData("hi there, what next?", StudyCoachIntent.Greeting)]
        [InlineData("explain my mistake", StudyCoachIntent.MistakeReview)]
        [InlineData("help me understand this", StudyCoachIntent.ExplainQuestion)]
        [InlineData("practice algebra now", StudyCoachIntent.TopicPractice)]
        [InlineData("show me questions", StudyCoachIntent.Unknown)]
        [InlineData("score prediction", StudyCoachIntent.Readiness)]
        public void coachChecksIntentsInItsOrder(string message, StudyCoachIntent expected)
        {
            Assert.Equal(expected, StudyCoachIntentDetector.detect(message, new[] { "Physics" }, new[] { "Algebra" }).type);
        }

        [Fact]
        public void smartReviewRanksTopicsByLostMarksAndFlagsSlowAnswers()
        {
            // Both topics have id 1, so only the first title, Algebra, is used; topic 2 has no
            // entry and shows as "Topic 2". Topic 1 gets a wrong and an unanswered question, and
            // topic 2 a wrong one and a correct one taking 50 seconds.
            var exam = new Exams {
                course = new Course { id = 7, course_code = "MTH" },
                topicsList = new List<Topic> { new Topic { id = 1, title = "Algebra" }, new Topic { id = 1, title = "Dup" } },
                questionsList = new List<Question> {
                    question(1, "B", 10_000), question(1, null, 0), question(2, "C", 20_000),
                    question(2, "A", 50_000), question(0, "A", 10_000) } };

            var summary = PostExamReviewAnalyzer.analyze(exam);
            Assert.Equal(5, summary.totalQuestions);
            Assert.Equal(2, summary.wrongQuestions.Count);
            Assert.Single(summary.unattemptedQuestions);
            // Of the three correct answers, only the 50,000 ms one counts as slow.
            Assert.Equal(50_000, Assert.Single(summary.slowButCorrectQuestions).timeSpent);
            // Algebra lost two marks and Topic 2 one, hence the order; the correct topic 0
            // question is absent.
            Assert.Equal(new[] { "Algebra", "Topic 2" }, summary.topicsWhereMarksWereLost.ConvertAll(t => t.topicTitle));
        }

        [Fact]
        public void savedPlanAndReminderChoicesLoadBackAsSaved()
        {
            // The initializer adds course 3 to the list the object already holds.
            var plan = new StudyPlanSettings { selectedCourseIds = { 3 }, studyDays = new List<int> { 0, 6 } };
            var loaded = JsonConvert.DeserializeObject<StudyPlanSettings>(JsonConvert.SerializeObject(plan));
            Assert.Equal(new[] { 0, 6 }, loaded.studyDays);
            Assert.True(loaded.isConfigured);

            var reminders = new PracticeReminderSettings { enabled = true };
            // Day 1 is emptied and day 6 set to 7:30; once reloaded, day 1 stays empty and the
            // untouched day 2 keeps its 18:00 default.
            reminders.weekdayReminders[1].Clear();
            reminders.weekdayReminders[6] = new List<TimeSpan> { new TimeSpan(7, 30, 0) };
            var back = JsonConvert.DeserializeObject<PracticeReminderSettings>(JsonConvert.SerializeObject(reminders));
            Assert.Empty(back.weekdayReminders[1]);
            Assert.Equal(new TimeSpan(18, 0, 0), Assert.Single(back.weekdayReminders[2]));
            Assert.Equal(new TimeSpan(7, 30, 0), Assert.Single(back.weekdayReminders[6]));
        }
    }
}
