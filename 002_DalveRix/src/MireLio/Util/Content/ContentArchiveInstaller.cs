/*
 * Installs a content ZIP into a content folder through a staging folder, with rollback on failure.
 * inspect, ensureDestinationWritable and ensureEnoughDiskSpace are separate pre-checks, and only
 * ensureDestinationWritable writes anything: the folder and a short-lived probe file. run unpacks
 * every entry into a per-run staging folder via extract and calls the validate callback. It then
 * moves each staged file in, after moving any existing copy to a per-run backup folder. On any
 * exception, rollback deletes this run's files and moves the backups back; both temporary folders
 * are deleted whether or not it failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace MireLio.Util.Content
{
    /// <summary>
    /// The single path for turning a content ZIP into subject files.
    ///
    /// Each subject file is moved into place on its own, and a failed import
    /// puts the previously installed files back, so one damaged file can never
    /// take a previously installed subject down with it.
    /// </summary>
    public static class ContentArchiveInstaller
    {
        /// <summary>Wording for every import failure. Never shown to candidates
        /// as error codes.</summary>
        public const string MSG_FILE_MISSING =
            "We couldn't find the file you chose. It may have been moved, renamed or deleted. Please choose it again.";

        /// <summary>
        /// inspect uses this when the file opens but its length is zero.
        /// </summary>
        public const string MSG_FILE_EMPTY =
            "The file you chose is empty. It may not have finished downloading. Please download it again and then import it.";

        /// <summary>
        /// Chosen when the probe open hits Win32 sharing or lock violation codes, meaning another
        /// process holds the file in a conflicting mode.
        /// </summary>
        public const string MSG_FILE_IN_USE =
            "The file you chose is being used by another program (it may still be downloading). Wait for the download to finish or close the other program, then try again.";

        public const string MSG_FILE_NO_ACCESS =
            "This app is not allowed to open the file you chose. Copy the file to your Desktop or Documents folder and import it from there.";

        /// <summary>
        /// inspect's catch-all wording: any failure while DotNetZip reads the entry list that isn't
        /// handled by an earlier catch ends up here.
        /// </summary>
        public const string MSG_NOT_A_ZIP =
            "The file you chose is not a valid content file, or it is damaged. Please download the content ZIP file again and import it.";

        /// <summary>
        /// validateSubjects also uses this when an exam package lacks declared subjects, and
        /// extract uses it for ZipException and unmatched IO errors.
        /// </summary>
        public const string MSG_DAMAGED =
            "The content file is damaged or did not download completely. Please download it again and then import it.";

        public const string MSG_PASSWORD =
            "The content file is password-protected, so it can't be imported. Please download the official content file and try again.";

        /// <summary>
        /// normalizeEntry uses this for any rejected entry name, and extract uses it when a
        /// resolved path falls outside staging.
        /// </summary>
        public const string MSG_UNSAFE =
            "The content file contains files in unexpected locations, so it can't be imported safely. Please download the official content file and try again.";

        /// <summary>
        /// Duplicates are judged after normalizeEntry and without regard to case, so
        /// 'Questions/A.json' and 'questions\a.json' clash.
        /// </summary>
        public const string MSG_DUPLICATES =
            "The content file contains repeated files, so it can't be imported safely. Please download the official content file and try again.";

        public const string MSG_NO_FILES =
            "The content file is empty. Please download the content file again.";

        /// <summary>
        /// friendlyError also maps SecurityException here, and extract uses it for
        /// UnauthorizedAccessException while writing into staging.
        /// </summary>
        public const string MSG_NO_PERMISSION =
            "This app is not allowed to save files in its content folder. Close the app, then right-click its icon and choose \"Run as administrator\" and try again. If it still fails, ask the person who set up this computer for help.";

        /// <summary>
        /// extract picks this for sharing violations while writing staging files, and friendlyError
        /// picks it for other IOExceptions with those codes.
        /// </summary>
        public const string MSG_FOLDER_IN_USE =
            "The content folder is being used by another program at the moment. Close any other open copy of this app, wait a few seconds, and try again.";

        /// <summary>
        /// Chosen from Win32 disk-full codes during extraction or by friendlyError; it differs from
        /// ensureEnoughDiskSpace's up-front message, which states sizes.
        /// </summary>
        public const string MSG_DISK_FULL =
            "Your computer ran out of storage space while saving the content. Free up some space (for example, delete files you no longer need or empty the Recycle Bin) and try again.";

        public const string MSG_PATH_TOO_LONG =
            "The content could not be saved because the folder path is too long. Please contact support.";

        /// <summary>
        /// friendlyError returns this for any exception it doesn't recognise, including
        /// IOExceptions that are neither disk-full nor sharing errors.
        /// </summary>
        public const string MSG_GENERIC =
            "The content could not be installed. Please try again. If it keeps failing, download the content file again.";

        /// <summary>"Your installed subjects have not changed."</summary>
        public const string KEPT_EXISTING =
            " Your subjects that were already installed have not been changed.";

        /// <summary>
        /// Reject an unreadable or unusable ZIP before anything on disk is touched.
        /// </summary>
        public static ContentArchiveSummary inspect(string zipPath)
        {
            // A null, blank or nonexistent path is rejected before any open, so the catches below
            // only see files that existed a moment earlier.
            if (string.IsNullOrWhiteSpace(zipPath) || !File.Exists(zipPath))
            {
                throw new ContentImportException(MSG_FILE_MISSING);
            }

            // Opening the file for reading confirms it exists right now and can
            // be read (not locked by another program, not blocked by Controlled
            // Folder Access, and not just being written by a download still in
            // progress).
            try
            {
                // With FileShare.Read the open succeeds alongside other readers but fails if
                // another process has the file open for writing, which is how an unfinished
                // download shows up.
                using (FileStream probe = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The length comes from the open handle; zero gets its own message instead of
                    // falling through to the ZIP reader's generic failure.
                    if (probe.Length == 0)
                    {
                        throw new ContentImportException(MSG_FILE_EMPTY);
                    }
                }
            }
            catch (ContentImportException)
            {
                // Rethrown unchanged so the empty-file message isn't rewritten by the handlers
                // below.
                throw;
            }
            catch (UnauthorizedAccessException e)
            {
                throw new ContentImportException(MSG_FILE_NO_ACCESS, e);
            }
            catch (FileNotFoundException e)
            {
                // The file can vanish between File.Exists and the open; both not-found exceptions
                // map back to the missing-file wording.
                throw new ContentImportException(MSG_FILE_MISSING, e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new ContentImportException(MSG_FILE_MISSING, e);
            }
            catch (IOException e) when (isSharingViolation(e))
            {
                // This filter runs before the general IOException catch, so only codes 32 and 33
                // reach the in-use message.
                throw new ContentImportException(MSG_FILE_IN_USE, e);
            }
            catch (IOException e)
            {
                // Any other IOException from the probe open is reported with the missing-file
                // wording.
                throw new ContentImportException(MSG_FILE_MISSING, e);
            }

            try
            {
                // Only the entry list is read here and no entry data is extracted, so inspect
                // leaves the disk untouched.
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    ContentArchiveSummary summary = new ContentArchiveSummary();
                    // Dotfile entries ('.template.json', '.env', ...) are kept:
                    // extract() writes whatever the archive contains without filtering.
                    HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Directory entries are skipped, so an archive holding only folders counts as
                    // having no files.
                    foreach (ZipEntry entry in zip.Entries.Where(e => !e.IsDirectory))
                    {
                        // normalizeEntry throws for an unsafe name, so one bad entry rejects the
                        // whole archive before the rest are looked at.
                        string normalized = normalizeEntry(entry.FileName);
                        // HashSet.Add returns false for a name already seen; comparison ignores
                        // case, as Windows paths do.
                        if (!seen.Add(normalized))
                        {
                            throw new ContentImportException(MSG_DUPLICATES);
                        }
                        if (entry.UsesEncryption)
                        {
                            throw new ContentImportException(MSG_PASSWORD);
                        }
                        summary.files.Add(normalized);
                        // Math.Max keeps a negative reported size from lowering the total; entries
                        // of 10, 20 and 30 MB sum to 60 MB.
                        summary.uncompressedBytes += Math.Max(0, entry.UncompressedSize);
                    }
                    summary.fileCount = summary.files.Count;
                    if (summary.fileCount == 0)
                    {
                        throw new ContentImportException(MSG_NO_FILES);
                    }
                    return summary;
                }
            }
            catch (ContentImportException)
            {
                // ContentImportException is caught first so the specific messages thrown above,
                // such as duplicates or password, pass through instead of becoming MSG_NOT_A_ZIP.
                throw;
            }
            catch (IOException e) when (isSharingViolation(e))
            {
                throw new ContentImportException(MSG_FILE_IN_USE, e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new ContentImportException(MSG_FILE_NO_ACCESS, e);
            }
            catch (Exception e)
            {
                // Every other failure, including DotNetZip rejecting a file that isn't a ZIP at
                // all, becomes the not-a-valid-file message.
                throw new ContentImportException(MSG_NOT_A_ZIP, e);
            }
        }

        /// <summary>
        /// Turns an entry name into a forward-slash relative path or throws MSG_UNSAFE. Backslashes
        /// become slashes, empty and '.' segments vanish, and any '..' is refused outright. For
        /// example, 'questions\./course_5.json' becomes 'questions/course_5.json', while
        /// 'a/../b.json' throws. The result serves both as the duplicate key and as the path used
        /// under staging and the content folder.
        /// </summary>
        internal static string normalizeEntry(string entryName)
        {
            // A null name becomes empty, which then fails the empty-result check below.
            entryName = entryName ?? "";
            string normalized = entryName.Replace('\\', '/');

            List<string> segments = new List<string>();
            foreach (string segment in normalized.Split(new char[] { '/' }))
            {
                if (segment.Length == 0 || segment == ".") continue;
                if (segment == "..")
                {
                    throw new ContentImportException(MSG_UNSAFE);
                }
                segments.Add(segment);
            }

            normalized = string.Join("/", segments);
            // The leading-slash tests use the original name because splitting drops a leading
            // slash, so '/etc/x' would otherwise pass as 'etc/x'. 'C:/x' is caught by the
            // drive-letter pattern, and any remaining colon, as in 'a.json:x', by the Contains
            // test.
            if (normalized.Length == 0 ||
                entryName.StartsWith("/") ||
                entryName.StartsWith("\\") ||
                Regex.IsMatch(normalized, "^[A-Za-z]:") ||
                normalized.IndexOfAny(Path.GetInvalidPathChars()) >= 0 ||
                normalized.Contains(":"))
            {
                throw new ContentImportException(MSG_UNSAFE);
            }
            return normalized;
        }

        /// <summary>
        /// Prove the destination can be written by writing (and removing) a probe
        /// file, rather than assuming that an existing folder is writable. Without
        /// this, a machine where the content folder exists but is read-only fails
        /// only partway through the import, after the user has already waited.
        /// </summary>
        public static void ensureDestinationWritable(string destination)
        {
            // Every failure in this block, from creating the folder to writing the probe, goes
            // through friendlyError, so a folder the app may not write to surfaces as
            // MSG_NO_PERMISSION.
            try
            {
                // CreateDirectory does nothing for an existing folder, so only the probe write
                // proves the folder is writable.
                Directory.CreateDirectory(destination);
                // The GUID suffix keeps the probe name from matching a real content file or
                // another run's probe.
                string probe = Path.Combine(destination, ".content_write_probe_" + Guid.NewGuid().ToString("N"));
                try
                {
                    // Only whether this write succeeds matters; the probe's content is never read.
                    File.WriteAllBytes(probe, new byte[] { 69, 120, 97, 109, 115 });
                }
                finally
                {
                    // Deletion runs even when the write fails and swallows its own errors, so a
                    // stuck probe never replaces the write's exception or fails a write that
                    // succeeded.
                    try { if (File.Exists(probe)) File.Delete(probe); } catch { }
                }
            }
            catch (Exception e)
            {
                throw new ContentImportException(friendlyError(e), e);
            }
        }

        /// <summary>
        /// Bytes the import needs free before it is allowed to write: the content
        /// itself plus a reserve of a tenth of it, never less than
        /// MINIMUM_RESERVE_BYTES, so small content sets don't fill the drive up.
        /// </summary>
        public const long MINIMUM_RESERVE_BYTES = 100L << 20;

        public static long requiredBytes(long uncompressedBytes)
        {
            // The reserve is the larger of 100 MB and a tenth of the content, rounded up. For 50
            // MB of content the tenth is 5 MB, so the reserve is 100 MB and 150 MB is required.
            // For 2,147,483,648 bytes the tenth is 214,748,365 and the total is 2,362,232,013.
            long reserve = Math.Max(MINIMUM_RESERVE_BYTES, (long)Math.Ceiling(uncompressedBytes * 0.1));
            // Comparing against long.MaxValue minus the reserve before adding keeps a huge
            // reported size from wrapping to a negative requirement; such sizes clamp to
            // long.MaxValue.
            return uncompressedBytes <= long.MaxValue - reserve ? uncompressedBytes + reserve : long.MaxValue;
        }

        /// <summary>Free bytes on the drive holding the content folder, or null when
        /// the drive can't be read (removable/network drive): unknown is not a reason
        /// to refuse the import, and the install itself still reports real
        /// out-of-space failures, just less specifically.</summary>
        public static long? freeBytes(string destination)
        {
            try
            {
                // GetFullPath resolves a relative destination first, so GetPathRoot yields its
                // drive root, such as 'C:\'.
                DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(destination)));
                // AvailableFreeSpace is read only when the drive reports ready; otherwise the
                // answer is unknown rather than an exception.
                return drive.IsReady ? (long?)drive.AvailableFreeSpace : null;
            }
            catch (Exception e)
            {
                Helpers.log("ContentArchiveInstaller.freeBytes: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Refuse an import that can't fit, INSTEAD of failing partway through
        /// after the user has waited.
        /// </summary>
        public static void ensureEnoughDiskSpace(string destination, long uncompressedBytes)
        {
            long? free = freeBytes(destination);
            if (free == null) return;
            long needed = requiredBytes(uncompressedBytes);
            // Both figures go through formatBytes, so the message reads, for example, needing 150
            // MB with 80 MB free.
            if (free.Value < needed)
            {
                throw new ContentImportException(
                    "There is not enough storage space on this computer to install this content. " +
                    "It needs " + formatBytes(needed) + ", but only " + formatBytes(free.Value) + " is free. " +
                    "Free up some space (for example, delete files you no longer need or empty the Recycle Bin) and try again.");
            }
        }

        public static string formatBytes(long bytes)
        {
            // Sizes from 1,073,741,824 bytes up print in GB with one decimal, so 2,362,232,013
            // shows as '2.2 GB'. Smaller sizes round up to whole MB, so 1,500,000 bytes shows as
            // '2 MB'. string.Format uses the current culture, so the decimal separator follows the
            // user's settings.
            return bytes >= (1L << 30)
                ? string.Format("{0:0.0} GB", bytes / (double)(1L << 30))
                : string.Format("{0:0} MB", Math.Ceiling(bytes / (double)(1 << 20)));
        }

        /// <summary>
        /// Install a whole content archive into the destination folder.
        ///
        /// The ZIP is extracted into a staging folder first; the subject files are
        /// only swapped in once the WHOLE archive has come out cleanly. That is
        /// what guarantees the "your installed subjects have not changed" promise:
        /// a ZIP that fails part-way through leaves every previously installed
        /// subject exactly where it was, because nothing has been deleted yet.
        /// </summary>
        /// <param name="zipPath">The content ZIP to import.</param>
        /// <param name="destination">The folder to install into (created if needed).</param>
        /// <param name="onProgress">Reports percent-complete and a short task name.</param>
        /// <param name="validate">
        /// Runs against the staged, extracted files before anything is installed.
        /// Throw <see cref="ContentImportException"/> to reject the archive; it
        /// receives the staging folder and the archive file list.
        /// </param>
        /// <returns>The number of files installed.</returns>
        public static int run(string zipPath, string destination, Action<int, string> onProgress, Action<string, List<string>> validate)
        {
            // These are declared outside the try so catch and finally can reach them; both stay
            // null if setup fails early, and deleteDirectory ignores null.
            string staging = null;
            string backup = null;
            List<string> installed = new List<string>(); // subject files swapped into place
            List<string> backedUp = new List<string>();  // ...of which these existed before, and are held in backup
            try
            {
                // If this throws, rollback receives the caller's value, but both lists are still
                // empty, so there is nothing for it to undo.
                destination = Path.GetFullPath(destination);
                Directory.CreateDirectory(destination);

                // Staging and backup live beside the content folder (same drive), so
                // the final Move inside installStagedFile() is a rename. A per-run GUID
                // keeps two concurrent imports from colliding on the same folders.
                string parent = (Directory.GetParent(destination.TrimEnd(Path.DirectorySeparatorChar)) ?? new DirectoryInfo(destination)).FullName;
                // GetParent takes the path without its trailing separator, so 'C:\Content\' yields
                // 'C:\'; when GetParent returns null, the destination itself is used as the
                // parent.
                staging = Path.Combine(parent, ".content_import_" + Guid.NewGuid().ToString("N"));
                // Each folder gets its own GUID, and both are created up front so later moves into
                // backup only need subfolders.
                backup = Path.Combine(parent, ".content_backup_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(staging);
                Directory.CreateDirectory(backup);

                if (onProgress != null) onProgress(0, "Opening the content file...");
                // extract reports 0 to 100; scaling by 0.9 maps 50 percent unpacked to 45 on the
                // bar and leaves 90 to 100 for the later steps.
                List<string> files = extract(zipPath, staging, percent =>
                {
                    // Unpacking is 90% of the bar; validating and installing the last 10%.
                    if (onProgress != null) onProgress((int)(percent * 0.9), "Unpacking subject files...");
                });

                // run does no inspect of its own, so an archive holding only directory entries
                // reaches this point with an empty list.
                if (files.Count == 0)
                {
                    throw new ContentImportException(MSG_NO_FILES);
                }

                if (onProgress != null) onProgress((int)(90), "Checking the subjects...");
                // validate runs against the staged copy before anything in the content folder
                // moves, so a rejection leaves both lists empty and rollback has nothing to undo.
                if (validate != null) validate(staging, files);

                if (onProgress != null) onProgress((int)(92), "Installing the subjects...");
                // Files install one at a time in archive order, and each step records what it did,
                // so rollback can undo exactly the completed part if a later file fails.
                for (int i = 0; i < files.Count; i++)
                {
                    // Archive paths use '/' and are converted to the OS separator before being
                    // combined with each root.
                    string relative = files[i].Replace('/', Path.DirectorySeparatorChar);
                    string source = Path.Combine(staging, relative);
                    string target = Path.Combine(destination, relative);
                    string backupFile = Path.Combine(backup, relative);

                    // This creates any subfolder the archive introduces, such as 'questions' on a
                    // first install.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));

                    // File.Move won't overwrite an existing file, so an existing copy is moved
                    // aside first; that move also preserves it for rollback.
                    if (File.Exists(target))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
                        retry(() => File.Move(target, backupFile));
                        // The path is recorded only after the move succeeds, so rollback never
                        // tries to restore a file that wasn't moved.
                        backedUp.Add(relative);
                    }

                    installStagedFile(source, target);
                    // The path is recorded only after installStagedFile returns, so a file that
                    // failed to install is not on the list rollback deletes.
                    installed.Add(relative);

                    if (onProgress != null)
                    {
                        // With 3 files the bar reads 94, 97 and 100: the fractions 2.67, 5.33 and
                        // 8 are truncated and added to 92.
                        onProgress(92 + (int)((i + 1) * 8.0 / files.Count), "Installing the subjects...");
                    }
                }

                if (onProgress != null) onProgress(100, "Finishing up...");
                // The finally still runs after this return, deleting staging and backup, so the
                // previous versions held in backup are discarded once the install succeeds.
                return files.Count;
            }
            catch (Exception e)
            {
                // Put the previous subject files back so the candidate keeps what
                // they already had.
                rollback(destination, backup, installed, backedUp);

                // Previous files that could not be put back stay in the backup folder,
                // which is then kept instead of being deleted below.
                try
                {
                    if (backup != null && Directory.Exists(backup) &&
                        Directory.EnumerateFiles(backup, "*", SearchOption.AllDirectories).Any())
                    {
                        Helpers.log("ContentArchiveInstaller.run: previous files kept in " + backup);
                        backup = null;
                    }
                }
                catch (Exception checkError)
                {
                    Helpers.log("ContentArchiveInstaller.run: backup folder kept: " + checkError.Message);
                    backup = null;
                }

                // Rollback has already run at this point, so by the time the caller sees the
                // failure the previous files are back as far as rollback managed.
                Helpers.log("ContentArchiveInstaller.run failed: " + e.ToString());
                // A ContentImportException keeps its specific message; anything else is reworded
                // by friendlyError and kept as the inner exception.
                if (e is ContentImportException) throw;
                throw new ContentImportException(friendlyError(e), e);
            }
            finally
            {
                // This runs on success and failure alike; deleteDirectory logs rather than throws,
                // so cleanup never hides the real outcome.
                deleteDirectory(staging);
                deleteDirectory(backup);
            }
        }

        /// <summary>
        /// Extract every file into the staging folder. Returns the archive's file
        /// list, with paths relative to the content folder (for example
        /// 'questions/course_970.json'), each one checked not to escape the folder.
        /// </summary>
        private static List<string> extract(string zipPath, string staging, Action<double> onProgress)
        {
            // The separator is trimmed and re-added so the prefix ends in exactly one; without it,
            // a sibling folder such as 'staging2' would pass a StartsWith check against 'staging'.
            string stagingFull = Path.GetFullPath(staging).TrimEnd(Path.DirectorySeparatorChar);
            string stagingPrefix = stagingFull + Path.DirectorySeparatorChar;

            List<string> files = new List<string>();
            // extract repeats inspect's duplicate and encryption checks because run reads the ZIP
            // afresh and never calls inspect.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    // A directory entry ('questions/') carries no file and is not
                    // reported as an import failure, matching inspect().
                    List<ZipEntry> entries = zip.Entries.Where(e => !e.IsDirectory).ToList();
                    int total = entries.Count;
                    int done = 0;
                    foreach (ZipEntry entry in entries)
                    {
                        string normalized = normalizeEntry(entry.FileName);
                        // A ZIP carrying the same name twice would extract the later
                        // copy over the earlier one AND leave both in the validated
                        // list, so the same file could be installed twice.
                        if (!seen.Add(normalized))
                        {
                            throw new ContentImportException(MSG_DUPLICATES);
                        }

                        if (entry.UsesEncryption)
                        {
                            throw new ContentImportException(MSG_PASSWORD);
                        }

                        // normalizeEntry rejects the usual zip-slip shapes, but the
                        // resolved path is still checked against the staging folder
                        // rather than trusted, in case normalization ever changes.
                        string target = Path.GetFullPath(
                            Path.Combine(stagingPrefix, normalized.Replace('/', Path.DirectorySeparatorChar)));
                        // The comparison ignores case to match Windows paths; GetFullPath above
                        // has already collapsed any '..' this check guards against.
                        if (!target.StartsWith(stagingPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ContentImportException(MSG_UNSAFE);
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // FileMode.Create overwrites and FileShare.None keeps other openers out
                        // while the entry is written; the using block closes the file before the
                        // next entry.
                        using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // A corrupt or truncated entry can fail here, for example with a
                            // ZipException, which the catches below translate.
                            entry.Extract(output);
                        }

                        files.Add(normalized);
                        done++;
                        // With 4 entries the callback receives 25, 50, 75 and 100; Math.Max guards
                        // the division, though an empty entry list never enters the loop.
                        if (onProgress != null) onProgress(done * 100.0 / Math.Max(1, total));
                    }
                }
                return files;
            }
            catch (ContentImportException)
            {
                // Rethrown as is, so messages from normalizeEntry and the checks above survive the
                // general catches.
                throw;
            }
            catch (BadPasswordException e)
            {
                // BadPasswordException is caught before ZipException because it is the more
                // specific ZipException.
                throw new ContentImportException(MSG_PASSWORD, e);
            }
            catch (ZipException e)
            {
                throw new ContentImportException(MSG_DAMAGED, e);
            }
            catch (IOException e) when (isDiskFull(e))
            {
                // The disk-full and sharing filters sit before the general IOException catches so
                // those codes get their own messages.
                throw new ContentImportException(MSG_DISK_FULL, e);
            }
            catch (IOException e) when (isSharingViolation(e))
            {
                // Here a sharing violation means something holds a staging file, so the
                // folder-in-use wording is chosen instead of inspect's file-in-use wording.
                throw new ContentImportException(MSG_FOLDER_IN_USE, e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new ContentImportException(MSG_NO_PERMISSION, e);
            }
            catch (PathTooLongException e)
            {
                // PathTooLongException is an IOException, so it reaches this catch only when
                // neither filter above matched.
                throw new ContentImportException(MSG_PATH_TOO_LONG, e);
            }
            catch (IOException e)
            {
                // Remaining IO failures during extraction are reported as a damaged archive.
                throw new ContentImportException(MSG_DAMAGED, e);
            }
            catch (Exception e) when (!(e is IOException))
            {
                // Anything that is neither an IOException nor caught above is also reported as
                // damaged.
                throw new ContentImportException(MSG_DAMAGED, e);
            }
        }

        /// <summary>
        /// Put a staged file into place. When the move fails it falls back to
        /// copy + delete. Retried briefly, because antivirus scanners regularly
        /// hold a just-extracted file open for a moment.
        /// </summary>
        private static void installStagedFile(string staged, string target)
        {
            // If the move still throws an IOException after retry's attempts, the copy path below
            // runs instead; other exception types propagate to run.
            try
            {
                retry(() => File.Move(staged, target));
            }
            catch (IOException)
            {
                // File.Copy without overwrite fails on an existing target, so any file already
                // there, such as one left by a partial move, is deleted first.
                if (File.Exists(target))
                {
                    retry(() => File.Delete(target));
                }
                retry(() => File.Copy(staged, target));
                try { File.Delete(staged); } catch { /* staging folder is cleaned up in run() anyway */ }
            }
        }

        /// <summary>
        /// File work is momentarily blocked more often than it fails: antivirus
        /// scanning a fresh extract, Windows search indexing the content folder, a
        /// sync client reading it. Two short retries turn those into nothing instead
        /// of showing the candidate a failure on a file already sitting there intact.
        /// </summary>
        private static void retry(Action operation)
        {
            // There are three attempts in all: failures on attempts 0 and 1 sleep 150 ms and then
            // 300 ms, and a failure on attempt 2 no longer matches the filters and propagates. Any
            // other exception type propagates on the first attempt.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    operation();
                    return;
                }
                catch (IOException) when (attempt < 2)
                {
                    System.Threading.Thread.Sleep(150 * (attempt + 1));
                }
                catch (UnauthorizedAccessException) when (attempt < 2)
                {
                    System.Threading.Thread.Sleep(150 * (attempt + 1));
                }
            }
        }

        /// <summary>
        /// Undo a failed import: remove anything this run copied into the content
        /// folder, then put back every previously installed file held in the backup
        /// folder. After this the content folder holds exactly what it held before
        /// the import started.
        /// </summary>
        private static void rollback(string destination, string backup, List<string> installed, List<string> backedUp)
        {
            // A null destination means run was given none and failed before recording anything, so
            // there is nothing to undo.
            if (destination == null) return;

            // Remove this run's files; a file that was also in backedUp is handled
            // by the restore loop below.
            for (int i = installed.Count - 1; i >= 0; i--)
            {
                // Each removal has its own try, so one stuck file is logged and skipped without
                // stopping the rest; files are visited in reverse install order.
                try
                {
                    string file = Path.Combine(destination, installed[i]);
                    if (File.Exists(file)) retry(() => File.Delete(file));
                }
                catch (Exception e)
                {
                    Helpers.log("Rollback: could not remove " + installed[i] + ": " + e.Message);
                }
            }

            // A null backup means run failed before naming the backup folder, so nothing could
            // have been moved into it.
            if (backup == null) return;
            // Reverse order mirrors the install loop, and each restore has its own try so one
            // failure doesn't stop the others.
            for (int i = backedUp.Count - 1; i >= 0; i--)
            {
                string source = Path.Combine(backup, backedUp[i]);
                string target = Path.Combine(destination, backedUp[i]);
                try
                {
                    // A backup file that is already gone is skipped instead of failing the
                    // restore.
                    if (!File.Exists(source)) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Moving rather than copying empties the backup folder as files return, before
                    // run's finally deletes it.
                    retry(() => File.Move(source, target));
                }
                catch (Exception e)
                {
                    Helpers.log("Rollback: could not restore " + backedUp[i] + ": " + e.Message);
                }
            }
        }

        private static void deleteDirectory(string directory)
        {
            // Null or missing folders return quietly; the recursive delete goes through retry, and
            // a final failure is only logged, leaving the folder behind.
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return;
            try { retry(() => Directory.Delete(directory, true)); }
            catch (Exception e) { Helpers.log("Could not clean temporary content folder: " + e.Message); }
        }

        /// <summary>
        /// Validate the EXTRACTED staging folder against what this installation
        /// needs, then return the subjects it contains.
        ///
        /// For an exam package the caller passes every subject the exam declares
        /// (requireAllExpected), so a ZIP that contains only some of them is
        /// refused instead of silently replacing the rest with fewer subjects.
        /// For a single-course installation pass the one expected subject.
        /// </summary>
        public static List<int> validateSubjects(string stagingPath, List<string> files, IDictionary<int, string> expectedSubjects, bool requireAllExpected = false)
        {
            // Names are compared with '/' and without regard to case, and a subject counts as
            // present when 'questions/course_<id>_sessions.json' appears in the list.
            HashSet<string> names = new HashSet<string>(files.Select(f => f.Replace('\\', '/')), StringComparer.OrdinalIgnoreCase);
            // For expected {3: 'Biology', 7: 'Chemistry'} and a list holding only
            // 'questions/course_3_sessions.json', found is [3].
            List<int> found = expectedSubjects.Keys
                .Where(id => names.Contains("questions/course_" + id + "_sessions.json"))
                .ToList();

            if (found.Count == 0)
            {
                // With requireAllExpected, the empty result is reported as damage; otherwise the
                // wording says the file is for a different exam.
                throw new ContentImportException(requireAllExpected
                    ? MSG_DAMAGED
                    : "This file does not contain subjects for the exam you selected. Please choose the content ZIP file made for this exam.");
            }

            // Continuing the example, an exam package requiring both 3 and 7 fails here because 1
            // < 2, while a single-course call expecting only 3 carries on.
            if (requireAllExpected && found.Count < expectedSubjects.Count)
            {
                // Nothing installed yet - the staging folder is simply discarded.
                throw new ContentImportException(MSG_DAMAGED);
            }

            foreach (int id in found)
            {
                // A blank display name falls back to neutral wording inside the messages below.
                string label = string.IsNullOrWhiteSpace(expectedSubjects[id]) ? "one of the subjects" : expectedSubjects[id];
                string file = Path.Combine(stagingPath, "questions", "course_" + id + ".json");
                string sessionsFile = Path.Combine(stagingPath, "questions", "course_" + id + "_sessions.json");

                // Both the course file and its sessions file must exist in staging and be
                // non-empty; only the sessions name was confirmed from the list, so the course
                // file is checked here for the first time.
                if (!File.Exists(file) || new FileInfo(file).Length == 0 ||
                    !File.Exists(sessionsFile) || new FileInfo(sessionsFile).Length == 0)
                {
                    throw new ContentImportException(
                        "The content for " + label + " is incomplete. Please download the content file again and then import it.");
                }

                // A session index that fails to decrypt would otherwise install
                // and only fail later when the subject is opened, so readable
                // proof is checked here, once, at install.
                if (!sessionIndexOpens(sessionsFile))
                {
                    throw new ContentImportException(
                        "The content for " + label + " is damaged and can't be read. Please download the content file again and then import it.");
                }
            }

            // The ids come in the dictionary's key order and include only subjects that passed
            // every check above; any failure throws instead of returning a partial list.
            return found;
        }

        /// <summary>True when the encrypted session index decrypts to a JSON array.</summary>
        private static bool sessionIndexOpens(string sessionsFile)
        {
            try
            {
                // The file's text goes through MCrypt.getInstance().Decrypt and must parse to a
                // JSON array. An object, a scalar or blank output returns false, as does any
                // exception from reading, decrypting or parsing, which is also logged.
                string json = MCrypt.getInstance().Decrypt(File.ReadAllText(sessionsFile));
                return !string.IsNullOrWhiteSpace(json) && Newtonsoft.Json.Linq.JToken.Parse(json) is Newtonsoft.Json.Linq.JArray;
            }
            catch (Exception e)
            {
                Helpers.log("Session index check failed for " + sessionsFile + ": " + e.Message);
                return false;
            }
        }

        private static int win32Code(Exception e)
        {
            // IO errors raised from Windows carry the Win32 code in the low 16 bits of the
            // HRESULT, so 0x80070020 masks to 32.
            return System.Runtime.InteropServices.Marshal.GetHRForException(e) & 0xFFFF;
        }

        /// <summary>Another program is using the file (still downloading, syncing or
        /// scanning it) - Windows ERROR_SHARING_VIOLATION / ERROR_LOCK_VIOLATION.</summary>
        internal static bool isSharingViolation(Exception e)
        {
            const int ERROR_SHARING_VIOLATION = 32;
            const int ERROR_LOCK_VIOLATION = 33;
            int code = win32Code(e);
            return code == ERROR_SHARING_VIOLATION || code == ERROR_LOCK_VIOLATION;
        }

        /// <summary>The drive ran out of space mid-copy - Windows ERROR_DISK_FULL /
        /// ERROR_HANDLE_DISK_FULL.</summary>
        internal static bool isDiskFull(Exception e)
        {
            const int ERROR_DISK_FULL = 112;
            const int ERROR_HANDLE_DISK_FULL = 39;
            int code = win32Code(e);
            return code == ERROR_DISK_FULL || code == ERROR_HANDLE_DISK_FULL;
        }

        /// <summary>
        /// The single place an import failure becomes candidate-facing wording
        /// (never exposing raw UnauthorizedAccess / DirectoryNotFound /
        /// SharingViolation text). Anything not recognised still gets a real
        /// sentence, never the exception's own.
        /// </summary>
        public static string friendlyError(Exception e)
        {
            // The checks run from most to least specific, starting with a ContentImportException,
            // whose message is already candidate wording and passes straight through.
            if (e is ContentImportException) return e.Message;
            if (e is UnauthorizedAccessException || e is SecurityException) return MSG_NO_PERMISSION;
            if (e is PathTooLongException) return MSG_PATH_TOO_LONG;
            // BadPasswordException is tested inside the ZipException branch because it is itself a
            // ZipException.
            if (e is ZipException) return e is BadPasswordException ? MSG_PASSWORD : MSG_DAMAGED;
            // Other IOExceptions are sorted by Win32 code; PathTooLongException has already been
            // handled above.
            if (e is IOException)
            {
                if (isDiskFull(e)) return MSG_DISK_FULL;
                if (isSharingViolation(e)) return MSG_FOLDER_IN_USE;
                return MSG_GENERIC;
            }
            return MSG_GENERIC;
        }
    }
}
