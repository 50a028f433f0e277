/*
 * Loads and saves practice-reminder settings for the active profile, stored as a JSON string under
 * a key suffixed with the local user id. Each save persists settings immediately.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MireLio.Model;
using MireLio.Util.Users;

namespace MireLio.Util.Notifications
{
    public static class PracticeReminderSettingsService
    {
        private const string BASE_KEY = "practice_reminder_settings";

        public static PracticeReminderSettings getForActiveUser()
        {
            var settings = Settings.getInstance();
            string key = ActiveUserService.getInstance().userKey(BASE_KEY);
            JObject data = settings.getSettingsData();

            // A missing entry, or one that deserializes to null, yields a freshly constructed
            // default object that is not saved until saveForActiveUser is called.
            if (!data.ContainsKey(key))
            {
                return new PracticeReminderSettings();
            }

            return JsonConvert.DeserializeObject<PracticeReminderSettings>(data.GetValue(key).ToString()) ?? new PracticeReminderSettings();
        }

        public static void saveForActiveUser(PracticeReminderSettings reminderSettings)
        {
            var settings = Settings.getInstance();
            string key = ActiveUserService.getInstance().userKey(BASE_KEY);
            settings.getSettingsData()[key] = JsonConvert.SerializeObject(reminderSettings);
            settings.saveSettings();
        }
    }
}
