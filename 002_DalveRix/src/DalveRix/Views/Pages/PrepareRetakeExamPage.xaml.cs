/*
 * Sets up a retake exam from a student's saved missed-question attempts. The constructor fills the
 * header and summary text, builds the question-count choices and hands a starting ExamSession to
 * the options control. When an event with id 3 arrives on MyEventBus carrying an ExamSession,
 * startExam reads the question files for each course session and matches the attempts to
 * questions. It then builds one Exams entry and navigates to ExamPage. The bus subscription is
 * removed when the page unloads.
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.UserControls.PrepareExam;
using MireLio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Pages
{
    public partial class PrepareRetakeExamPage : Page
    {
        /// <summary>
        /// Source of the course, topic, content id and saved attempts for the whole life of the
        /// page.
        /// </summary>
        private readonly RetakeExamDto dto;
        private readonly FileReader fileReader;
        private readonly Action<EventMessage> eventHandler;

        /// <summary>
        /// Bound to the question-count ComboBox through DataContext = this. It is filled before
        /// InitializeComponent, so the first binding already sees the list.
        /// </summary>
        public List<int> questionCounts { get; private set; }
        public int selectedQuestionCount { get; set; }

        public PrepareRetakeExamPage(RetakeExamDto dto)
        {
            if (dto == null) { throw new ArgumentNullException(nameof(dto)); }

            this.dto = dto;
            fileReader = new FileReader(dto.examContentId);
            // A null attempts list counts as zero, which gives an empty list and a selected count
            // of 0 from LastOrDefault.
            questionCounts = buildIntervals(dto.questionAttempts?.Count ?? 0);
            selectedQuestionCount = questionCounts.LastOrDefault();

            InitializeComponent();
            DataContext = this;

            pageHeader.Title = string.IsNullOrWhiteSpace(dto.title) ? "Retake Exam" : dto.title;
            pageHeader.Subtitle = dto.subTitle ?? "";
            tbSubject.Text = dto.course?.course_code ?? "Subject unavailable";
            tbTopic.Text = dto.topic?.title ?? "Missed questions";
            tbAvailable.Text = $"{dto.questionAttempts?.Count ?? 0} saved attempt(s) available";
            // Starting options shown by the control. startExam sets activeContent, examContentId
            // and examType again on whatever session comes back, so these values apply there as
            // well.
            ExamSession options = new ExamSession(resolveActiveContent(dto)) { examContentId = dto.examContentId, examType = "Normal" };
            setOptionsCtrl.setExamSession(options);
            eventHandler = handleEvent;
            // The handler is stored in a field so Page_Unloaded can unsubscribe the same delegate.
            MyEventBus.subscribe(eventHandler);
            Loaded += (s, e) => MyEventBus.subscribe(eventHandler);
            Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// Returns steps of 10 up to the maximum, with the maximum added as the last step. For
        /// example, 25 gives 10, 20, 25; 30 gives 10, 20, 30; 7 gives just 7; zero or less gives an
        /// empty list.
        /// </summary>
        private static List<int> buildIntervals(int maximum)
        {
            if (maximum <= 0) { return new List<int>(); }
            List<int> intervals = new List<int>();
            int first = maximum <= 10 ? maximum : 10;
            for (int value = first; value <= maximum; value += 10) { intervals.Add(value); }
            if (intervals.Last() < maximum) { intervals.Add(maximum); }
            return intervals;
        }

        private void handleEvent(EventMessage message)
        {
            if (message.eventId != 3) { return; }
            startExam(message.data as ExamSession);
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void startExam(ExamSession options)
        {
            if (options == null) { return; }
            if (Helpers.IsPageOpen<ExamPage>())
            {
                showStatus("There's an ongoing exam, you need to complete it before starting a new one.");
                return;
            }

            // The first selectedQuestionCount attempts are kept in their saved order, and each
            // course session's question file is read only once.
            List<QuestionAttempt> attempts = (dto.questionAttempts ?? new List<QuestionAttempt>()).Take(selectedQuestionCount).ToList();
            var questionsBySession = attempts.GroupBy(item => item.course_session_id).ToDictionary(group => group.Key,
                group => fileReader.readQuestionsFile(dto.course.id, group.Key));
            List<Question> questions = new List<Question>();
            HashSet<string> addedKeys = new HashSet<string>();
            foreach (QuestionAttempt attempt in attempts)
            {
                string key = $"{attempt.course_session_id}:{attempt.question_id}";
                // The session:question key skips repeated attempts. Attempts whose session has no
                // entry in the lookup are also skipped.
                if (!addedKeys.Add(key) || !questionsBySession.TryGetValue(attempt.course_session_id, out List<Question> sessionQuestions)) { continue; }
                Question question = sessionQuestions.FirstOrDefault(item => item.id == attempt.question_id);
                if (question != null) { questions.Add(question); }
            }
            // The content warning appears only when none of the attempts resolved to an installed
            // question.
            if (questions.Count == 0)
            {
                tbContentWarning.Text = "These saved questions could not be found in the currently installed content. The package may need to be downloaded again or may have changed.";
                tbContentWarning.Visibility = Visibility.Visible;
                return;
            }
            tbContentWarning.Visibility = Visibility.Collapsed;
            // Sorting by a fresh Guid per item gives a random order.
            if (options.shuffle) { questions = questions.OrderBy(item => Guid.NewGuid()).ToList(); }

            // The session comes from the first attempt, in saved order, whose question id matches
            // any loaded question. Only the id is compared, not the session. If nothing matches,
            // the id is 0.
            int sessionId = attempts.FirstOrDefault(item => questions.Any(question => question.id == item.question_id))?.course_session_id ?? 0;
            CourseYear session = fileReader.readCourseYearsFile(dto.course.id.ToString()).FirstOrDefault(item => item.id == sessionId) ?? new CourseYear { id = sessionId, course_id = dto.course.id };
            Exams exam = new Exams
            {
                course = dto.course,
                courseYear = session,
                topicsList = dto.topic == null ? new List<Topic>() : new List<Topic> { dto.topic },
                questionsList = questions,
                totalNumOfQuestions = questions.Count,
                selectedNumOfQuestion = questions.Count
            };
            options.activeContent = resolveActiveContent(dto);
            options.examContentId = dto.examContentId;
            options.examType = "Normal";
            options.examsList = new List<Exams> { exam };
            AppNavigationService.getInstance()?.navigateTo(new ExamPage(options), true);
        }

        /// <summary>
        /// A non-blank activeContent on the dto wins. Otherwise the content id maps back to its
        /// name (ExamSession.activeContentFor), and any other id falls back to the default name.
        /// </summary>
        private static string resolveActiveContent(RetakeExamDto value)
        {
            if (!string.IsNullOrWhiteSpace(value.activeContent)) { return value.activeContent; }
            return ExamSession.activeContentFor(value.examContentId);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e) { MyEventBus.unSubscribe(eventHandler); }
    }
}
