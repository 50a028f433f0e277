/*
 * Registers the base student profile with the server and records the returned server id along with
 * the device key it was issued under. A profile counts as registered only while its stored key
 * equals the current device key, so a changed key triggers registration again. registerIfNeeded
 * silently does nothing for other profiles. ensureRegisteredBaseUser throws an exception with a
 * readable message whenever it cannot return an id.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using DalveRix.Model.http;

namespace MireLio.Util.Users
{
    public static class AppUserRegistrationService
    {
        public static async Task registerIfNeeded()
        {
            var profile = ActiveUserService.getInstance().getActiveProfile();
            if (profile == null || !profile.isBaseUser || isRegisteredWithCurrentKey(profile))
            {
                return;
            }

            await register(profile);
        }

        /// <summary>
        /// Works on the base profile even when another profile is active, and returns an existing
        /// id without a network call.
        /// </summary>
        public static async Task<int> ensureRegisteredBaseUser()
        {
            var profile = UserProfileService.getInstance().getBaseProfile();
            if (profile == null)
            {
                throw new InvalidOperationException("Register a student profile before commenting.");
            }

            if (isRegisteredWithCurrentKey(profile))
            {
                return profile.serverId.Value;
            }

            if (String.IsNullOrEmpty(ActivationLogic.getInstance().getDeviceUniqueKey()))
            {
                throw new InvalidOperationException("Unable to register this device right now.");
            }

            // On success, register writes serverId and registeredKey onto this same instance, so
            // the recheck below sees them. On failure, the server's message or a fallback becomes
            // the exception text.
            string error = await register(profile);
            if (!isRegisteredWithCurrentKey(profile))
            {
                throw new InvalidOperationException(String.IsNullOrWhiteSpace(error) ? "Unable to register your student profile. Please try again." : error);
            }

            return profile.serverId.Value;
        }

        /// <summary>
        /// Sends the profile fields and the current device key as key-value pairs. Returns null on
        /// success. If the response reports failure, has no data or carries an id of zero or less,
        /// it returns an error message and leaves the profile unchanged.
        /// </summary>
        private static async Task<string> register(Model.UserProfile profile)
        {
            var body = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("username", profile.username),
                new KeyValuePair<string, string>("name", profile.name),
                new KeyValuePair<string, string>("phone", profile.phone),
                new KeyValuePair<string, string>("email", profile.email),
                new KeyValuePair<string, string>("country", profile.country),
                new KeyValuePair<string, string>("gender", profile.gender),
                new KeyValuePair<string, string>("type", profile.type),
                new KeyValuePair<string, string>("referrer", profile.referrer),
                new KeyValuePair<string, string>("regno", profile.regNo),
                new KeyValuePair<string, string>("product_key", ActivationLogic.getInstance().getDeviceUniqueKey())
            };

            GenericResponse<RegisterAppUserData> response = await NetworkClient.post<GenericResponse<RegisterAppUserData>>(
                MireLio.Util.KStrings.onServer("https://study-portal.example/api/offline-app/register"),
                body,
                null
            );

            if (!response.isSuccessful || response.data == null || response.data.id <= 0)
            {
                return response.message ?? "Registration did not return a student ID.";
            }

            // The device key is read again here and saved beside the id, which is what
            // isRegisteredWithCurrentKey later compares.
            profile.serverId = response.data.id;
            profile.registeredKey = ActivationLogic.getInstance().getDeviceUniqueKey();
            UserProfileService.getInstance().updateProfile(profile);
            return null;
        }

        public static bool isRegisteredWithCurrentKey(Model.UserProfile profile)
        {
            return profile != null && profile.serverId != null && profile.registeredKey == ActivationLogic.getInstance().getDeviceUniqueKey();
        }

        /// <summary>
        /// Requires only a server id on the active base profile; unlike isRegisteredWithCurrentKey,
        /// it does not compare device keys.
        /// </summary>
        public static bool canActAsServerUser()
        {
            var active = ActiveUserService.getInstance().getActiveProfile();
            return active != null && active.isBaseUser && active.serverId != null;
        }

        private class RegisterAppUserData
        {
            public int id { get; set; }
        }
    }
}
