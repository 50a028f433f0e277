using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using Newtonsoft.Json;
using Xunit;

// Reads the content the program ships (002_DalveRix/Assets).
public class BundledContentTests
{
    static T read<T>(string relative) =>
        JsonConvert.DeserializeObject<T>(MCrypt.getInstance().Decrypt(File.ReadAllText(Path.Combine(ShippedAssets.folder, relative))));

    [Fact]
    public void WoundsToWingsPracticeHasItsCourseAndQuestions()
    {
        var course = Assert.Single(read<List<Course>>("Content/main/questions/courses_1.json"));
        Assert.Equal("Wounds to Wings", course.course_code);
        var session = Assert.Single(read<List<CourseYear>>($"Content/main/questions/course_{course.id}_sessions.json"));
        Assert.Equal(session.questions_count, read<List<Question>>($"Content/main/questions/course_session_{session.id}_questions.json").Count);
    }
}
