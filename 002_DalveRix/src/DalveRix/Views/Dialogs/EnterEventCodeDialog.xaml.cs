/*
 * Posts the typed event code to the events endpoint. On success it closes with DialogResult true
 * and opens SelectEventCoursesDialog with the returned event. On failure it stays open and shows
 * the server's message under the text box.
 */
using DalveRix.Model.http;
using MireLio.Model;
using MireLio.Util;
using System.Collections.Generic;
using System.Windows;
using static MireLio.Util.Helpers;

namespace DalveRix.Views.Dialogs {
    /// <summary>
    /// Interaction logic for EnterEventCodeDialog.xaml
    /// </summary>
    public partial class EnterEventCodeDialog : Window {
        public EnterEventCodeDialog()
        {
            InitializeComponent();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private async void btSubmit_Click(object sender, RoutedEventArgs e)
        {
            var responseData = await retrieveEventData(tbEventCode.Text);

            if (!responseData.isSuccessful) {
                // A null message clears the error text instead of leaving an earlier one showing.
                tbError.Text = responseData.message ?? "";
                return;
            }

            var eventData = responseData.data;

            // Setting DialogResult closes this dialog before the course dialog is shown.
            DialogResult = true;
            ShowOwnedDialog(new SelectEventCoursesDialog(eventData, false));
        }

        private async System.Threading.Tasks.Task<GenericResponse<Event>> retrieveEventData(string eventCode)
        {
            var postData = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("event_code", eventCode),
            };

            var response = await NetworkClient.post<GenericResponse<Event>>(MireLio.Util.KStrings.onServer("https://learning-portal.example/api/events/show"),
                            postData, setBtnLoading);

            return response;
        }

        /// <summary>
        /// Handed to NetworkClient.post as its loading callback; it swaps the Submit button text
        /// between "Loading..." and "Submit".
        /// </summary>
        void setBtnLoading(bool isLoading)
        {
            btSubmit.Content = isLoading ? "Loading..." : "Submit";
        }
    }
}
