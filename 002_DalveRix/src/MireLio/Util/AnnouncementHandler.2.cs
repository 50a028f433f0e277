/*
 * Fetches announcements from the server at most once per day and shows them in a modal dialog.
 * init checks the last recorded check time, then loadAnnoucements posts to the announcements
 * endpoint with the last seen id. On success, displayAnnoucements records the check and the newest
 * id before showing the dialog. All state lives in the shared Settings data under
 * "last_announcement_check" and "last_announcement_id". A failed or unsuccessful request records
 * nothing, so the next init tries again.
 */
using DalveRix.Model;
using DalveRix.Model.http;
using MireLio.Model;
using System.Collections.Generic;
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MireLio;
using DalveRix.Views.Dialogs;
using System.Linq;

namespace MireLio.Util
{
    class AnnouncementHandler
    {
        Settings settingsObj;

        /// <summary>
        /// Minimum gap, in days, between two server checks, counted from the stored check time.
        /// </summary>
        const int ALLOWANCE_IN_DAYS = 1;

        public AnnouncementHandler()
        {
            settingsObj = Settings.getInstance();
         }

        /// <summary>
        /// Returns at once: loadAnnoucements is async void, so the request and any dialog finish
        /// after init has returned.
        /// </summary>
        public void init() 
        {
            if (!canCheck()) 
            {
                return;                
            }

            loadAnnoucements();
        }

        private void displayAnnoucements(List<Announcement> announcements) 
        {
            if (announcements == null || announcements.Count < 1) 
            {
                // An empty reply still stamps the check time, so the next check waits a full day;
                // passing 0 leaves the stored id unchanged.
                updateLastCheckTime(0);
                return;
            }

            // The first element's id becomes the resume marker, so the server's ordering decides
            // which id is kept. It is saved before the modal dialog opens, so these announcements
            // are not fetched again even if the app closes while the dialog is up.
            updateLastCheckTime(announcements.First().id);

            DisplayAnnouncement dialog = new DisplayAnnouncement(announcements);           
            dialog.ShowDialog();           
        }

        private async void loadAnnoucements()
        {            
            long lastUpdateId = getLastUpdateId();
            var values = new List<KeyValuePair<string, string>>();

            BaseResponse response = await getAnnouncements(values, lastUpdateId);

            // A null response means the request or parsing failed inside getAnnouncements.
            // Returning here skips updateLastCheckTime, so canCheck still allows the next attempt.
            if (response == null || !response.isSuccessful) 
            {
                Console.WriteLine(response != null ? response.ToString() : "loadAnnoucements(): Error connecting to server");
                return;
            }

            displayAnnoucements(response.announcements);            
        }

        private async Task<BaseResponse> getAnnouncements(List<KeyValuePair<string, string>> l, long lastUpdateId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {                  
                    var content = new FormUrlEncodedContent(l);
                    // The last seen id is appended as a path segment, e.g. ".../announcements/42",
                    // and the form body is the caller's list, which loadAnnoucements passes empty.
                    var response = await client.PostAsync(KStrings.URL_GET_ANNOUNCEMENT_API + "/" + lastUpdateId, content);                   

                    // The HTTP status is not checked; the body is deserialized regardless, and the
                    // response's isSuccessful flag decides. Invalid JSON throws and is caught
                    // below, giving null.
                    return JsonConvert.DeserializeObject<BaseResponse>(
                                        await response.Content.ReadAsStringAsync()
                                    );
                }
                catch (Exception e)
                {
                    Console.WriteLine("getAnnouncements() error: " + e.Message);
                }

                return null;
            }
        }

        private long getLastUpdateId()
        {
            long lastUpdateId = 0;

            JObject dataObj = settingsObj.getSettingsData();

            // A missing key yields 0, meaning no announcement has been seen yet.
            if (dataObj.ContainsKey("last_announcement_id"))
            {
                lastUpdateId = (long)dataObj.GetValue("last_announcement_id");
            }

            return lastUpdateId;
        }

        private void updateLastCheckTime(long lastUpdateId) 
        {
            JObject dataObj = settingsObj.getSettingsData();
            // Stored as text in the current culture; canCheck reads it back with
            // DateTime.TryParse.
            dataObj["last_announcement_check"] = DateTime.Now.ToString();

            if (lastUpdateId > 0)
            {
                dataObj["last_announcement_id"] = lastUpdateId;
            }

            settingsObj.saveSettings();
        }     

        private bool canCheck()
        {
            string prevTime = settingsObj.getSettingsData().ContainsKey("last_announcement_check") ? (string)settingsObj.getSettingsData().GetValue("last_announcement_check") : "";

            if (string.IsNullOrEmpty(prevTime))
            {
                return true;
            }

            DateTime originalDate;
            // A stored value that no longer parses is treated as no previous check.
            if (!DateTime.TryParse(prevTime, out originalDate)) return true;
            // For example, a check at 09:00 allows the next one only after 09:00 the following
            // day.
            DateTime tomorrow = originalDate.AddDays(ALLOWANCE_IN_DAYS);

            // Compare tomorrow with now to see if the allowance has passed.
            return DateTime.Now > tomorrow;          
        }      

    }
}
