/*
 * Sets up a review of past mistakes across subjects the user ticks. The constructor groups the due
 * items by course, matching them to installed courses, and lists one selectable row per subject.
 * It also gives the options control a MistakeReview session and listens for option errors and bus
 * events. Checkbox changes keep selectedSubjects and the "No subject selected" text in step. When
 * an event with id 3 arrives carrying an ExamSession, startReview loads each selected subject's
 * due questions. It builds one Exams entry per subject that still has questions and navigates to
 * ExamPage.
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.UserControls.PrepareExam;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Pages
{
    public partial class PrepareMistakeReviewPage : Page
    {
        private readonly FileReader fileReader;
        private readonly string activeContent;
        private readonly Action<EventMessage> eventHandler;
        private readonly ExamSession reviewOptions;

        public ObservableCollection<MistakeReviewSubjectSelection> subjectOptions { get; }
        /// <summary>
        /// Subjects in the order they were ticked; startReview builds exams in this order.
        /// </summary>
        public ObservableCollection<MistakeReviewSubjectSelection> selectedSubjects { get; }

        public PrepareMistakeReviewPage(List<MistakeReviewItem> dueItems, string activeContent)
        {
            if (dueItems == null) { throw new ArgumentNullException(nameof(dueItems)); }
            this.activeContent = activeContent;
            fileReader = new FileReader(activeContent);
            subjectOptions = new ObservableCollection<MistakeReviewSubjectSelection>();
            selectedSubjects = new ObservableCollection<MistakeReviewSubjectSelection>();
            // InitializeComponent runs before loadSubjects and updateSelectedSubjectsState,
            // because the last one writes to tbNoSubjectSelected.
            InitializeComponent();
            DataContext = this;
            loadSubjects(dueItems);
            reviewOptions = new ExamSession(activeContent)
            {
                mode = "Exam",
                examType = "MistakeReview"
            };
            setOptionsCtrl.setExamSession(reviewOptions);
            // The session is created with mode "Exam", and the control is then told to start in
            // "Study".
            setOptionsCtrl.setInitialMode("Study");
            // Errors raised by the options control appear in the same banner as this page's
            // messages. Page_Unloaded detaches this handler.
            setOptionsCtrl.error += showStatus;
            eventHandler = handleEvent;
            MyEventBus.subscribe(eventHandler);
            Loaded += (s, e) => { MyEventBus.subscribe(eventHandler); setOptionsCtrl.error -= showStatus; setOptionsCtrl.error += showStatus; };
            Unloaded += Page_Unloaded;
            // Nothing is selected yet, so this shows the "No subject selected" text.
            updateSelectedSubjectsState();
        }

        private void loadSubjects(List<MistakeReviewItem> dueItems)
        {
            List<Course> installedCourses;
            // A failing or null course list becomes empty, so every subject falls back to a course
            // built from the due items.
            try { installedCourses = fileReader.getCourses() ?? new List<Course>(); }
            catch { installedCourses = new List<Course>(); }
            // Null items are dropped, and subjects are ordered by the course code of their first
            // due item.
            var grouped = dueItems.Where(item => item != null).GroupBy(item => item.course_id).OrderBy(group => group.First().course_code);
            foreach (IGrouping<int, MistakeReviewItem> group in grouped)
            {
                MistakeReviewItem first = group.First();
                // If no installed course has this id, a course is built from the first item's
                // code. Its title is that code, or "Unknown subject" when the code is blank.
                Course course = installedCourses.FirstOrDefault(item => item.id == group.Key) ?? new Course
                {
                    id = group.Key,
                    course_code = first.course_code,
                    course_title = string.IsNullOrWhiteSpace(first.course_code) ? "Unknown subject" : first.course_code
                };
                // An installed course with a blank title shows its code instead.
                if (string.IsNullOrWhiteSpace(course.course_title)) { course.course_title = course.course_code; }
                subjectOptions.Add(new MistakeReviewSubjectSelection(course, group.ToList()));
            }
        }

        private void SubjectCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            // The row's selection object comes from Tag="{Binding}" in the template.
            MistakeReviewSubjectSelection selection = checkBox?.Tag as MistakeReviewSubjectSelection;
            if (selection == null) { return; }
            // IsChecked is bound OneWay, so the click is copied into isSelected here. That also
            // enables the row's count ComboBox.
            selection.isSelected = checkBox.IsChecked == true;
            if (selection.isSelected)
            {
                // The Contains check keeps one entry per subject even if Checked fires again.
                if (!selectedSubjects.Contains(selection)) { selectedSubjects.Add(selection); }
            }
            else { selectedSubjects.Remove(selection); }
            updateSelectedSubjectsState();
        }

        private void updateSelectedSubjectsState()
        {
            tbNoSubjectSelected.Visibility = selectedSubjects.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void handleEvent(EventMessage eventMessage)
        {
            if (eventMessage.eventId != 3) { return; }
            startReview(eventMessage.data as ExamSession);
        }

        private void startReview(ExamSession options)
        {
            if (options == null) { return; }
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one.");
                return;
            }
            if (selectedSubjects.Count == 0)
            {
                showStatus("Please select at least one subject to review.");
                return;
            }

            List<Exams> examsList = new List<Exams>();
            foreach (MistakeReviewSubjectSelection selection in selectedSubjects)
            {
                var dueQuestions = loadDueQuestions(selection);
                // The shuffle runs before the count is applied, so a shuffled review draws a
                // random subset rather than the first due items.
                if (options.shuffle) { Helpers.ShuffleList(dueQuestions); }
                dueQuestions = dueQuestions.Take(selection.selectedQuestionCount).ToList();
                // Subjects with no matching installed questions are skipped silently. The banner
                // shows only when every selected subject comes up empty.
                if (dueQuestions.Count == 0) { continue; }
                List<CourseYear> years = fileReader.readCourseYearsFile(selection.course.id.ToString());
                int sessionId = dueQuestions.First().course_session_id;
                // The session of the first question picks the course year. If no year matches, the
                // first year in the file is used, and if the file has none, a new CourseYear is
                // built.
                CourseYear session = years.FirstOrDefault(item => item.id == sessionId) ?? years.FirstOrDefault() ?? new CourseYear { id = sessionId, course_id = selection.course.id };
                examsList.Add(new Exams
                {
                    course = selection.course,
                    courseYear = session,
                    topicsList = fileReader.readCourseTopicFile(selection.course.id),
                    questionsList = dueQuestions,
                    totalNumOfQuestions = dueQuestions.Count,
                    selectedNumOfQuestion = dueQuestions.Count
                });
            }
            if (examsList.Count == 0)
            {
                showStatus("The selected review questions are not available in the installed content.");
                return;
            }
            options.examsList = examsList;
            options.activeContent = activeContent;
            options.examType = "MistakeReview";
            AppNavigationService.getInstance()?.navigateTo(new ExamPage(options), true);
        }

        /// <summary>
        /// Reads each course session's question file once and keeps only the question ids due in
        /// that session. For example, items (session 1, question 5) and (session 2, question 5) map
        /// to keys "1:5" and "2:5" and stay separate. Each loaded question gets its session id
        /// written onto it. The result follows the order of selection.items, and items without a
        /// loaded question are dropped.
        /// </summary>
        private List<Question> loadDueQuestions(MistakeReviewSubjectSelection selection)
        {
            Dictionary<string, Question> questionsByKey = new Dictionary<string, Question>();
            foreach (var sessionGroup in selection.items.GroupBy(item => item.course_session_id))
            {
                var questions = fileReader.readQuestionsFile(selection.course.id, sessionGroup.Key);
                // A null file result skips that session's items.
                if (questions == null) { continue; }
                var dueIds = new HashSet<int>(sessionGroup.Select(item => item.question_id));
                foreach (Question question in questions.Where(item => dueIds.Contains(item.id)))
                {
                    question.course_session_id = sessionGroup.Key;
                    questionsByKey[questionKey(sessionGroup.Key, question.id)] = question;
                }
            }
            return selection.items.Select(item => questionsByKey.TryGetValue(questionKey(item.course_session_id, item.question_id), out Question question) ? question : null)
                .Where(question => question != null).ToList();
        }

        private string questionKey(int sessionId, int questionId) { return $"{sessionId}:{questionId}"; }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            MyEventBus.unSubscribe(eventHandler);
            setOptionsCtrl.error -= showStatus;
        }
    }
}
