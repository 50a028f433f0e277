/*
 * Pulls the package catalogue from the server, merges it with the stored one and saves it, and
 * answers which package, exam content and courses are active. When the server returns nothing, the
 * stored list is used instead. Otherwise reconcile carries each course's installed state over from
 * the stored copy, checked against the sessions file on disk, and the result replaces the stored
 * list. The remaining methods read either a list passed in or the stored one through
 * PackageService.
 */
using DalveRix;
using MireLio.Model.Content;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MireLio.Util.Content
{
    // Fetches the package/content catalogue from the server and keeps the local PackageService in
    // sync. A course's "downloaded" flag is derived from what's actually on disk, via
    // FileReader.contentPathExists.
    public class ContentSyncService
    {
        private static ContentSyncService instance;
        private const string DEFAULT_PACKAGE_IDENTIFIER = "U"; // Current package.

        public static ContentSyncService getInstance()
        {
            if (instance == null)
            {
                instance = new ContentSyncService();
            }
            return instance;
        }

        private ContentSyncService()
        {
        }

        // Fetches the catalogue from the server and reconciles the result with what's already installed
        // on disk: per-course installed-content state is preserved, never wiped. When nothing is
        // fetched, the stored packages are returned.
        public async Task<List<Package>> fetchAndReconcile(Action<bool> isLoading = null)
        {
            // NetworkClient.get receives the isLoading callback, so callers can follow the
            // request.
            var freshPackages = await NetworkClient.get<List<Package>>(
                MireLio.Util.KStrings.onServer("https://content.example/api/contents/packages"), isLoading);
            if (freshPackages == null || freshPackages.Count == 0)
            {
                return PackageService.getInstance().all();
            }

            // reconcile must run before saveAll, because it reads the old stored list that saveAll
            // overwrites.
            reconcile(freshPackages);

            PackageService.getInstance().saveAll(freshPackages);
            return freshPackages;
        }

        // Without this, a re-fetched CourseStatus defaults downloaded=false even when its content is
        // genuinely installed on disk.
        private void reconcile(List<Package> fetched)
        {
            // Every course of every stored package is indexed by id. When an id appears in several
            // exam contents, the first one found supplies the previous state.
            var previousByCourseId = PackageService.getInstance().all()
                .SelectMany(p => p.exam_contents)
                .SelectMany(ec => ec.courses)
                .GroupBy(c => c.id)
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var package in fetched)
            {
                foreach (var examContent in package.exam_contents)
                {
                    foreach (var course in examContent.courses)
                    {
                        // Only the sessions file's existence is checked here, while loadFromFile
                        // also needs the questions file and non-zero sizes, so the two checks can
                        // disagree.
                        bool onDisk = FileReader.contentPathExists($"questions/course_{course.id}_sessions.json");
                        if (previousByCourseId.TryGetValue(course.id, out var previous))
                        {
                            // A course stays downloaded only if it was downloaded before and the
                            // file still exists. For example, previous true with the file gone
                            // gives false, and previous false with the file present also gives
                            // false. installed_version is carried over in both cases.
                            course.downloaded = previous.downloaded && onDisk;
                            course.installed_version = previous.installed_version;
                        }
                        else
                        {
                            // A course never stored before counts as installed whenever its file
                            // exists, but with installed_version 0.
                            course.downloaded = onDisk;
                            course.installed_version = 0;
                        }
                    }
                }
            }
        }

        // The user's chosen package, falling back to the package whose identifier is "U" (the
        // current package).
        public Package getActivePackage(List<Package> packages)
        {
            int? activeId = Settings.getInstance().getActivePackageId();
            if (activeId.HasValue)
            {
                // A saved id that no longer matches any package falls through to the default
                // lookup.
                var chosen = packages.FirstOrDefault(p => p.id == activeId.Value);
                if (chosen != null) return chosen;
            }
            // This returns null when no package has that identifier; the callers below accept a
            // null package.
            return packages.FirstOrDefault(p => DEFAULT_PACKAGE_IDENTIFIER.Equals(p.identifier));
        }

        // Convenience overload that reads the current package list fresh from disk.
        public Package getActivePackage()
        {
            return getActivePackage(PackageService.getInstance().all());
        }

        // The first exam-content id (other than 5) of the user's active package, defaulting to 1 when
        // nothing is available yet.
        public int getActiveExamContentId()
        {
            // A missing package, missing exam contents, or no entry with an id other than 5 all
            // lead to 1.
            return getActivePackage()?.exam_contents?.FirstOrDefault(ec => ec.id != 5)?.id ?? 1;
        }

        // Every course in a package, flattened across its exam contents.
        public List<CourseStatus> getAllCourses(Package package)
        {
            if (package == null) return new List<CourseStatus>();
            return package.exam_contents.SelectMany(ec => ec.courses).ToList();
        }

        // Courses that are installed locally but behind the server's current version (see
        // CourseStatus.needsUpgrade).
        public List<CourseStatus> getCoursesNeedingUpgrade(Package package)
        {
            // The course must also be downloaded, so an outdated course that is not installed is
            // not reported.
            return getAllCourses(package).Where(c => c.downloaded && c.needsUpgrade).ToList();
        }

        public static string getContentBaseFolder()
        {
            return Settings.DOWNLOADED_CONTENT_BASE_FOLDER;
        }
    }
}
