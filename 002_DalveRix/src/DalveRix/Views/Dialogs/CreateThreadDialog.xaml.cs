/*
 * Form for starting a discussion: it validates the trimmed title and content, checks write
 * permission, posts the thread and reports the outcome in a status banner. DialogResult carries
 * the outcome back to ForumDialog, which reloads its list only when it is true.
 */
using DalveRix;
using DalveRix.Model.http;
using MireLio.Model.Forum;
using MireLio.Util;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace DalveRix.Views.Dialogs
{
    public partial class CreateThreadDialog : Window
    {
        public CreateThreadDialog()
        {
            InitializeComponent();
        }

        private async void btnPost_Click(object sender, RoutedEventArgs e)
        {
            string title = tbTitle.Text?.Trim(), content = tbContent.Text?.Trim();
            // Both fields must be non-empty after trimming, so whitespace-only input counts as
            // empty.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(content))
            {
                showStatus("Please enter both a title and a discussion.");
                return;
            }
            if (!ForumService.canWrite())
            {
                showStatus("This action requires the registered base profile on this device.");
                return;
            }
            btnPost.IsEnabled = false;
            btnPost.Content = "Posting...";

            var response = await ForumService.createThread(title, content);
            btnPost.IsEnabled = true;
            btnPost.Content = "Post";
            if (!response.isSuccessful)
            {
                showStatus(response.message ?? "Could not post this discussion. Please try again.");
                return;
            }

            showStatus(response.message ?? "Thread posted successfully, waiting approval");
            // The short pause keeps the success message on screen before the dialog closes.
            await Task.Delay(700);
            if (IsVisible)
                DialogResult = true;
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Marks the dialog as not posted, so the forum list is not reloaded.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; }
    }
}
