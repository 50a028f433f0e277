/*
 * Validates and normalizes access PINs, then activates one online. activateWithPin builds a JSON
 * payload from the PIN, the active profile's email and phone, and fixed app fields, and posts it
 * with a 30-second limit through NetworkClient.client. It returns the server's activation_code.
 * Failures are passed as user-facing text to the onMessage callback, and the method then returns
 * null instead of throwing, so callers only check for null.
 */
using MireLio.Util.Users;
using MireLio.Util.OnlineEvents;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MireLio.Util.Activation
{
    public static class ActivationFlow
    {
        /// <summary>
        /// True when the whitespace-free value has at least 12 characters and everything after the
        /// first character is a digit; the first character may be anything. For example " A123 4567
        /// 8901" becomes "A12345678901", which has 12 characters and passes; null becomes "" and
        /// fails.
        /// </summary>
        public static bool isValidCodeOrPin(string codeOrPin)
        {
            codeOrPin = normalize(codeOrPin);
            // The length check runs first, so Substring(1) never sees an empty string.
            return codeOrPin.Length >= 12 && Regex.IsMatch(codeOrPin.Substring(1), "^[0-9]+$");
        }

        /// <summary>
        /// Removes all whitespace, including inner spaces and line breaks, and maps null to an
        /// empty string so callers can use the result directly.
        /// </summary>
        public static string normalize(string value) => Regex.Replace(value ?? "", "\\s+", "");

        /// <summary>
        /// Activates online with a PIN and returns the access code, or null
        /// after reporting a message.
        /// </summary>
        public static async Task<string> activateWithPin(string pin, string guidedUserId, Action<string> onMessage)
        {
            // The profile may be null; in that case email and phone are sent as JSON nulls.
            var profile = ActiveUserService.getInstance().getActiveProfile();
            var payload = new JObject
            {
                ["pin"] = normalize(pin),
                ["product_key"] = ActivationLogic.getInstance().getProductKey(),
                ["email"] = profile?.email,
                ["phone"] = profile?.phone,
                ["activation_type"] = "pin",
                ["device_type"] = "mobile",
                ["partner"] = KStrings.PARTNER_USERNAME,
                ["app_version"] = "2027"
            };
            if (!string.IsNullOrWhiteSpace(guidedUserId))
            {
                payload["guided_user_id"] = guidedUserId.Trim();
            }

            try
            {
                using (var content = new StringContent(payload.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json"))
                using (var request = new HttpRequestMessage(HttpMethod.Post, MireLio.Util.KStrings.onServer("https://portal.example/api/offline-app/activate")))
                {
                    request.Content = content;
                    request.Headers.Accept.ParseAdd("application/json");
                    // The token cancels the send after 30 seconds, and the cancellation lands in
                    // the TaskCanceledException handler below.
                    using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                    {
                        var response = await NetworkClient.client.SendAsync(request, timeout.Token);
                        var body = await response.Content.ReadAsStringAsync();
                        JObject json = null;
                        // Invalid JSON, or a body that is not an object, leaves json null, so the
                        // checks below fall back to their default messages.
                        try { json = JToken.Parse(body) as JObject; }
                        catch { /* server replied with non-JSON */ }

                        var message = json?["message"]?.ToString();
                        // An HTTP error shows the server's message when it has one, and otherwise
                        // a generic hint to check the PIN.
                        if (!response.IsSuccessStatusCode)
                        {
                            onMessage(string.IsNullOrWhiteSpace(message) ? "Activation failed. Please check the PIN and try again." : message);
                            return null;
                        }

                        // Success needs a real JSON boolean true; a missing field, a string such
                        // as "true", or false all end here.
                        if (json == null || json["success"]?.Type != JTokenType.Boolean || !(bool)json["success"])
                        {
                            onMessage(string.IsNullOrWhiteSpace(message) ? "Operation failed" : message);
                            return null;
                        }

                        var accessCode = json["activation_code"]?.ToString();
                        if (string.IsNullOrEmpty(accessCode))
                        {
                            onMessage("Activation could not be completed. Please try again.");
                            return null;
                        }

                        return accessCode;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                onMessage("The activation took too long. Check your internet connection and try again.");
            }
            catch (Exception ex)
            {
                Helpers.log("ActivationFlow.activateWithPin: " + ex.Message);
                onMessage("We couldn't reach the activation server. Check your internet connection and try again.");
            }
            return null;
        }
    }
}
