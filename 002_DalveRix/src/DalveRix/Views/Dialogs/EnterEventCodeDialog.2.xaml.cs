/*
 * Asks for an event code and posts it as a form field to the events endpoint. When the JSON reply
 * reports success, the dialog closes with a true result and opens course selection for the
 * returned event. A failure shows the response message in the error line and keeps the dialog open
 * for another try. The submit button switches to a loading label for the duration of the request.
 */
using DalveRix.Action;
using DalveRix.Model.http;
using MireLio.Model;
using MireLio.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DalveRix.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EnterEventCodeDialog.xaml
    /// </summary>
    public partial class EnterEventCodeDialog : Window
    {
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
            // The await resumes on the UI thread, so the dialog's controls can be updated directly
            // afterwards.
            GenericResponse<Event> genericResponse = await retrieveEventData(tbEventCode.Text.ToString());
            if(!genericResponse.isSuccessful)
            {
                // A caught exception yields its own message, which fills the error line; a missing
                // message clears it.
                tbError.Text = genericResponse.message ?? "";
            } else
            {
                Event eventObj = genericResponse.data;
                DialogResult = true;
                new SelectEventCoursesDialog(eventObj).ShowDialog();
            }
        }

        private async Task<GenericResponse<Event>> retrieveEventData(String eventCode)
        {
            using (var client = new HttpClient())
            {
                var values = new List<KeyValuePair<string, string>>();
                values.Add(new KeyValuePair<string, string>("event_code", eventCode));

                try
                {
                    setBtnLoading(true);
                    var content = new FormUrlEncodedContent(values);
                    // The Accept header is added on a fresh client each call, so it never
                    // accumulates duplicates.
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    var response = await client.PostAsync("https://studyhub.example/api/events/show", content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    Console.WriteLine("retrieveEventData");
                    Console.WriteLine(responseString);
                    // The label is reset before deserializing; if the JSON parse throws, the catch
                    // resets it again.
                    setBtnLoading(false);
                    return JsonConvert.DeserializeObject<GenericResponse<Event>>(responseString);
                }
                catch (Exception ex)
                {
                    setBtnLoading(false);
                    // An exception becomes an unsuccessful response carrying its text, so the
                    // caller treats network and parse errors the same way as a server-reported
                    // failure.
                    return new GenericResponse<Event>(){isSuccessful = false, message = ex.Message};
                }
            }
        }

        private void setBtnLoading(bool isLoading)
        {
            btSubmit.Content = isLoading ? "Loading..."
                : "Submit";
        }
    }
}
