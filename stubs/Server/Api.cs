/*
 * Stand-in for the program's web server: request reading, the reply envelopes its callers parse
 * (isSuccessful / success / ok with message and data), pagination, and the two answers the program
 * leaves to the server: theory marking and the study coach reply.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandInServer
{
    public static class Api
    {
        /// <summary>Form fields or a JSON object body, as one JsonObject.</summary>
        public static async Task<JsonObject> body(HttpRequest r)
        {
            if (r.HasFormContentType)
            {
                var o = new JsonObject();
                foreach (var kv in await r.ReadFormAsync()) o[kv.Key] = kv.Value.ToString();
                return o;
            }
            string text = await new StreamReader(r.Body).ReadToEndAsync();
            try { return JsonNode.Parse(text) as JsonObject ?? new JsonObject(); } catch { return new JsonObject(); }
        }

        public static string str(JsonObject o, string key) => o?[key]?.ToString() ?? "";
        public static int num(JsonObject o, string key) => int.TryParse(str(o, key), out int v) ? v : 0;
        public static JsonNode copy(JsonNode n) => n?.DeepClone();

        public static IResult json(JsonNode n, int status = 200) => Results.Text(n.ToJsonString(), "application/json", null, status);
        /// <summary>BaseResponse / GenericResponse envelope.</summary>
        public static IResult baseReply(bool ok, string message, JsonNode data = null, int status = 200) =>
            json(new JsonObject { ["isSuccessful"] = ok, ["message"] = message, ["data"] = data }, status);
        /// <summary>Envelope read through a boolean "success" flag.</summary>
        public static IResult successReply(bool ok, string message, JsonNode data = null, int status = 200) =>
            json(new JsonObject { ["success"] = ok, ["message"] = message, ["data"] = data }, status);

        /// <summary>PaginatedData: one page of items with its counters.</summary>
        public static JsonObject page(IEnumerable<JsonNode> all, HttpRequest r)
        {
            var items = all.ToList();
            int perPage = Math.Max(1, int.TryParse(r.Query["perPage"], out int pp) ? pp : 15);
            int current = Math.Max(1, int.TryParse(r.Query["page"], out int p) ? p : 1);
            int last = Math.Max(1, (items.Count + perPage - 1) / perPage);
            var slice = items.Skip((current - 1) * perPage).Take(perPage).Select(copy).ToArray();
            return new JsonObject
            {
                ["total"] = items.Count, ["per_page"] = perPage, ["current_page"] = current, ["last_page"] = last,
                ["from"] = slice.Length > 0 ? (current - 1) * perPage + 1 : null,
                ["to"] = slice.Length > 0 ? (current - 1) * perPage + slice.Length : null,
                ["data"] = new JsonArray(slice)
            };
        }

        static IEnumerable<string> words(string text) =>
            Regex.Matches(Regex.Replace(text ?? "", "<[^>]+>", " ").ToLowerInvariant(), "[a-z0-9]+").Select(m => m.Value);

        /// <summary>
        /// Marks an answer against a marking guide: the share of the guide's key words (four letters or
        /// more) that the answer uses, with a comment naming those it misses.
        /// </summary>
        public static JsonObject mark(int questionId, string attempt, string guide)
        {
            var keys = words(guide).Where(w => w.Length >= 4).Distinct().ToList();
            var used = new HashSet<string>(words(attempt));
            var missed = keys.Where(k => !used.Contains(k)).ToList();
            double score = keys.Count == 0 ? 0 : Math.Round(100.0 * (keys.Count - missed.Count) / keys.Count, 1);
            string comment = missed.Count == 0 ? "Your answer covers all the key points of the marking guide."
                : $"Your answer covers {keys.Count - missed.Count} of {keys.Count} key points. Missing: {string.Join(", ", missed.Take(10))}.";
            return new JsonObject { ["question_id"] = questionId, ["score"] = score, ["comment"] = comment };
        }

        /// <summary>The study coach reply, built from the question and the learning context sent with it.</summary>
        public static string coachReply(string question, JsonObject context)
        {
            var summary = context?["learning_summary"] as JsonObject;
            if (summary == null)
                return $"You asked: \"{question}\". No learning summary came with this message, so I cannot tell which topics you need; practise a few tests and ask again.";
            int attempts = num(summary, "attempt_count");
            if (attempts == 0)
                return $"You asked: \"{question}\". You have no practice attempts yet; take a practice test so I can see where you need help.";
            var reply = $"You asked: \"{question}\". Across {attempts} attempts your accuracy is {num(summary, "accuracy_percent")}%.";
            var weakest = (summary["courses"] as JsonArray)?.OfType<JsonObject>().OrderBy(c => num(c, "accuracy_percent")).FirstOrDefault();
            if (weakest != null)
                reply += $" Your weakest subject is {str(weakest, "name")} at {num(weakest, "accuracy_percent")}% over {num(weakest, "attempts")} attempts.";
            var topics = (summary["topics_to_review"] as JsonArray)?.OfType<JsonObject>().OrderBy(t => num(t, "accuracy_percent")).ToList();
            if (topics != null && topics.Count > 0)
                reply += " Review these topics first: " + string.Join("; ", topics.Select(t => $"{str(t, "topic")} ({str(t, "course")}, {num(t, "accuracy_percent")}%)"))
                    + $". Start with {str(topics[0], "topic")}: read its summary, then practise its questions until you pass 70%.";
            return reply;
        }
    }
}
