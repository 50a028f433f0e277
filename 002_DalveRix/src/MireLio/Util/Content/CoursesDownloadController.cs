/*
 * Runs a one-at-a-time pipeline that downloads subject ZIPs to the temp folder, checks them and
 * installs them into the shared content folder, and separately imports a ZIP the user picks. A
 * requested course becomes a DownloadItem in downloads. processQueue starts at most one download,
 * and processZippedQueue starts at most one install; each finished step calls them again so the
 * next item moves on. The isDownloading, isUnzipping and isImporting flags gate these steps, and
 * contentDirLock keeps folder writes one at a time. Views learn of every change only through the
 * events, each raised on the UI dispatcher.
 */
using DalveRix;
using DalveRix.Views.Dialogs;
using MireLio.Model.Content;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MireLio.Util.Content
{
    // Handles the course download / unzip / import pipeline for one package, independently of any particular view.
    public class CoursesDownloadController
    {
        public Package package { get; }
        /// <summary>
        /// Holds one entry per course in the pipeline. Items are removed only on failure; a
        /// successful item stays here as Downloaded and Unzipped, so getDownloadItem still finds it
        /// later.
        /// </summary>
        public ObservableCollection<DownloadItem> downloads { get; } = new ObservableCollection<DownloadItem>();
        /// <summary>
        /// Set once the user accepts the size confirmation and never cleared, so later taps on this
        /// controller skip that dialog.
        /// </summary>
        private bool isCourseDownloadDialogShown = false;

        // Guards the whole read-modify-write of the shared content folder, so two subjects can't be
        // installed at once and trample each other's content.
        private readonly SemaphoreSlim contentDirLock = new SemaphoreSlim(1, 1);

        public bool isDownloading { get; private set; }
        public bool isUnzipping { get; private set; }
        public bool isImporting { get; private set; }

        /// <summary>
        /// loadFromFile checks this and refuses to start while any pipeline step or import is
        /// running.
        /// </summary>
        public bool isProcessing => isDownloading || isUnzipping || isImporting;

        public event Action changed; // any state change the view should re-render on (list + buttons)
        public event Action<string> error; // a user-facing error message
        public event Action<string> status; // a progress status message
        public event Action startPracticingRequested; // user wants to practice with an already-downloaded subject
        public event Action<string> completed; // content import finished; message explains what changed

        public CoursesDownloadController(Package package)
        {
            this.package = package;
        }

        public DownloadItem getDownloadItem(CourseStatus courseStatus)
        {
            // Matches by id rather than by reference, so a freshly fetched CourseStatus for the
            // same course still finds its existing item.
            return downloads.FirstOrDefault(item => item.courseStatus.id == courseStatus.id);
        }

        // Download every course that is neither already downloaded nor already queued.
        public void downloadAll(IEnumerable<CourseStatus> courseStatuses)
        {
            // The input is copied to a list first, so it is enumerated only once. download then
            // skips each course that is already downloaded or already has an item.
            foreach (var courseStatus in courseStatuses.ToList())
            {
                download(courseStatus);
            }
        }

        // The single entry point for a per-course "download" tap from a view. Shows a confirmation
        // dialog the first time the user taps download, then either downloads or — for
        // already-downloaded courses — offers redownload/practise via a dialog.
        public void handleCourseDownloadTap(CourseStatus courseStatus)
        {
            if (!isCourseDownloadDialogShown)
            {
                var result = ConfirmDialog.show(
                    "Download " + courseStatus.course_code + " content",
                    "Do you want to download " + courseStatus.course_code + " content of size " + courseStatus.fileSizeDisplay + "?",
                    "Download content",
                    "Cancel"
                    );
                // Cancel leaves the flag unset, so the next tap shows the confirmation again.
                if (!result) return;
                isCourseDownloadDialogShown = true;
            }
            downloadOrRedownload(courseStatus);
        }

        // Routes a per-course download tap. A subject that is not installed just downloads directly.
        // An already-installed subject asks first whether to redownload it or start practicing with
        // the copy that is already on this computer.
        private void downloadOrRedownload(CourseStatus courseStatus)
        {
            if (courseStatus.downloaded)
            {
                var choice = ConfirmDialog.showChoice(
                    "Subject already downloaded",
                    "Choose whether to practise with " + courseStatus.course_code + " now or download it again.",
                    "Redownload",
                    "Start Practicing",
                    "Cancel"
                    );

                // Neutral is the middle button, Start Practicing. It hands control to the view and
                // leaves the installed content untouched.
                if (choice == ConfirmChoice.Neutral)
                {
                    startPracticingRequested?.Invoke();
                    return;
                }
                // Any choice other than Positive (Redownload) returns without changing anything.
                if (choice != ConfirmChoice.Positive) return;

                deleteAndDownload(courseStatus);
                return;
            }

            download(courseStatus);
        }

        // Deletes a leftover zip for courseStatus then re-queues its download, so the user
        // always re-downloads a clean copy.
        private void deleteAndDownload(CourseStatus courseStatus)
        {
            // This is the same temp path that beginDownload writes to, so a leftover zip from an
            // earlier run is removed before the forced download. If the delete fails, the failure
            // is ignored.
            string zipPath = tempZipPath(courseStatus);
            if (File.Exists(zipPath))
            {
                try { File.Delete(zipPath); }
                catch { /* best effort */ }
            }
            download(courseStatus, forceRedownload: true);
        }

        public void download(CourseStatus courseStatus)
        {
            download(courseStatus, false);
        }

        private void download(CourseStatus courseStatus, bool forceRedownload)
        {
            // A course behind the server version is treated as not installed. The downloaded check
            // below then lets it through, and createDownloadItem queues a real download instead of
            // reusing an archive. This changes the shared CourseStatus before any item exists.
            if (courseStatus.needsUpgrade)
            {
                courseStatus.downloaded = false;
                courseStatus.isArchived = false;
            }
            // Without forcing, an installed course is skipped. Whether forced or not, an existing
            // item with the same id blocks a second entry.
            if (!forceRedownload && courseStatus.downloaded) return;
            if (getDownloadItem(courseStatus) != null) return;

            var downloadItem = createDownloadItem(courseStatus, forceRedownload);
            downloads.Add(downloadItem);
            raiseChanged();
            processQueue();
        }

        // Picks the starting state for a new download item: an item whose zip is already archived and
        // which is not forced to re-download goes straight to unzipping instead of being queued.
        internal static DownloadItem createDownloadItem(CourseStatus courseStatus, bool forceRedownload)
        {
            // Example: when the call is not forced and isArchived is true, the item becomes
            // Downloaded with zip status None, so processZippedQueue installs the zip already in
            // temp. A forced call always gives Queued with zip status None, so the course is
            // fetched again.
            return new DownloadItem
            {
                courseStatus = courseStatus,
                status = (forceRedownload || !courseStatus.isArchived)
                    ? DownloadStatus.Queued
                    : DownloadStatus.Downloaded,
                zipStatus = forceRedownload
                    ? ZipStatus.None
                    : (courseStatus.downloaded ? ZipStatus.Unzipped : ZipStatus.None),
            };
        }

        // Kicks off the next pending download / unzip if one isn't already running. Safe to call on
        // every state change — it no-ops when there's nothing to do or a step is already active.
        private void processQueue()
        {
            // Only the first Queued item is considered. When a download is already running,
            // control falls through to the install check instead, so a busy download never holds
            // up installs.
            var downloadItem = downloads.FirstOrDefault(d => d.status == DownloadStatus.Queued);
            if (downloadItem != null && !isDownloading)
            {
                // The status moves off Queued before the async work starts, so a later
                // processQueue call cannot pick this item again.
                downloadItem.status = DownloadStatus.Downloading;
                // beginDownload runs synchronously up to its first await, so isDownloading is
                // already true when this call returns.
                beginDownload(downloadItem);
            }
            else
            {
                processZippedQueue();
            }
        }

        private async Task beginDownload(DownloadItem downloadItem)
        {
            var courseStatus = downloadItem.courseStatus;
            string zipPath = tempZipPath(courseStatus);

            isDownloading = true;
            raiseChanged();

            // The download runs on a pool thread. Each progress value is passed to the UI thread
            // with Dispatcher.Invoke, which waits until the update has been applied.
            bool success = await Task.Run(() => CourseContentDownloader.download(
                KStrings.urlDownloadCourse(courseStatus.id),
                zipPath,
                percent => App.Current.Dispatcher.Invoke(() => downloadItem.progress = percent),
                courseStatus.file_size
                ));

            isDownloading = false;
            // A true result is not enough by itself: the zip must also exist at the temp path
            // before the item is marked Downloaded.
            if (success && File.Exists(zipPath))
            {
                downloadItem.status = DownloadStatus.Downloaded;
                // isArchived records that a zip is waiting in temp; createDownloadItem uses this
                // to go straight to installing.
                downloadItem.courseStatus.isArchived = true;
                raiseChanged();
                // processQueue starts the next download, or the install when nothing is queued.
                // The explicit processZippedQueue call also starts an install in the case where
                // processQueue began another download instead.
                processQueue();
                processZippedQueue();
            }
            else
            {
                // Remove the item so the course stays re-downloadable.
                downloads.Remove(downloadItem);
                raiseChanged();
                processQueue();
                raiseError(courseStatus.course_code + " could not be downloaded. Check that you are connected to the internet and that your computer has some free storage space, then try again.");
            }
        }

        private void processZippedQueue()
        {
            // Picks the first item that has a zip but has not started installing; items that are
            // Unzipping or Unzipped are skipped.
            var downloadItem = downloads.FirstOrDefault(d => d.status == DownloadStatus.Downloaded && d.zipStatus == ZipStatus.None);
            if (downloadItem != null && !isUnzipping)
            {
                beginUnzipping(downloadItem);
            }
        }

        private async Task beginUnzipping(DownloadItem downloadItem)
        {
            var courseStatus = downloadItem.courseStatus;
            string zipPath = tempZipPath(courseStatus);
            string contentDir = ContentSyncService.getContentBaseFolder();

            isUnzipping = true;
            downloadItem.zipStatus = ZipStatus.Unzipping;
            raiseChanged();

            // Captured before anything changes, so the failure path knows whether an older copy is
            // installed. If true, that copy is kept; if false, the flags are cleared so the course
            // can be downloaded again.
            bool hadExistingContent = courseStatus.downloaded || hasCourseFiles(courseStatus.id, contentDir, Settings.MAIN_BASE_FOLDER);
            try
            {
                // Verify the archive, then install it into the content folder.
                await Task.Run(() =>
                {
                    // The archive must carry this single course id with its course data. A rejection is
                    // logged with the problem text and thrown as a ContentImportException, which
                    // reaches the catch below.
                    bool intendedArchiveIsValid = CourseContentDownloader.inspectContentArchive(
                        zipPath,
                        contentDir,
                        new[] { courseStatus.id },
                        out _,
                        out string archiveProblem,
                        requireCourseData: true);

                    if (!intendedArchiveIsValid)
                    {
                        Helpers.log("CoursesDownloadController: rejected archive for " + courseStatus.course_code + ": " + archiveProblem);
                        throw new ContentImportException("The content file is damaged or did not download completely. Please download it again and then import it.");
                    }

                    // The size, writability and free-space checks run before the lock is taken, so
                    // a failing check never holds up another install or import.
                    var summary = ContentArchiveInstaller.inspect(zipPath);
                    ContentArchiveInstaller.ensureDestinationWritable(contentDir);
                    ContentArchiveInstaller.ensureEnoughDiskSpace(contentDir, summary.uncompressedBytes);

                    // Only one subject should update the shared content folder at a time.
                    contentDirLock.Wait();
                    try
                    {
                        // The progress callback ignores the phase and only updates unzipProgress
                        // on the UI thread. The validator is limited to this one course id and
                        // code.
                        ContentArchiveInstaller.run(
                            zipPath,
                            contentDir,
                            (percent, phase) => App.Current.Dispatcher.Invoke(() => downloadItem.unzipProgress = percent),
                            (staging, files) => ContentArchiveInstaller.validateSubjects(
                                staging,
                                files,
                                new Dictionary<int, string> { { courseStatus.id, courseStatus.course_code } },
                                requireAllExpected: true));
                    }
                    finally
                    {
                        // The release happens in finally, so a throwing install does not leave the
                        // lock held. A held lock would block every later install and import.
                        contentDirLock.Release();
                    }
                });

                // This runs only when every check and the install finished without throwing.
                onUnzipFinish(downloadItem);
            }
            catch (Exception exception)
            {
                Helpers.log("CoursesDownloadController: unzip failed for " + courseStatus.course_code + ": " + exception);
                string friendly = ContentArchiveInstaller.friendlyError(exception);
                if (hadExistingContent)
                {
                    keepExistingCourseAfterFailedUpdate(
                        downloadItem,
                        courseStatus.course_code + " could not be updated. " + friendly +
                        " Your current copy of " + courseStatus.course_code + " is still installed and ready to use.");
                }
                else
                {
                    deleteZipAndRedownload(
                        downloadItem,
                        courseStatus.course_code + " could not be installed. " + friendly);
                }
            }
            finally
            {
                // The temp zip is removed after both success and failure. isArchived is cleared on
                // the failure paths, so a retry downloads a new copy.
                if (File.Exists(zipPath))
                {
                    try { File.Delete(zipPath); }
                    catch { /* best effort */ }
                }
            }
        }

        private void onUnzipFinish(DownloadItem downloadItem)
        {
            var courseStatus = downloadItem.courseStatus;
            downloadItem.zipStatus = ZipStatus.Unzipped;
            courseStatus.downloaded = true;
            courseStatus.installed_version = courseStatus.version;
            isUnzipping = false;
            raiseChanged();
            // isUnzipping is cleared before processZippedQueue, so the next Downloaded item can
            // start installing.
            processZippedQueue();
        }

        /// <summary>
        /// Used when an update fails over an existing install. The old content stays marked as
        /// downloaded, and isArchived is cleared because the zip is deleted in beginUnzipping's
        /// finally. The item is removed so the course can be requested again.
        /// </summary>
        private void keepExistingCourseAfterFailedUpdate(DownloadItem downloadItem, string message)
        {
            var courseStatus = downloadItem.courseStatus;
            isUnzipping = false;
            downloadItem.zipStatus = ZipStatus.None;
            courseStatus.downloaded = true;
            courseStatus.isArchived = false;

            downloads.Remove(downloadItem);
            raiseChanged();
            processQueue();
            processZippedQueue();
            raiseError(message);
        }

        /// <summary>
        /// Used when a first install fails. It clears both flags so download treats the course as
        /// new. It only advances the queue for other items; this course waits for a new request.
        /// </summary>
        private void deleteZipAndRedownload(DownloadItem downloadItem, string errorMessage = null)
        {
            var courseStatus = downloadItem.courseStatus;
            // Remove the item so downloadAll can re-queue it next time.
            isUnzipping = false;
            downloadItem.zipStatus = ZipStatus.None;
            courseStatus.downloaded = false;
            courseStatus.isArchived = false;
            downloads.Remove(downloadItem);
            raiseChanged();
            processQueue();
            processZippedQueue();
            raiseError(errorMessage ?? ("Error downloading " + courseStatus.course_code + ". Please try again"));
        }

        /// <summary>
        /// Imports a user-chosen ZIP for every course of examContent in one pass. As an async void
        /// method it cannot be awaited, so callers follow it only through the status, completed,
        /// error and changed events.
        /// </summary>
        public async void loadFromFile(ExamContent examContent)
        {
            // This check runs before the file picker opens, so nothing is touched while another
            // step is active.
            if (isProcessing)
            {
                raiseError("Please wait for the current download or import to finish, then try again.");
                return;
            }

            string zipPath;
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = "Choose the content ZIP file for " + examContent.exam_name,
                    Filter = "Content ZIP files (*.zip)|*.zip",
                    CheckFileExists = true,
                    Multiselect = false
                };
                // ShowDialog returns a nullable bool; null or false means the user cancelled, and
                // the method returns without raising an error.
                if (openFileDialog.ShowDialog() != true) return;
                zipPath = openFileDialog.FileName;
            }
            catch (Exception exception)
            {
                Helpers.log("CoursesDownloadController: file picker failed: " + exception);
                raiseError("The window for choosing a file could not be opened. Please try again.");
                return;
            }

            if (string.IsNullOrWhiteSpace(zipPath))
            {
                raiseError("We couldn't find the file you chose. It may have been moved, renamed or deleted. Please choose it again.");
                return;
            }

            string contentDir = ContentSyncService.getContentBaseFolder();

            // Maps each course id to its code for validateSubjects. GroupBy keeps the first entry
            // for a repeated id, where ToDictionary alone would throw on the duplicate key.
            var expected = examContent.courses
                .GroupBy(c => c.id)
                .ToDictionary(g => g.Key, g => g.First().course_code);
            // Records which ids were installed before the import, so that only newly installed
            // subjects are counted afterwards.
            var previouslyDownloaded = new HashSet<int>(
                examContent.courses.Where(c => c.downloaded).Select(c => c.id));

            isImporting = true;
            raiseChanged();
            raiseStatus("Checking the file you chose...");

            try
            {
                int entriesExtracted = await Task.Run(() =>
                {
                    // Check the whole package before making any change to the current content folder.
                    var summary = ContentArchiveInstaller.inspect(zipPath);
                    raiseStatus("Checking that the app can save content on this computer...");
                    ContentArchiveInstaller.ensureDestinationWritable(contentDir);
                    raiseStatus("Checking available storage space...");
                    ContentArchiveInstaller.ensureEnoughDiskSpace(contentDir, summary.uncompressedBytes);

                    // Don't let a manual import fight with an in-flight download/unzip extracting
                    // into the same content folder.
                    contentDirLock.Wait();
                    try
                    {
                        return ContentArchiveInstaller.run(
                            zipPath,
                            contentDir,
                            (percent, phase) => raiseStatus($"{phase} {percent}%"),
                            (staging, files) => ContentArchiveInstaller.validateSubjects(staging, files, expected));
                    }
                    finally
                    {
                        contentDirLock.Release();
                    }
                });

                raiseStatus("Refreshing your subjects...");

                // Re-check each course directly from disk so the UI reflects what’s actually there, not
                // a cached flag.
                int downloadedCount = 0;
                int newlyImportedCount = 0;
                foreach (var c in examContent.courses)
                {
                    // A course counts as installed only when both its questions file and its
                    // sessions file exist and are non-empty where the readers look: the content
                    // folder, then the content shipped with the program. For example, a zero-byte
                    // sessions file leaves downloaded false.
                    bool hasStructure = hasCourseFiles(c.id, contentDir, Settings.MAIN_BASE_FOLDER);
                    // This is assigned for every course, so a course previously marked downloaded
                    // that lacks either file is reset to false.
                    c.downloaded = hasStructure;
                    if (hasStructure)
                    {
                        c.isArchived = false;
                        c.installed_version = c.version;
                        downloadedCount++;
                        if (!previouslyDownloaded.Contains(c.id))
                        {
                            newlyImportedCount++;
                        }
                    }
                }

                // PackageService.add stores this controller's package and replaces any stored
                // package with the same id.
                PackageService.getInstance().add(package);

                int totalCourses = examContent.courses.Count;
                // Example: 5 courses, 2 installed before and 4 after. newlyImportedCount is 2,
                // giving "2 new subjects installed. 4 of 5 subjects are now ready". With no new
                // subjects, the message reports the count of extracted files instead.
                string message = newlyImportedCount > 0
                    ? $"Import complete. {newlyImportedCount} new subject{(newlyImportedCount == 1 ? "" : "s")} installed. " +
                      $"{downloadedCount} of {totalCourses} subjects are now ready to use offline."
                    : $"Import complete. {downloadedCount} of {totalCourses} subjects are ready to use offline. " +
                      $"{entriesExtracted} files were checked and updated.";
                raiseCompleted(message);
            }
            catch (Exception exception)
            {
                Helpers.log("CoursesDownloadController.loadFromFile() error: " + exception);
                raiseError(ContentArchiveInstaller.friendlyError(exception) +
                    " Your subjects that were already installed have not been changed.");
            }
            finally
            {
                isImporting = false;
                raiseChanged();
            }
        }

        // Finds each of a course's two files as FileReader.resolveContentPath does: the download
        // folder first, then the shipped content.
        internal static bool hasCourseFiles(int courseId, string downloadFolder, string shippedFolder)
        {
            return new[] { $"course_{courseId}.json", $"course_{courseId}_sessions.json" }.All(name =>
            {
                string path = Path.Combine(downloadFolder, "questions", name);
                if (!File.Exists(path)) path = Path.Combine(shippedFolder, "questions", name);
                return File.Exists(path) && new FileInfo(path).Length > 0;
            });
        }

        private static string tempZipPath(CourseStatus courseStatus)
        {
            // Each course id has one fixed name in the system temp folder, which lets
            // deleteAndDownload and beginUnzipping find the file beginDownload wrote.
            return Path.Combine(Path.GetTempPath(), $"mirelio_course_{courseStatus.id}.zip");
        }

        // Marshal back to the UI thread before notifying subscribers.
        private void raiseChanged()
        {
            // Invoke is synchronous, so a worker-thread caller waits until every handler has run.
            App.Current.Dispatcher.Invoke(() => changed?.Invoke());
        }

        private void raiseError(string message)
        {
            App.Current.Dispatcher.Invoke(() => error?.Invoke(message));
        }

        private void raiseStatus(string message)
        {
            App.Current.Dispatcher.Invoke(() => status?.Invoke(message));
        }

        private void raiseCompleted(string message)
        {
            App.Current.Dispatcher.Invoke(() => completed?.Invoke(message));
        }
    }
}
