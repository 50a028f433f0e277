/*
 * Collects a feedback category, message, phone and email and posts them as form fields to a
 * feedback endpoint. The submit handler sets a loading flag and feedback() clears it on every
 * exit, so clicks while a request is pending are ignored. On success the inputs are cleared, the
 * server message is shown and the dialog closes with a true result. On failure a message is shown
 * and the inputs are kept.
 */
using DalveRix.Model.http;
using MireLio.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for FeedbackDialog.xaml
    /// </summary>
    public partial class FeedbackDialog : Window
    {
        /// <summary>
        /// True from a submit click until feedback() finishes; while it is set, btnSubmit_Click
        /// drops further clicks.
        /// </summary>
        private bool isLoading = false;
        public FeedbackDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Network, HTTP and JSON exceptions become an unsuccessful response carrying their message. An
        /// empty body deserializes to null, which feedback() turns into the customer care notice.
        /// </summary>
        private async Task<BaseResponse> uploadFeedback(List<KeyValuePair<string, string>> values)
        {
            using (var client = new HttpClient())
            {
                string responseString = "";
                try
                {
                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync("https://studyhub.example/api/feedback/store", content);
                    responseString = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<BaseResponse>(responseString);
                }
                catch (Exception e)
                {
                    return new BaseResponse(false, "Error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// This runs as async void from the click handler, so it must reset the loading state
        /// itself on each path out.
        /// </summary>
        private async void feedback()
        {
            ComboBoxItem category = (ComboBoxItem)cbCategory.SelectedItem;
            if(category == null || category.Content == null)
            {
                // The flag set by the click handler is cleared before the early return; otherwise
                // every later click would be refused and the button would stay on its loading
                // label.
                setLoading(false);
                MessageBox.Show("Please, select a feedback category");
                return;
            }
            var values = new List<KeyValuePair<string, string>>();
            values.Add(new KeyValuePair<string, string>("category", category.Content.ToString()));
            // The vendor field carries the app namespace constant, not the partner username sent
            // by the activation prompt.
            values.Add(new KeyValuePair<string, string>("vendor", KStrings.APP_NAMESPACE));
            values.Add(new KeyValuePair<string, string>("complaint", tboxFeedback.Text));
            values.Add(new KeyValuePair<string, string>("phone", tboxPhone.Text));
            values.Add(new KeyValuePair<string, string>("email", tboxEmail.Text));
            BaseResponse feedbackResponse = await uploadFeedback(values);
            setLoading(false);
            if (feedbackResponse == null || !feedbackResponse.isSuccessful)
            {
                // A null response falls back to the customer care number; otherwise the server or
                // exception text is shown.
                MessageBox.Show(feedbackResponse != null ? feedbackResponse.message :
                    "Operation failed, please contact admin on this number (" + KStrings.CUSTOMER_CARE_NUMBER + ")");
            }
            else
            {
                tboxFeedback.Text = "";
                tboxPhone.Text = "";
                tboxEmail.Text = "";
                MessageBox.Show(feedbackResponse.message);
                DialogResult = true;
            }
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            if (isLoading)
                return;
            // The flag is set synchronously before any awaiting begins, so a second click arriving
            // immediately is already refused.
            setLoading(true);
            feedback();
        }

        private void setLoading(bool isLoading)
        {
            this.isLoading = isLoading;
            btnSubmit.Content = isLoading ? "Loading...": "Submit";
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
