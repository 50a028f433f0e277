/*
 * Assembles a per-call snapshot for the study coach from cached course and topic analysis,
 * bookmarks, exam results and the content files. Overall accuracy is summed from the course list.
 * Weak topics come from running topic analysis once per course in that list and ranking matches
 * from all courses together. buildLocalContents separately scans the content files for subject and
 * topic names and swallows read failures. StudyCoachDetectedIntent only carries an intent type
 * with the subject and topic names recognised for it.
 */
using System.Collections.Generic;
using System.Linq;
using DalveRix.Model.Exam;
using DalveRix.Util.DB;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util.Performance;
using MireLio.Util.Users;

namespace MireLio.Util.StudyCoach
{
    /// <summary>
    /// Gathers what the study coach knows about the learner - performance, weak areas, bookmarks,
    /// exam history and the loaded content's subjects and topics.
    /// </summary>
    public static class StudyCoachContextBuilder
    {
        /// <summary>
        /// A topic counts as weak only with at least this many attempts and mastery under the
        /// threshold below, so one or two lucky or unlucky answers do not flag it.
        /// </summary>
        private const int MIN_ATTEMPTS_FOR_WEAK_TOPIC = 3;
        private const double WEAK_TOPIC_ACCURACY_THRESHOLD = 60.0;

        /// <summary>
        /// Returns a snapshot of the active learner's performance. Built on demand each call rather
        /// than cached.
        /// </summary>
        public static StudyCoachContext buildContext()
        {
            List<CoursePerformance> subjects = AnalyzeCoursesPerformance.run();

            int overallAttempts = subjects.Sum(c => c.numOfAttempts);
            int overallCorrect = subjects.Sum(c => c.numOfCorrectAttempts);
            // Zero attempts gives 0 rather than a division by zero; e.g. 45 correct of 60 gives
            // 75.0.
            double overallAccuracy = overallAttempts == 0 ? 0.0 : (overallCorrect * 100.0) / overallAttempts;

            // weaknessScore weights the shortfall from 100 by attempt count, e.g. 10 attempts at
            // 40% scores 600 and 4 attempts at 20% scores 320, so the more-practised topic ranks
            // first; topics with equal scores keep their original order because OrderByDescending
            // is stable.
            List<WeakTopicInfo> weakTopics = subjects
                .SelectMany(course => AnalyzeTopicsPerformance.run(course.courseId)
                    .Where(t => t.numOfAttempts >= MIN_ATTEMPTS_FOR_WEAK_TOPIC && t.masteryPercent < WEAK_TOPIC_ACCURACY_THRESHOLD)
                    .Select(t => new WeakTopicInfo
                    {
                        courseId = course.courseId,
                        courseCode = course.courseCode,
                        topic = t,
                        weaknessScore = t.numOfAttempts * (100 - t.masteryPercent)
                    }))
                .OrderByDescending(w => w.weaknessScore)
                .ToList();

            int bookmarkCount = BookmarkedQuestionRepository.allForActiveUser().Count;

            string lastPracticeDate = null;
            List<ExamResult> examResults = ExamResultRepository.allForActiveUser();
            if (examResults.Count > 0)
            {
                // The first element is used exactly as the repository returns it; no sorting
                // happens here, so lastPracticeDate depends on that list's order, and it stays
                // null when there are no results.
                lastPracticeDate = examResults[0].created_at;
            }

            return new StudyCoachContext
            {
                overallAccuracyPercent = overallAccuracy,
                overallAttempts = overallAttempts,
                subjectPerformance = subjects,
                weakTopics = weakTopics,
                bookmarkCount = bookmarkCount,
                lastPracticeDate = lastPracticeDate,
                localContents = buildLocalContents()
            };
        }

        /// <summary>
        /// Walks the loaded exam content's courses and each one's topics into a small lookup the study
        /// coach's matcher works from.
        /// </summary>
        private static List<StudyCoachLocalContent> buildLocalContents()
        {
            List<StudyCoachLocalContent> contents = new List<StudyCoachLocalContent>();

            try
            {
                FileReader fileReader = new FileReader(ExamSession.getModeFromActiveProduct());
                List<Course> courses = fileReader.getCourses() ?? new List<Course>();

                foreach (Course course in courses)
                {
                    // The course title is preferred and the code is the fallback; a course with
                    // neither is skipped, along with all its topics.
                    string subjectName = string.IsNullOrWhiteSpace(course.course_title) ? course.course_code : course.course_title;
                    if (string.IsNullOrWhiteSpace(subjectName)) continue;

                    contents.Add(new StudyCoachLocalContent { courseId = course.id, subjectName = subjectName });

                    List<Topic> topics;
                    try
                    {
                        topics = fileReader.readCourseTopicFile(course.id) ?? new List<Topic>();
                    }
                    catch
                    {
                        // A course with no readable topic file is still a subject the learner can name -
                        // it just has no topics to match under it.
                        topics = new List<Topic>();
                    }

                    // Each usable course yields one subject-only entry followed by one entry per
                    // titled topic, and each topic entry repeats the subject name so it can be
                    // matched on its own.
                    foreach (Topic topic in topics.Where(t => !string.IsNullOrWhiteSpace(t.title)))
                    {
                        contents.Add(new StudyCoachLocalContent
                        {
                            courseId = course.id,
                            subjectName = subjectName,
                            topicId = topic.id,
                            topicName = topic.title
                        });
                    }
                }
            }
            catch
            {
                // A scan failure just leaves the matcher with nothing local to match against.
            }

            // After a scan failure this holds whatever was gathered before the exception, which
            // may be a partial list.
            return contents;
        }
    }

    /// <summary>
    /// What the learner is asking about within a free-typed message - its type, plus whichever
    /// subject/topic phrases were recognised in what they typed.
    /// </summary>
    public class StudyCoachDetectedIntent
    {
        public StudyCoachIntent type { get; set; }
        public string subjectName { get; set; }
        public string topicName { get; set; }
    }
}
