/*
 * Hosts an exam session in a window: the constructor binds the session's exam list to the tab
 * container and hands the session to a view model that does the navigation, answering and
 * submission work, while this code-behind turns buttons and key presses into calls carrying the
 * selected tab index. The submit button's icon and caption follow the session's review state and
 * mode, and they are refreshed at start and whenever an UpdateExamMode message arrives on the
 * event bus. The bus subscription taken in the constructor is released when the window closes.
 */
using DalveRix.Model.Exam;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.UserControls.Exam;
using MireLio.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace MireLio.Views
{
    /// <summary>
    /// Interaction logic for ExamWindow.xaml
    /// </summary>
    public partial class ExamWindow : Window
    {
        ExamWindowVM examVM;
        /// <summary>
        /// Armed by a single press of S or R; the next S press clears it and submits, so submitting
        /// from the keyboard takes two key presses.
        /// </summary>
        bool submitKeyPressed = false;

        /// <summary>
        /// Icon glyphs are looked up in the application resources when the window is created;
        /// FindResource throws if a key is missing.
        /// </summary>
        string fa_eye_closed = Application.Current.FindResource("fa_eye_closed").ToString();
        string fa_eye_open = Application.Current.FindResource("fa_eye_open").ToString();
        string fa_bar_chart = Application.Current.FindResource("fa_bar_chart").ToString();
        string fa_paper_plane = Application.Current.FindResource("fa_paper_plane").ToString();
        public ExamWindow(ExamSession examSession) {
            // Stored first because the view model and updateExamMode below both read the session.
            this.examSession = examSession;

            // Subscribed before any control exists; handleEvent only reacts to UpdateExamMode.
            MyEventBus.subscribe(handleEvent);
            InitializeComponent();

            examVM = new ExamWindowVM(examSession, this);

            // Without a timer the countdown label is hidden but keeps its layout space.
            if (!examSession.useTimer) {
                lbTimer.Visibility = Visibility.Hidden;
            }

            examTabContainer.ItemsSource = examSession.examsList;
            lbName.Content = examSession.username;
            // The view model becomes the binding source only after ItemsSource and the name label
            // have been set directly.
            DataContext = examVM;
            Closed += Window_Closed;
            updateExamMode();
        }

        public ExamSession examSession { get; set; }
        /// <summary>
        /// Review state wins over mode: in review the button reads Review whatever the mode.
        /// Visibility is reset to Visible first so that a button hidden by an earlier Study call
        /// reappears, and a mode that matches no case keeps whatever icon and caption were last
        /// set.
        /// </summary>
        public void updateExamMode() {
            submitButton.Visibility = Visibility.Visible;
            if (examSession.isInReview()){ 
                submitIcon.Content = fa_bar_chart;
                lbSubmitText.Content = "Review";
                return;
            }

            switch (examSession.mode) {
                case "Mock":
                case "Exam":
                    submitIcon.Content = fa_paper_plane;
                    lbSubmitText.Content = "Submit";
                    break;
                case "Practice":
                    submitIcon.Content = fa_eye_open;
                    lbSubmitText.Content = "Reveal";
                    break;
                case "Study":
                    submitButton.Visibility = Visibility.Hidden;
                    break;
            }       
        }
        private ExamSession generateDummyData()
        {
            List<Exams> newExamsList = new List<Exams>();

            for (int i = 0; i < 4; i++) {
                Course course = new Course { course_title = "Course title " + i, course_code = "Course Code " + i, id = i };
                CourseYear courseYear = new CourseYear { session = "2000", id = 2 };

                List<Question> newQuestionList = new List<Question>();
                for (int j = 0; j < 15; j++) {
                    Question question = new Question { question_no = 1, question = "This is a dummy question", option_a = "option a", option_b = "option b", option_c = "option c", option_d = "option d", option_e = "option e", answer = "answer", answer_meta = "answer_meta" };
                    newQuestionList.Add(question);
                }
                Exams exam = new Exams { course = course, selectedNumOfQuestion = 10, totalNumOfQuestions = 15, courseYear = courseYear, questionsList = newQuestionList };
                newExamsList.Add(exam);
            }

            ExamSession examSession = new ExamSession(null, false) { duration = 60*5, mode = "Practise", shuffle = false, username = "Demo User", examsList = newExamsList };
            return examSession;
        }

        /// <summary>
        /// The view model gets the current tab index and decides where to move.
        /// </summary>
        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            examVM.previous(examTabContainer.SelectedIndex);
        }
        private void SubmitButton_Click(object sender, RoutedEventArgs e) {

            // In review, each click opens a new result window built from the session. Outside
            // review, it submits only when the session uses a timer and then shows the close
            // button.
            if (examSession.isInReview()){
                ResultWindow resultWindow = new ResultWindow(ExamResult.generate(examSession));
                resultWindow.Show();
            } else {
                if (examSession.useTimer) {
                    examVM.submit();
                    CloseBtn.Visibility = Visibility.Visible;
                }
            }

            // Posted after either branch, carrying the exam on the currently selected tab.
            MyEventBus.post(new EventMessage(EventId.DownloadImgIfAvailable, examSession.examsList[examTabContainer.SelectedIndex]));
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            examVM.next(examTabContainer.SelectedIndex);    
        }

        private void ExamTabContainer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Console.WriteLine("ExamTabContainer_SelectionChanged, Sender = " + sender.ToString());
        }

        /// <summary>
        /// Unsubscribing stops the bus from calling into this window after it has closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e) {
            examVM.onWindowClosed();
            MyEventBus.unSubscribe(handleEvent);
        }

        private void Calculator_Button_Click(object sender, RoutedEventArgs e) {           
            calculatorCtrl.toggleCalc();
        }
        private void handleEvent(EventMessage eventMessage) {
            switch (eventMessage.eventId) {
                case EventId.UpdateExamMode:                 
                    updateExamMode();
                    break;              
            }
        }
        /// <summary>
        /// Handlers are called with a null sender and null args, which they do not read. Example: S
        /// then S submits, and R then S also submits. Other keys pressed in between do not clear
        /// the armed flag.
        /// </summary>
        private void keyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.N || e.Key == Key.Right)
                NextButton_Click(null, null);

            else if (e.Key == Key.P || e.Key == Key.Left)
                PreviousButton_Click(null, null);

            else if (e.Key == Key.S) {
                if (submitKeyPressed) {
                    submitKeyPressed = false;
                    SubmitButton_Click(null, null);
                    return;
                }
                submitKeyPressed = true;

            } else if (e.Key == Key.R)
                submitKeyPressed = true;

            else if (e.Key == Key.A)
                questionOptionKeyPressed("A");
            else if (e.Key == Key.B)
                questionOptionKeyPressed("B");
            else if (e.Key == Key.C)
                questionOptionKeyPressed("C");
            else if (e.Key == Key.D)
                questionOptionKeyPressed("D");
            else if (e.Key == Key.E)
               questionOptionKeyPressed("E");

        }

        private void questionOptionKeyPressed(string selectedOption) {
            examVM.questionOptionKeyPressed(examTabContainer.SelectedIndex, selectedOption);
        }

        /// <summary>
        /// Confirmation is asked only during a timed test that is not yet in review; otherwise the
        /// window closes at once.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e) {
            if (examSession.useTimer && !examSession.isInReview()) {
                MessageBoxResult result = MessageBox.Show("Do you want to cancel this test?", "Cancel test", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes) {
                    Close();
                }
            } else {
                Close();
            }
        }
    }
}
