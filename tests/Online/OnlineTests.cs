using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using DalveRix.Model.http;
using MireLio.Model;
using MireLio.Model.Forum;
using MireLio.Model.GC;
using MireLio.Util;
using MireLio.Util.AiChat;
using MireLio.Util.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// The program's URLs come from KStrings, whose type initializer builds WPF brushes and so cannot run
// on Linux; these tests send the client's own requests (NetworkClient, its field shapes and response
// types) to the stand-in server started in this process on a free port.
public class OnlineTests
{
    static readonly Lazy<(string url, string dataFile)> server = new(() =>
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var data = Path.Combine(dir, "data.json");
        File.WriteAllText(data, "{\"theory_answers\":{\"7\":\"Plants use sunlight, chlorophyll and carbon dioxide\"}," +
            "\"announcements\":[{\"id\":1,\"message\":\"Seen\"},{\"id\":2,\"message\":\"Mock on Friday\"},{\"id\":3,\"message\":\"New content\"}]," +
            "\"challenge_events\":[{\"id\":5,\"code\":\"WEEK5\",\"title\":\"Weekly challenge\",\"duration\":30}]," +
            "\"centers\":[{\"id\":1,\"name\":\"Ikeja Hall\",\"state\":\"Lagos\"},{\"id\":2,\"name\":\"Wuse Centre\",\"state\":\"Abuja\"}]," +
            "\"gc_departments\":[{\"id\":4,\"name\":\"Nursing\",\"description\":\"Care of patients\"}]," +
            "\"guided_users\":[{\"user_id\":\"g1\",\"email\":\"gus@example.com\",\"password\":\"right\"}]}");
        File.WriteAllBytes(Path.Combine(dir, "course_4.zip"), Encoding.ASCII.GetBytes("PK-course-4"));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var main = typeof(StandInServer.Api).Assembly.EntryPoint;
        new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString(), dir, data } })) { IsBackground = true }.Start();
        for (int i = 0; i < 200; i++)
        {
            try { using var c = new TcpClient("localhost", port); break; } catch (SocketException) { Thread.Sleep(100); }
        }
        return ($"http://localhost:{port}/", data);
    });
    static string url(string path) => server.Value.url + path;
    static List<KeyValuePair<string, string>> form(params string[] kv) =>
        Enumerable.Range(0, kv.Length / 2).Select(i => new KeyValuePair<string, string>(kv[2 * i], kv[2 * i + 1])).ToList();

    static async Task<int> register(string username, string key)
    {
        var r = await NetworkClient.post<GenericResponse<JObject>>(url("api/offline-app/register"), form("username", username, "name", username, "product_key", key));
        Assert.True(r.isSuccessful, r.message);
        return (int)r.data["id"];
    }

    [Fact]
    public async Task feedbackIsKeptAndEmptyFeedbackRefused()
    {
        var kept = await NetworkClient.post<BaseResponse>(url("api/feedback/store"), form("category", "Bug", "vendor", "x", "complaint", "Timer froze", "phone", "", "email", ""));
        var refused = await NetworkClient.post<BaseResponse>(url("api/feedback/store"), form("category", "Bug", "vendor", "x", "complaint", " ", "phone", "", "email", ""));
        Assert.True(kept.isSuccessful);
        Assert.False(refused.isSuccessful);
        Assert.Contains("Timer froze", File.ReadAllText(server.Value.dataFile));
    }

    [Fact]
    public async Task activationIsRefusedAndPaymentStaysUnpaid()
    {
        var body = new JObject { ["pin"] = "A12345678901", ["product_key"] = "K1", ["activation_type"] = "pin", ["device_type"] = "mobile" };
        var reply = await NetworkClient.client.PostAsync(url("api/offline-app/activate"), new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
        var json = JObject.Parse(await reply.Content.ReadAsStringAsync());
        Assert.False(reply.IsSuccessStatusCode);
        Assert.Null(json["activation_code"]);

        var started = await NetworkClient.post<BaseResponse>(url("api/offline-app/init-license-payment"), form("product_key", "K1", "use_platform_checkout", "true"));
        Assert.True(started.isSuccessful);
        var check = await NetworkClient.post<BaseResponse>(url("api/offline-app/verify-payment-reference"), form("reference", started.reference));
        Assert.False(check.isSuccessful);
    }

    [Fact]
    public async Task forumThreadAndReplyComeBack()
    {
        int me = await register("ada", "K-forum");
        var made = await NetworkClient.post<GenericResponse<ForumThread>>(url("forum/api/threads/store"),
            form("partner", "p", "app_version", "2027", "userable_id", me.ToString(), "userable_type", "app-user", "title", "Vectors", "content", "How do I add them?", "exam_content_id", "1"));
        Assert.True(made.isSuccessful, made.message);
        await NetworkClient.post<GenericResponse<Post>>(url($"forum/api/threads/{made.data.id}/posts"),
            form("partner", "p", "app_version", "2027", "content", "Head to tail.", "userable_id", me.ToString(), "userable_type", "app-user"));

        var threads = await NetworkClient.get<GenericResponse<PaginatedData<ForumThread>>>(url("forum/api/threads"));
        var posts = await NetworkClient.get<GenericResponse<PaginatedData<Post>>>(url($"forum/api/threads/{made.data.id}/posts"));
        var thread = threads.data.data.Single(t => t.id == made.data.id);
        Assert.Equal(("Vectors", "ada", 1), (thread.title, thread.userable.username, thread.posts_count));
        Assert.Equal("Head to tail.", posts.data.data.Single().content);
    }

    [Fact]
    public async Task studyCoachAnswersFromTheSentContext()
    {
        int me = await register("bo", "K-coach");
        async Task<JObject> send(HttpMethod method, string path, object body)
        {
            var m = new HttpRequestMessage(method, url("api/ai-tutor/v1/conversations" + path));
            m.Headers.Add("X-App-User-ID", me.ToString());
            m.Headers.Add("X-App-User-Key", "K-coach");
            m.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var r = await NetworkClient.client.SendAsync(m);
            Assert.True(r.IsSuccessStatusCode);
            return JObject.Parse(await r.Content.ReadAsStringAsync());
        }
        var conversation = AiConversation.fromJson(await send(HttpMethod.Post, "", new { }));
        var context = new StudyCoachContext
        {
            overallAttempts = 40, overallAccuracyPercent = 55,
            subjectPerformance = { new CoursePerformance { courseCode = "PHY", numOfAttempts = 20, numOfCorrectAttempts = 8 } },
            weakTopics = { new WeakTopicInfo { courseCode = "PHY", topic = new TopicPerformance { topicTitle = "Optics", numOfAttempts = 10, numOfCorrectAttempts = 3 } } }
        };
        var turn = await send(HttpMethod.Post, "/" + conversation.id + "/messages",
            new Dictionary<string, object> { ["message"] = "What next?", ["context"] = AiChatRepository.buildLearningContext(context) });
        var reply = ((JArray)turn["messages"]).OfType<JObject>().Select(AiMessage.fromJson).Single(m => !m.isUser);
        Assert.Contains("PHY at 40%", reply.content);
        Assert.Contains("Optics (PHY, 30%)", reply.content);
        var stored = AiConversation.fromJson(await send(HttpMethod.Get, "/" + conversation.id, null));
        Assert.Equal(2, stored.messages.Count);
        var newer = AiConversation.fromJson(await send(HttpMethod.Post, "", new { }));
        Assert.Equal(newer.id, (string)(await send(HttpMethod.Get, "", null))["data"][0]["id"]); // the panel resumes the first listed
    }

    [Fact]
    public async Task theoryAnswerIsScoredAgainstTheGuide()
    {
        var reply = await NetworkClient.postJson<JObject>(url("api/theory-questions/evaluate"),
            new { theory_questions = new[] { new { id = 7, attempt = "Sunlight and chlorophyll." } } });
        var check = EvaluateTheoryQuestionsService.validateResponses((bool?)reply["success"], (string)reply["message"],
            reply["data"].ToObject<List<TheoryScoreResponse>>(), new[] { 7 }, out var scores);
        Assert.True(check.isSuccessful, check.message);
        Assert.Equal(40, scores[7].score); // 2 of the guide's 5 key words

        var unknown = await NetworkClient.postJson<JObject>(url("api/theory-questions/evaluate"), new { theory_questions = new[] { new { id = 8, attempt = "x" } } });
        Assert.False(EvaluateTheoryQuestionsService.validateResponses((bool?)unknown["success"], (string)unknown["message"], null, new[] { 8 }, out _).isSuccessful);
    }

    [Fact]
    public async Task announcementsAfterTheLastIdComeNewestFirst()
    {
        var r = await NetworkClient.post<BaseResponse>(url("api/announcements/1"), form());
        Assert.True(r.isSuccessful, r.message);
        Assert.Equal(new[] { 3, 2 }, r.announcements.Select(a => a.id));
    }

    [Fact]
    public async Task uploadedChallengeResultsAreRankedOnTheLeaderboard()
    {
        foreach (var (name, score) in new[] { ("cy", "40"), ("di", "75.5") })
        {
            var up = await NetworkClient.post<BaseResponse>(url("api/offline-app/upload-exam-result"), form("exam_content_id", "1", "username", name, "reg_no", "",
                "reference", "", "event_code", "WEEK5", "mode", "exam", "exam_type", "challenge", "duration", "1800", "total_score", "0",
                "total_num_of_questions", "40", "total_attempted", "40", "total_visited", "40", "exam_score", "0", "score_percent", score));
            Assert.True(up.isSuccessful, up.message);
        }
        var board = await NetworkClient.get<GenericResponse<PaginatedData<ChallengeLeaderboardEntry>>>(url("api/offline-app/challenge/leader-board/5?page=1&perPage=100"));
        ChallengeEventService.assignLeaderboardRanks(board.data);
        Assert.Equal(new[] { (1, "di", 75.5), (2, "cy", 40.0) }, board.data.data.Select(e => (e.rank, e.displayName, e.scorePercent)));
    }

    [Fact]
    public async Task organiserEventIsFoundByCodeAndLaunches()
    {
        int me = await register("ed", "K-org");
        var payload = new JObject { ["request_key"] = "rk1", ["title"] = "Physics mock", ["duration"] = 45, ["num_of_subjects"] = 1, ["exam_content_id"] = 1,
            ["show_result"] = true, ["courses"] = new JArray(new JObject { ["course_session_id"] = 9, ["num_of_questions"] = null, ["topics"] = new JArray() }), ["app_user_id"] = me };
        var created = await NetworkClient.client.PostAsync(url($"api/organizer/events?app_user_id={me}"), new StringContent(payload.ToString(), Encoding.UTF8, "application/json"));
        var made = JObject.Parse(await created.Content.ReadAsStringAsync());
        Assert.True((bool)made["success"], (string)made["message"]);
        string code = (string)made["data"]["code"];

        var shown = await NetworkClient.post<GenericResponse<Event>>(url("api/events/show"), form("event_code", code));
        Assert.Equal(("Physics mock", 45, "9"), (shown.data.title, shown.data.duration, shown.data.event_courses.Single().course_session_id));
        var launch = await NetworkClient.get<GenericResponse<ExamLaunchConfiguration>>(url($"api/exams/{code}/launch"));
        Assert.True(launch.isSuccessful, launch.message); // "All available questions" is sent as null
        Assert.Equal((45, "event-mock", 9, 0), (launch.data.duration_minutes, launch.data.exam_type, launch.data.courses.Single().course_session_id, launch.data.courses.Single().number_of_questions));
    }

    [Fact]
    public async Task eventCommentsArePostedAndListedOldestFirst()
    {
        int me = await register("fay", "K-comments");
        async Task<EventComment> post(string text, int? quoted)
        {
            var body = new Dictionary<string, object> { { "app_user_id", me }, { "content", text } };
            if (quoted.HasValue) body["quoted_comment_id"] = quoted.Value;
            var data = EventCommentService.ensureSuccess(await NetworkClient.postJson<JObject>(url("api/offline-app/events/5/comments"), body), "x")["data"] as JObject;
            return EventComment.fromJson(data);
        }
        var first = await post("Is it timed?", null);
        await post("Yes, 30 minutes.", first.id);
        await Assert.ThrowsAsync<EventCommentService.EventCommentException>(() => post(" ", null));

        var page = EventCommentService.parsePage(EventCommentService.ensureSuccess(await NetworkClient.get<JObject>(url("api/offline-app/events/5/comments?page=1&perPage=100")), "x"), 1);
        Assert.Equal(new[] { "Is it timed?", "Yes, 30 minutes." }, page.comments.Select(c => c.content));
        Assert.Equal(("fay", first.id), (page.comments[1].authorName, page.comments[1].quotedCommentId));
    }
    [Fact]
    public async Task aFailedReplyComesBackAsAFailureObject()
    {
        var missing = await NetworkClient.get<OkResponse<Department>>(url("api/courses/99")); // 404, empty body
        Assert.False(missing.isSuccessful);
        Assert.StartsWith("Error: ", missing.message);
        var noThread = await NetworkClient.get<GenericResponse<PaginatedData<Post>>>(url("forum/api/threads/999/posts")); // 404 with a message
        Assert.Equal((false, "Thread not found."), (noThread.isSuccessful, noThread.message));
    }

    [Fact]
    public async Task questionErrorReportIsKept()
    {
        var r = await NetworkClient.post<BaseResponse>(url("api/report-error"), form("vendor", "", "course_name", "PHY", "session", "2019", "course_session_id", "0",
            "question_no", "12", "comment", "Option C is missing", "phone", "", "email", "", "question_id", "345"));
        Assert.True(r.isSuccessful, r.message);
        Assert.Contains("Option C is missing", File.ReadAllText(server.Value.dataFile));
    }

    [Fact]
    public async Task tutorialCentresAreFilteredByState()
    {
        var r = await NetworkClient.post<GenericResponse<PaginatedData<Center>>>(url("api/centers/index"), form("state", "lagos", "lga", "", "type", "", "partner", "p", "app_version", "2027"));
        Assert.True(r.isSuccessful, r.message);
        Assert.Equal(new[] { "Ikeja Hall" }, r.data.data.Select(c => c.name));
    }

    [Fact]
    public async Task careerGuidanceDepartmentIsShown()
    {
        var shown = await NetworkClient.get<OkResponse<Department>>(url("brochure/api/departments/4/show"));
        Assert.True(shown.isSuccessful, shown.message);
        Assert.Equal(("Nursing", "Care of patients"), (shown.data.name, shown.data.description));
        Assert.False((await NetworkClient.get<OkResponse<Department>>(url("brochure/api/departments/77/show"))).isSuccessful);
    }

    [Fact]
    public void shippedDepartmentsListTheCareerGuidancePages()
    {
        var departments = BundledJsonReader.read<List<Department>>(Path.Combine(ShippedAssets.folder, "Content", "gc_content"), "departments.json");
        Assert.NotEmpty(departments);
        Assert.All(departments, d => Assert.False(d.id <= 0 || string.IsNullOrWhiteSpace(d.name)));
    }

    [Fact]
    public async Task guidedSignInWithAWrongPasswordIsRefused()
    {
        var m = new HttpRequestMessage(HttpMethod.Post, url("api/guided/auth"));
        m.Content = new StringContent(new JObject { ["email"] = "gus@example.com", ["password"] = "wrong" }.ToString(Formatting.None), Encoding.UTF8, "application/json");
        var reply = await NetworkClient.client.SendAsync(m);
        Assert.Equal(HttpStatusCode.Unauthorized, reply.StatusCode);
        Assert.Equal("That email or password was not recognized.", (string)JObject.Parse(await reply.Content.ReadAsStringAsync())["message"]);
    }

    [Fact]
    public async Task courseArchiveIsDownloadedFromTheContentFolder()
    {
        var target = Path.Combine(Directory.CreateTempSubdirectory().FullName, "course_4.zip");
        Assert.True(await CourseContentDownloader.download(url("api/contents/courses/4/download"), target));
        Assert.Equal("PK-course-4", File.ReadAllText(target));
        Assert.False(await CourseContentDownloader.download(url("api/contents/courses/404/download"), target + "x"));
    }
}
