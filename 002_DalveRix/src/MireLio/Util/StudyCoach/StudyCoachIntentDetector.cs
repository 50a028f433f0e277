/*
 * Maps a free-text chat message to one study-coach intent, plus an optional matched subject name
 * and topic name. The message and every candidate name go through the same normalize step, so
 * matching ignores case and punctuation. Subject and topic are looked up first. Then a fixed
 * sequence of keyword checks returns on the first hit, so an earlier check wins when a message
 * fits several. Subjects can also match through a small alias table at whole-word level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MireLio.Util.StudyCoach
{
    public static class StudyCoachIntentDetector
    {
        /// <summary>
        /// Null name lists are treated as empty, so no subject or topic can match. A null or
        /// punctuation-only message normalizes to an empty string and returns Unknown before any
        /// lookup.
        /// </summary>
        public static StudyCoachDetectedIntent detect(string message, IEnumerable<string> subjectNames = null, IEnumerable<string> topicNames = null)
        {
            List<string> subjects = (subjectNames ?? Enumerable.Empty<string>()).ToList();
            List<string> topics = (topicNames ?? Enumerable.Empty<string>()).ToList();

            string normalizedText = normalize(message ?? "");
            if (normalizedText.Length == 0)
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.Unknown };
            }

            // Both lookups run before the intent checks. Each returns the caller's own spelling of
            // the first listed name that matches, or null.
            string subject = findName(normalizedText, subjects);
            string topic = findName(normalizedText, topics);

            if (containsAnyWord(normalizedText, "hello", "hi", "hey", "good morning", "good afternoon", "good evening"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.Greeting };
            }

            if (containsAny(normalizedText, "what should i study today", "what should i read today", "recommend topic", "what next", "study suggestion", "what should i focus on"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.WhatToStudyToday, subjectName = subject, topicName = topic };
            }

            if (containsAny(normalizedText, "weak topics", "where am i weak", "topics i failed", "poor topics", "weakest subject", "bad at", "struggling", "worst topic", "weakness"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.WeakTopics, subjectName = subject, topicName = topic };
            }

            if (containsAny(normalizedText, "failed questions", "questions i missed", "wrong answers", "review mistakes", "got wrong", "retry wrong", "missed question", "mistake"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.MistakeReview, subjectName = subject, topicName = topic };
            }

            // This check runs after mistake review, so "explain my mistake" lands in
            // MistakeReview. "help me understand" is caught here, before the general help check
            // below.
            if (containsAny(normalizedText, "explain this question", "why is the answer", "why is option", "explain answer", "help me understand"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.ExplainQuestion, subjectName = subject, topicName = topic };
            }

            if (containsAny(normalizedText, "bookmark", "saved question"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.Bookmarks, subjectName = subject, topicName = topic };
            }

            if (containsAny(normalizedText, "create study plan", "plan my reading", "timetable", "revision plan", "study schedule", "study plan"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.StudyPlan, subjectName = subject, topicName = topic };
            }

            if (containsAny(normalizedText, "am i ready", "readiness", "ready for exam", "score prediction", "can i pass", "prepared am i", "am i prepared", "exam ready"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.Readiness, subjectName = subject, topicName = topic };
            }

            // Practice-type wording counts as TopicPractice only when a topic name was found.
            // Otherwise the same words fall through to the subject and help checks.
            if (topic != null && containsAny(normalizedText, "practice", "questions on", "revise", "show me"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.TopicPractice, subjectName = subject, topicName = topic };
            }

            // With a subject matched, "help" is read as a revision request, so "help with maths"
            // gives SubjectRevision rather than Help.
            if (subject != null && containsAny(normalizedText, "revise", "teach", "show", "help", "practice"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.SubjectRevision, subjectName = subject, topicName = topic };
            }

            if (containsAny(normalizedText, "help", "what can you do", "commands"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.Help };
            }

            // These are substring tests, and "score prediction" has already been claimed by the
            // Readiness check above.
            if (containsAny(normalizedText, "how am i doing", "performance", "score", "progress", "accuracy"))
            {
                return new StudyCoachDetectedIntent { type = StudyCoachIntent.PerformanceSummary, subjectName = subject, topicName = topic };
            }

            // Unknown still carries any subject and topic that were found.
            return new StudyCoachDetectedIntent { type = StudyCoachIntent.Unknown, subjectName = subject, topicName = topic };
        }

        /// <summary>
        /// Keys are normalized full subject names. Values are short forms that are matched only as
        /// whole words of the message. "crs" sits under two subjects, so it resolves to whichever
        /// of them comes first in the names passed to findName.
        /// </summary>
        private static readonly Dictionary<string, string[]> subjectAliases = new Dictionary<string, string[]>
        {
            { "mathematics", new[] { "math", "maths" } },
            { "english language", new[] { "english" } },
            { "christian religious studies", new[] { "crs", "christian religion" } },
            { "christian religious knowledge", new[] { "crk", "crs" } },
            { "islamic religious studies", new[] { "irs", "islamic religion" } },
            { "literature in english", new[] { "literature" } },
        };

        /// <summary>
        /// This is a plain substring test, so "help" matches "helpful" and "show" matches "shows".
        /// </summary>
        private static bool containsAny(string text, params string[] keywords)
        {
            return keywords.Any(text.Contains);
        }

        private static bool containsAnyWord(string text, params string[] keywords)
        {
            // Padding with spaces lets a keyword at the very start or end still be bounded by
            // spaces. It relies on normalize having collapsed whitespace to single spaces.
            string padded = " " + text + " ";
            return keywords.Any(keyword => padded.Contains(" " + keyword + " "));
        }

        /// <summary>
        /// Names are tried in list order, and the first match wins.
        /// </summary>
        private static string findName(string normalizedText, List<string> names)
        {
            foreach (string name in names)
            {
                string normalizedName = normalize(name);
                // Names that normalize to one character or fewer are skipped here, so a single
                // letter cannot match inside every word.
                if (normalizedName.Length > 1 && normalizedText.Contains(normalizedName))
                {
                    return name;
                }

                // The alias lookup keys on the normalized full name. For example, "Mathematics"
                // becomes "mathematics", whose aliases "math" and "maths" are compared against the
                // message words, so "revise maths" returns "Mathematics".
                if (subjectAliases.TryGetValue(normalizedName, out string[] aliases))
                {
                    if (containsAnyWord(normalizedText, aliases))
                    {
                        return name;
                    }
                }
            }
            return null;
        }

        private static string normalize(string text)
        {
            // Lowercases the text and turns every character other than a-z, digits and whitespace
            // into a space. It then collapses runs of whitespace and trims, so "What's next?"
            // becomes "what s next".
            string noPunctuation = Regex.Replace((text ?? "").ToLowerInvariant(), @"[^a-z0-9\s]", " ");
            return Regex.Replace(noPunctuation, @"\s+", " ").Trim();
        }
    }
}
