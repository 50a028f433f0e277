/*
 * Wraps an organizer web API for packages, courses, events and exams in async methods that return
 * plain JObject data. Instances come only from create, which first awaits a registered user id
 * that is then attached to every request marked as needing identity. Every public call goes
 * through request, which sends over a shared client and checks the reply's success envelope. It
 * hands back the reply's data member and turns each failure into an OrganizerEventException with a
 * user-facing message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MireLio.Util.OnlineEvents
{
    public class OnlineEventService
    {
        /// <summary>
        /// One token source spans both the send and the body read, so this limit covers the whole
        /// exchange.
        /// </summary>
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(35);
        public int appUserId { get; }

        OnlineEventService(int appUserId)
        {
            this.appUserId = appUserId;
        }

        public static async Task<OnlineEventService> create()
        {
            var userId = await Users.AppUserRegistrationService.ensureRegisteredBaseUser();
            return new OnlineEventService(userId);
        }

        async Task<JToken> request(HttpMethod method, string path, object body = null, bool requiresIdentity = true)
        {
            // Identity goes into the query string here and, when there is a body, into the JSON
            // body as well; the separator check keeps a path that already has a query string
            // valid.
            var url = MireLio.Util.KStrings.onServer($"https://service.example/api/{path}");
            if (requiresIdentity)
                url += (url.Contains("?") ? "&" : "?") + $"app_user_id={appUserId}";

            var request = new HttpRequestMessage(method, url);
            request.Headers.Accept.ParseAdd("application/json");

            if (body != null)
            {
                // The body is turned into a JObject first so the user id can be added as one more
                // property before it is written compactly as UTF-8.
                var jsonBody = JObject.FromObject(body);
                if (requiresIdentity)
                    jsonBody["app_user_id"] = appUserId;
                request.Content = new StringContent(jsonBody.ToString(Formatting.None), Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response;
            string text;
            try
            {
                using (var cts = new CancellationTokenSource(timeout))
                {
                    response = await NetworkClient.client.SendAsync(request, cts.Token);
                    text = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                // Any failure while sending or reading, including cancellation by the timeout, is
                // logged with the path and replaced by one generic connection message.
                Helpers.log($"OnlineEventService {path}: {ex.Message}", false);
                throw new OrganizerEventException("Could not reach the server. Check your connection and try again.");
            }

            JToken root;
            // The body is parsed before the status is checked, so an error reply that is not valid
            // JSON reports an unreadable response instead of the server's own error text.
            try { root = JToken.Parse(text); }
            catch { throw new OrganizerEventException("The server returned an unreadable response. Try again."); }

            var payload = root as JObject;
            if (!response.IsSuccessStatusCode)
            {
                var message = payload?["message"]?.ToString();
                throw new OrganizerEventException(string.IsNullOrWhiteSpace(message)
                    ? "Could not complete that request. Try again."
                    : message);
            }

            if (payload == null)
                throw new OrganizerEventException("The server returned an unexpected response. Try again.");
            // A success status alone is not enough: the reply must also carry a boolean success
            // flag set to true, and only then is its data member returned, which may itself be
            // null.
            if (payload["success"] == null || payload["success"].Type != JTokenType.Boolean || !(bool)payload["success"])
                throw new OrganizerEventException(payload["message"]?.ToString() ?? "Could not complete that request. Try again.");
            return payload["data"];
        }

        static List<JObject> paginatorItems(JToken data)
        {
            var list = (data as JObject)?["data"] as JArray;
            return list?.OfType<JObject>().ToList() ?? new List<JObject>();
        }

        public async Task<List<JObject>> packages()
        {
            // Packages and courses are fetched without the user id; packages use one fixed country
            // filter and arrive as a bare array.
            var data = await request(HttpMethod.Get, "organizer/packages?country=Nigeria", requiresIdentity: false);
            return (data as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
        }

        public async Task<List<JObject>> courses(int examContentId)
        {
            var data = await request(HttpMethod.Get, $"organizer/exam-bodies/{examContentId}/courses", requiresIdentity: false);
            var courses = (data as JObject)?["courses"] as JArray;
            return courses?.OfType<JObject>().ToList() ?? new List<JObject>();
        }

        public async Task<List<JObject>> events()
        {
            return paginatorItems(await request(HttpMethod.Get, "organizer/events"));
        }

        public async Task<JObject> createEvent(object payload)
        {
            // When data is not an object an empty JObject is returned, so callers need not check
            // for null.
            return (await request(HttpMethod.Post, "organizer/events", payload)) as JObject ?? new JObject();
        }

        public async Task<JObject> getEvent(int id)
        {
            return (await request(HttpMethod.Get, $"organizer/events/{id}")) as JObject ?? new JObject();
        }

        public async Task<JObject> updateEvent(int id, object payload)
        {
            return (await request(HttpMethod.Put, $"organizer/events/{id}", payload)) as JObject ?? new JObject();
        }

        public Task deleteEvent(int id)
        {
            // The task is returned without being awaited, so a failure surfaces only when the
            // caller awaits it.
            return request(HttpMethod.Delete, $"organizer/events/{id}");
        }

        public async Task<List<JObject>> exams(int eventId)
        {
            return paginatorItems(await request(HttpMethod.Get, $"organizer/events/{eventId}/exams"));
        }

        public async Task<JObject> exam(int id)
        {
            return (await request(HttpMethod.Get, $"organizer/exams/{id}")) as JObject ?? new JObject();
        }

        public static string formatDate(string value)
        {
            // Blank or unparseable text is returned unchanged, with null becoming an empty string;
            // UTC values are shown in local time.
            if (string.IsNullOrWhiteSpace(value) || !DateTime.TryParse(value, out var date))
                return value ?? "";
            if (date.Kind == DateTimeKind.Utc)
                date = date.ToLocalTime();
            return date.ToString("ddd, d MMM yyyy • h:mm tt");
        }

        public static string inviteText(JObject ev, string appName)
        {
            return
                $"You are invited to take {ev?["title"]?.ToString() ?? "an exam event"} on {appName}. Enter event code {ev?["code"]} in the app.";
        }
    }
}
