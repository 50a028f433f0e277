/*
 * Client for the AI tutor's conversation endpoints. Every network call goes through request, which
 * first obtains the app user ID and device key through identity, sends them as headers with a
 * 60-second limit, and returns the reply as a JObject. Transport failures, HTTP errors and
 * unreadable bodies all surface as AiApiException with a kind. Public methods then shape the
 * JObject with the model fromJson methods, and parse turns FormatException into MalformedResponse.
 * buildLearningContext prepares the progress summary that sendMessage can attach.
 */
using MireLio.Model;
using MireLio.Util.Users;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace MireLio.Util.AiChat
{
    public class AiChatRepository
    {
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(60);
        private static string conversationsUrl => MireLio.Util.KStrings.onServer("https://portal.example/api/ai-tutor/v1/conversations");

        /// <summary>
        /// Returns the registered user ID and the trimmed device key. A blank key fails as Server,
        /// and an InvalidOperationException from registration is reported as Offline.
        /// ensureRegisteredBaseUser is awaited before each request.
        /// </summary>
        private async Task<Tuple<int, string>> identity()
        {
            var productKey = ActivationLogic.getInstance().getDeviceUniqueKey()?.Trim();
            if (string.IsNullOrEmpty(productKey))
                throw new AiApiException(AiApiErrorKind.Server, "AI assistant is temporarily unavailable. Please try again shortly.");
            try { return Tuple.Create(await AppUserRegistrationService.ensureRegisteredBaseUser(), productKey); }
            catch (InvalidOperationException) { throw new AiApiException(AiApiErrorKind.Offline, "Connect to the internet to start an online chat."); }
        }

        private async Task<JObject> request(HttpMethod method, string url, object body = null, bool retry = false)
        {
            var id = await identity();
            // Uses a factory rather than one message because an HttpRequestMessage cannot be sent
            // twice, so the retry needs a fresh copy. GET and DELETE carry no body; other methods
            // send body as JSON, or "{}" when body is null.
            Func<HttpRequestMessage> build = () =>
            {
                var message = new HttpRequestMessage(method, url);
                message.Headers.Accept.ParseAdd("application/json");
                message.Headers.Add("X-App-User-ID", id.Item1.ToString());
                message.Headers.Add("X-App-User-Key", id.Item2);
                if (method != HttpMethod.Get && method != HttpMethod.Delete)
                    message.Content = new StringContent(JsonConvert.SerializeObject(body ?? new object()), Encoding.UTF8, "application/json");
                return message;
            };
            HttpResponseMessage response;
            string text;
            try
            {
                using (var cts = new CancellationTokenSource(timeout))
                {
                    response = await NetworkClient.client.SendAsync(build(), cts.Token);
                    // Only calls with retry set (listing and reading) resend, and only once, for
                    // 408, 500, 502, 503 and 504. Both attempts share the one 60-second token, so
                    // a retry never extends the total wait.
                    if (retry && new[] { (HttpStatusCode)408, HttpStatusCode.InternalServerError, HttpStatusCode.BadGateway, HttpStatusCode.ServiceUnavailable, HttpStatusCode.GatewayTimeout }.Contains(response.StatusCode))
                        response = await NetworkClient.client.SendAsync(build(), cts.Token);
                    text = await response.Content.ReadAsStringAsync();
                }
            }
            catch (TaskCanceledException) { throw new AiApiException(AiApiErrorKind.Offline, "The request timed out. Check the saved conversation before trying again."); }
            catch (HttpRequestException) { throw new AiApiException(AiApiErrorKind.Offline, "AI assistant could not reach the server. It will not queue this message for later."); }
            // Reached only after a full response. A non-success status, even after the retry, is
            // mapped by error.
            if (!response.IsSuccessStatusCode) throw error(response.StatusCode, text);
            try
            {
                // A body that is not JSON, or is JSON but not an object (such as an array),
                // becomes MalformedResponse.
                if (!(JToken.Parse(text) is JObject json)) throw new FormatException();
                return json;
            }
            catch (Exception) { throw new AiApiException(AiApiErrorKind.MalformedResponse, "AI assistant returned an unreadable response. Try again later."); }
        }

        /// <summary>
        /// The server's message is used only for 422 and 429; every other status gets a fixed text.
        /// Statuses not listed, such as 400 or 500, become Server. A body that is not a JSON object
        /// leaves message null.
        /// </summary>
        private static AiApiException error(HttpStatusCode status, string body)
        {
            string message = null;
            try { message = (JToken.Parse(body) as JObject)?["message"]?.ToString(); } catch { }
            switch (status)
            {
                case HttpStatusCode.Unauthorized: return new AiApiException(AiApiErrorKind.Authentication, "This app profile could not be verified. Reconnect to the internet and try again.");
                case HttpStatusCode.Forbidden: return new AiApiException(AiApiErrorKind.Permission, "Your account does not have access to online AI assistant.");
                case HttpStatusCode.NotFound: return new AiApiException(AiApiErrorKind.NotFound, "That conversation is no longer available.");
                case (HttpStatusCode)422: return new AiApiException(AiApiErrorKind.Validation, message ?? "Please check your message and try again.");
                case (HttpStatusCode)429: return new AiApiException(AiApiErrorKind.RateLimit, message ?? "You have reached the chat limit. Try again later.");
                case HttpStatusCode.ServiceUnavailable: return new AiApiException(AiApiErrorKind.ProviderUnavailable, "AI assistant is temporarily unavailable. Your message was not saved; you can try again.");
                default: return new AiApiException(AiApiErrorKind.Server, "AI assistant could not complete that request. Please try again later.");
            }
        }

        /// <summary>
        /// Only FormatException is converted, with the caller's message as the text; other
        /// exceptions pass through unchanged.
        /// </summary>
        private static T parse<T>(Func<T> parser, string message)
        {
            try { return parser(); } catch (FormatException) { throw new AiApiException(AiApiErrorKind.MalformedResponse, message); }
        }

        public async Task<List<string>> listConversationIds()
        {
            // Retried on transient statuses. A reply without a data array is malformed, and
            // entries without a non-blank id are dropped.
            var json = await request(HttpMethod.Get, conversationsUrl, null, true);
            if (!(json["data"] is JArray array)) throw new AiApiException(AiApiErrorKind.MalformedResponse, "AI assistant returned an unreadable conversation list.");
            return array.OfType<JObject>().Select(c => c["id"]?.ToString()).Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
        }

        public async Task<AiConversation> createConversation()
        {
            // Posts "{}" and is not retried, so a transient failure is reported rather than
            // resent.
            var response = await request(HttpMethod.Post, conversationsUrl);
            return parse(() => AiConversation.fromJson(response), "AI assistant returned an unreadable conversation. Please try again later.");
        }

        public async Task<AiConversation> readConversation(string id)
        {
            // The ID is URL-escaped, so slashes or spaces in it stay within one path segment.
            var response = await request(HttpMethod.Get, conversationsUrl + "/" + Uri.EscapeDataString(id), null, true);
            return parse(() => AiConversation.fromJson(response), "AI assistant returned an unreadable conversation. Please try again later.");
        }

        public Task deleteConversation(string id)
        {
            // The reply is discarded, but request still needs it to parse as a JSON object.
            return request(HttpMethod.Delete, conversationsUrl + "/" + Uri.EscapeDataString(id));
        }

        /// <summary>Rate a stored assistant reply (helpful / not_helpful).</summary>
        public async Task submitFeedback(string conversationId, string messageId, string rating)
        {
            // Message IDs must be all digits, so a "pending-..." ID or null is rejected before any
            // network call. Digits need no escaping, so the ID goes into the path as is.
            if (!Regex.IsMatch(messageId ?? "", "^\\d+$") || (rating != "helpful" && rating != "not_helpful"))
                throw new AiApiException(AiApiErrorKind.Validation, "This reply cannot receive feedback right now.");
            await request(HttpMethod.Post,
                conversationsUrl + "/" + Uri.EscapeDataString(conversationId) + "/messages/" + messageId + "/feedback",
                new Dictionary<string, object> { ["rating"] = rating });
        }

        public async Task<List<AiMessage>> sendMessage(string conversationId, string text, Dictionary<string, object> learningContext)
        {
            // Not retried. The context key is sent only when learningContext is non-null.
            var payload = new Dictionary<string, object> { ["message"] = text };
            if (learningContext != null) payload["context"] = learningContext;
            var response = await request(HttpMethod.Post, conversationsUrl + "/" + Uri.EscapeDataString(conversationId) + "/messages", payload);
            return parse(() =>
            {
                if (response["conversation_id"] == null || !(response["messages"] is JArray array)) throw new FormatException("AI assistant returned an incomplete reply.");
                var turnSources = (response["sources"] as JArray)?.OfType<JObject>().Select(AiSource.fromJson).ToList() ?? new List<AiSource>();
                var turnCards = AiMessage.catalogue(response["catalogue_cards"] as JArray);
                // Assistant messages that lack their own sources or catalogue lines get the
                // turn-level ones, and all such messages share the same list instances; user
                // messages keep theirs. For example, a user message and a reply with no sources,
                // plus two top-level sources, give the reply both sources.
                return array.OfType<JObject>().Select(AiMessage.fromJson).Select(m =>
                {
                    if (!m.isUser && m.sources.Count == 0) m.sources = turnSources;
                    if (!m.isUser && m.catalogueLines.Count == 0) m.catalogueLines = turnCards;
                    return m;
                }).ToList();
            }, "AI assistant returned an unreadable reply. Check the saved conversation before retrying.");
        }

        /// <summary>
        /// Summarizes progress with the first five courses and the first five weak topics, with
        /// percentages rounded to whole numbers. Math.Round rounds halves to even, so 72.5 becomes
        /// 72 and 73.5 becomes 74. A topic with no topic object sends a null title and zeros.
        /// local_topics is always an empty list, and a null context throws NullReferenceException.
        /// </summary>
        public static Dictionary<string, object> buildLearningContext(StudyCoachContext context)
        {
            return new Dictionary<string, object>
            {
                ["learning_summary"] = new Dictionary<string, object>
                {
                    ["attempt_count"] = context.overallAttempts,
                    ["accuracy_percent"] = (int)Math.Round(context.overallAccuracyPercent),
                    ["courses"] = context.subjectPerformance.Take(5).Select(c => new Dictionary<string, object>
                    {
                        ["name"] = c.courseCode,
                        ["attempts"] = c.numOfAttempts,
                        ["accuracy_percent"] = (int)Math.Round(c.accuracyPercent)
                    }).ToList(),
                    ["topics_to_review"] = context.weakTopics.Take(5).Select(t => new Dictionary<string, object>
                    {
                        ["course"] = t.courseCode,
                        ["topic"] = t.topic?.topicTitle,
                        ["attempts"] = t.topic?.numOfAttempts ?? 0,
                        ["accuracy_percent"] = (int)Math.Round(t.topic?.accuracyPercent ?? 0)
                    }).ToList()
                },
                ["local_topics"] = new List<object>()
            };
        }
    }
}
