/*
 * Builds a practice exam for one subject from chosen topics and opens it on an ExamPage. It
 * refuses while another exam page is open and reads the subject's course years. PrepareExamUtil
 * then selects questions for the topic ids, and the code wraps them in one Exams entry and a
 * Practice session before navigating. Missing content or an empty question list shows a message
 * and stops.
 */
using DalveRix.Views.Pages;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Users;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalveRix.Action
{
    public static class StartTopicPractice
    {
        public static void run(FileReader fileReader, Course course, List<Topic> topics, int[] topicIds, int numOfQuestions = 0, bool shuffle = false)
        {
            if (Helpers.IsPageOpen<ExamPage>())
            {
                MessageBox.Show("There's an ongoing exam, you need to complete it before starting a new one");
                return;
            }

            List<CourseYear> courseYears = fileReader.readCourseYearsFile(course.id.ToString());
            if (!courseYears.Any())
            {
                MessageBox.Show("No content found for this subject");
                return;
            }

            // Only the first course year is attached to the exam, so reports that
            // ReportQuestionError builds from this exam carry that year's session.
            CourseYear courseYear = courseYears.First();
            // Session id 0 is passed together with every course year, and numOfQuestions and
            // shuffle are passed on unchanged.
            PrepareExamUtil prepareExamUtil = new PrepareExamUtil(fileReader, course.id, 0, shuffle, numOfQuestions, courseYears, topicIds);
            List<Question> questions = prepareExamUtil.prepareExamQuestions();
            if (questions == null || questions.Count == 0)
            {
                MessageBox.Show("No questions found for the selected topics");
                return;
            }

            Exams exam = new Exams
            {
                course = course,
                courseYear = courseYear,
                topicsList = topics,
                questionsList = questions,
                totalNumOfQuestions = questions.Count,
                selectedNumOfQuestion = questions.Count,
            };
            ExamSession examSession = new ExamSession(ExamSession.getModeFromActiveProduct(), false)
            {
                mode = "Practice",
                examType = "TopicPractice",
                username = ActiveUserService.getInstance().getActiveProfile()!.name,
                examsList = new List<Exams> { exam },
            };
            AppNavigationService.getInstance()?.navigateTo(new ExamPage(examSession), true);
        }
    }
}
