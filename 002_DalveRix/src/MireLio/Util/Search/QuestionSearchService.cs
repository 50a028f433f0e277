/*
 * Searches one exam content's question and topic files for a text query and returns display-ready
 * results. The constructor binds a FileReader to the content name and maps that name to a numeric
 * id stamped on every result. search normalises the query, picks one course or all of them, and
 * hands each course to searchQuestions or searchTopics. Both helpers append to one shared result
 * list and stop at the limit. Each searched text is cleaned first, and the match position found in
 * it drives both snippet and snippetMatchIndex.
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Model.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MireLio.Util.Search
{
    /// <summary>
    /// Searches the local question catalog (questions and study-material topics) of the given exam
    /// content and returns small typed results with a snippet around each match.
    /// </summary>
    public class QuestionSearchService
    {
        private readonly FileReader fileReader;
        private readonly int examContentId;

        public QuestionSearchService(string activeContent)
        {
            fileReader = new FileReader(activeContent);
            examContentId = getExamContentId(activeContent);
        }

        public List<Course> listCourses()
        {
            return fileReader.getCourses() ?? new List<Course>();
        }

        public List<QuestionSearchResult> search(string query, QuestionSearchContentType contentType, Course course = null, int limit = 60)
        {
            // A null query becomes empty; queries shorter than two characters after trimming
            // return an empty list without reading any files.
            string normalisedQuery = (query ?? "").Trim().ToLowerInvariant();
            if (normalisedQuery.Length < 2)
            {
                return new List<QuestionSearchResult>();
            }

            List<QuestionSearchResult> results = new List<QuestionSearchResult>();
            // A given course limits the search to that course alone; otherwise every course from
            // the content is searched in file order.
            List<Course> courses = course != null ? new List<Course> { course } : listCourses();

            foreach (Course each in courses)
            {
                // The limit is checked per course here, per year and per question in
                // searchQuestions, and per topic in searchTopics, and each check happens before
                // any add, so the list never grows past limit; a limit of 0 returns nothing.
                if (results.Count >= limit) break;

                if (contentType == QuestionSearchContentType.Questions)
                {
                    searchQuestions(each, normalisedQuery, results, limit);
                }
                else
                {
                    searchTopics(each, normalisedQuery, results, limit);
                }
            }

            return results;
        }

        private void searchQuestions(Course course, string query, List<QuestionSearchResult> results, int limit)
        {
            List<CourseYear> courseYears = fileReader.readCourseYearsFile(course.id.ToString());
            foreach (CourseYear courseYear in courseYears)
            {
                if (results.Count >= limit) break;

                List<Question> questions = fileReader.readQuestionsFile(course.id, courseYear.id);
                foreach (Question question in questions)
                {
                    // All question fields are joined into one string before cleaning, so the match
                    // position and the snippet refer to the cleaned text, not to any single field;
                    // string.Join turns null fields into empty strings.
                    string searchableText = clean(string.Join(" ", new[]
                    {
                        question.question, question.option_a, question.option_b, question.option_c,
                        question.option_d, question.option_e, question.answer_meta
                    }));

                    // Only the first occurrence is used, and each question yields at most one
                    // result however many times the query appears.
                    int matchIndex = searchableText.IndexOf(query, StringComparison.OrdinalIgnoreCase);
                    if (matchIndex < 0) continue;

                    results.Add(new QuestionSearchResult
                    {
                        contentType = QuestionSearchContentType.Questions,
                        examContentId = examContentId,
                        course = course,
                        courseSession = courseYear,
                        question = question,
                        title = String.Format("{0} - {1} - No. {2}", course.course_code, courseYear.session, question.question_no),
                        subtitle = String.IsNullOrWhiteSpace(course.course_title) ? course.course_code : course.course_title,
                        text = snippet(searchableText, matchIndex),
                        matchIndex = snippetMatchIndex(matchIndex)
                    });
                    if (results.Count >= limit) break;
                }
            }
        }

        private void searchTopics(Course course, string query, List<QuestionSearchResult> results, int limit)
        {
            List<Topic> topics = fileReader.readCourseTopicFile(course.id);
            foreach (Topic topic in topics)
            {
                if (results.Count >= limit) break;

                // Topics are matched on title, description and content together, in the same way
                // as questions, with one result per topic.
                string searchableText = clean(string.Join(" ", new[] { topic.title, topic.description, topic.content }));
                int matchIndex = searchableText.IndexOf(query, StringComparison.OrdinalIgnoreCase);
                if (matchIndex < 0) continue;

                results.Add(new QuestionSearchResult
                {
                    contentType = QuestionSearchContentType.StudyMaterials,
                    examContentId = examContentId,
                    course = course,
                    topic = topic,
                    title = topic.title,
                    subtitle = String.IsNullOrWhiteSpace(course.course_title) ? course.course_code : course.course_title,
                    text = snippet(searchableText, matchIndex),
                    matchIndex = snippetMatchIndex(matchIndex)
                });
            }
        }

        private static string clean(string value)
        {
            // Decodes entities (&#39; / &amp;), replaces inline markup with spaces and collapses whitespace.
            string text = System.Net.WebUtility.HtmlDecode(value ?? "");
            // Entities are decoded before tags are stripped, so encoded markup such as &lt;b&gt;
            // becomes a real tag and is removed as well; tags become spaces so words on either
            // side do not run together.
            text = Regex.Replace(text, "<[^>]+>", " ");
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        private static string snippet(string text, int matchIndex)
        {
            // The window is 70 characters before the match and 170 after it, e.g. a match at 100
            // in 400 characters gives characters 30 to 270, with "... " prefixed because the start
            // was cut and " ..." appended because the end was cut.
            int start = matchIndex < 70 ? 0 : matchIndex - 70;
            int end = Math.Min(text.Length, matchIndex + 170);
            return (start == 0 ? "" : "... ") + text.Substring(start, end - start).TrimEnd() + (end == text.Length ? "" : " ...");
        }

        private static int snippetMatchIndex(int matchIndex)
        {
            int start = matchIndex < 70 ? 0 : matchIndex - 70;
            // Recomputes the window start used by snippet and adds the 4 characters of the "... "
            // prefix when it is present, e.g. a match at 100 gives 100 - 30 + 4 = 74, while a
            // match at 40 stays 40.
            return matchIndex - start + (start == 0 ? 0 : 4);
        }

        private static int getExamContentId(string content)
        {
            return ExamSession.examContentIdFor(content);
        }
    }
}
