/*
 * Fetches and posts comments for one event over the network, checking each JSON reply for a
 * boolean success flag before reading anything from it. list builds a paged URL, sends it, passes
 * the reply through ensureSuccess and then parsePage. post builds a body, sends it and turns the
 * returned data object into an EventComment. A reply that is empty or lacks success set to true
 * ends as an EventCommentException, carrying the server's message when it has one.
 */
using MireLio.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MireLio.Util
{
    public static class EventCommentService
    {
        /// <summary>
        /// Sent as perPage on every list request.
        /// </summary>
        public const int PAGE_SIZE = 100;
        public const int MAX_LENGTH = 2000;

        /// <summary>
        /// Reads the token through its string form, so a missing token or text such as "abc" gives
        /// the fallback.
        /// </summary>
        private static int intOr(JToken token, int fallback)
        {
            int value;
            if (token == null || !int.TryParse(token.ToString(), out value))
                return fallback;
            return value;
        }

        internal static JObject ensureSuccess(JObject payload, string fallbackMessage)
        {
            if (payload == null || !payload.HasValues)
                throw new EventCommentException("The server returned an unreadable response.");

            JToken success = payload["success"];
            // Only a real JSON boolean counts: a string "true" or the number 1 still leads to the
            // exception below.
            bool isBoolean = success != null && success.Type == JTokenType.Boolean;
            if (isBoolean && (bool)payload["success"])
                return payload;

            // A missing or blank server message falls back to the caller's text.
            string message = payload["message"]?.ToString();
            throw new EventCommentException(string.IsNullOrWhiteSpace(message) ? fallbackMessage : message);
        }

        public static CommentPage parsePage(JObject payload, int requestedPage)
        {
            JObject pageData = payload["data"] as JObject;
            JArray rows = pageData?["data"] as JArray;
            // A reply without a nested data array yields an empty page with the defaults, page 1
            // of 1.
            if (rows == null)
                return new CommentPage();

            List<EventComment> comments = rows.OfType<JObject>().Select(EventComment.fromJson).ToList();
            // Rows are reversed, so the last row the server sent comes first.
            comments.Reverse();

            // Missing counters fall back: with no last_page and requestedPage 2, lastPage is 2 and
            // hasMore is false; a missing total becomes the number of rows read.
            return new CommentPage
            {
                comments = comments,
                currentPage = intOr(pageData["current_page"], requestedPage),
                lastPage = intOr(pageData["last_page"], requestedPage),
                total = intOr(pageData["total"], rows.Count)
            };
        }

        public static async Task<CommentPage> list(int eventId, int page = 1)
        {
            string url = KStrings.urlEventComments(eventId) + string.Format("?page={0}&perPage={1}", page, PAGE_SIZE);
            JObject response = await NetworkClient.get<JObject>(url, null);
            return parsePage(ensureSuccess(response, "Unable to load event comments."), page);
        }

        public static async Task<EventComment> post(int eventId, int appUserId, string content, int? quotedCommentId)
        {
            // Null content is sent as an empty string, and surrounding whitespace is trimmed.
            var body = new Dictionary<string, object>
            {
                { "app_user_id", appUserId },
                { "content", (content ?? "").Trim() }
            };
            // The quote key is left out entirely when no comment is quoted.
            if (quotedCommentId.HasValue)
                body["quoted_comment_id"] = quotedCommentId.Value;

            JObject response = await NetworkClient.postJson<JObject>(KStrings.urlEventComments(eventId), body, null);
            JObject data = ensureSuccess(response, "Unable to post your comment.")["data"] as JObject;
            if (data == null)
                throw new EventCommentException("The server returned an unexpected response.");
            return EventComment.fromJson(data);
        }

        /// <summary>
        /// Null when no base profile exists.
        /// </summary>
        public static int? baseAppUserId()
        {
            return Users.UserProfileService.getInstance().getBaseProfile()?.serverId;
        }

        public class CommentPage
        {
            public int total { get; set; }

            /// <summary>
            /// Page 2 of 3 has more; page 3 of 3 does not.
            /// </summary>
            public bool hasMore => currentPage < lastPage;

            public List<EventComment> comments { get; set; } = new List<EventComment>();

            public int currentPage { get; set; } = 1;

            public int lastPage { get; set; } = 1;
        }

        public class EventCommentException : Exception
        {
            public EventCommentException(string message) : base(message)
            {
            }
        }
    }
}
