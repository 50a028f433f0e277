using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Reads the content the program ships (002_DalveRix/Assets).
public class BundledContentTests
{
    static T read<T>(string relative) =>
        JsonConvert.DeserializeObject<T>(MCrypt.getInstance().Decrypt(File.ReadAllText(Path.Combine(ShippedAssets.folder, relative))));

    [Fact]
    public void BundledPackageCoursesHaveQuestionsWithAnswersAndTopics()
    {
        var package = read<List<Package>>("json/all_packages.json").Single(p => p.identifier == "U");
        Assert.Equal("U", package.identifier);
        Assert.True(package.topic_mapped);
        var courses = ContentSyncService.getInstance().getAllCourses(package);
        Assert.Equal(2, courses.Count);
        foreach (var course in courses)
        {
            var topicIds = read<List<Topic>>($"Content/main/questions/course_{course.id}_topics.json").Select(t => t.id).ToList();
            foreach (var session in read<List<CourseYear>>($"Content/main/questions/course_{course.id}_sessions.json"))
            {
                var questions = read<List<Question>>($"Content/main/questions/course_session_{session.id}_questions.json");
                Assert.Equal(session.questions_count, questions.Count);
                Assert.All(questions, q => Assert.Contains(q.answer, new[] { "A", "B", "C", "D" }));
                Assert.All(questions, q => Assert.Contains(q.topicId, topicIds));
            }
        }
        var classIds = JsonConvert.DeserializeObject<List<Classification>>(File.ReadAllText(Path.Combine(ShippedAssets.folder, "Content", "main", "questions", $"classes_{package.exam_contents[0].id}.json"))).Select(c => c.id);
        Assert.All(JsonConvert.DeserializeObject<List<TopicClassification>>(File.ReadAllText(Path.Combine(ShippedAssets.folder, "Content", "main", "questions", $"topic_classes_{package.exam_contents[0].id}.json"))), tc => Assert.Contains(tc.classification_id, classIds));
    }

    [Fact]
    public void WoundsToWingsPracticeHasItsCourseAndQuestions()
    {
        var course = Assert.Single(read<List<Course>>("Content/main/questions/courses_1.json"));
        Assert.Equal("Wounds to Wings", course.course_code);
        var session = Assert.Single(read<List<CourseYear>>($"Content/main/questions/course_{course.id}_sessions.json"));
        Assert.Equal(session.questions_count, read<List<Question>>($"Content/main/questions/course_session_{session.id}_questions.json").Count);
    }

    // Literature Practice and Literature Summary list what FileReader("JAMB Literature").getCourses() reads:
    // courses_5.json (exam content 5 is preloaded), shown when the active package has exam content 5.
    [Fact]
    public void LiteratureCoursesListWithSyllabusAndQuestions()
    {
        Assert.Contains(read<List<Package>>("json/all_packages.json"), p => p.exam_contents.Any(ec => ec.id == 1) && p.exam_contents.Any(ec => ec.id == 5));
        var courses = read<List<Course>>("Content/main/questions/courses_5.json");
        Assert.True(courses.Count >= 2);
        foreach (var course in courses)
        {
            Assert.False(string.IsNullOrEmpty(course.syllabus));
            var session = Assert.Single(read<List<CourseYear>>($"Content/main/questions/course_{course.id}_sessions.json"));
            var questions = read<List<Question>>($"Content/main/questions/course_session_{session.id}_questions.json");
            Assert.NotEmpty(questions);
            Assert.Equal(session.questions_count, questions.Count);
        }
    }

    // The theory tiles show for a package with has_theory and neither exam content 1 nor 2; its sessions with
    // theory questions are sent for marking the way EvaluateTheoryQuestionsService sends them, to the stand-in
    // started on its shipped content folder, which holds the marking guides under the same ids.
    [Fact]
    public async Task ShippedTheoryAnswersAreMarkedByTheStandIn()
    {
        var package = Assert.Single(read<List<Package>>("json/all_packages.json"), p => p.has_theory);
        Assert.DoesNotContain(package.exam_contents, ec => ec.id == 1 || ec.id == 2);
        var questions = ContentSyncService.getInstance().getAllCourses(package)
            .SelectMany(c => read<List<CourseYear>>($"Content/main/questions/course_{c.id}_sessions.json"))
            .Where(s => s.theory_questions_count > 0)
            .SelectMany(s => read<List<TheoryQuestion>>($"Content/main/questions/course_session_{s.id}_theory_questions.json"))
            .ToList();
        Assert.NotEmpty(questions);
        foreach (var q in questions) q.providedAnswer = "Not sure.";
        questions.Single(q => q.id == 10151).providedAnswer = "Add the two equations to remove y, so x = 3; substitute into the first equation and check: y = 1.";

        var reply = await NetworkClient.postJson<JObject>(standIn.Value + "api/theory-questions/evaluate",
            new { theory_questions = questions.ConvertAll(q => new { id = q.id, attempt = q.providedAnswer.Trim() }) });
        var check = EvaluateTheoryQuestionsService.validateResponses((bool?)reply["success"], (string)reply["message"],
            reply["data"]?.ToObject<List<DalveRix.Model.http.TheoryScoreResponse>>(), questions.Select(q => q.id), out var scores);
        Assert.True(check.isSuccessful, check.message);
        Assert.Equal(100, scores[10151].score);
        Assert.Equal(0, scores[10152].score);
    }

    static readonly Lazy<string> standIn = new(() =>
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var content = Path.Combine(ShippedAssets.folder, "..", "..", "stubs", "Server", "content");
        new Thread(() => typeof(StandInServer.Api).Assembly.EntryPoint.Invoke(null, new object[] { new[] { port.ToString(), content } })) { IsBackground = true }.Start();
        for (int i = 0; i < 200; i++)
        {
            try { using var c = new TcpClient("localhost", port); break; } catch (SocketException) { Thread.Sleep(100); }
        }
        return $"http://localhost:{port}/";
    });
}
