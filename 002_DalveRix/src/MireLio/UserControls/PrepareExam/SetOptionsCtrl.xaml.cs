/*
 * The combo box offers the three session modes and starts on exam mode, and an incoming session's
 * non-null mode overrides that choice. The duration panel follows the selection and is visible
 * only in exam mode. setExamSession must be called before Start is clicked, because the click
 * writes straight into examSession. The session is changed only after the input passes validation.
 */
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace MireLio.UserControls.PrepareExam
{
    /// <summary>
    /// Interaction logic for SetOptionsCtrl.xaml. Sets mode, duration and shuffle on the given
    /// session and posts EVENT_START_EXAM with it when Start is clicked.
    /// </summary>
    public partial class SetOptionsCtrl : UserControl
    {
        public ExamSession examSession { get; private set; }

        public event Action<string> error;

        public SetOptionsCtrl()
        {
            InitializeComponent();
            comboMode.ItemsSource = new[] { ExamSession.MODE_EXAM, ExamSession.MODE_PRACTICE, ExamSession.MODE_STUDY };
            comboMode.SelectedItem = ExamSession.MODE_EXAM;
        }

        public void setExamSession(ExamSession examSession)
        {
            this.examSession = examSession;
            if (examSession.mode != null)
            {
                setInitialMode(examSession.mode);
            }
        }

        public void setInitialMode(string mode)
        {
            comboMode.SelectedItem = mode;
        }

        private void ComboMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            durationPanel.Visibility = ExamSession.MODE_EXAM.Equals(comboMode.SelectedItem) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            string mode = (string)comboMode.SelectedItem;
            int minutes = 0;
            // Because of the short-circuit, the duration text is parsed and checked only in exam
            // mode. There it must be a whole number above zero: "0", "-5", "1.5" and an empty box
            // are all rejected.
            if (ExamSession.MODE_EXAM.Equals(mode) && (!int.TryParse(tbDuration.Text, out minutes) || minutes <= 0))
            {
                // Returning here leaves the session untouched and posts nothing, so the user can
                // correct the value and click again.
                error?.Invoke("Please enter the exam duration in minutes");
                return;
            }
            // Stored in seconds: 45 minutes gives 2700. In practice and study modes minutes stays
            // 0, so duration becomes 0.
            examSession.duration = minutes * 60;
            examSession.shuffle = cbShuffle.IsChecked == true;
            examSession.mode = mode;
            MyEventBus.post(new EventMessage(EventMessage.EVENT_START_EXAM, examSession));
        }
    }
}
