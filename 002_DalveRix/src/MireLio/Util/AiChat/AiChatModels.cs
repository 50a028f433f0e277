/*
 * Models for the AI tutor's JSON replies. Each fromJson builds an object from a Newtonsoft
 * JObject, fills defaults for missing fields, and throws FormatException when a required field is
 * absent or invalid. AiConversation parses its messages with AiMessage.fromJson, which parses
 * sources with AiSource.fromJson and turns catalogue cards into display strings. AiApiException
 * carries an AiApiErrorKind so callers can tell failure categories apart.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Util.AiChat
{
    public enum AiApiErrorKind
    {
        Validation,
        Authentication,
        Permission,
        NotFound,
        RateLimit,
        ProviderUnavailable,
        Offline,
        Server,
        MalformedResponse
    }

    public class AiApiException : Exception
    {
        public AiApiErrorKind kind { get; }

        public AiApiException(AiApiErrorKind kind, string message) : base(message)
        {
            this.kind = kind;
        }
    }

    public class AiSource
    {
        public string type { get; set; }
        public string title { get; set; }
        public Uri uri { get; set; }
        public bool hasLink => uri != null;

        public static AiSource fromJson(JObject json)
        {
            Uri parsedUri;
            var value = json["url"]?.ToString();
            var uri = value != null && Uri.TryCreate(value, UriKind.Absolute, out parsedUri) &&
                parsedUri.Scheme == Uri.UriSchemeHttps && !string.IsNullOrEmpty(parsedUri.Host) &&
                string.IsNullOrEmpty(parsedUri.UserInfo) ? new Uri(value) : null;
            return new AiSource
            {
                type = json["type"]?.ToString() ?? "source",
                title = json["title"]?.ToString() ?? "Source",
                uri = uri
            };
        }
    }

    public class AiMessage
    {
        public string id { get; set; } = "";
        public bool isUser { get; set; }
        public string content { get; set; } = "";
        public List<AiSource> sources { get; set; } = new List<AiSource>();
        public List<string> catalogueLines { get; set; } = new List<string>();
        /// <summary>
        /// True for IDs with the "pending-" prefix; id defaults to "", so a message built without
        /// an ID is not pending.
        /// </summary>
        public bool isPending => id.StartsWith("pending-");

        public static AiMessage fromJson(JObject json)
        {
            var role = json["role"]?.ToString();
            // Any role other than user or assistant, including a missing one, rejects the message,
            // and through AiConversation.fromJson the whole conversation.
            if (role != "user" && role != "assistant")
                throw new FormatException("Message has an unsupported role.");
            var metadata = json["metadata"] as JObject;
            // Top-level sources and catalogue_cards win, and metadata is consulted only when the
            // top-level key is absent. A value that is not an array yields no sources or lines.
            var sourcesToken = json["sources"] ?? metadata?["sources"];
            var sources = sourcesToken as JArray;
            var cardsToken = json["catalogue_cards"] ?? metadata?["catalogue_cards"];
            return new AiMessage
            {
                id = json["id"]?.ToString() ?? "",
                isUser = role == "user",
                content = (json["content"] ?? json["text"])?.ToString() ?? "",
                sources = sources?.OfType<JObject>().Select(AiSource.fromJson).ToList() ?? new List<AiSource>(),
                catalogueLines = catalogue(cardsToken as JArray)
            };
        }

        /// <summary>Compact, human-readable lines for catalogue cards:
        /// institution, faculty, department, state, cut-off, top subjects.</summary>
        internal static List<string> catalogue(JArray cards)
        {
            var result = new List<string>();
            // Non-object entries and a null array are skipped, giving an empty list. Only
            // institution and department cards with a non-blank institution produce a line.
            foreach (var card in cards?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var type = card["type"]?.ToString();
                if (type != "institution" && type != "department")
                    continue;
                var institution = card["institution"]?.ToString()?.Trim();
                if (string.IsNullOrEmpty(institution))
                    continue;
                var parts = new List<string> { institution };
                foreach (var field in new[] { "faculty", "department", "state" })
                {
                    var value = card[field]?.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(value))
                        parts.Add(value);
                }
                var cutoff = card["cutoff_mark"]?.ToString();
                if (!string.IsNullOrWhiteSpace(cutoff))
                    parts.Add("cut-off " + cutoff);
                // Take(8) runs before blank subjects are dropped, so at most eight names appear.
                // Example: institution " Uni A ", state "North", cutoff_mark 200 and subjects
                // Maths and English give "Uni A · North · cut-off 200 · subjects: Maths, English".
                var subjects = (card["requirements"] as JArray)?.OfType<JObject>().Take(8)
                    .Select(r => r["subject"]?.ToString()?.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToList();
                if (subjects != null && subjects.Count > 0)
                    parts.Add("subjects: " + string.Join(", ", subjects));
                result.Add(string.Join(" · ", parts));
            }
            return result;
        }
    }

    public class AiConversation
    {
        public string id { get; set; }
        public List<AiMessage> messages { get; set; } = new List<AiMessage>();

        public static AiConversation fromJson(JObject json)
        {
            var id = json["id"]?.ToString();
            // A missing or blank id makes the conversation unreadable, while a missing messages
            // array just gives an empty list.
            if (string.IsNullOrWhiteSpace(id))
                throw new FormatException("Conversation is missing its ID.");
            return new AiConversation
            {
                id = id,
                messages = (json["messages"] as JArray)?.OfType<JObject>().Select(AiMessage.fromJson).ToList() ?? new List<AiMessage>()
            };
        }
    }
}
