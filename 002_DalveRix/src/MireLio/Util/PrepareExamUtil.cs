/*
 * Builds a question list for one course by reading per-session question files through FileReader,
 * optionally keeping only the selected topic ids, then cutting the list to a requested size.
 * `prepareExamQuestions` drives the work: it loads the chosen session and, when no session is
 * chosen or a topic filter is set, tops up from randomly ordered sessions. It then optionally
 * shuffles and trims. Every load appends to the shared mainQuestionList field. A second call on
 * the same instance appends to the list the first call already trimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MireLio.Model;
using MireLio.Model.Exam;

namespace MireLio.Util
{
    class PrepareExamUtil
    {
        private int course_id { get; set; }

        private int course_year_id { get; set; }

        private bool shuffle { get; set; }
        /// <summary>
        /// A value of zero or less means "no limit"; prepareExamQuestions replaces it with the
        /// loaded count.
        /// </summary>
        private int selectedNumOfQuestion { get; set; }
        private List<CourseYear> courseYearsList { get; set; }

        private int[] selectedTopics { get; set; }
        private List<Model.Exam.Question> mainQuestionList = new List<Model.Exam.Question>();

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


        public List<Model.Exam.Question> prepareExamQuestions()
        {

            prepareQuestionsForTopics();

            if (shuffle)
                mainQuestionList.ShuffleList();

            // For example, 0 requested with 37 questions loaded becomes 37, so the whole list is
            // kept.
            if (selectedNumOfQuestion <= 0) selectedNumOfQuestion = mainQuestionList.Count;
            // Keeps the first min(Count, requested) items. For example, 120 loaded with 40
            // requested keeps 40, while 25 loaded keeps all 25. With shuffle on, this yields a
            // random subset.
            mainQuestionList = mainQuestionList.GetRange(0, mainQuestionList.Count < selectedNumOfQuestion ? mainQuestionList.Count : selectedNumOfQuestion);
            return mainQuestionList;
        }

        private void prepareQuestionsForTopics()
        {
            loadQuestions(course_id, course_year_id);

            var hasTopicFilter = selectedTopics != null && selectedTopics.Length > 0;

            // A chosen session without a topic filter uses only that session. Otherwise
            // questions are topped up from random sessions until enough are collected.
            if (course_year_id != 0 && !hasTopicFilter) return;

            List<Model.CourseYear> randomYearList = new List<Model.CourseYear>();
            // The list is copied so that shuffling does not reorder the caller's courseYearsList.
            randomYearList.AddRange(courseYearsList);
            randomYearList.ShuffleList();
            int MAX_NUM_OF_YEARS = 50;
            // At most 50 sessions are considered after shuffling, so a course with more sessions
            // only draws from a random 50.
            randomYearList = randomYearList.GetRange(0, randomYearList.Count < MAX_NUM_OF_YEARS? randomYearList.Count : MAX_NUM_OF_YEARS);

            randomYearList.ForEach(courseYear =>
            {
                // Skips the session already loaded above. When course_year_id is 0, no session is
                // skipped unless one has id 0.
                if (courseYear.id == course_year_id) return;

                // Returning from the lambda only skips this session; the loop still visits the
                // rest without loading them. Because the check runs before each load, the last
                // load can overshoot, and the trim in prepareExamQuestions cuts the extra. With no
                // limit, every listed session is loaded.
                if (selectedNumOfQuestion > 0 && mainQuestionList.Count >= selectedNumOfQuestion) return;

                loadQuestions(course_id, courseYear.id);
            });
        }

        private void loadQuestions(int course_id, int course_year_id)
        {
            List<Model.Exam.Question> chapterQuestionList = fileReader.readQuestionsFile(course_id, course_year_id);

            // A null read is treated as an empty session, so the session contributes nothing.
            if (chapterQuestionList == null)
                chapterQuestionList = new List<Model.Exam.Question>();

            if (selectedTopics == null || selectedTopics.Length == 0)
            {
                // Without a topic filter, questions are appended whole and course_session_id is
                // left as read from the file.
                mainQuestionList.AddRange(chapterQuestionList);
                return;
            }

            chapterQuestionList.ForEach(question =>
            {
                if (selectedTopics.Contains(question.topicId))
                {
                    // Tags each kept question with the session it was read from.
                    question.course_session_id = course_year_id;
                    mainQuestionList.Add(question);
                }
            });
        }
    }
}
