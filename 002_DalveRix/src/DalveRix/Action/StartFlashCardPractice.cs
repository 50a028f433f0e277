/*
 * Opens a flashcard window for one subject and session, and refuses when the session is null or
 * not among the subject's installed course years. It asks PrepareExamUtil for a shuffled, capped
 * set of questions and tags each question with the session id before navigating.
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalveRix.Action
{
    public static class StartFlashCardPractice
    {
        private const int MAX_QUESTIONS = 20;

        public static void run(FileReader fileReader, Course course, CourseYear? courseYear, int numOfQuestions)
        {
            List<CourseYear> courseYears = fileReader.readCourseYearsFile(course.id.ToString());
            if (courseYear == null || !courseYears.Any((year) => year.id == courseYear.id))
            {
                MessageBox.Show("No content found for the selected subject and session");
                return;
            }

            // Counts of zero or below become 20, and larger counts are capped: 5 stays 5, while 50
            // becomes 20.
            int shuffledQuestions = Math.Min(numOfQuestions <= 0 ? MAX_QUESTIONS : numOfQuestions, MAX_QUESTIONS);
            PrepareExamUtil prepareExamUtil = new PrepareExamUtil(fileReader, course.id, courseYear!.id, true, shuffledQuestions, courseYears, new int[0]);
            List<Question> questions = prepareExamUtil.prepareExamQuestions();
            if (questions == null || questions.Count == 0)
            {
                MessageBox.Show("No questions found for the selected subject and session");
                return;
            }

            // With a positive session id, error reports on these cards take the short per-question
            // route in ReportQuestionError.
            questions.ForEach((question) => question.course_session_id = courseYear!.id);
            AppNavigationService.getInstance()?.navigateTo(new FlashCardWindow(course, courseYear, questions), true);
        }
    }
}
