/*
 * Builds discussion comments and their quoted replies from loosely shaped API JSON and exposes
 * ready-made display strings. fromJson reads the author from either an author or an app_user
 * object and tolerates missing or non-numeric ids. It hands any quoted_comment object to
 * EventCommentQuote.fromJson, which shares resolveAuthorName, so both use the same name fallback.
 */
using Newtonsoft.Json.Linq;

namespace MireLio.Model
{
    public class EventComment
    {
        public int id { get; set; }
        public string authorName { get; set; } = "Student";

        public int? authorId { get; set; }
        public string authorKind { get; set; }

        // API's `created_at` field
        public string createdAt { get; set; } = "";

        public string content { get; set; } = "";

        // Replies — embedded quoted-comment projection.
        public int? quotedCommentId { get; set; }
        public EventCommentQuote quote { get; set; }

        /// <summary>
        /// Uses name if it is non-blank after trimming, else username, else "Student", and returns
        /// the chosen value untrimmed. A null author gives "Student".
        /// </summary>
        internal static string resolveAuthorName(JObject author)
        {
            if (!string.IsNullOrEmpty(author?["name"]?.ToString()?.Trim())) 
                return author["name"].ToString();
            return !string.IsNullOrEmpty(author?["username"]?.ToString()?.Trim()) ? author["username"].ToString() : "Student";
        }

        /// <summary>
        /// Returns null for a missing token, a JSON null or text that does not parse as an int, so
        /// "12" gives 12 and "abc" gives null.
        /// </summary>
        private static int? asInt(JToken token) =>
            token == null || token.Type == JTokenType.Null || !int.TryParse(token.ToString(), out var parsed)
                ? (int?)null
                : parsed;

        public static EventComment fromJson(JObject json)
        {
            var author = json["author"] as JObject ?? json["app_user"] as JObject;
            var quote = json["quoted_comment"] as JObject;
            // id falls back to 0. authorKind falls back to "app_user" when author_kind is missing
            // but an app_user key exists. isMine is never set here and stays false until assigned.
            return new EventComment
            {
                id = asInt(json["id"]) ?? 0,
                authorId = asInt(author?["id"]),
                authorKind = json["author_kind"]?.ToString() ?? (json["app_user"] != null ? "app_user" : null),
                quotedCommentId = asInt(json["quoted_comment_id"]),
                content = json["content"]?.ToString() ?? "",
                authorName = resolveAuthorName(author),
                createdAt = json["created_at"]?.ToString() ?? "",
                quote = quote == null ? null : EventCommentQuote.fromJson(quote)
            };
        }

        public bool isMine { get; set; }
        public string headerText => isMine ? authorName + " · You" : authorName;
        /// <summary>
        /// Takes the first character of the trimmed name in upper case, so " student" gives S, and
        /// a blank name gives ?.
        /// </summary>
        public string avatarText => !string.IsNullOrWhiteSpace(authorName) ? authorName.Trim().Substring(0, 1).ToUpperInvariant() : "?";
        public bool hasQuote => quote != null;

        // Local calendar day/month/year.
        public string timeLabel
        {
            get
            {
                if (!System.DateTime.TryParse(createdAt, out var date))
                    return "";
                // ToLocalTime treats a parsed value with no time zone as UTC. Day and month print
                // without leading zeros.
                date = date.ToLocalTime();
                return $"{date.Day}/{date.Month}/{date.Year}";
            }
        }
    }

    // Embedded projection of a quoted comment.
    public class EventCommentQuote
    {
        public string authorName { get; set; } = "Student";
        public string replyingTo => $"Replying to {authorName}";
        public string content { get; set; } = "";
        public static EventCommentQuote fromJson(JObject json)
        {
            var author = json["author"] as JObject ?? json["app_user"] as JObject;
            return new EventCommentQuote { authorName = EventComment.resolveAuthorName(author), content = json["content"]?.ToString() ?? "" };
        }
    }
}
