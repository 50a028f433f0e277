/*
 * Unpacks bundled question content from zip archives on a BackgroundWorker and then marks the
 * content as extracted in Settings. startExtractingQuestionContent extracts fixed archives from
 * the executable's Assets folder entry by entry into their Settings folders, reporting a
 * percentage per archive. startUnzipQuestionContent extracts one content archive into
 * CONTENT_FOLDER. Through unzip, it then extracts every zip found at that folder's top level into
 * a subfolder and reports progress by nested-zip index. The files field carries the nested zip
 * list from unzip to that method's progress handler.
 */
using DalveRix.DB.Tables;
using DalveRix.Session;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Session;
using Ionic.Zip;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MireLio.Util
{
    class Zipper
    {
        public static readonly string CONTENT_FOLDER = Settings.BASE_FOLDER + "Content";
        private string[] files;

        public bool isContentExtracted()
        {
            // Returns true whatever the settings or folders hold.
            return true;
        }

        public void startExtractingQuestionContent(Action<int, int> onUpdate, Action onComplete)
        {
            int mode = 1; // 1 UTME, 2 Literature

            var projectDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = false;

            bgWorker.ProgressChanged += delegate (object o, ProgressChangedEventArgs e)
            {
                var reportedFolder = e.UserState as string;
                // The folder passed as UserState tells which archive is reporting: the UTME folder
                // maps to 1, the literature folder to 2 and any other folder to 3.
                int reportedMode = reportedFolder == Settings.UTME_BASE_FOLDER ? 1
                    : reportedFolder == Settings.LITERATURE_BASE_FOLDER ? 2 : 3;
                onUpdate.Invoke(e.ProgressPercentage, reportedMode);
            };

            bgWorker.DoWork += delegate (object o, DoWorkEventArgs e)
            {
                // Target folders are created first so that entry extraction has somewhere to
                // write.
                if (!Directory.Exists(Settings.UTME_BASE_FOLDER))
                {
                    Directory.CreateDirectory(Settings.UTME_BASE_FOLDER);
                }

                if (!Directory.Exists(Settings.LITERATURE_BASE_FOLDER))
                {
                    Directory.CreateDirectory(Settings.LITERATURE_BASE_FOLDER);
                }

                if (!Directory.Exists(Settings.OTHER_CONTENTS_FOLDER))
                {
                    Directory.CreateDirectory(Settings.OTHER_CONTENTS_FOLDER);
                }

                var fileUTME = projectDirectory + "/Assets/utme.zip";
                var fileLiterature = projectDirectory + "/Assets/utme_literature.zip";
                var fileOthers = projectDirectory + "/Assets/others.zip";

                mode = 1;
                // The first two archives are read without an existence check. A missing one throws
                // in DoWork, which skips the settings update and reaches RunWorkerCompleted with
                // e.Error set.
                ExtractZip(fileUTME, Settings.UTME_BASE_FOLDER, bgWorker);

                mode = 2;
                ExtractZip(fileLiterature, Settings.LITERATURE_BASE_FOLDER, bgWorker);

                if (File.Exists(fileOthers))
                {
                    mode = 3;
                    ExtractZip(fileOthers, Settings.OTHER_CONTENTS_FOLDER, bgWorker);
                }

                Settings.getInstance().setIsExtracted(true);
                Settings.getInstance().saveSettings();
                // On success onComplete runs here on the UI thread; RunWorkerCompleted calls it
                // only when DoWork threw.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    onComplete.Invoke();
                });
            };

            bgWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs e)
            {
                Console.WriteLine("RunWorkerCompleted Completed");
                if (e.Error != null)
                {
                    Console.WriteLine("Content extraction failed. Reason: " + e.Error.Message);
                    onComplete.Invoke();
                }
            };

            bgWorker.RunWorkerAsync();
        }

        private void ExtractZip(string zipToExtract, string directory, BackgroundWorker backgroundWorker)
        {
            using (ZipFile zipFile = ZipFile.Read(zipToExtract))
            {
                zipFile.ExtractProgress +=
                    (sender, e) => ExtractProgress(sender, e, backgroundWorker);
                int count = zipFile.Count();
                int entryNumber = 0;
                foreach (ZipEntry entry in zipFile)
                {
                    entryNumber++;
                    // Each entry is tried on its own, so a failing entry is logged and the rest
                    // still extract.
                    try
                    {
                        entry.Extract(directory);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine(exception.Message);
                    }
                    // Computes entryNumber / (count / 100). Entry 3 of 200 gives 3 / 2.0 = 1.5,
                    // truncated to 1, and the last entry gives 100.
                    int progressPercentage = (int)(entryNumber / (0.01 * count));
                    backgroundWorker.ReportProgress(progressPercentage, directory);
                }
            }
        }

        private void ExtractProgress(object sender, ExtractProgressEventArgs e, BackgroundWorker backgroundWorker)
        {
        }

        public void startUnzipQuestionContent(Action<string, int> onUpdate, Action onComplete)
        {
            if (!Directory.Exists(CONTENT_FOLDER))
            {
                Directory.CreateDirectory(CONTENT_FOLDER);
            }

            // The archive is looked for two folders above the current working directory, not
            // beside the entry assembly as in startExtractingQuestionContent.
            var currentProject = Directory.GetParent(Environment.CurrentDirectory).Parent.FullName;
            var zipToExtract = currentProject + "/Assets/content.zip";

            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = true;
            bgWorker.WorkerSupportsCancellation = true;

            bgWorker.ProgressChanged += delegate (object o, ProgressChangedEventArgs e)
            {
                // ProgressPercentage here carries the nested zip index reported by unzip, not a
                // percentage; an index outside files is ignored.
                if (files == null || files.Length <= e.ProgressPercentage)
                {
                    return;
                }

                // Converts the index to a percentage. Index 1 of 4 zips gives (1 + 1) / 4 * 100 =
                // 50, shown with "Loaded" and the zip's name.
                float progressPercentage = (float)(e.ProgressPercentage + 1) / (float)(files.Length) * 100f;
                string message = files[e.ProgressPercentage];
                message = Path.GetFileNameWithoutExtension(message);
                message = "Loaded " + message;
                onUpdate((message + ""), (int)progressPercentage);
            };

            bgWorker.DoWork += delegate (object o, DoWorkEventArgs e)
            {
                unzip(zipToExtract, CONTENT_FOLDER, bgWorker);
                Settings.getInstance().setIsExtracted(true);
                Settings.getInstance().saveSettings();
                // Called directly on the worker thread, with no dispatcher hop.
                onComplete();
            };

            bgWorker.RunWorkerAsync();
        }

        public void unzip(string file, string baseFolder, BackgroundWorker backgroundWorker)
        {
            using (ZipFile zipFile = ZipFile.Read(file))
            {
                try
                {
                    zipFile.ExtractProgress += delegate (object o, ExtractProgressEventArgs e)
                    {
                    };
                    // A failed ExtractAll is only logged, and whatever reached baseFolder is still
                    // scanned for nested zips.
                    zipFile.ExtractAll(baseFolder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("File extraction failed. Reason: " + ex.Message);
                }

                var nestedZips = Directory.GetFiles(baseFolder, "*.zip");
                // Only the top-level call passes a worker, so nested calls neither replace files
                // nor report progress.
                if (backgroundWorker != null)
                {
                    //an atempt of progressbar for content folder copying
                    this.files = nestedZips;
                }

                var index = -1;
                foreach (var nestedZip in nestedZips)
                {
                    index++;
                    // GetFiles with a three-letter extension pattern also matches longer
                    // extensions such as .zipx, so this check keeps only .zip. index still
                    // advances for skipped files, so it stays aligned with files.
                    if (Path.GetExtension(nestedZip).ToLower().Equals(".zip"))
                    {
                        var folderName = Path.GetFileNameWithoutExtension(nestedZip);
                        // The folder name stops at the first dot, so "biology.part1.zip" becomes
                        // "biology".
                        var dotIndex = folderName.IndexOf(".");
                        if (dotIndex >= 0)
                            folderName = folderName.Substring(0, dotIndex);
                        var nestedBaseFolder = baseFolder + "\\" + folderName;
                        try
                        {
                            // Recursing lets zips inside a nested zip unpack too. A failure is
                            // logged, and the loop moves on to the next zip.
                            unzip(nestedZip, nestedBaseFolder, null);
                        }
                        catch (Exception exception)
                        {
                            Console.WriteLine(folderName + " extraction failed. Reason: " + exception.Message);
                        }
                        if (backgroundWorker != null)
                            backgroundWorker.ReportProgress(index);
                    }
                }
            }
        }
    }
}
