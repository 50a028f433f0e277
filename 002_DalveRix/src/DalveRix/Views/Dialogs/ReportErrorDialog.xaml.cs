/*
 * Collects a free-text comment about one question and sends it, together with the exam and
 * question given to the constructor, through ReportQuestionError. The Report button stays disabled
 * while the request runs. On success the returned message is shown briefly and the window closes
 * with DialogResult true; on failure the button is re-enabled and the error text is shown.
 */
using DalveRix.Action;
using MireLio.Model.Exam;
using System.Windows;

namespace DalveRix.Views.Dialogs
{
    public partial class ReportErrorDialog : Window
    {
        private readonly Exams exam;
        private readonly Question question;
        public ReportErrorDialog(Exams exam, Question question)
        {
            this.exam = exam;
            this.question = question;
            InitializeComponent();
        }
        private async void btnReport_Click(object sender, RoutedEventArgs e)
        {
            // Disabled before the await so a second click cannot start another report before the
            // loading callback fires.
            btnReport.IsEnabled = false;
            tbStatus.Visibility = Visibility.Collapsed;
            var res = await ReportQuestionError.run(exam, question, tbComment.Text, isLoading =>
            {
                btnReport.IsEnabled = !isLoading;
            });
            if (res.isSuccessful)
            {
                tbStatus.Text = string.IsNullOrEmpty(res.message) ? "Message received." : res.message;
                tbStatus.Visibility = Visibility.Visible;
                // The pause leaves the confirmation readable before setting DialogResult closes
                // the window.
                await System.Threading.Tasks.Task.Delay(900);
                if (IsVisible)
                    DialogResult = true;
                return;
            }
            // Re-enabled here regardless of what the loading callback last set.
            btnReport.IsEnabled = true;
            tbStatus.Text = string.IsNullOrEmpty(res.message) ? "Unable to send report." : res.message;
            tbStatus.Visibility = Visibility.Visible;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
