/*
 * Turns a detected study-coach intent into a reply string. Most replies are built from a
 * StudyCoachContext snapshot of weak topics, subject performance, bookmark count and overall
 * totals. The readiness and mistake-review replies instead query ReadinessCalculator and
 * MistakeReviewItemRepository directly for the active user. Intents that need a subject or topic
 * name fall back to the help text when none was detected, and any other unmatched intent gets a
 * generic prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalveRix.Util.DB;
using MireLio.Util.Performance;
using MireLio.Util.Readiness;
using MireLio.Util.Streak;

namespace MireLio.Util.StudyCoach
{
    public static class StudyCoachTemplateService
    {
        /// <summary>
        /// Every case returns a non-null string. The default branch covers Unknown and any intent
        /// value without its own case.
        /// </summary>
        public static string respond(StudyCoachDetectedIntent intent, Model.StudyCoachContext context)
        {
            switch (intent.type)
            {
                case StudyCoachIntent.Greeting:
                    return "Hi! I'm your Study Coach. Ask me things like \"what should I study today\", \"what are my weak topics\", or \"how am I doing\".";

                case StudyCoachIntent.Help:
                    return respondHelp();

                case StudyCoachIntent.WhatToStudyToday:
                    return respondWhatToStudyToday(context);

                case StudyCoachIntent.WeakTopics:
                    return respondWeakTopics(context);

                case StudyCoachIntent.Bookmarks:
                    // A zero or a negative count both read as no bookmarks.
                    if (context.bookmarkCount <= 0)
                    {
                        return "You don't have any bookmarked questions yet.";
                    }
                    return $"You have {context.bookmarkCount} bookmarked question(s). Check My Bookmarks from the menu.";

                case StudyCoachIntent.PerformanceSummary:
                    return respondPerformanceSummary(context);

                case StudyCoachIntent.Readiness:
                    // Readiness is computed on demand rather than taken from the context, so the
                    // reply reflects readiness at the moment of asking.
                    Model.ReadinessResult readiness = ReadinessCalculator.calculateForActiveUser();
                    // No subjects in the result means there is nothing to score, so the user is
                    // asked to practise first instead of being shown a percentage.
                    if (readiness.subjects.Count < 1)
                    {
                        return "You do not have enough installed content and practice history for a readiness estimate yet. Start a short practice session first.";
                    }
                    // N0 rounds to a whole number with group separators, so 67.6 shows as 68%.
                    return $"Your current readiness estimate is {readiness.displayedScore:N0}%. " +
                           "This is based on your offline accuracy and question coverage, not a guaranteed exam prediction. Use Check Readiness below for the subject-by-subject breakdown.";

                case StudyCoachIntent.MistakeReview:
                    return respondMistakeReview();

                case StudyCoachIntent.StudyPlan:
                    return "Open Continue Plan below for today's personalized tasks. Your plan prioritizes due reviews, weak topics and a short timed drill on scheduled study days.";

                case StudyCoachIntent.ExplainQuestion:
                    return "Open the question from Mistake Review, Saved Results or Bookmarks and use its saved explanation. If no explanation is installed, revise that topic and practise similar questions.";

                case StudyCoachIntent.SubjectRevision:
                    // An intent without a subject name gets the help text instead of a revision
                    // reply.
                    if (intent.subjectName != null)
                    {
                        return respondSubjectRevision(context, intent.subjectName);
                    }
                    return respondHelp();

                case StudyCoachIntent.TopicPractice:
                    if (intent.topicName != null)
                    {
                        return respondTopicPractice(context, intent.topicName);
                    }
                    return respondHelp();

                default:
                    return "I'm not sure I understood that. Try asking what you should study today, what your weak topics are, or how you're doing.";
            }
        }

        private static string respondHelp()
        {
            return "You can ask me:\n" +
                   "- What should I study today?\n" +
                   "- What are my weak topics?\n" +
                   "- How am I doing?\n" +
                   "- Am I ready for my exam?\n" +
                   "- Do I have questions due for review?\n" +
                   "- How many bookmarks do I have?";
        }

        /// <summary>
        /// Finds the subject-level content entry (one without a topic id) whose name equals
        /// subjectName, ignoring case. Its course id then selects that course's performance row and
        /// up to three of its weak topics, kept in the order context.weakTopics already holds them.
        /// If no entry matches, or its course id is null, both lookups are skipped and the reply
        /// advises a mixed practice session without an accuracy figure.
        /// </summary>
        private static string respondSubjectRevision(Model.StudyCoachContext context, string subjectName)
        {
            Model.StudyCoachLocalContent subject = context.localContents.FirstOrDefault(c => !c.topicId.HasValue && string.Equals(c.subjectName, subjectName, StringComparison.OrdinalIgnoreCase));
            // The is-int pattern matches only a non-null course id and binds its value.
            Model.CoursePerformance performance = subject?.courseId is int courseId
                ? context.subjectPerformance.FirstOrDefault(c => c.courseId == courseId)
                : null;
            List<Model.WeakTopicInfo> subjectWeakTopics = subject?.courseId is int matchedCourseId
                ? context.weakTopics.Where(w => w.courseId == matchedCourseId).Take(3).ToList()
                : new List<Model.WeakTopicInfo>();

            string topicAdvice = subjectWeakTopics.Count == 0
                ? $"Start with a short mixed practice session so I can identify your weak topics in {subjectName}."
                : $"Focus on {string.Join(", ", subjectWeakTopics.Select(w => w.topic.topicTitle))} first.";
            // Left empty when the course has no performance row, so the sentence ends after the
            // advice.
            string performanceText = performance == null ? "" : $" Your recent {subjectName} accuracy is {performance.accuracyPercent:N0}%.";
            return $"For {subjectName} revision, {topicAdvice}{performanceText}";
        }

        private static string respondTopicPractice(Model.StudyCoachContext context, string topicName)
        {
            // Matches by exact title, ignoring case. A topic the detector found that is not among
            // the weak topics gets the generic reply below.
            Model.WeakTopicInfo weakTopic = context.weakTopics.FirstOrDefault(w => string.Equals(w.topic.topicTitle, topicName, StringComparison.OrdinalIgnoreCase));
            if (weakTopic != null)
            {
                return $"{topicName} is currently one of your review areas.\n\n" +
                       $"You attempted {weakTopic.topic.numOfAttempts} questions and your accuracy is {weakTopic.topic.accuracyPercent:N0}%. " +
                       "Revise the topic briefly, then answer 15 focused questions.";
            }

            return $"I found {topicName} in your local content.\n\nOpen the topic practice area and answer a few questions. After that, I can use your result to give better guidance.";
        }

        /// <summary>
        /// The first weak topic in the context list is the one recommended, so the reply depends on
        /// the order in which the context supplies them.
        /// </summary>
        private static string respondWhatToStudyToday(Model.StudyCoachContext context)
        {
            if (context.weakTopics.Count > 0)
            {
                Model.WeakTopicInfo weakest = context.weakTopics[0];
                return $"I'd focus on \"{weakest.topic.topicTitle}\" in {weakest.courseCode} - " +
                       $"you're at {weakest.topic.accuracyPercent:N0}% accuracy there. " +
                       "Open Study Plan from the menu for your full daily task list.";
            }

            return "You don't have a clear weak spot yet - open Study Plan from the menu for a daily task list, or just keep practicing!";
        }

        private static string respondWeakTopics(Model.StudyCoachContext context)
        {
            if (context.weakTopics.Count < 1)
            {
                return "You don't have any weak topics yet (or haven't practiced enough for me to tell) - keep it up!";
            }

            // At most three lines are shown, each in the form "- Algebra (MTH101): 42% accuracy
            // over 12 questions".
            IEnumerable<string> lines = context.weakTopics.Take(3).Select(w =>
                $"- {w.topic.topicTitle} ({w.courseCode}): {w.topic.accuracyPercent:N0}% accuracy over {w.topic.numOfAttempts} questions");

            return "Here are your weakest topics:\n" + string.Join("\n", lines);
        }

        private static string respondPerformanceSummary(Model.StudyCoachContext context)
        {
            // With zero attempts the overall accuracy has nothing behind it, so the summary is
            // replaced by encouragement.
            if (context.overallAttempts < 1)
            {
                return "You haven't attempted any questions yet - start practicing and I'll be able to tell you how you're doing!";
            }

            // OrderByDescending is stable, so among subjects tied on accuracy the earliest in the
            // list is named. An empty list yields null, and the strongest-subject sentence is then
            // omitted.
            Model.CoursePerformance strongest = context.subjectPerformance.OrderByDescending(c => c.accuracyPercent).FirstOrDefault();

            string summary = $"Overall you're at {context.overallAccuracyPercent:N0}% accuracy across {context.overallAttempts} questions.";
            if (strongest != null)
            {
                summary += $" Your strongest subject is {strongest.courseTitle} at {strongest.accuracyPercent:N0}%.";
            }

            return summary;
        }

        private static string respondMistakeReview()
        {
            // The due count is read from the repository for the active user, not from the context.
            int dueCount = MistakeReviewItemRepository.dueCountForActiveUser();
            if (dueCount <= 0)
            {
                return "You don't have any questions due for review right now - nice work staying on top of it!";
            }

            return $"You have {dueCount} question(s) due for review. Open Mistake Review from the menu to go through them.";
        }
    }
}
