/*
 * Shows a practice score as "Score: n/m" in a modal window, with a share button and Retake and
 * Back buttons. show opens it modally and returns the button the user chose.
 */
using DalveRix.UserControls.Shared;
using MireLio.Util.PerformanceSharing;
using System.Windows;
using System.Windows.Automation;

namespace DalveRix.Views.Dialogs
{
    public partial class FlashCardResultDialog : Window
    {
        private FlashCardResultDialog(int score, int questionCount, string courseName, string sessionName)
        {
            InitializeComponent();
            tbScore.Text = string.Format("Score: {0}/{1}", score, questionCount);
            shareButton.label = "Share practice result";
            // The lambda keeps the course, session and score so the share button can build the
            // report from them when it asks.
            shareButton.reportProvider = () => ShareablePerformanceReport.forFlashcards(courseName, sessionName, score, questionCount);
            AutomationProperties.SetName(this, tbScore.Text + ". Congratulations");
        }

        public static bool show(int score, int questionCount, string courseName = null, string sessionName = null)
        {
            var dialog = new FlashCardResultDialog(score, questionCount, courseName, sessionName);
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
                dialog.Owner = Application.Current.MainWindow;
            // True means Retake was pressed: btnNegative is the Retake button and sets true, while
            // Back sets false.
            return dialog.ShowDialog() == true;
        }

        private void btnNegative_Click(object sender, RoutedEventArgs e) { DialogResult = true; }
        private void btnPositive_Click(object sender, RoutedEventArgs e) { DialogResult = false; }
    }
}
