/*
 * Exercises content sync and import. ContentSyncService reads courses out of a package catalogue.
 * ContentArchiveInstaller unpacks a zip into a destination folder behind a validation callback.
 * FileReader reads one file, and CoursesDownloadController.hasCourseFiles looks for a course in
 * both the imported and the shipped folders. makeZip and install build and apply a throwaway
 * archive, with course 7 mapped to "ENG".
 */
using Ionic.Zip;
using MireLio.Model.Content;
using MireLio.Util;
using MireLio.Util.Content;
using Newtonsoft.Json;
using Xunit;

public class ContentTests
{
    [Fact]
    public void PackageCatalogueLoadsCoursesAcrossExamContents()
    {
        var packages = JsonConvert.DeserializeObject<List<Package>>(
            "[{\"id\":1,\"identifier\":\"U\",\"display_name\":\"UTME\",\"exam_contents\":[{\"id\":1,\"exam_name\":\"UTME\",\"courses\":[{\"id\":7,\"course_code\":\"ENG\",\"version\":2,\"installed_version\":1,\"downloaded\":true}]}]}]");
        // The only course sits inside the package's single exam content, so getAllCourses must
        // reach through exam_contents to find it.
        var courses = ContentSyncService.getInstance().getAllCourses(packages[0]);
        Assert.Equal("ENG", Assert.Single(courses).course_code);
        // The course's version 2 is above its installed_version 1, and it is the one course
        // reported for upgrade.
        Assert.Single(ContentSyncService.getInstance().getCoursesNeedingUpgrade(packages[0]));
    }

    /// <summary>
    /// The course file is always encrypted "[]", and only the sessions text varies, so a test can
    /// pass an unencrypted sessions file and make validation fail.
    /// </summary>
    static string makeZip(string sessionsText)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
        using (var zip = new ZipFile())
        {
            zip.AddEntry("questions/course_7.json", MCrypt.getInstance().Encrypt("[]"));
            zip.AddEntry("questions/course_7_sessions.json", sessionsText);
            zip.Save(path);
        }
        return path;
    }

    /// <summary>
    /// The progress callback is ignored. The validation callback checks the staged files against
    /// the subject map {7: "ENG"} before anything reaches dest.
    /// </summary>
    static void install(string zip, string dest) => ContentArchiveInstaller.run(zip, dest, (p, s) => { },
        (staging, files) => ContentArchiveInstaller.validateSubjects(staging, files, new Dictionary<int, string> { { 7, "ENG" } }, true));

    [Fact]
    public void ReadingAContentFileLeavesItFreeToReplace()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "[]");
        Assert.Equal("[]", FileReader.readFile(path, false));
        // FileShare.None only opens if readFile left no handle on the file; otherwise this line
        // throws IOException.
        using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
    }

    [Fact]
    public void InstallsArchiveAndRefusesUnreadableOne()
    {
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "content");
        install(makeZip(MCrypt.getInstance().Encrypt("[{\"id\":1,\"session\":\"2020\"}]")), dest);
        Assert.True(File.Exists(Path.Combine(dest, "questions", "course_7_sessions.json")));

        var bad = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "content");
        // A sessions file that was never encrypted fails validation, so the install throws
        // ContentImportException.
        Assert.Throws<ContentImportException>(() => install(makeZip("not encrypted"), bad));
        // Even the valid course_7.json from the same archive must not land in dest, so a failed
        // import writes nothing.
        Assert.False(File.Exists(Path.Combine(bad, "questions", "course_7.json")));
    }

    [Fact]
    public void ImportingOneCourseKeepsTheBundledCoursesInstalled()
    {
        var dest = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "content");
        install(makeZip(MCrypt.getInstance().Encrypt("[{\"id\":1,\"session\":\"2020\"}]")), dest);
        var shipped = Path.Combine(ShippedAssets.folder, "Content", "main");
        // Course 7 is found in the imported folder and course 1 in the shipped content, while
        // course 99 exists in neither.
        Assert.True(CoursesDownloadController.hasCourseFiles(7, dest, shipped));
        Assert.True(CoursesDownloadController.hasCourseFiles(1, dest, shipped));
        Assert.False(CoursesDownloadController.hasCourseFiles(99, dest, shipped));
    }
}
