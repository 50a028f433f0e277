/*
 * Tracks which local profile is active by caching it in memory and persisting its id in settings.
 * Other services scope their settings entries with userKey, so switching profile changes which
 * stored values they read and write. Initialization and every switch also stamp the profile's
 * last-active time and save it.
 */
using Newtonsoft.Json.Linq;

namespace MireLio.Util.Users
{
    public class ActiveUserService
    {
        private const string KEY_ACTIVE_USER_ID = "active_local_user_id";

        private static ActiveUserService instance;
        private readonly Settings settings;
        private readonly UserProfileService userProfileService;
        private Model.UserProfile activeProfile;

        public static ActiveUserService getInstance()
        {
            if (instance == null)
            {
                instance = new ActiveUserService();
            }

            return instance;
        }

        private ActiveUserService()
        {
            settings = Settings.getInstance();
            userProfileService = UserProfileService.getInstance();
        }

        public void initialize()
        {
            // In IS_RALTATRA mode with no profiles, activeProfile stays null. getActiveProfile
            // then returns null and retries initialization on every call until a profile exists.
            if (KStrings.IS_RALTATRA && !userProfileService.hasProfiles)
            {
                return;
            }

            var defaultProfile = userProfileService.ensureDefaultProfile();

            JObject settingsData = settings.getSettingsData();
            string activeId = settingsData.ContainsKey(KEY_ACTIVE_USER_ID)
                ? settingsData[KEY_ACTIVE_USER_ID].ToString()
                : null;

            // A missing or stale stored id falls back to the base profile, and the stored id is
            // not rewritten.
            activeProfile = userProfileService.getById(activeId) ?? defaultProfile;
            touchLastActive();
        }

        public Model.UserProfile getActiveProfile()
        {
            if (activeProfile == null)
            {
                initialize();
            }

            return activeProfile;
        }

        public string activeLocalUserId => getActiveProfile()?.localUserId;

        public void switchProfile(string localUserId)
        {
            var profile = userProfileService.getById(localUserId);
            if (profile == null)
            {
                return;
            }

            activeProfile = profile;
            settings.getSettingsData()[KEY_ACTIVE_USER_ID] = localUserId;
            settings.saveSettings();
            touchLastActive();

            MyEventBus.post(new Model.EventMessage(MessageType.USER_PROFILE_CHANGED, activeProfile));
        }

        public bool deleteProfile(string localUserId)
        {
            // Deleting the active profile switches to the base profile, which the profile service
            // never deletes, and so raises the usual change event.
            bool deletingActiveProfile = localUserId != null && localUserId.Equals(activeLocalUserId);
            bool deleted = userProfileService.deleteProfile(localUserId);
            if (deleted && deletingActiveProfile)
            {
                switchProfile(userProfileService.getBaseProfile().localUserId);
            }

            return deleted;
        }

        public string userKey(string baseKey)
        {
            // For example, the base key practice_reminder_settings becomes
            // practice_reminder_settings_ followed by the active local id.
            return baseKey + "_" + activeLocalUserId;
        }

        private void touchLastActive()
        {
            // updateProfile replaces the stored entry with this cached object, keeping the cache
            // and the settings in step.
            activeProfile.lastActiveAt = System.DateTime.Now;
            userProfileService.updateProfile(activeProfile);
        }
    }
}
