/*
 * Gathers the question list for one exam through the FileReader, starting with the chosen course
 * year. When topic ids are given, it keeps only matching questions and tops them up from other
 * years of the course. prepareExamQuestions is the entry point: it fills mainQuestionList,
 * optionally shuffles it and trims it to the requested size. mainQuestionList is never cleared, so
 * a second call on the same instance adds to the questions from the first.
 */
using DalveRix.DB.Tables;
using DalveRix.Session;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Session;
using MireLio.UserControls.PrepareExam;
using Ionic.Zip;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MireLio.Util
{
    class PrepareExamUtil
    {
        private FileReader fileReader;

        public PrepareExamUtil(FileReader fileReader, int course_id, int course_year_id, bool shuffle, int selectedNumOfQuestion, List<CourseYear> courseYearsList, int[] selectedTopics)
        {
            this.fileReader = fileReader;
            this.course_id = course_id;
            this.course_year_id = course_year_id;
            this.shuffle = shuffle;
            this.selectedNumOfQuestion = selectedNumOfQuestion;
            this.courseYearsList = courseYearsList;
            this.selectedTopics = selectedTopics;
        }

        int course_id { get; set; }
        int course_year_id { get; set; }
        bool shuffle { get; set; }
        int selectedNumOfQuestion { get; set; }
        List<CourseYear> courseYearsList { get; set; }
        int[] selectedTopics { get; set; }

        List<Question> mainQuestionList = new List<Question>();

        public List<Question> prepareExamQuestions()
        {
            prepareQuestionsForTopics();
            if (shuffle)
            {
                Helpers.ShuffleList(mainQuestionList);
            }
            // A count of zero or less means all loaded questions. For example, 30 loaded questions
            // with 40 requested gives GetRange(0, 30).
            if (selectedNumOfQuestion <= 0)
            {
                selectedNumOfQuestion = mainQuestionList.Count;
            }
            mainQuestionList = mainQuestionList.GetRange(0, mainQuestionList.Count < selectedNumOfQuestion ? mainQuestionList.Count : selectedNumOfQuestion);
            return mainQuestionList;
        }

        private void prepareQuestionsForTopics()
        {
            loadQuestions(course_id, course_year_id);

            if (selectedTopics == null || selectedTopics.Length == 0)
            {
                //No Topic Selected - Do Not get Questions for other Years
                return;
            }

            List<CourseYear> courseYearsCopy = new List<CourseYear>();
            courseYearsCopy.AddRange(courseYearsList);
            // Years are shuffled in a copy, so the caller's list keeps its order, and at most 50
            // are tried.
            Helpers.ShuffleList(courseYearsCopy);

            int maxCount = 50;
            courseYearsCopy = courseYearsCopy.GetRange(0, courseYearsCopy.Count < maxCount ? courseYearsCopy.Count : maxCount);

            courseYearsCopy.ForEach(courseYear =>
            {
                if (courseYear.id == course_year_id)
                {
                    return;
                }
                // The check runs before each load, so the list can overshoot and is trimmed later
                // in prepareExamQuestions. With selectedNumOfQuestion at zero or less it is true
                // at once, and no other year is read.
                if (mainQuestionList.Count >= selectedNumOfQuestion)
                {
                    return;
                }
                loadQuestions(course_id, courseYear.id);
            });
        }

        private void loadQuestions(int course_id, int course_year_id)
        {
            List<Question> questionList = fileReader.readQuestionsFile(course_id, course_year_id);

            // A null result from the reader counts as a year with no questions.
            if (questionList == null)
            {
                questionList = new List<Question>();
            }

            if (selectedTopics == null || selectedTopics.Length == 0)
            {
                mainQuestionList.AddRange(questionList);
                return;
            }

            questionList.ForEach(question =>
            {
                if (selectedTopics.Contains(question.topicId))
                {
                    // Filtered questions are tagged with the year they were read from, since they
                    // may come from years other than the chosen one.
                    question.course_session_id = course_year_id;
                    mainQuestionList.Add(question);
                }
            });
        }
    }
}
