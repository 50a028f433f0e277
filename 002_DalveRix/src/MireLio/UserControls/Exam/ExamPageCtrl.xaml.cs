/*
 * Displays one exam of a session: the question number tiles, a summary line and the current
 * question, with the work done by ExamPageVM. The exam is taken from DataContext but is only shown
 * after loading, and the session is found once by walking up to the host ExamPage or ExamWindow.
 * Loaded subscribes the control to MyEventBus and Unloaded unsubscribes it. Navigation and answer
 * events are acted on only when their data is this exact exam object.
 */
using DalveRix.Views.Pages;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.ViewModel;
using MireLio.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MireLio.UserControls.Exam
{
    /// <summary>
    /// Interaction logic for ExamPageCtrl.xaml. Shows the exam given as DataContext (one tab of a
    /// session) with its question number tiles and the current question.
    /// </summary>
    public partial class ExamPageCtrl : UserControl
    {
        private readonly ExamPageVM examPageVM;
        /// <summary>
        /// The exam currently shown; it is compared by reference so the same object is not drawn
        /// twice.
        /// </summary>
        private Exams exam;
        /// <summary>
        /// Found on the first successful show and then reused, even if DataContext later changes to
        /// another exam.
        /// </summary>
        private ExamSession examSession;

        public ExamPageCtrl()
        {
            InitializeComponent();
            examPageVM = new ExamPageVM(this);
            Loaded += ExamPageCtrl_Loaded;
            // Unsubscribing on Unloaded keeps a control removed from the tree from reacting to bus
            // events.
            Unloaded += (sender, e) => MyEventBus.unSubscribe(handleEvent);
            // Switching tabs can replace DataContext without reloading the control; showExam
            // ignores the change until the control is loaded.
            DataContextChanged += (sender, e) => showExam();
        }

        private void ExamPageCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing here, not in the constructor, pairs each subscription with the
            // unsubscribe done on Unloaded.
            MyEventBus.subscribe(handleEvent);
            showExam();
        }

        private void showExam()
        {
            // Returns early before loading (no visual parents yet), when DataContext is not an
            // Exams, or when the same exam is already shown.
            if (!IsLoaded || !(DataContext is Exams current) || ReferenceEquals(current, exam))
            {
                return;
            }
            if (examSession == null)
            {
                // The session must be handed to the question page before updateUI shows the first
                // question.
                examSession = findExamSession();
                questionPageCtrl.setExamSession(examSession);
            }
            exam = current;
            examPageVM.updateUI(exam);
        }

        private ExamSession findExamSession()
        {
            // Walks up the visual tree and stops at the first ExamPage or ExamWindow. It returns
            // null if neither is an ancestor.
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null)
            {
                if (parent is ExamPage examPage) return examPage.examSession;
                if (parent is ExamWindow examWindow) return examWindow.examSession;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        private void handleEvent(EventMessage eventMessage)
        {
            // Several exam tabs can share the bus, so events about any other exam object, or
            // arriving before an exam is shown, are dropped.
            if (exam == null || !ReferenceEquals(eventMessage.data, exam))
            {
                return;
            }
            switch (eventMessage.eventId)
            {
                case EventMessage.EVENT_NEXT_QUESTION:
                    nextQuestion();
                    break;
                case EventMessage.EVENT_PREVIOUS_QUESTION:
                    previousQuestion();
                    break;
                case EventMessage.EVENT_QUESTION_ANSWER_KEY_PRESSED:
                    // The key text arrives in message and is passed to the view model, which maps
                    // it to an option.
                    examPageVM.questionOptionKeyPressed(eventMessage.message);
                    break;
                case EventMessage.EVENT_QUESTION_ANSWER_SELECTED:
                    // After an answer is chosen, only the tiles are refreshed so they show the
                    // answered state.
                    examPageVM.refreshQuestionNoTiles();
                    break;
            }
        }

        public void updateQuestionMapSummary(string summary)
        {
            // The text is supplied by the caller; this control only displays it.
            tbQuestionMapSummary.Text = summary;
        }

        public void checkpointTimeSpent()
        {
            // Passed to the view model so that the time on the current question is recorded before
            // the exam is saved or left.
            examPageVM.checkpointTimeSpent();
        }

        public void setReadAloudPhrase(string phrase)
        {
            questionPageCtrl.setReadAloudPhrase(phrase);
        }

        public void nextQuestion()
        {
            // Public so the host can move through questions directly as well as through the event
            // bus.
            examPageVM.nextQuestion();
        }

        public void previousQuestion()
        {
            examPageVM.previousQuestion();
        }
    }
}
