/*
 * Runs a throttled update check. If more than seven days have passed since the time stored in
 * settings, it records the new time, refreshes the catalogue, and adds one app notification. The
 * notification names the single outdated installed subject or gives their count.
 */
using DalveRix.Util.DB;
using MireLio.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace MireLio.Util.Content
{
    // Once a week, checks whether any installed subject has a newer server version and adds a single
    // "updates available" notification.
    public static class ContentUpdateNudgeService
    {
        private const int CHECK_INTERVAL_DAYS = 7;

        public static async Task checkAsync()
        {
            if (!canCheck()) return;

            // The time is saved before the fetch, so a failed or empty fetch still waits a full
            // interval before the next attempt.
            recordCheckTime();

            var packages = await ContentSyncService.getInstance().fetchAndReconcile();
            var activePackage = ContentSyncService.getInstance().getActivePackage(packages);
            var needsUpgrade = ContentSyncService.getInstance().getCoursesNeedingUpgrade(activePackage);
            if (needsUpgrade.Count == 0) return;

            string message = needsUpgrade.Count == 1
                ? "An update is available for " + needsUpgrade[0].course_code + ". Open Manage Content to update."
                : $"Updates are available for {needsUpgrade.Count} subjects. Open Manage Content to update.";

            AppNotificationRepository.create(new AppNotification
            {
                message = message,
                source = "content_update",
            });
        }

        private static bool canCheck()
        {
            var settingsData = Settings.getInstance().getSettingsData();
            string last = settingsData.ContainsKey(Settings.KEY_LAST_CONTENT_UPDATE_CHECK)
                ? (string)settingsData.GetValue(Settings.KEY_LAST_CONTENT_UPDATE_CHECK)
                : "";
            if (string.IsNullOrEmpty(last)) return true;
            // The value is written with ToString and read back with DateTime.TryParse. For example, a
            // check recorded at noon allows the next one only after noon seven days later.
            DateTime lastTime;
            if (!DateTime.TryParse(last, out lastTime)) return true;
            return DateTime.Now > lastTime.AddDays(CHECK_INTERVAL_DAYS);
        }

        private static void recordCheckTime()
        {
            var settings = Settings.getInstance();
            var settingsData = settings.getSettingsData();
            settingsData[Settings.KEY_LAST_CONTENT_UPDATE_CHECK] = DateTime.Now.ToString();
            settings.saveSettings();
        }
    }
}
