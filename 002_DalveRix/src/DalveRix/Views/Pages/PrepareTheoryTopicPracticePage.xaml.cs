/*
 * Turns chosen topics into lists of up to 100 written questions each, offers check-box ranges over
 * each list, and opens a theory exam window with the checked questions. The constructor reads the
 * course's sessions once and reuses them both to find topic questions and to pick the exam
 * session. Range_Click keeps each topic's "select all" box and its ten-question boxes exclusive.
 * Continue_Click reads the selected flags, which the check boxes set through two-way binding.
 */
using DalveRix.UserControls.Shared;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Model.Practice;
using MireLio.Util;
using MireLio.Util.Users;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace DalveRix.Views.Pages
{
    public partial class PrepareTheoryTopicPracticePage : System.Windows.Controls.Page
    {
        private readonly FileReader fileReader;
        private readonly Course course;
        /// <summary>
        /// Read once in the constructor; searched when a topic lists no explicit question ids, and
        /// used to look up the exam session.
        /// </summary>
        private readonly List<CourseYear> theorySessions;

        public ObservableCollection<TheoryTopicQuestionSelection> topicSelections { get; }

        public PrepareTheoryTopicPracticePage(FileReader fileReader, Course course, List<Topic> selectedTopics)
        {
            this.fileReader = fileReader;
            this.course = course;
            theorySessions = TheoryContentService.getSessions(fileReader, course);
            // Created before InitializeComponent, so the ItemsControl binding finds a collection;
            // items added later appear because it is observable.
            topicSelections = new ObservableCollection<TheoryTopicQuestionSelection>();
            InitializeComponent();
            this.DataContext = this;
            pageHeader.Title = course.course_title ?? course.course_code;
            pageHeader.Subtitle = "Choose question ranges for your theory practice";
            loadQuestions(selectedTopics ?? new List<Topic>());
        }

        private void loadQuestions(List<Topic> selectedTopics)
        {
            foreach (Topic topic in selectedTopics)
            {
                // Each topic keeps only its first 100 questions. For 23 questions the ranges are
                // "Select all 1 - 23" (0..22), then 1 - 10, 11 - 20 and 21 - 23; from and to are
                // zero-based, inclusive indexes. A topic with no questions still gets an entry,
                // with no ranges.
                List<TheoryQuestion> questions = loadTopicQuestions(topic).Take(100).ToList();
                ObservableCollection<QuestionRangeOption> ranges = new ObservableCollection<QuestionRangeOption>();
                if (questions.Count > 0)
                {
                    ranges.Add(new QuestionRangeOption { from = 0, to = questions.Count - 1, forAll = true, label = $"Select all 1 - {questions.Count}" });
                    for (int start = 0; start < questions.Count; start += 10)
                    {
                        int end = Math.Min(start + 9, questions.Count - 1);
                        ranges.Add(new QuestionRangeOption { from = start, to = end, label = $"{start + 1} - {end + 1}" });
                    }
                }
                topicSelections.Add(new TheoryTopicQuestionSelection { topic = topic, questions = questions, ranges = ranges });
            }
        }

        private List<TheoryQuestion> loadTopicQuestions(Topic topic)
        {
            if (topic.theory_question_ids != null && topic.theory_question_ids.Count > 0)
            {
                List<TheoryQuestion> selected = new List<TheoryQuestion>();
                // Ids are grouped by session so each session's questions are listed once. For ids
                // (s1,5), (s2,7), (s1,9), s1 is read once and filtered by {5, 9}. The result
                // follows group order and file order, not the order of the id list, and ids not
                // found are dropped.
                foreach (var identifierGroup in topic.theory_question_ids.GroupBy(item => item.course_session_id))
                {
                    HashSet<int> ids = new HashSet<int>(identifierGroup.Select(item => item.id));
                    selected.AddRange(FileReader.listTheoryQuestions(identifierGroup.Key).Where(question => ids.Contains(question.id)));
                }
                return selected;
            }
            // With no explicit ids, every course session is scanned for questions tagged with this
            // topic's id.
            return theorySessions.SelectMany(session => FileReader.listTheoryQuestions(session.id))
                .Where(question => question.topicId == topic.id)
                .ToList();
        }

        private void Range_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.CheckBox checkbox) ||
                !(checkbox.Tag is QuestionRangeOption range))
            {
                return;
            }

            TheoryTopicQuestionSelection selection = topicSelections.FirstOrDefault(item => item.ranges.Contains(range));
            if (selection == null)
            {
                return;
            }

            // WPF toggles the box before raising Click, so selected already holds the new state.
            // Checking "select all" clears the topic's chunks, and checking a chunk clears "select
            // all"; unchecking changes nothing else.
            if (range.forAll && range.selected)
            {
                foreach (QuestionRangeOption otherRange in selection.ranges.Where(item => item != range))
                {
                    otherRange.selected = false;
                }
            }
            else if (!range.forAll && range.selected)
            {
                QuestionRangeOption allRange = selection.ranges.FirstOrDefault(item => item.forAll);
                if (allRange != null)
                {
                    allRange.selected = false;
                }
            }
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            List<TheoryQuestion> selectedQuestions = new List<TheoryQuestion>();
            foreach (TheoryTopicQuestionSelection selection in topicSelections)
            {
                foreach (QuestionRangeOption range in selection.ranges.Where(item => item.selected))
                {
                    // Skip/Take turn the inclusive range into a slice, so from 10 to 19 yields ten
                    // questions.
                    selectedQuestions.AddRange(selection.questions.Skip(range.from).Take(range.to - range.from + 1));
                }
            }

            if (selectedQuestions.Count == 0)
            {
                showStatus("You have to select some questions to start.");
                return;
            }

            // The same question picked twice, for example under two topics, is kept once, at its
            // first position, keyed by session and id.
            selectedQuestions = selectedQuestions
                .GroupBy(item => item.course_session_id + ":" + item.id)
                .Select(group => group.First())
                .ToList();
            // The session comes from the first selected question. If no course session has that
            // id, a new CourseYear with that id and the name "Theory Practice" is built.
            int sessionId = selectedQuestions.First().course_session_id;
            CourseYear session = theorySessions.FirstOrDefault(item => item.id == sessionId) ?? new CourseYear
            {
                id = sessionId,
                course_id = course.id,
                session = "Theory Practice"
            };
            string userName = ActiveUserService.getInstance().getActiveProfile().name;
            AppNavigationService.getInstance()?.navigateTo(
                new TheoryExamWindow(course, session, selectedQuestions, userName, null, theorySessions, null),
                true);
        }
    }
}
