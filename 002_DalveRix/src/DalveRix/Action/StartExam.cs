/*
 * Starts a timed exam for an event's subjects. Each event course gets its questions from the
 * installed content through PrepareExamUtil (filtered by the course's topics, if any), and the
 * session takes the event's duration, shuffle and show-result settings before ExamPage opens. The
 * callback runs only once the exam has opened.
 */
using DalveRix.Views.Pages;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalveRix.Action
{
    public static class StartExam
    {
        public static void run(Event eventModel, ExamSession examSession, FileReader fileReader, System.Action? callback, string examType = "Event")
        {
            // Only one ExamPage may be open at a time.
            if (Helpers.IsPageOpen<ExamPage>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }

            List<Course> courses = fileReader.getCourses();
            List<Exams> examsList = new List<Exams>();
            foreach (EventCourse eventCourse in eventModel.event_courses)
            {
                CourseYear session = eventCourse.course_session;
                // Uses the course embedded in the session, otherwise the installed course with the
                // same id. A course that is not installed is skipped.
                Course? course = session.course ?? courses.FirstOrDefault((c) => c.id == session.course_id);
                if (course == null) continue;
                List<CourseYear> courseYears = fileReader.readCourseYearsFile(course.id.ToString());
                // Uses the installed copy of the session when its id matches; otherwise the
                // event's own session object is used.
                CourseYear courseYear = courseYears.FirstOrDefault((cy) => cy.id == session.id) ?? session;
                // A course with no topics passes null, and PrepareExamUtil then receives no topic
                // filter.
                PrepareExamUtil prepareExamUtil = new PrepareExamUtil(fileReader, course.id, courseYear.id, eventModel.shuffle, eventCourse.getNumOfQuestions(), courseYears, eventCourse.topics?.ToArray());
                List<Question> questions = prepareExamUtil.prepareExamQuestions();
                // Courses that yield no questions are dropped silently, so the exam can cover
                // fewer subjects than the event lists.
                if (questions == null || questions.Count == 0) continue;
                // The total and selected counts both equal the number of questions actually
                // prepared, not the number the event asked for.
                examsList.Add(new Exams
                {
                    course = course,
                    courseYear = courseYear,
                    questionsList = questions,
                    totalNumOfQuestions = questions.Count,
                    selectedNumOfQuestion = questions.Count,
                });
            }

            if (examsList.Count == 0)
            {
                MessageBox.Show("No questions found for this exam's subjects on this device");
                return;
            }

            // These settings are written only once at least one course has questions, so a refused
            // start leaves the session as it was.
            examSession.examsList = examsList;
            examSession.duration = eventModel.getDurationInSecs();
            examSession.shuffle = eventModel.shuffle;
            examSession.showResult = eventModel.shouldShowResult;
            // An event code already on the session is kept. The event's code is used only when the
            // session has none.
            examSession.eventCode = examSession.eventCode ?? eventModel.code;
            examSession.examType = examType;
            examSession.mode = ExamSession.MODE_EXAM;
            AppNavigationService.getInstance()?.navigateTo(new ExamPage(examSession), true);
            callback?.Invoke();
        }
    }
}
