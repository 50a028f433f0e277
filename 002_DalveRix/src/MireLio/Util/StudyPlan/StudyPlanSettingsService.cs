/*
 * Loads and saves the active user's study-plan settings as JSON inside the shared settings store.
 * The entry sits under a per-user key derived from a common base name. A missing entry or a JSON
 * null yields default settings. Saving writes the serialized object as a string value and persists
 * the whole store at once.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MireLio.Model;

namespace MireLio.Util.StudyPlan
{
    public static class StudyPlanSettingsService
    {
        private const string BASE_KEY = "study_plan_settings";

        public static StudyPlanSettings getForActiveUser()
        {
            Settings settingsManager = Settings.getInstance();
            string key = MireLio.Util.Users.ActiveUserService.getInstance().userKey(BASE_KEY);
            JObject root = settingsManager.getSettingsData();

            if (!root.ContainsKey(key))
            {
                return new StudyPlanSettings();
            }

            // The value was stored as a JSON string, and ToString on it returns that text for
            // deserialization.
            return JsonConvert.DeserializeObject<StudyPlanSettings>(root.GetValue(key).ToString()) ?? new StudyPlanSettings();
        }

        public static void saveForActiveUser(StudyPlanSettings planSettings)
        {
            Settings settingsManager = Settings.getInstance();
            string key = MireLio.Util.Users.ActiveUserService.getInstance().userKey(BASE_KEY);
            settingsManager.getSettingsData()[key] = JsonConvert.SerializeObject(planSettings);
            settingsManager.saveSettings();
        }
    }
}
