/*
 * Builds mixed-session practice exams. It decides which sessions qualify and what question counts
 * to offer, picks sessions at random, and draws a balanced share of questions from each.
 * questionCounts and defaultCount feed the count choice. buildExam then runs pickRandomSessions,
 * reads each session through FileReader, passes the lists to takeBalancedQuestions, shuffles the
 * result and wraps it in an Exams object whose session is a synthetic "Random" entry with id 0.
 * All randomness comes from one Random per thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MireLio.Model;
using MireLio.Model.Exam;

namespace MireLio.Util
{
    // Mixed-session question picking for JAMB/WAEC Practice. Pure logic — no
    // disk or UI — so it can be unit tested directly.
    public static class RandomPracticeQuestionPicker
    {
        // Minimum questions contributed per included session - sessions with
        // fewer questions are left out.
        public const int MIN_PER_SESSION = 5;
        // Upper bound on sessions mixed into one exam.
        public const int MAX_SESSIONS = 10;
        /// <summary>
        /// Ceiling for availableQuestions, and therefore the largest count questionCounts can
        /// offer.
        /// </summary>
        public const int MAX_QUESTIONS = 60;
        // Steps in which the practice-count dropdown grows.
        public const int STEP = 5;
        // The picker's pre-selected count (when 40 is offered).
        public const int DEFAULT_QUESTION_COUNT = 40;
        /// <summary>
        /// Session name given to the synthetic CourseYear that buildExam creates.
        /// </summary>
        public const string RANDOM_SESSION_LABEL = "Random";

        // ThreadStatic so concurrent callers never share state; lazily seeded per thread.
        [ThreadStatic] private static Random random;

        /// <summary>
        /// Seeding from a new Guid's hash gives each thread's Random its own seed. The default
        /// time-based seed can repeat when instances are created close together.
        /// </summary>
        private static Random rng => random ?? (random = new Random(Guid.NewGuid().GetHashCode()));

        // Fisher-Yates shuffle into a new list.
        private static List<T> shuffled<T>(IEnumerable<T> items)
        {
            // ToList copies the input, so the caller's sequence is never reordered.
            var list = items.ToList();
            for (int i = list.Count - 1; i > 0; i--)
            {
                // j ranges over 0..i inclusive, so an item may stay in place; this keeps every
                // ordering equally likely.
                int j = rng.Next(i + 1);
                var temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
            return list;
        }

        /// <summary>
        /// A null input becomes empty. Null entries and sessions with fewer than MIN_PER_SESSION
        /// questions are dropped.
        /// </summary>
        public static List<CourseYear> eligibleSessions(IEnumerable<CourseYear> sessions)
            => (sessions ?? Enumerable.Empty<CourseYear>()).Where(s => s != null && s.questions_count >= MIN_PER_SESSION).ToList();

        // Sum of questions_count over the MAX_SESSIONS largest eligible sessions,
        // capped at MAX_QUESTIONS. 0 means mixed mode is not viable for this course.
        public static int availableQuestions(IEnumerable<CourseYear> sessions)
            => Math.Min(MAX_QUESTIONS, eligibleSessions(sessions)
                .OrderByDescending(s => s.questions_count)
                .Take(MAX_SESSIONS)
                .Sum(s => s.questions_count));

        /// <summary>
        /// For example, sessions of 30, 20, 8 and 3 questions: 3 is ineligible and the sum is 58,
        /// under the 60 cap. Rounding down to a multiple of 5 gives 55, so the offered counts are
        /// 5, 10, …, 55. Zero available gives an empty list.
        /// </summary>
        public static List<int> questionCounts(IEnumerable<CourseYear> sessions)
        {
            int max = availableQuestions(sessions) / MIN_PER_SESSION * MIN_PER_SESSION;
            var counts = new List<int>();
            for (int count = MIN_PER_SESSION; count <= max; count += MIN_PER_SESSION)
                counts.Add(count);
            return counts;
        }

        // 40 when present, otherwise the largest offered count; 0 when empty.
        public static int defaultCount(IList<int> counts)
        {
            if (counts == null || counts.Count == 0) return 0;
            // For example, counts up to 35 give 35, and counts up to 60 give 40.
            return counts.Contains(DEFAULT_QUESTION_COUNT) ? DEFAULT_QUESTION_COUNT : counts[counts.Count - 1];
        }

        // Random sessions meant to add up to at least requestedCount. It picks
        // requestedCount / MIN_PER_SESSION sessions (8 -> 1, 10 -> 2), at most
        // MAX_SESSIONS. While their total falls short, it swaps the smallest chosen
        // session for a larger unused one.
        public static List<CourseYear> pickRandomSessions(IEnumerable<CourseYear> sessions, int requestedCount)
        {
            var pool = shuffled(eligibleSessions(sessions));
            // For example, 23 requested gives 4 sessions, 60 gives 12 capped to 10, a negative
            // request gives 0, and only 3 eligible sessions caps the result at 3.
            int count = Math.Min(Math.Min(Math.Max(requestedCount / MIN_PER_SESSION, 0), MAX_SESSIONS), pool.Count);
            // An empty result comes from fewer than MIN_PER_SESSION requested or no eligible
            // sessions.
            if (count == 0) return new List<CourseYear>();

            var selected = pool.Take(count).ToList();
            var unused = pool.Skip(count).ToList();

            int total = selected.Sum(s => s.questions_count);
            // Each swap strictly raises the total, so the loop ends. It stops when the total is
            // reached, no unused sessions remain, or none is larger than the smallest chosen one.
            while (total < requestedCount && unused.Count > 0)
            {
                int smallestIndex = 0;
                for (int i = 1; i < selected.Count; i++)
                {
                    if (selected[i].questions_count < selected[smallestIndex].questions_count)
                        smallestIndex = i;
                }

                // Takes the first larger session in shuffled order, not the largest. For example,
                // chosen 6 and 7 (total 13) for 14 requested, with unused [5, 20], swaps 6 for 20
                // and reaches 27.
                int candidateIndex = unused.FindIndex(s => s.questions_count > selected[smallestIndex].questions_count);
                if (candidateIndex < 0)
                    break;

                // The total is updated by the size difference rather than re-summed.
                total += unused[candidateIndex].questions_count - selected[smallestIndex].questions_count;
                selected[smallestIndex] = unused[candidateIndex];
                unused.RemoveAt(candidateIndex);
            }
            return selected;
        }

        // Takes MIN_PER_SESSION questions from each chosen session's shuffled pool,
        // then tops up one question per session in turn until the request is met
        // or the pools run out. Each input list is shuffled into a copy; caller's
        // order untouched.
        public static List<Question> takeBalancedQuestions(IEnumerable<List<Question>> questionsBySession, int requestedCount)
        {
            // Below MIN_PER_SESSION, no session could receive its guaranteed share, so the result
            // is empty.
            if (requestedCount < MIN_PER_SESSION) return new List<Question>();

            // Each list is shuffled into a copy and lists shorter than MIN_PER_SESSION are
            // dropped. The order of the lists is shuffled too, so which ones are used is random
            // when more are supplied than needed.
            var pools = shuffled((questionsBySession ?? Enumerable.Empty<List<Question>>())
                .Where(q => q != null).Select(q => shuffled(q)).Where(q => q.Count >= MIN_PER_SESSION));
            // For example, 23 requested with 6 usable pools gives 4 pools.
            int steps = Math.Min(Math.Min(requestedCount / MIN_PER_SESSION, MAX_SESSIONS), pools.Count);
            var chosen = pools.Take(steps).ToList();

            var result = new List<Question>();
            int remaining = requestedCount;

            foreach (var pool in chosen)
            {
                // Since requestedCount is at least steps × MIN_PER_SESSION, remaining never goes
                // negative. For example, 23 requested with 4 pools takes 20 here and leaves 3.
                result.AddRange(pool.Take(MIN_PER_SESSION));
                pool.RemoveRange(0, MIN_PER_SESSION);
                remaining -= MIN_PER_SESSION;
            }

            // Round-robin top-up that takes one question from the end of each non-empty pool per
            // pass. In the example, the first three pools give one each. With no pools or all
            // pools empty, nothing progresses and the loop stops short of the request.
            while (remaining > 0)
            {
                bool progressed = false;
                foreach (var pool in chosen)
                {
                    if (remaining == 0) break;
                    if (pool.Count > 0)
                    {
                        result.Add(pool[pool.Count - 1]);
                        pool.RemoveAt(pool.Count - 1);
                        remaining -= 1;
                        progressed = true;
                    }
                }
                if (!progressed) break;
            }

            return result;
        }

        // The full mix: randomly chosen sessions, MIN_PER_SESSION guaranteed from each, topped up
        // to requestedCount. Returns null if no contributing session yields a question.
        public static Exams buildExam(FileReader fileReader, Course course, List<CourseYear> sessions, int requestedCount)
        {
            // Sessions are chosen by their recorded questions_count, and the files read below may
            // hold a different number.
            List<CourseYear> contributing = pickRandomSessions(sessions, requestedCount);
            if (contributing.Count == 0) return null;

            List<List<Question>> questionsBySession = new List<List<Question>>();
            foreach (CourseYear session in contributing)
            {
                // A null read becomes an empty list, which takeBalancedQuestions then drops as too
                // small.
                List<Question> questions = fileReader.readQuestionsFile(course.id, session.id) ?? new List<Question>();
                foreach (Question question in questions)
                {
                    // Only untagged questions get the session id, so existing tags are kept. The
                    // tag is what the sourceSessions lookup below relies on.
                    if (question.course_session_id <= 0)
                        question.course_session_id = session.id;
                }
                questionsBySession.Add(questions);
            }

            List<Question> picked = takeBalancedQuestions(questionsBySession, requestedCount);

            // Final shuffle so the exam doesn't lead with one session's questions.
            picked = shuffled(picked);

            if (picked.Count == 0) return null;

            // sourceSessions keeps only the contributing sessions that actually supplied a picked
            // question.
            var contributingIds = new HashSet<int>(picked.Select(q => q.course_session_id));
            var sourceSessions = contributing.Where(s => contributingIds.Contains(s.id)).ToDictionary(s => s.id);

            // The synthetic session has id 0. Its count and both totals equal picked.Count, which
            // can be below requestedCount when pools run short.
            return new Exams()
            {
                course = course,
                courseYear = new CourseYear() { id = 0, course_id = course.id, session = RANDOM_SESSION_LABEL, questions_count = picked.Count, course = course },
                sourceSessions = sourceSessions,
                questionsList = picked,
                totalNumOfQuestions = picked.Count,
                selectedNumOfQuestion = picked.Count
            };
        }
    }
}
