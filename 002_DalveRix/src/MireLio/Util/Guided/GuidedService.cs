/*
 * Signs a student in against the partner education service, turns the reply into a local profile,
 * and refreshes the licence PINs tied to that account. signIn posts the credentials through
 * postJson, checks the returned data and builds an unsaved profile with createTemporaryUser. When
 * adding a profile it reuses a stored one; otherwise it first registers the account with the app's
 * own server to get a server id. PIN lists are kept in Settings under a per-email key through
 * saveGuidedLicensePins and getGuidedLicensePins. signIn reports its network and validation
 * failures as a GuidedLoginException carrying a user-facing message, while refreshPins reports
 * failures through a callback and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MireLio.Model;
using MireLio.Util.Users;
using Newtonsoft.Json.Linq;

namespace MireLio.Util.Guided
{
    public static class GuidedService
    {
        public static string URL_GUIDED_AUTH { get { return MireLio.Util.KStrings.onServer("https://mirelio.example/api/guided/auth"); } }
        public static string URL_GUIDED_PINS_REFRESH { get { return MireLio.Util.KStrings.onServer("https://mirelio.example/api/guided/pins/refresh"); } }

        /// <summary>
        /// Carries the HTTP status together with the parsed reply; body is null when the reply text
        /// is not a JSON object, so callers read it with null-conditional access.
        /// </summary>
        private class HttpResult { public HttpStatusCode status; public JObject body; }

        /// <summary>
        /// Keeps the first and last two characters and stars the rest, so "ABCDEFGH" becomes
        /// "AB****GH". A PIN of four characters or fewer is fully starred, and null is treated as
        /// empty.
        /// </summary>
        public static string maskGuidedPin(string pin)
        {
            pin = pin ?? "";
            if (pin.Length <= 4) return new string('*', pin.Length);
            return pin.Substring(0, 2) + new string('*', pin.Length - 4) + pin.Substring(pin.Length - 2);
        }

        /// <summary>Derive a username from the student's GuidED email.</summary>
        public static string usernameFromEmail(string email)
        {
            var username = Regex.Replace((email ?? "").Split('@')[0].ToLowerInvariant(), "[^a-z0-9_-]", "_");
            return username.Length > 0 ? username : "guided_student";
        }

        private static string pinsKey(string email) { return "guided_license_pins_" + (email ?? "").Trim().ToLowerInvariant(); }

        public static void saveGuidedLicensePins(string email, List<GuidedLicensePin> pins)
        {
            // A blank email has no storage key, so nothing is saved. A null list is stored as an
            // empty array, replacing any earlier list.
            if (string.IsNullOrWhiteSpace(email)) return;
            Settings.getInstance().setValueAndSave(pinsKey(email), JArray.FromObject(pins ?? new List<GuidedLicensePin>()));
        }

        public static List<GuidedLicensePin> getGuidedLicensePins(string email)
        {
            if (string.IsNullOrWhiteSpace(email)) return new List<GuidedLicensePin>();
            // A missing entry, or one that is not a JSON array, yields an empty list rather than
            // null.
            var arr = Settings.getInstance().getSettingsData()[pinsKey(email)] as JArray;
            return arr?.ToObject<List<GuidedLicensePin>>() ?? new List<GuidedLicensePin>();
        }

        private static async Task<HttpResult> postJson(string url, JObject body, TimeSpan timeout)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            request.Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            request.Headers.Accept.ParseAdd("application/json");
            // The token source cancels SendAsync once the timeout passes, and the cancellation
            // exception reaches the caller. Connection errors also propagate from here.
            using (var cts = new CancellationTokenSource(timeout))
            {
                var response = await NetworkClient.client.SendAsync(request, cts.Token);
                var raw = await response.Content.ReadAsStringAsync();
                JObject parsed = null;
                // A reply that is not valid JSON, or is JSON but not an object, leaves body null;
                // the status is still returned so callers can fall back to status-based messages.
                try { parsed = JToken.Parse(raw) as JObject; } catch (Exception) { }
                return new HttpResult { status = response.StatusCode, body = parsed };
            }
        }

        /// <summary>
        /// Adds the partner name and a fixed app_version to the given object in place and returns
        /// that same object.
        /// </summary>
        private static JObject withPartner(JObject body)
        {
            body["partner"] = KStrings.PARTNER_USERNAME;
            body["app_version"] = "2027";
            return body;
        }

        private static string messageFrom(JObject body)
        {
            // Returns null for a null body, a missing message or a whitespace-only one, so callers
            // can chain a default with '??'.
            var message = body?["message"]?.ToString()?.Trim();
        return string.IsNullOrEmpty(message) ? null : message;
        }

        public static async Task<UserProfile> signIn(string email, string password, bool isAddingProfile)
        {
            HttpResult response;
            try
            {
                // Timeouts are caught separately so a slow request gets its own message; any other
                // failure gets the connection message.
                response = await postJson(URL_GUIDED_AUTH, new JObject { ["email"] = email.Trim(), ["password"] = password }, TimeSpan.FromSeconds(35));
            }
            catch (TaskCanceledException)
            {
                throw new GuidedLoginException("The sign-in request took too long. Please try again.");
            }
            catch (Exception)
            {
                throw new GuidedLoginException("We could not connect to GuidED. Check your connection and try again.");
            }

            // Any status outside 200–299 fails. A server-supplied message comes first, then 401
            // and 403 get their own wording, and all other statuses share the connection message.
            if (response.status < HttpStatusCode.OK || response.status >= HttpStatusCode.MultipleChoices)
            {
                var message = messageFrom(response.body);
                if (message != null) throw new GuidedLoginException(message);
                if (response.status == HttpStatusCode.Unauthorized) throw new GuidedLoginException("That email or password was not recognized.");
                if (response.status == HttpStatusCode.Forbidden) throw new GuidedLoginException("This GuidED account is currently unavailable. Please contact GuidED support.");
                throw new GuidedLoginException("We could not connect to GuidED. Check your connection and try again.");
            }

            var data = response.body?["data"] as JObject;
            // Success needs a JSON boolean true plus a data object; a string such as "true", or a
            // missing flag, counts as failure.
            if (response.body?["success"]?.Type != JTokenType.Boolean || !(bool)response.body["success"] || data == null)
                throw new GuidedLoginException(messageFrom(response.body) ?? "We could not verify those details. Try again.");

            var name = data["name"]?.ToString()?.Trim() ?? "";
            var responseEmail = data["email"]?.ToString()?.Trim();
            // The email in the reply wins over the typed one, and the chosen email decides both
            // the derived username and the PIN storage key.
            var signInEmail = string.IsNullOrEmpty(responseEmail) ? email.Trim() : responseEmail;
            if (name.Length == 0 || signInEmail.Length == 0) throw new GuidedLoginException("Your GuidED profile is missing a name or email. Please contact GuidED support.");
            var guidedUserId = data["user_id"]?.ToString()?.Trim() ?? "";
            if (guidedUserId.Length == 0) throw new GuidedLoginException("Your GuidED profile ID is missing. Please contact GuidED support.");
            var phone = data["phone"]?.ToString()?.Trim();
            // A missing or blank phone is replaced by a fixed placeholder number.
            var userProfile = createTemporaryUser(guidedUserId, name, usernameFromEmail(signInEmail), string.IsNullOrEmpty(phone) ? "09000000000" : phone, signInEmail);
            // A missing available_pins array gives an empty list, and entries that are not JSON
            // objects are skipped before conversion.
            var pins = (data["available_pins"] as JArray)?.OfType<JObject>().Select(GuidedLicensePin.fromJson).ToList() ?? new List<GuidedLicensePin>();

            MireLio.Model.UserProfile existingGuidedProfile = null;
            // When adding a profile no registration request is made. A stored profile with the
            // same partner user id is reused; if none exists, the temporary user is saved with no
            // server id or registered key assigned here.
            if (isAddingProfile)
            {
                existingGuidedProfile = UserProfileService.getInstance().findByGuidedUserId(guidedUserId);
            }
            else
            {
                // Register the GuidED account with this app's server, which returns the server id stored on the profile.
                var registrationBody = new JObject
                {
                    ["id"] = null,
                    ["username"] = userProfile.username,
                    ["name"] = userProfile.name,
                    ["phone"] = userProfile.phone,
                    ["email"] = userProfile.email,
                    ["country"] = userProfile.country,
                    ["gender"] = userProfile.gender,
                    ["type"] = userProfile.type,
                    ["referrer"] = userProfile.referrer,
                    ["regno"] = userProfile.regNo,
                    ["user_meta"] = new JObject { ["guided_user_id"] = guidedUserId },
                    ["product_key"] = ActivationLogic.getInstance().getDeviceUniqueKey()
                };

                HttpResult registerResponse;
                try
                {
                    // Unlike the sign-in call, every failure here, timeout included, gets the
                    // connection message. The device key sent as product_key is the same one
                    // stored as registeredKey after success.
                    registerResponse = await postJson(MireLio.Util.KStrings.onServer("https://mirelio.example/api/offline-app/register"), registrationBody, TimeSpan.FromSeconds(35));
                }
                catch (Exception)
                {
                    throw new GuidedLoginException("We could not connect to GuidED. Check your connection and try again.");
                }

                // Only the success flag is checked here, not the HTTP status. A false or
                // non-boolean flag stops sign-in with the server's message or a default.
                if (registerResponse.body?["success"]?.Type != JTokenType.Boolean || !(bool)registerResponse.body["success"])
                    throw new GuidedLoginException(messageFrom(registerResponse.body) ?? "Your account was verified, but we could not finish setting up this app. Please try again.");

                int serverId;
                var registered = registerResponse.body["data"] as JObject;
                // The id may arrive as a JSON number or a numeric string, since it is parsed from
                // its text form. Anything else, including a missing data object, aborts.
                if (!int.TryParse(registered?["id"]?.ToString(), out serverId))
                    throw new GuidedLoginException("Your account was verified, but the app could not finish setting up your profile. Please try again.");

                userProfile.serverId = serverId;
                userProfile.registeredKey = ActivationLogic.getInstance().getDeviceUniqueKey();
            }

            // PINs are stored before the profile is created or switched, under the same email that
            // produced the username.
            saveGuidedLicensePins(signInEmail, pins);
            var profile = existingGuidedProfile ?? UserProfileService.getInstance().createGuidedProfile(userProfile);
            ActiveUserService.getInstance().switchProfile(profile.localUserId);
            return profile;
        }

        public static UserProfile createTemporaryUser(string guidedUserId, string name, string username, string phone, string email)
        {
            // Builds an in-memory profile with fixed defaults for country, gender and type; signIn
            // saves it later through createGuidedProfile.
            var profile = UserProfile.createNew(name, true);
            profile.username = username;
            profile.phone = phone;
            profile.email = email;
            profile.country = "Nigeria";
            profile.gender = "male";
            profile.type = "student";
            profile.guidedUserId = guidedUserId;
            return profile;
        }

        public static async Task<List<GuidedLicensePin>> refreshPins(string guidedUserId, Action<string> onFail)
        {
            // A null or blank id is reported through onFail and no request is sent.
            var userId = guidedUserId?.Trim() ?? "";
            if (userId.Length == 0) { onFail("Your GuidED account ID is unavailable. Please sign in again."); return null; }
            try
            {
                // Timeouts and network errors fall into the catch below and are reported as an
                // unreachable server. The refreshed list is returned, not saved, so storing it is
                // up to the caller.
                var response = await postJson(URL_GUIDED_PINS_REFRESH, withPartner(new JObject { ["guided_user_id"] = userId }), TimeSpan.FromSeconds(30));
                // As in sign-in, both a 2xx status and a JSON boolean success of true are
                // required.
                if (response.status < HttpStatusCode.OK || response.status >= HttpStatusCode.MultipleChoices || response.body?["success"]?.Type != JTokenType.Boolean || !(bool)response.body["success"])
                { onFail(messageFrom(response.body) ?? "Could not refresh your GuidED PINs. Please try again."); return null; }
                // PINs sit under data.pins. A missing data object or pins array counts as failure,
                // while an empty array returns an empty list.
                var pins = (response.body["data"] as JObject)?["pins"] as JArray;
                if (pins == null) { onFail("The refreshed GuidED pin list is unavailable."); return null; }
                return pins.OfType<JObject>().Select(GuidedLicensePin.fromJson).ToList();
            }
            catch (Exception) { onFail("Could not reach the server. Check your connection and try again."); return null; }
        }

        public static Task<string> activateWithPin(string pin, string guidedUserId, Action<string> onMessage)
        {
            return Activation.ActivationFlow.activateWithPin(pin, guidedUserId, onMessage);
        }
    }
}
