/*
 * Collects a feedback form and posts it to a remote endpoint as key-value pairs. On failure the
 * dialog stays open and shows a message; on success it closes shortly afterwards with a true
 * result. The click handler turns the loading flag on before the send starts, and every exit from
 * the send turns it off again, so extra clicks are ignored while a request is in progress.
 */
using DalveRix.Model.http;
using MireLio.Util;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
namespace DalveRix.Views.Dialogs
{
    public partial class FeedbackDialog : Window
    {
        /// <summary>
        /// Guards against double submission and is only changed through setLoading.
        /// </summary>
        private bool isLoading = false;

        public FeedbackDialog()
        {
            InitializeComponent();
        }

        private async Task<BaseResponse> uploadFeedback(List<KeyValuePair<string, string>> l)
        {
            return await NetworkClient.post<BaseResponse>(MireLio.Util.KStrings.onServer("https://feedback-portal.example/api/feedback/store"), l);
        }

        /// <summary>
        /// Declared async void so the click handler can start it without awaiting. A missing
        /// category is rejected before any network call is made.
        /// </summary>
        private async void feedback()
        {
            var item = (ComboBoxItem)cbCategory.SelectedItem;
            if (item == null || item.Content == null)
            {
                // The click handler has already turned loading on, so it must be turned off here
                // or the button would keep showing "Loading...".
                setLoading(false);
                showStatus("Please, select a feedback category");
                return;
            }

            List<KeyValuePair<string, string>> l = new List<KeyValuePair<string, string>>();
            l.Add(new KeyValuePair<string, string>("category", item.Content.ToString()));
            l.Add(new KeyValuePair<string, string>("vendor", KStrings.APP_NAMESPACE));
            l.Add(new KeyValuePair<string, string>("complaint", tboxFeedback.Text));
            l.Add(new KeyValuePair<string, string>("phone", tboxPhone.Text));
            l.Add(new KeyValuePair<string, string>("email", tboxEmail.Text));

            var response = await uploadFeedback(l);
            setLoading(false);

            if (response == null || !response.isSuccessful)
            {
                // A null response gets a fallback message that includes the customer care number;
                // otherwise the server's own message is shown.
                string msg = response != null ? response.message : "Operation failed, please contact admin on this number (" + KStrings.CUSTOMER_CARE_NUMBER + ")";
                showStatus(msg);
                return;
            }

            this.tboxFeedback.Text = "";
            this.tboxPhone.Text = "";
            this.tboxEmail.Text = "";

            showStatus(response.message);
            // Keeps the success message visible briefly before setting DialogResult, which closes
            // the dialog.
            await Task.Delay(900);
            if (IsVisible)
                DialogResult = true;
        }

        private void showStatus(string message)
        {
            tbStatus.Text = message;
            statusBanner.Visibility = Visibility.Visible;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;

            setLoading(true);
            feedback();
        }

        private void setLoading(bool isLoading)
        {
            this.isLoading = isLoading;
            this.btnSubmit.Content = isLoading ? "Loading..." : "Submit";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
