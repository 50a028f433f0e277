/*
 * Sends the client's requests to a local test server that this process starts on first use. The
 * requests cover registration, study-coach conversations, theory marking, challenge leaderboards,
 * event comments, failed replies and course archive download. The server is Lazy, so every test
 * shares one instance and one data file. Tests that act as a user call register first and use the
 * returned id.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DalveRix.Model.http;
using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Model.Exam;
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
// types) to the stand-in server started in this process on a free port, on the content folder it ships.
public class OnlineTests
{
    /// <summary>
    /// The server's content folder sits two levels above the assets folder, under
    /// stubs/Server/content.
    /// </summary>
    static readonly string content = Path.Combine(ShippedAssets.folder, "..", "..", "stubs", "Server", "content");
    /// <summary>
    /// The Lazy runs its body once, on the first call to url.
    /// </summary>
    static readonly Lazy<string> server = new(() =>
    {
        var data = Path.Combine(Directory.CreateTempSubdirectory().FullName, "data.json");
        // Seeds challenge event 5 with code WEEK5, which the leaderboard and comment tests use.
        File.WriteAllText(data, "{\"challenge_events\":[{\"id\":5,\"code\":\"WEEK5\",\"title\":\"Weekly challenge\",\"duration\":30}]}");
        // Port 0 asks the OS for a free port. The listener is stopped so the server can bind that
        // number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The server assembly's entry point is invoked with the port, the content folder and the
        // data file.
        var main = typeof(StandInServer.Api).Assembly.EntryPoint;
        // IsBackground lets the test process exit while this thread is still running.
        new Thread(() => main.Invoke(null, new object[] { new[] { port.ToString(), content, data } })) { IsBackground = true }.Start();
        // Polls up to 200 times, 100 ms apart, until a TCP connect succeeds. After that the URL is
        // returned either way.
        for (int i = 0; i < 200; i++)
        {
            try { using var c = new TcpClient("localhost", port); break; } catch (SocketException) { Thread.Sleep(100); }
        }
        return $"http://localhost:{port}/";
    });
    static string url(string path) => server.Value + path;
    /// <summary>
    /// Pairs consecutive strings into form fields. Integer division drops a trailing unpaired
    /// string.
    /// </summary>
    static List<KeyValuePair<string, string>> form(params string[] kv) =>
        Enumerable.Range(0, kv.Length / 2).Select(i => new KeyValuePair<string, string>(kv[2 * i], kv[2 * i + 1])).ToList();

    static async Task<int> register(string username, string key)
    {
        var r = await NetworkClient.post<GenericResponse<JObject>>(url("api/offline-app/register"), form("username", username, "name", username, "product_key", key));
        Assert.True(r.isSuccessful, r.message);
        // The new user's id comes from the reply's data object.
        return (int)r.data["id"];
    }

    [Fact]
    public async Task studyCoachAnswersFromTheSentContext()
    {
        int me = await register("bo", "K-coach");
        // Every call carries the registered user's id and key headers. A null body is serialized
        // as the JSON text null.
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
        // The context is built by buildLearningContext. The reply must quote PHY at 8 / 20 = 40%
        // and Optics at 3 / 10 = 30%.
        var turn = await send(HttpMethod.Post, "/" + conversation.id + "/messages",
            new Dictionary<string, object> { ["message"] = "What next?", ["context"] = AiChatRepository.buildLearningContext(context) });
        var reply = ((JArray)turn["messages"]).OfType<JObject>().Select(AiMessage.fromJson).Single(m => !m.isUser);
        Assert.Contains("PHY at 40%", reply.content);
        Assert.Contains("Optics (PHY, 30%)", reply.content);
        var stored = AiConversation.fromJson(await send(HttpMethod.Get, "/" + conversation.id, null));
        // The stored conversation holds the user's message and the coach's reply.
        Assert.Equal(2, stored.messages.Count);
        var newer = AiConversation.fromJson(await send(HttpMethod.Post, "", new { }));
        // The most recently created conversation must come first in the list.
        Assert.Equal(newer.id, (string)(await send(HttpMethod.Get, "", null))["data"][0]["id"]); // the panel resumes the first listed
    }

    // The theory tiles show for a package with has_theory and neither exam content 1 nor 2; its shipped theory
    // questions are sent as EvaluateTheoryQuestionsService sends them and marked by the guides under the same ids.
    [Fact]
    public async Task theoryAnswerIsScoredAgainstTheGuide()
    {
        T read<T>(string relative) =>
            JsonConvert.DeserializeObject<T>(MCrypt.getInstance().Decrypt(File.ReadAllText(Path.Combine(ShippedAssets.folder, relative))));
        // Exactly one shipped package has has_theory.
        var package = Assert.Single(read<List<Package>>("json/all_packages.json"), p => p.has_theory);
        Assert.DoesNotContain(package.exam_contents, ec => ec.id == 1 || ec.id == 2);
        // Gathers the theory questions of every session that reports any, across all of the
        // package's courses.
        var questions = ContentSyncService.getInstance().getAllCourses(package)
            .SelectMany(c => read<List<CourseYear>>($"Content/main/questions/course_{c.id}_sessions.json"))
            .Where(s => s.theory_questions_count > 0)
            .SelectMany(s => read<List<TheoryQuestion>>($"Content/main/questions/course_session_{s.id}_theory_questions.json"))
            .ToList();
        Assert.NotEmpty(questions);
        foreach (var q in questions) q.providedAnswer = "Not sure.";
        // Only question 10151 gets a worked answer; all the others say "Not sure."
        questions.Single(q => q.id == 10151).providedAnswer = "Add the two equations to remove y, so x = 3; substitute into the first equation and check: y = 1.";

        var reply = await NetworkClient.postJson<JObject>(url("api/theory-questions/evaluate"),
            new { theory_questions = questions.ConvertAll(q => new { id = q.id, attempt = q.providedAnswer.Trim() }) });
        // validateResponses checks the reply against the requested ids and fills scores keyed by
        // question id.
        var check = EvaluateTheoryQuestionsService.validateResponses((bool?)reply["success"], (string)reply["message"],
            reply["data"]?.ToObject<List<TheoryScoreResponse>>(), questions.Select(q => q.id), out var scores);
        Assert.True(check.isSuccessful, check.message);
        // The worked answer scores 100, while the "Not sure." answer to 10152 scores 0.
        Assert.Equal(100, scores[10151].score);
        Assert.Equal(0, scores[10152].score);

        var unknown = await NetworkClient.postJson<JObject>(url("api/theory-questions/evaluate"), new { theory_questions = new[] { new { id = 8, attempt = "x" } } });
        // An id the guides do not cover makes the check fail.
        Assert.False(EvaluateTheoryQuestionsService.validateResponses((bool?)unknown["success"], (string)unknown["message"], null, new[] { 8 }, out _).isSuccessful);
    }

    [Fact]
    public async Task uploadedChallengeResultsAreRankedOnTheLeaderboard()
    {
        foreach (var (name, score) in new[] { ("cy", "40"), ("di", "75.5") })
        {
            // Both uploads carry event code WEEK5, with score_percent sent as text ("75.5").
            var up = await NetworkClient.post<BaseResponse>(url("api/offline-app/upload-exam-result"), form("exam_content_id", "1", "username", name, "reg_no", "",
                "reference", "", "event_code", "WEEK5", "mode", "exam", "exam_type", "challenge", "duration", "1800", "total_score", "0",
                "total_num_of_questions", "40", "total_attempted", "40", "total_visited", "40", "exam_score", "0", "score_percent", score));
            Assert.True(up.isSuccessful, up.message);
        }
        var board = await NetworkClient.get<GenericResponse<PaginatedData<ChallengeLeaderboardEntry>>>(url("api/offline-app/challenge/leader-board/5?page=1&perPage=100"));
        // Ranks are assigned on the client after the page is fetched, so the higher percentage,
        // 75.5, gets rank 1.
        ChallengeEventService.assignLeaderboardRanks(board.data);
        Assert.Equal(new[] { (1, "di", 75.5), (2, "cy", 40.0) }, board.data.data.Select(e => (e.rank, e.displayName, e.scorePercent)));
    }

    [Fact]
    public async Task eventCommentsArePostedAndListedOldestFirst()
    {
        int me = await register("fay", "K-comments");
        async Task<EventComment> post(string text, int? quoted)
        {
            var body = new Dictionary<string, object> { { "app_user_id", me }, { "content", text } };
            // quoted_comment_id is sent only when replying to another comment.
            if (quoted.HasValue) body["quoted_comment_id"] = quoted.Value;
            var data = EventCommentService.ensureSuccess(await NetworkClient.postJson<JObject>(url("api/offline-app/events/5/comments"), body), "x")["data"] as JObject;
            return EventComment.fromJson(data);
        }
        var first = await post("Is it timed?", null);
        await post("Yes, 30 minutes.", first.id);
        // A whitespace-only comment ends in EventCommentException rather than a stored comment.
        await Assert.ThrowsAsync<EventCommentService.EventCommentException>(() => post(" ", null));

        var page = EventCommentService.parsePage(EventCommentService.ensureSuccess(await NetworkClient.get<JObject>(url("api/offline-app/events/5/comments?page=1&perPage=100")), "x"), 1);
        Assert.Equal(new[] { "Is it timed?", "Yes, 30 minutes." }, page.comments.Select(c => c.content));
        // The reply keeps its author's name and the id of the comment it quotes.
        Assert.Equal(("fay", first.id), (page.comments[1].authorName, page.comments[1].quotedCommentId));
    }
    [Fact]
    public async Task aFailedReplyComesBackAsAFailureObject()
    {
        // A 404 with an empty body still returns a failure object, and its message starts with
        // "Error: ".
        var missing = await NetworkClient.get<OkResponse<Department>>(url("api/courses/99")); // 404, empty body
        Assert.False(missing.isSuccessful);
        Assert.StartsWith("Error: ", missing.message);
        // When the 404 carries a message, that message is passed through unchanged.
        var noThread = await NetworkClient.get<GenericResponse<PaginatedData<Post>>>(url("forum/api/threads/999/posts")); // 404 with a message
        Assert.Equal((false, "Thread not found."), (noThread.isSuccessful, noThread.message));
    }

    [Fact]
    public void shippedDepartmentsListTheCareerGuidancePages()
    {
        var departments = BundledJsonReader.read<List<Department>>(Path.Combine(ShippedAssets.folder, "Content", "gc_content"), "departments.json");
        Assert.NotEmpty(departments);
        // Every department needs a positive id and a non-blank name.
        Assert.All(departments, d => Assert.False(d.id <= 0 || string.IsNullOrWhiteSpace(d.name)));
    }

    [Fact]
    public async Task courseArchiveIsDownloadedFromTheContentFolder()
    {
        var target = Path.Combine(Directory.CreateTempSubdirectory().FullName, "course_1.zip");
        // The download returns true, and the saved file must match the server's archive byte for
        // byte.
        Assert.True(await CourseContentDownloader.download(url("api/contents/courses/1/download"), target));
        Assert.Equal(File.ReadAllBytes(Path.Combine(content, "course_1.zip")), File.ReadAllBytes(target));
        // A course the server lacks makes download return false rather than throw.
        Assert.False(await CourseContentDownloader.download(url("api/contents/courses/404/download"), target + "x"));
    }
}
