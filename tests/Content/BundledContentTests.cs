using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Content;
using Newtonsoft.Json;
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
}
