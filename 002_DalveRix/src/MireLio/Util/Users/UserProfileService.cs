/*
 * Keeps the local student profiles as one JSON array in the shared settings. Every read
 * deserializes the whole array anew, so returned profiles are detached objects. Changes must go
 * back through updateProfile, which swaps the stored entry by local id. Each write replaces the
 * full array and persists settings. The first profile added becomes the base user, later ones have
 * any server id cleared, and deleteProfile refuses to remove the base.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using MireLio.Model;

namespace MireLio.Util.Users
{
    public class UserProfileService
    {
        private const string KEY_USER_PROFILES = "user_profiles";

        private static UserProfileService instance;
        private readonly Settings settings;

        public static UserProfileService getInstance()
        {
            if (instance == null)
            {
                instance = new UserProfileService();
            }

            return instance;
        }

        private UserProfileService()
        {
            settings = Settings.getInstance();
        }

        public List<UserProfile> all()
        {
            JObject settingsData = settings.getSettingsData();
            if (!settingsData.ContainsKey(KEY_USER_PROFILES))
            {
                return new List<UserProfile>();
            }

            return JsonConvert.DeserializeObject<List<UserProfile>>(settingsData[KEY_USER_PROFILES].ToString()) ?? new List<UserProfile>();
        }

        public UserProfile getById(string localUserId)
        {
            // A null id returns null instead of matching a profile whose own id is null.
            return all().FirstOrDefault(p => localUserId != null && localUserId.Equals(p.localUserId));
        }

        public UserProfile getBaseProfile()
        {
            return all().FirstOrDefault(p => p.isBaseUser);
        }

        /// <summary>
        /// When no base profile exists, one is made through UserProfile.createNew, appended and
        /// saved. Otherwise the existing base is returned without any write.
        /// </summary>
        public UserProfile ensureDefaultProfile()
        {
            UserProfile baseProfile = getBaseProfile();
            if (baseProfile != null)
            {
                return baseProfile;
            }

            var profiles = all();
            var profile = UserProfile.createNew("Student", true);
            profiles.Add(profile);
            saveAll(profiles);
            return profile;
        }

        public UserProfile findByGuidedUserId(string guidedUserId)
        {
            // Both the argument and the stored ids are trimmed, so " 42 " matches a stored "42". A
            // null or blank argument returns null.
            string id = guidedUserId?.Trim();
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return all().FirstOrDefault(p => p.guidedUserId?.Trim() == id);
        }

        public UserProfile createGuidedProfile(UserProfile profile)
        {
            var profiles = all();
            // The base flag depends only on whether the list was empty, so any incoming flag is
            // overwritten. A non-base profile also loses any server id it arrived with.
            profile.isBaseUser = profiles.Count == 0;
            if (!profile.isBaseUser)
            {
                profile.serverId = null;
            }

            profiles.Add(profile);
            saveAll(profiles);
            return profile;
        }

        public bool hasProfiles => all().Count > 0;

        public UserProfile createProfile(UserProfile profile)
        {
            var profiles = all();
            profile.isBaseUser = profiles.Count == 0;
            if (!profile.isBaseUser)
            {
                profile.serverId = null;
            }

            profiles.Add(profile);
            saveAll(profiles);
            return profile;
        }

        /// <summary>
        /// A profile whose local id is not found is ignored without error. A match gets updatedAt
        /// stamped and is replaced by the passed object.
        /// </summary>
        public void updateProfile(UserProfile profile)
        {
            var profiles = all();
            int index = profiles.FindIndex(p => profile.localUserId.Equals(p.localUserId));
            if (index < 0)
            {
                return;
            }

            profile.updatedAt = System.DateTime.Now;
            profiles[index] = profile;
            saveAll(profiles);
        }

        public bool deleteProfile(string localUserId)
        {
            var profiles = all();
            var profile = profiles.FirstOrDefault(p => localUserId.Equals(p.localUserId));
            // An unknown id or the base profile is refused with false, and nothing is written.
            if (profile == null || profile.isBaseUser)
            {
                return false;
            }

            profiles.Remove(profile);
            saveAll(profiles);
            return true;
        }

        private void saveAll(List<UserProfile> profiles)
        {
            // Parsing back into a JArray stores a real array token; all() reads it through
            // ToString, so either form loads.
            settings.getSettingsData()[KEY_USER_PROFILES] = JArray.Parse(JsonConvert.SerializeObject(profiles));
            settings.saveSettings();
        }
    }
}
