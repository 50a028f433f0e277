/*
 * Kinds of request the study coach tells apart, from greetings and help to revision and topic
 * practice, plus Unknown.
 */
namespace MireLio.Util.StudyCoach
{
    public enum StudyCoachIntent
    {
        Greeting,
        Help,
        WhatToStudyToday,
        WeakTopics,
        Bookmarks,
        PerformanceSummary,
        Readiness,
        MistakeReview,
        StudyPlan,
        ExplainQuestion,
        SubjectRevision,
        TopicPractice,
        Unknown
    }
}
