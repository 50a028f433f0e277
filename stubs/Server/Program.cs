/*
 * Stand-in for the program's web server (the main site and the content site, one server here). It
 * answers just the endpoints the program calls, in the shapes its callers send and parse, and keeps
 * what is posted so later calls return it. Licence activation always refuses; payment verification
 * always answers unpaid. Content downloads serve the files of the content folder given at start.
 *   dotnet run --project stubs/Server -- <port> [content folder] [data file]
 * Point the program at it with MIRELIO_SERVER_URL=http://localhost:<port>/ (see MireLio/Util/KStrings.cs).
 */
using System.Text.Json.Nodes;
using StandInServer;
using static StandInServer.Api;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
string contentDir = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
var store = new Store(args.Length > 2 ? args[2] : null);

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://localhost:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

string contentFile(string name) => contentDir != null && File.Exists(Path.Combine(contentDir, name)) ? Path.Combine(contentDir, name) : null;
JsonArray catalogue() => contentFile("packages.json") is string f ? JsonNode.Parse(File.ReadAllText(f)) as JsonArray ?? new JsonArray() : new JsonArray();
IEnumerable<JsonObject> examContents() => catalogue().OfType<JsonObject>().SelectMany(p => (p["exam_contents"] as JsonArray)?.OfType<JsonObject>() ?? []);
JsonObject user(HttpRequest r, string id) => store.find("users", int.TryParse(id, out int v) ? v : 0);

// ---- feedback, error reports, question comments, announcements ----
app.MapPost("/api/feedback/store", async (HttpRequest r) =>
{
    var b = await body(r);
    if (str(b, "category") == "" || str(b, "complaint").Trim() == "") return baseReply(false, "Please, select a category and write your feedback.");
    store.add("feedback", b);
    return baseReply(true, "Thank you, your feedback has been received.");
});
app.MapPost("/api/report-error", async (HttpRequest r) =>
{
    var b = await body(r);
    if (str(b, "comment").Trim() == "") return baseReply(false, "Please, describe the error.");
    store.add("error_reports", b);
    return baseReply(true, "Thank you, the error has been reported.");
});
app.MapPost("/api/questions/{id:int}/comments/store", async (int id, HttpRequest r) =>
{
    var b = await body(r);
    if (str(b, "comment").Trim() == "") return baseReply(false, "Please, describe the error.");
    b["question_id"] = id;
    store.add("question_comments", b);
    return baseReply(true, "Thank you, the error has been reported.");
});
IResult announcements(long after) => json(new JsonObject
{
    ["isSuccessful"] = true, ["message"] = "",
    ["announcements"] = new JsonArray(store.items("announcements").Where(a => num(a, "id") > after).OrderByDescending(a => num(a, "id")).Select(copy).ToArray())
});
app.MapPost("/api/announcements", () => announcements(0));
app.MapPost("/api/announcements/{after:long}", (long after) => announcements(after));

// ---- licence and payment: activation always refuses, a payment is never confirmed ----
app.MapPost("/api/offline-app/activate", async (HttpRequest r) =>
{
    store.add("activation_requests", await body(r));
    return json(new JsonObject { ["success"] = false, ["isSuccessful"] = false, ["message"] = "Activation is not available on this server." }, 403);
});
app.MapPost("/api/offline-app/init-license-payment", async (HttpRequest r) =>
{
    var b = await body(r);
    if (str(b, "product_key") == "") return baseReply(false, "The product key is missing.");
    b["reference"] = "REF-" + Guid.NewGuid().ToString("N")[..12].ToUpperInvariant();
    b["paid"] = false;
    store.add("payments", b);
    return json(new JsonObject
    {
        ["isSuccessful"] = true, ["message"] = "Payment started.", ["reference"] = str(b, "reference"),
        ["redirect_url"] = $"http://localhost:{port}/pay/{str(b, "reference")}"
    });
});
app.MapGet("/pay/{reference}", (string reference) => Results.Text($"Payment {reference}: this server takes no payments, so it stays unpaid."));
app.MapPost("/api/offline-app/verify-payment-reference", async (HttpRequest r) =>
{
    var b = await body(r);
    bool known = store.items("payments").Any(p => str(p, "reference") == str(b, "reference"));
    return json(new JsonObject { ["isSuccessful"] = false, ["paid"] = false, ["message"] = known ? "Payment has not been received yet." : "Unknown payment reference." });
});

// ---- users ----
app.MapPost("/api/offline-app/register", async (HttpRequest r) =>
{
    var b = await body(r);
    if (str(b, "product_key") == "" || (str(b, "username") == "" && str(b, "name") == ""))
        return json(new JsonObject { ["isSuccessful"] = false, ["success"] = false, ["message"] = "A name and the device key are required." });
    var u = store.items("users").FirstOrDefault(x => str(x, "product_key") == str(b, "product_key") && str(x, "username") == str(b, "username"));
    if (u != null) { foreach (var kv in b.ToList()) if (kv.Key != "id") u[kv.Key] = copy(kv.Value); store.save(); }
    else { b.Remove("id"); u = store.add("users", b); }
    return json(new JsonObject { ["isSuccessful"] = true, ["success"] = true, ["message"] = "Registered.", ["data"] = new JsonObject { ["id"] = num(u, "id") } });
});
app.MapPost("/api/guided/auth", async (HttpRequest r) =>
{
    var b = await body(r);
    var g = store.items("guided_users").FirstOrDefault(x => str(x, "email").Equals(str(b, "email"), StringComparison.OrdinalIgnoreCase) && str(x, "password") == str(b, "password"));
    if (g == null) return successReply(false, "That email or password was not recognized.", null, 401);
    return successReply(true, "Signed in.", new JsonObject
    {
        ["user_id"] = str(g, "user_id"), ["name"] = str(g, "name"), ["email"] = str(g, "email"), ["phone"] = str(g, "phone"),
        ["available_pins"] = copy(g["pins"]) ?? new JsonArray()
    });
});
app.MapPost("/api/guided/pins/refresh", async (HttpRequest r) =>
{
    var b = await body(r);
    var g = store.items("guided_users").FirstOrDefault(x => str(x, "user_id") == str(b, "guided_user_id"));
    return g == null ? successReply(false, "Unknown GuidED account.", null, 404)
        : successReply(true, "", new JsonObject { ["pins"] = copy(g["pins"]) ?? new JsonArray() });
});
app.MapPost("/api/centers/index", async (HttpRequest r) =>
{
    var b = await body(r);
    bool match(JsonObject c, string k) => str(b, k) == "" || str(c, k).Equals(str(b, k), StringComparison.OrdinalIgnoreCase);
    return baseReply(true, "", page(store.items("centers").Where(c => match(c, "state") && match(c, "lga")), r));
});

// ---- events: organisers create them, students open them by code, results come back as uploads ----
JsonObject session(int sessionId)
{
    foreach (var ec in examContents())
        foreach (var c in (ec["courses"] as JsonArray)?.OfType<JsonObject>() ?? [])
            if ((c["course_sessions"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(s => num(s, "id") == sessionId) is JsonObject s)
                return new JsonObject { ["id"] = sessionId, ["session"] = str(s, "session"), ["course_id"] = num(c, "id"), ["course"] = new JsonObject { ["id"] = num(c, "id"), ["course_code"] = str(c, "course_code"), ["course_title"] = str(c, "course_title") } };
    return new JsonObject { ["id"] = sessionId };
}
IEnumerable<JsonObject> uploadsFor(JsonObject ev) => store.items("uploads").Where(u =>
    new[] { "event_code", "eventCode", "event_id" }.Select(k => str(u, k)).Any(v => v != "" && (v == str(ev, "code")
        || v == str(ev, "id") && (str(u, "exam_type") == "Challenge") == store.items("challenge_events").Contains(ev))));
string scoreOf(JsonObject u) => new[] { "score_percent", "totalScorePercent", "score", "totalScore" }.Select(k => str(u, k)).FirstOrDefault(v => v != "") ?? "";
JsonObject eventJson(JsonObject ev)
{
    var o = (JsonObject)copy(ev);
    o.Remove("courses"); o.Remove("owner"); o.Remove("request_key");
    var courses = (ev["courses"] as JsonArray)?.OfType<JsonObject>().ToList() ?? [];
    o["event_courses"] = new JsonArray(courses.Select((c, i) => (JsonNode)new JsonObject
    {
        ["id"] = i + 1, ["event_id"] = str(ev, "id"), ["course_session_id"] = str(c, "course_session_id"),
        ["topics"] = copy(c["topics"]) ?? new JsonArray(), ["num_of_questions"] = copy(c["num_of_questions"]), ["course_session"] = session(num(c, "course_session_id"))
    }).ToArray());
    var ec = examContents().FirstOrDefault(e => num(e, "id") == num(ev, "exam_content_id"));
    o["exam_content"] = new JsonObject { ["id"] = num(ev, "exam_content_id"), ["exam_name"] = ec == null ? null : str(ec, "exam_name") };
    o["exams_count"] = uploadsFor(ev).Count();
    if (DateTime.TryParse(str(ev, "starts_at"), out var start) && ev["status"] == null)
        o["status"] = DateTime.Now < start ? "pending" : DateTime.Now < start.AddMinutes(num(ev, "duration")) ? "active" : "ended";
    return o;
}
JsonObject eventByCode(string code) => store.items("events").Concat(store.items("challenge_events"))
    .FirstOrDefault(e => str(e, "code").Equals(code.Trim(), StringComparison.OrdinalIgnoreCase));

app.MapPost("/api/events/show", async (HttpRequest r) =>
{
    var ev = eventByCode(str(await body(r), "event_code"));
    return ev == null ? baseReply(false, "No event has this code.") : baseReply(true, "", eventJson(ev));
});
app.MapGet("/api/exams/{reference}/launch", (string reference) =>
{
    var ev = eventByCode(reference) ?? store.items("events").FirstOrDefault(e => str(e, "id") == reference);
    if (ev == null) return baseReply(false, "This exam link is not valid.");
    return baseReply(true, "", new JsonObject
    {
        ["id"] = num(ev, "id"), ["exam_content_id"] = num(ev, "exam_content_id"), ["duration_minutes"] = num(ev, "duration"),
        ["shuffle"] = str(ev, "shuffle") == "true", ["exam_type"] = str(ev, "exam_type") == "" ? (store.items("challenge_events").Contains(ev) ? "challenge" : "event-mock") : str(ev, "exam_type"),
        ["courses"] = new JsonArray(((ev["courses"] as JsonArray)?.OfType<JsonObject>() ?? []).Select(c => (JsonNode)new JsonObject
        {
            ["course_id"] = num(session(num(c, "course_session_id")), "course_id"), ["course_session_id"] = num(c, "course_session_id"), ["number_of_questions"] = num(c, "num_of_questions")
        }).ToArray())
    });
});
app.MapPost("/api/offline-app/upload-exam-result", async (HttpRequest r) =>
{
    var b = await body(r);
    if (b.Count == 0) return baseReply(false, "No exam result was sent.");
    b.Remove("id");
    store.add("uploads", b);
    return baseReply(true, "Exam result uploaded.");
});
app.MapGet("/api/offline-app/challenge/events", (HttpRequest r) =>
{
    int contentId = int.TryParse(r.Query["exam_content_id"], out int v) ? v : 0;
    var list = store.items("challenge_events").Where(e => contentId == 0 || num(e, "exam_content_id") == 0 || num(e, "exam_content_id") == contentId);
    return json(new JsonObject { ["isSuccessful"] = true, ["message"] = "", ["time"] = DateTime.Now.ToString("s"), ["data"] = new JsonArray(list.Select(e => (JsonNode)eventJson(e)).ToArray()) });
});
app.MapGet("/api/offline-app/challenge/leader-board/{id:int}", (int id, HttpRequest r) =>
{
    var ev = store.find("challenge_events", id) ?? store.find("events", id);
    if (ev == null) return baseReply(false, "No such challenge.");
    var best = uploadsFor(ev).GroupBy(u => str(u, "username") != "" ? str(u, "username") : str(u, "name"))
        .Select(g => new JsonObject { ["displayName"] = g.Key, ["scorePercent"] = g.Max(u => double.TryParse(scoreOf(u), out double s) ? s : 0) })
        .OrderByDescending(e => (double)e["scorePercent"]);
    return baseReply(true, "", page(best, r));
});
app.MapGet("/api/offline-app/events/{id:int}/comments", (int id, HttpRequest r) =>
    successReply(true, "", page(store.items("event_comments").Where(c => num(c, "event_id") == id).Reverse(), r)));
app.MapPost("/api/offline-app/events/{id:int}/comments", async (int id, HttpRequest r) =>
{
    var b = await body(r);
    var u = user(r, str(b, "app_user_id"));
    if (u == null) return successReply(false, "Register your profile before commenting.", null, 401);
    string content = str(b, "content").Trim();
    if (content == "" || content.Length > 2000) return successReply(false, "A comment needs 1 to 2000 characters.", null, 422);
    var quoted = b["quoted_comment_id"] == null ? null : store.find("event_comments", num(b, "quoted_comment_id"));
    var c = store.add("event_comments", new JsonObject
    {
        ["event_id"] = id, ["content"] = content, ["author_kind"] = "app_user", ["created_at"] = DateTime.UtcNow.ToString("o"),
        ["author"] = new JsonObject { ["id"] = num(u, "id"), ["name"] = str(u, "name"), ["username"] = str(u, "username") },
        ["quoted_comment_id"] = quoted == null ? null : num(quoted, "id"),
        ["quoted_comment"] = quoted == null ? null : new JsonObject { ["content"] = str(quoted, "content"), ["author"] = copy(quoted["author"]) }
    });
    return successReply(true, "Comment posted.", copy(c));
});

// ---- organiser events (identity: app_user_id of a registered user) ----
var org = app.MapGroup("/api/organizer");
org.MapGet("/packages", () => successReply(true, "", catalogue()));
org.MapGet("/exam-bodies/{id:int}/courses", (int id) =>
    successReply(true, "", new JsonObject { ["courses"] = copy(examContents().FirstOrDefault(e => num(e, "id") == id)?["courses"]) ?? new JsonArray() }));
JsonObject owned(HttpRequest r, int id) => store.find("events", id) is JsonObject e && str(e, "owner") == r.Query["app_user_id"].ToString() ? e : null;
org.MapGet("/events", (HttpRequest r) => user(r, r.Query["app_user_id"]) == null ? successReply(false, "Register your profile first.", null, 401)
    : successReply(true, "", page(store.items("events").Where(e => str(e, "owner") == r.Query["app_user_id"].ToString()).Reverse().Select(eventJson), r)));
org.MapPost("/events", async (HttpRequest r) =>
{
    var b = await body(r);
    if (user(r, str(b, "app_user_id")) == null) return successReply(false, "Register your profile first.", null, 401);
    var same = store.items("events").FirstOrDefault(e => str(b, "request_key") != "" && str(e, "request_key") == str(b, "request_key"));
    if (same != null) return successReply(true, "Event created.", eventJson(same));
    if (str(b, "title").Trim() == "" || num(b, "duration") <= 0 || (b["courses"] as JsonArray)?.Count is null or 0)
        return successReply(false, "An event needs a title, a duration and at least one subject.", null, 422);
    string code;
    do code = Random.Shared.Next(100000, 999999).ToString(); while (eventByCode(code) != null);
    b["code"] = code; b["owner"] = str(b, "app_user_id"); b.Remove("app_user_id"); b.Remove("id");
    return successReply(true, "Event created.", eventJson(store.add("events", b)));
});
org.MapGet("/events/{id:int}", (int id, HttpRequest r) => owned(r, id) is JsonObject e ? successReply(true, "", eventJson(e)) : successReply(false, "Event not found.", null, 404));
org.MapPut("/events/{id:int}", async (int id, HttpRequest r) =>
{
    var b = await body(r);
    if (owned(r, id) is not JsonObject e) return successReply(false, "Event not found.", null, 404);
    foreach (var kv in b.ToList()) if (kv.Key is not ("id" or "code" or "owner" or "app_user_id")) e[kv.Key] = copy(kv.Value);
    store.save();
    return successReply(true, "Event updated.", eventJson(e));
});
org.MapDelete("/events/{id:int}", (int id, HttpRequest r) =>
{
    if (owned(r, id) is not JsonObject e) return successReply(false, "Event not found.", null, 404);
    store.remove("events", e);
    return successReply(true, "Event deleted.");
});
JsonObject examRow(JsonObject u, JsonObject ev) => new JsonObject
{
    ["id"] = num(u, "id"), ["name"] = str(u, "username") != "" ? str(u, "username") : str(u, "name"), ["score"] = scoreOf(u), ["status"] = "Submitted",
    ["student_meta"] = new JsonObject { ["name"] = str(u, "username"), ["email"] = u["email"] == null ? null : str(u, "email"), ["phone"] = u["phone"] == null ? null : str(u, "phone") },
    ["exam_courses"] = copy(u["exam_courses"]) ?? new JsonArray(), ["event"] = new JsonObject { ["id"] = num(ev, "id"), ["title"] = str(ev, "title") }
};
org.MapGet("/events/{id:int}/exams", (int id, HttpRequest r) => owned(r, id) is JsonObject e
    ? successReply(true, "", page(uploadsFor(e).Select(u => examRow(u, e)), r)) : successReply(false, "Event not found.", null, 404));
org.MapGet("/exams/{id:int}", (int id, HttpRequest r) =>
{
    var ev = store.items("events").Where(e => str(e, "owner") == r.Query["app_user_id"].ToString()).FirstOrDefault(e => uploadsFor(e).Any(u => num(u, "id") == id));
    return ev == null ? successReply(false, "Result not found.", null, 404) : successReply(true, "", examRow(store.find("uploads", id), ev));
});

// ---- forum ----
JsonObject author(string id) => new JsonObject { ["username"] = store.find("users", int.TryParse(id, out int v) ? v : 0) is JsonObject u ? str(u, "username") : "Student" };
app.MapGet("/forum/api/threads", (HttpRequest r) => baseReply(true, "", page(store.items("threads").Reverse(), r)));
app.MapPost("/forum/api/threads/store", async (HttpRequest r) =>
{
    var b = await body(r);
    if (str(b, "title").Trim() == "" || str(b, "content").Trim() == "") return baseReply(false, "A thread needs a title and some text.");
    if (user(r, str(b, "userable_id")) == null) return baseReply(false, "Register your profile first.");
    var t = store.add("threads", new JsonObject
    {
        ["title"] = str(b, "title"), ["content"] = str(b, "content"), ["userable"] = author(str(b, "userable_id")),
        ["exam_content_id"] = num(b, "exam_content_id"), ["posts_count"] = 0, ["favourites_count"] = 0
    });
    return baseReply(true, "Thread created.", copy(t));
});
app.MapGet("/forum/api/threads/{id:int}/posts", (int id, HttpRequest r) => store.find("threads", id) == null ? baseReply(false, "Thread not found.", null, 404)
    : baseReply(true, "", page(store.items("posts").Where(p => num(p, "thread_id") == id), r)));
app.MapPost("/forum/api/threads/{id:int}/posts", async (int id, HttpRequest r) =>
{
    var b = await body(r);
    if (store.find("threads", id) is not JsonObject t) return baseReply(false, "Thread not found.", null, 404);
    if (str(b, "content").Trim() == "") return baseReply(false, "Write something first.");
    if (user(r, str(b, "userable_id")) == null) return baseReply(false, "Register your profile first.");
    var p = store.add("posts", new JsonObject { ["thread_id"] = id, ["content"] = str(b, "content"), ["userable"] = author(str(b, "userable_id")), ["likes_count"] = 0, ["dislikes_count"] = 0 });
    t["posts_count"] = num(t, "posts_count") + 1;
    store.save();
    return baseReply(true, "Reply posted.", copy(p));
});
IResult count(string list, int id, string field)
{
    if (store.find(list, id) is not JsonObject o) return baseReply(false, "Not found.", null, 404);
    o[field] = num(o, field) + 1;
    store.save();
    return baseReply(true, "Saved.", copy(o));
}
app.MapPost("/forum/api/threads/{id:int}/favourite", (int id) => count("threads", id, "favourites_count"));
app.MapPost("/forum/api/posts/{id:int}/likes", (int id) => count("posts", id, "likes_count"));
app.MapPost("/forum/api/posts/{id:int}/dislikes", (int id) => count("posts", id, "dislikes_count"));

// ---- career guidance (OkResponse: "ok") ----
app.MapGet("/brochure/api/departments/{id:int}/show", (int id) => store.find("gc_departments", id) is JsonObject d
    ? json(new JsonObject { ["ok"] = true, ["message"] = "", ["data"] = copy(d) }) : json(new JsonObject { ["ok"] = false, ["message"] = "Department not found." }, 404));
app.MapGet("/brochure/api/departments/{id:int}/tertiary-institution-departments/{category}", (int id, string category) => json(new JsonObject
{
    ["ok"] = true, ["message"] = "",
    ["data"] = new JsonArray(store.items("gc_offerings").Where(o => num(o, "department_id") == id && (str(o, "category") == "" || str(o, "category").Equals(category, StringComparison.OrdinalIgnoreCase))).Select(copy).ToArray())
}));

// ---- study coach chat (identity headers of a registered user) ----
var chat = app.MapGroup("/api/ai-tutor/v1/conversations");
chat.AddEndpointFilter(async (ctx, next) =>
{
    var h = ctx.HttpContext.Request.Headers;
    var u = user(ctx.HttpContext.Request, h["X-App-User-ID"]);
    if (u == null || str(u, "product_key") != h["X-App-User-Key"].ToString()) return successReply(false, "Unknown app user.", null, 401);
    return await next(ctx);
});
string me(HttpRequest r) => r.Headers["X-App-User-ID"].ToString();
JsonObject conversation(HttpRequest r, string id) => store.items("conversations").FirstOrDefault(c => str(c, "key") == id && str(c, "user") == me(r));
JsonObject conversationJson(JsonObject c) => new JsonObject { ["id"] = str(c, "key"), ["messages"] = copy(c["messages"]) };
chat.MapGet("", (HttpRequest r) => json(new JsonObject { ["data"] = new JsonArray(store.items("conversations").Where(c => str(c, "user") == me(r)).Reverse().Select(c => (JsonNode)new JsonObject { ["id"] = str(c, "key") }).ToArray()) }));
chat.MapPost("", (HttpRequest r) =>
{
    var c = new JsonObject { ["user"] = me(r), ["key"] = Guid.NewGuid().ToString("N"), ["messages"] = new JsonArray() };
    return json(conversationJson(store.add("conversations", c)));
});
chat.MapGet("/{id}", (string id, HttpRequest r) => conversation(r, id) is JsonObject c ? json(conversationJson(c)) : successReply(false, "Not found.", null, 404));
chat.MapDelete("/{id}", (string id, HttpRequest r) =>
{
    if (conversation(r, id) is not JsonObject c) return successReply(false, "Not found.", null, 404);
    store.remove("conversations", c);
    return successReply(true, "Deleted.");
});
chat.MapPost("/{id}/messages", async (string id, HttpRequest r) =>
{
    var b = await body(r);
    if (conversation(r, id) is not JsonObject c) return successReply(false, "Not found.", null, 404);
    string text = str(b, "message").Trim();
    if (text == "") return successReply(false, "Please type a message.", null, 422);
    var messages = (JsonArray)c["messages"];
    int next = store.items("conversations").SelectMany(x => (x["messages"] as JsonArray)?.OfType<JsonObject>() ?? []).Select(m => num(m, "id")).DefaultIfEmpty(0).Max() + 1;
    var turn = new JsonArray(
        new JsonObject { ["id"] = next.ToString(), ["role"] = "user", ["content"] = text },
        new JsonObject { ["id"] = (next + 1).ToString(), ["role"] = "assistant", ["content"] = coachReply(text, b["context"] as JsonObject) });
    foreach (var m in turn) messages.Add(copy(m));
    store.save();
    return json(new JsonObject { ["conversation_id"] = id, ["messages"] = turn });
});
chat.MapPost("/{id}/messages/{messageId}/feedback", async (string id, string messageId, HttpRequest r) =>
{
    var b = await body(r);
    var m = (conversation(r, id)?["messages"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(x => str(x, "id") == messageId && str(x, "role") == "assistant");
    if (m == null) return successReply(false, "Not found.", null, 404);
    if (str(b, "rating") is not ("helpful" or "not_helpful")) return successReply(false, "Unknown rating.", null, 422);
    m["rating"] = str(b, "rating");
    store.save();
    return successReply(true, "Thanks for the feedback.");
});

// ---- theory answers, marked against the marking guides the server holds ----
app.MapPost("/api/theory-questions/evaluate", async (HttpRequest r) =>
{
    var b = await body(r);
    var guides = (JsonObject)copy(store.map("theory_answers"));
    if (contentDir != null)
        foreach (var f in Directory.EnumerateFiles(contentDir, "*theory_questions*.json", SearchOption.AllDirectories))
            try { foreach (var q in (JsonNode.Parse(File.ReadAllText(f)) as JsonArray)?.OfType<JsonObject>() ?? []) guides[str(q, "id")] ??= str(q, "answer"); } catch { }
    var results = new JsonArray();
    foreach (var q in (b["theory_questions"] as JsonArray)?.OfType<JsonObject>() ?? [])
    {
        if (guides[str(q, "id")] is not JsonNode guide) return successReply(false, $"No marking guide for question {str(q, "id")}.");
        results.Add(mark(num(q, "id"), str(q, "attempt"), guide.ToString()));
    }
    return results.Count == 0 ? successReply(false, "No answers were sent.") : successReply(true, "Evaluated.", results);
});

// ---- content downloads, served from the content folder ----
app.MapGet("/api/contents/packages", () => json(catalogue()));
app.MapGet("/api/contents/courses/{id:int}/download", (int id) =>
    contentFile($"course_{id}.zip") is string f ? Results.File(f, "application/zip", Path.GetFileName(f)) : Results.NotFound());
app.MapGet("/api/courses/{id:int}", (int id) =>
    contentFile($"course_{id}.json") is string f ? Results.Text(File.ReadAllText(f), "application/json") : Results.NotFound());

Console.WriteLine($"Stand-in server on http://localhost:{port}/ (content: {contentDir ?? "none"})");
app.Run();
