/*
 * Checks that the shipped encrypted JSON parses into courses, sessions and questions whose counts
 * agree. read<T> decrypts a file under the assets folder and deserializes it. Each test goes from
 * a course list to that course's one session, then to the session's question file. Every file name
 * is built from the id read out of the previous file.
 */
using MireLio.Model;
using MireLio.Model.Content;
using MireLio.Model.Exam;
using MireLio.Util;
using Newtonsoft.Json;
using Xunit;

// Reads the content the program ships (002_DalveRix/Assets).
public class BundledContentTests
{
    /// <summary>
    /// The whole file text goes through MCrypt.Decrypt before parsing, so these files are expected
    /// in the encrypted form that MCrypt reads.
    /// </summary>
    static T read<T>(string relative) =>
        JsonConvert.DeserializeObject<T>(MCrypt.getInstance().Decrypt(File.ReadAllText(Path.Combine(ShippedAssets.folder, relative))));

    [Fact]
    public void WoundsToWingsPracticeHasItsCourseAndQuestions()
    {
        var course = Assert.Single(read<List<Course>>("Content/main/questions/courses_1.json"));
        Assert.Equal("Wounds to Wings", course.course_code);
        var session = Assert.Single(read<List<CourseYear>>($"Content/main/questions/course_{course.id}_sessions.json"));
        // The questions_count stored on the session must equal the number of entries in its
        // question file.
        Assert.Equal(session.questions_count, read<List<Question>>($"Content/main/questions/course_session_{session.id}_questions.json").Count);
    }

    // Literature Practice and Literature Summary list what FileReader("JAMB Literature").getCourses() reads:
    // courses_5.json (exam content 5 is preloaded), shown when the active package has exam content 5.
    [Fact]
    public void LiteratureCoursesListWithSyllabusAndQuestions()
    {
        // At least one package must carry both exam content 1 and exam content 5.
        Assert.Contains(read<List<Package>>("json/all_packages.json"), p => p.exam_contents.Any(ec => ec.id == 1) && p.exam_contents.Any(ec => ec.id == 5));
        var courses = read<List<Course>>("Content/main/questions/courses_5.json");
        Assert.True(courses.Count >= 2);
        foreach (var course in courses)
        {
            Assert.False(string.IsNullOrEmpty(course.syllabus));
            // Assert.Single also requires each Literature course to have exactly one session.
            var session = Assert.Single(read<List<CourseYear>>($"Content/main/questions/course_{course.id}_sessions.json"));
            var questions = read<List<Question>>($"Content/main/questions/course_session_{session.id}_questions.json");
            Assert.NotEmpty(questions);
            Assert.Equal(session.questions_count, questions.Count);
        }
    }
}
