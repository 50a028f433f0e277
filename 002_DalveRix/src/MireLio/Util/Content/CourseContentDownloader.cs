/*
 * Downloads a course package to a uniquely named temporary zip, checks it, installs it into the
 * content folder, and deletes the temporary file in every outcome. The internal downloadAndExtract
 * overload runs the checks in order: inspectContentArchive reads the entry list and finds the
 * course IDs, ContentArchiveInstaller checks that the folder is writable and that the disk has
 * room, and it then installs through a staging folder with a subject check. Any exception along
 * this path is logged and turned into a false result. The remaining public helpers work on their
 * own and share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MireLio.Model.Content;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace MireLio.Util.Content {
    /// <summary>
    /// Handles downloading and extracting course content.
    /// </summary>
    public static class CourseContentDownloader {

        /// <summary>
        /// Downloads the course zip file from the server and extracts it to the local content folder.
        /// </summary>
        /// <param name="course">The course to download.</param>
        /// <param name="onProgress">Callback for download progress percentage.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public static async Task<bool> downloadAndExtract(CourseStatus course, Action<int> onProgress = null) {
            // Builds the download URL from the course ID and installs into the configured content
            // base folder.
            return await downloadAndExtract(course, KStrings.urlDownloadCourse(course.id), ContentSyncService.getContentBaseFolder(), onProgress);
        }

        /// <summary>
        /// Takes the URL and target folder as parameters, so callers can point it at a different
        /// source or destination.
        /// </summary>
        internal static async Task<bool> downloadAndExtract(CourseStatus course, string url, string contentBaseFolder, Action<int> onProgress = null) {
            // A new GUID in the name gives two downloads of the same course separate temporary
            // files.
            string tempZipPath = Path.Combine(Path.GetTempPath(), $"mirelio_course_{course.id}_{Guid.NewGuid():N}.zip");
            try {
                // A download reported as successful still fails if no file ended up at the
                // temporary path.
                if (!await NetworkClient.downloadFile(url, tempZipPath, onProgress, course.file_size) || !File.Exists(tempZipPath))
                    return false;
                ArchiveInspection inspection;
                string inspectionError;
                // The only allowed ID is this course's, and both of its JSON files must be present
                // and non-empty. An archive that holds any other course is rejected.
                if (!inspectContentArchive(tempZipPath, contentBaseFolder, new[] { course.id }, out inspection, out inspectionError, true)) {
                    Helpers.log("CourseContentDownloader.downloadAndExtract() rejected archive: " + inspectionError, false);
                    return false;
                }
                // From here on, failures come as exceptions, and the catch below turns them into
                // false.
                ContentArchiveSummary summary = ContentArchiveInstaller.inspect(tempZipPath);
                ContentArchiveInstaller.ensureDestinationWritable(contentBaseFolder);
                ContentArchiveInstaller.ensureEnoughDiskSpace(contentBaseFolder, summary.uncompressedBytes);
                ContentArchiveInstaller.run(tempZipPath, contentBaseFolder,
                    (percent, phase) => onProgress?.Invoke(percent),
                    (staging, files) => ContentArchiveInstaller.validateSubjects(staging, files, new Dictionary<int, string> { { course.id, course.course_code } }, true));

                // The course is marked installed only after the install has run without throwing.
                course.downloaded = true;
                course.installed_version = course.version;
                return true;
            } catch (Exception ex) {
                Helpers.log("CourseContentDownloader.downloadAndExtract() error: " + ex.Message, false);
                return false;
            } finally {
                // Runs on success, failure and exception alike. A failed delete is ignored so that
                // it cannot replace the method's result.
                if (File.Exists(tempZipPath)) {
                    try { File.Delete(tempZipPath); } catch { }
                }
            }
        }

        public static async Task<bool> download(string url, string zipDestinationPath, Action<int> onProgress = null, long expectedTotalBytes = -1) {
            return await NetworkClient.downloadFile(url, zipDestinationPath, onProgress, expectedTotalBytes);
        }

        /// <summary>
        /// Checks every entry path before extracting anything, so an unsafe archive throws before
        /// any file is written. Existing files are overwritten.
        /// </summary>
        public static void extractZip(string zipPath, string destinationFolder, Action<int> onProgress = null) {
            if (!Directory.Exists(destinationFolder))
                Directory.CreateDirectory(destinationFolder);

            using (ZipFile zip = ZipFile.Read(zipPath)) {
                validateArchiveEntries(zip, destinationFolder);
                if (onProgress != null) {
                    zip.ExtractProgress += (sender, args) => {
                        if (args.EventType != ZipProgressEventType.Extracting_AfterExtractEntry)
                            return;
                        if (args.EntriesTotal <= 0)
                            return;
                        // Counts finished entries, not bytes: 3 of 12 entries gives 25.
                        int percent = (int)(100.0 * args.EntriesExtracted / args.EntriesTotal);
                        onProgress(percent);
                    };
                }
                zip.ExtractAll(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
            }
        }

        /// <summary>
        /// Returns false with a readable message instead of throwing. A path check failure or a
        /// corrupt zip ends in the catch, and its exception message is appended.
        /// </summary>
        public static bool inspectContentArchive(string zipPath, string destinationFolder, IEnumerable<int> allowedCourseIds, out ArchiveInspection inspection, out string error, bool requireCourseData = false) {
            inspection = null;
            if (!File.Exists(zipPath)) { error = "The selected file could not be found."; return false; }
            if (new FileInfo(zipPath).Length == 0) { error = "The selected file is empty."; return false; }
            try {
                using (ZipFile zip = ZipFile.Read(zipPath)) {
                    validateArchiveEntries(zip, destinationFolder);
                    List<ZipEntry> files = zip.Entries.Where(entry => !entry.IsDirectory).ToList();
                    HashSet<int> allowed = new HashSet<int>(allowedCourseIds ?? Enumerable.Empty<int>());
                    // Paths are normalised to forward slashes and compared without case. Two
                    // entries that differ only in case or slash direction make ToDictionary throw,
                    // which rejects the archive.
                    Dictionary<string, ZipEntry> entries = files.ToDictionary(entry => entry.FileName.Replace('\\', '/'), StringComparer.OrdinalIgnoreCase);
                    // Course IDs come only from session index files, for example
                    // "questions/course_42_sessions.json" gives 42. A digit string too long for an
                    // int throws and rejects the archive.
                    List<int> courseIds = entries.Keys.Select(path => Regex.Match(path, @"^questions/course_(\d+)_sessions\.json$", RegexOptions.IgnoreCase))
                        .Where(match => match.Success).Select(match => int.Parse(match.Groups[1].Value)).Distinct().ToList();
                    if (courseIds.Count == 0) { error = "The archive does not contain an MireLio course index."; return false; }
                    if (allowed.Count > 0 && courseIds.Any(id => !allowed.Contains(id))) { error = "The archive contains subjects that do not belong to the selected exam content."; return false; }
                    // For each found ID, both "course_<id>.json" and "course_<id>_sessions.json"
                    // must exist with a size above zero.
                    if (requireCourseData) foreach (int courseId in courseIds) {
                        ZipEntry course, sessions;
                        if (!entries.TryGetValue("questions/course_" + courseId + ".json", out course) ||
                            course.UncompressedSize <= 0 ||
                            !entries.TryGetValue("questions/course_" + courseId + "_sessions.json", out sessions) ||
                            sessions.UncompressedSize <= 0) {
                            error = "The content for subject " + courseId + " is incomplete. Please download the ZIP again.";
                            return false;
                        }
                    }
                    // Sums sizes over file entries only, so directory entries add nothing.
                    inspection = new ArchiveInspection { uncompressedSize = files.Sum(entry => entry.UncompressedSize), courseIds = courseIds };
                }
                error = null;
                return true;
            } catch (Exception ex) { error = "The selected file is not a readable content archive. " + ex.Message; return false; }
        }

        /// <summary>
        /// When the drive is not ready, reports 0 available bytes and returns false.
        /// </summary>
        public static bool hasEnoughDiskSpace(long uncompressedBytes, string destinationFolder, out long availableBytes) {
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(destinationFolder)));
            availableBytes = drive.IsReady ? drive.AvailableFreeSpace : 0;
            return drive.IsReady && availableBytes >= getRequiredDiskSpace(uncompressedBytes);
        }

        public static long getRequiredDiskSpace(long uncompressedBytes) {
            // The reserve is the larger of 100 MiB and a tenth of the content. For 2 GiB of
            // content it is about 205 MiB, and for 500 MB it is 100 MiB.
            long reserve = Math.Max(100L * 1048576, uncompressedBytes / 10);
            // Caps at long.MaxValue instead of overflowing into a negative requirement.
            return uncompressedBytes > long.MaxValue - reserve ? long.MaxValue : uncompressedBytes + reserve;
        }

        public static string formatBytes(long bytes) {
            double value = bytes; string[] units = { "B", "KB", "MB", "GB" }; int index = 0;
            // Stops at GB, so terabyte values show as large GB figures. For example, 1536 becomes
            // "1.5 KB", using the current culture's decimal mark.
            while (value >= 1024 && index < units.Length - 1) { value /= 1024; index++; }
            return string.Format("{0:0.##} {1}", value, units[index]);
        }

        /// <summary>
        /// Merges the previously extracted files into the destination folder.
        /// </summary>
        public static void mergeExtractedFiles(string stagingDir, string destinationFolder) {
            // The trailing separator makes Substring below give a path relative to the staging
            // folder.
            string stagingRoot = Path.GetFullPath(stagingDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (string srcFile in Directory.EnumerateFiles(stagingDir, "*", SearchOption.AllDirectories)) {
                string fileName = srcFile.Substring(stagingRoot.Length);
                string destFilePath = Path.Combine(destinationFolder, fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
                // Overwrites destination files that have the same relative path.
                File.Copy(srcFile, destFilePath, true);
            }
        }

        /// <summary>
        /// Throws InvalidDataException for the first entry that could land outside the destination.
        /// Directory entries are skipped.
        /// </summary>
        private static void validateArchiveEntries(ZipFile zip, string destinationFolder) {
            string root = Path.GetFullPath(destinationFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (ZipEntry entry in zip.Entries.Where(item => !item.IsDirectory)) {
                string relative = entry.FileName.Replace('/', Path.DirectorySeparatorChar);
                // Rejects absolute paths and any ".." segment before the path is resolved.
                if (Path.IsPathRooted(relative) || relative.Split(Path.DirectorySeparatorChar).Contains(".."))
                    throw new InvalidDataException("Archive contains an unsafe file path.");
                // The root ends with a separator, so a sibling folder such as "content2" does not
                // pass as a prefix of "content".
                if (!Path.GetFullPath(Path.Combine(root, relative)).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Archive would write outside the content folder.");
            }
        }
    }
}
