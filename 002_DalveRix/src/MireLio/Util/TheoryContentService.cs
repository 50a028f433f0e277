/*
 * Keeps only those sessions in a course's course-years file that have essay questions, counted
 * either by the session's own count or by listing its questions; hasContent is true when any such
 * session remains.
 */
using MireLio.Util;
using System.Collections.Generic;
using System.Linq;
using MireLio.Model;

namespace MireLio.Util {
    public static class TheoryContentService {
        public static List<CourseYear> getSessions(FileReader reader, Course course) {
            return reader.readCourseYearsFile(course.id.ToString()).Where(session =>
                            session.theory_questions_count > 0 || FileReader.listTheoryQuestions(session.id).Count > 0
                    ).ToList();
        }

        public static bool hasContent(FileReader reader, Course course) {
            return getSessions(reader, course).Count > 0;
        }
    }
}
