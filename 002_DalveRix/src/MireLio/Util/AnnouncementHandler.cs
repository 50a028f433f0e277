/*
 * Fetches server announcements at most once a day and shows any that are new. init asks canCheck
 * whether a day has passed since the last check stored in the shared Settings data. If so,
 * loadAnnoucements reads the last stored announcement id and posts to the server with it. On
 * success, displayAnnoucements stores the check time and the new last id, adds each announcement
 * as an app notification, and opens a dialog listing them. Settings is the only state kept between
 * runs.
 */
using DalveRix.Model.http;
using DalveRix.Util.DB;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MireLio.Util
{
    class AnnouncementHandler
    {
        private Settings settingsObj;
        /// <summary>
        /// Minimum number of days between two server checks. canCheck adds it to the stored check
        /// time.
        /// </summary>
        private const int ALLOWANCE_IN_DAYS = 1;

        public AnnouncementHandler()
        {
            settingsObj = Settings.getInstance();
        }

        /// <summary>
        /// Returns at once if the last check was under a day ago. Otherwise it starts the request,
        /// which keeps running after init returns because loadAnnoucements is async void.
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
                // An empty or missing list still records the check time, so the next check waits a
                // day. Passing 0 leaves the stored last id unchanged.
                updateLastCheckTime(0);
                return;
            }

            // The first item's id is stored as the new last id, and the next request sends it to
            // the server.
            updateLastCheckTime(announcements.First().id);

            foreach (Announcement a in announcements)
            {
                AppNotificationRepository.create(new AppNotification
                {
                    message = a.message
                });
            }

            Helpers.ShowOwnedDialog(new DisplayAnnouncement(announcements));

        }

        private async void loadAnnoucements()
        {
            long lastUpdateId = getLastUpdateId();

            List<KeyValuePair<string, string>> l = new List<KeyValuePair<string, string>>();
            BaseResponse br = await getAnnouncements(l, lastUpdateId);
            // A failed or unreachable request writes nothing to settings, so the next init call
            // tries again.
            if (br == null || !br.isSuccessful)
            {
                Console.WriteLine(br != null ? br.ToString() : "loadAnnoucements(): Error connecting to server");
                return;
            }

            displayAnnoucements(br.announcements);
        }

        private async Task<BaseResponse> getAnnouncements(List<KeyValuePair<string, string>> l, long lastUpdateId)
        {
            return await NetworkClient.post<BaseResponse>(MireLio.Util.KStrings.onServer("https://northwind-tutors.example/api/announcements/" + lastUpdateId), l, null);
        }

        private long getLastUpdateId()
        {
            long lastUpdateId = 0;
            
            // Returns 0 when no id has been stored yet, which is what the first request sends.
            var settingsData = settingsObj.getSettingsData();
            if (settingsData.ContainsKey(Settings.KEY_LAST_ANNOUNCEMENT_ID))
            {
                lastUpdateId = (long)settingsData.GetValue(Settings.KEY_LAST_ANNOUNCEMENT_ID);
            }

            return lastUpdateId;
        }

        private void updateLastCheckTime(long lastUpdateId) {
            var settingsData = settingsObj.getSettingsData();
            // Saved as text in the current culture's format; canCheck reads it back with
            // DateTime.TryParse.
            settingsData[Settings.KEY_LAST_ANNOUNCEMENT_CHECK] = DateTime.Now.ToString();

            if (lastUpdateId > 0)
            {
                settingsData[Settings.KEY_LAST_ANNOUNCEMENT_ID] = lastUpdateId;
            }

            settingsObj.saveSettings();
        }

        /// <summary>
        /// Example: a check stored at 09:00 allows the next one only after 09:00 the following day.
        /// A missing or unparseable time allows a check at once.
        /// </summary>
        private bool canCheck()
        {
            var settingsData = settingsObj.getSettingsData();
            string lastCheck = (settingsData.ContainsKey(Settings.KEY_LAST_ANNOUNCEMENT_CHECK)) ? (string)settingsObj.getSettingsData().GetValue(Settings.KEY_LAST_ANNOUNCEMENT_CHECK) : "";
            if (string.IsNullOrEmpty(lastCheck))
            {
                return true;
            }
            DateTime lastCheckDateTime;
            if (!DateTime.TryParse(lastCheck, out lastCheckDateTime)) return true;
            var nextCheckDateTime = lastCheckDateTime.AddDays(ALLOWANCE_IN_DAYS);

            return DateTime.Now > nextCheckDateTime;
        }
    }
}
