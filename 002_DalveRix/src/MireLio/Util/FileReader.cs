/*
 * Finds and reads the content files for one exam content id: courses, sessions, topics, questions,
 * classes and images. A downloaded copy of each file is preferred over the copy bundled with the
 * app. The constructors fix the id once. getCourses either lists downloaded courses from package
 * metadata or reads the courses files. Every read goes through readFile, which decrypts with
 * MCrypt unless told the file is plain JSON. A missing file gives null or an empty list.
 */
using MireLio.Model;
using MireLio.Util.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MireLio.Util
{
    public class FileReader
    {
        public static readonly string APP_NAMESPACE = KStrings.APP_NAMESPACE;
        private readonly int examContentId;
        private static readonly string CONTENT_EXT = ".json";

        /// <summary>
        /// Maps a content name to its exam content id. Any name not listed, including null, maps to
        /// 1.
        /// </summary>
        public FileReader(string activeContent)
        {
            if ("JAMB Literature".Equals(activeContent))
            {
                examContentId = 5;
            }
            else if ("WAEC".Equals(activeContent))
            {
                examContentId = 3;
            }
            else if ("BECE".Equals(activeContent))
            {
                examContentId = 4;
            }
            else if ("NCEE".Equals(activeContent))
            {
                examContentId = 2;
            }
            else
            {
                examContentId = 1;
            }
        }

        public FileReader(int persistedExamContentId)
        {
            // Zero or a negative stored id falls back to 1, the same default the name constructor
            // uses.
            examContentId = persistedExamContentId > 0 ? persistedExamContentId : 1;
        }

        /// <summary>
        /// Cached after the first call. When the entry assembly's folder ends with "bin/Debug", its
        /// parent folder is returned instead.
        /// </summary>
        private static string assemblyPath = null;
        public static string getBasePath()
        {
            if (assemblyPath != null)
                return assemblyPath;

            assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            if (assemblyPath.EndsWith("bin/Debug"))
                assemblyPath = System.IO.Directory.GetParent(assemblyPath).FullName;

            return assemblyPath; 
        }

        /// <summary>
        /// Example: "questions/zcount.json" resolves to the downloaded folder's path if that file
        /// exists there. Otherwise it resolves to the main folder's path, even if that is missing
        /// too, and readFile then returns null.
        /// </summary>
        internal static string resolveContentPath(string relativePath)
        {
            string downloaded = Settings.DOWNLOADED_CONTENT_BASE_FOLDER + relativePath;
            if (System.IO.File.Exists(downloaded))
            {
                return downloaded;
            }
            return Settings.MAIN_BASE_FOLDER + relativePath;
        }

        internal static bool contentPathExists(string relativePath)
        {
            return System.IO.File.Exists(Settings.DOWNLOADED_CONTENT_BASE_FOLDER + relativePath)
                || System.IO.File.Exists(Settings.MAIN_BASE_FOLDER + relativePath);
        }

        /// <summary>
        /// First tries the per-id courses file. If that is missing, it falls back to the generic
        /// courses file. That fallback is skipped when any courses_*.json exists in either
        /// questions folder and the id is not 1. Example: id 5 with only courses_3.json present
        /// returns null, while id 1 still reads courses.json.
        /// </summary>
        public string readAllCoursesFile()
        {
            string contents = readFile(resolveContentPath($@"questions/courses_{examContentId}{CONTENT_EXT}"), true);
            if (contents != null)
                return contents;

            var contentBases = new[] { Settings.DOWNLOADED_CONTENT_BASE_FOLDER, Settings.MAIN_BASE_FOLDER };
            bool skipImported =
                contentBases.Where(baseFolder => System.IO.Directory.Exists(baseFolder + "questions"))
                    .Any(baseFolder => System.IO.Directory.GetFiles(baseFolder + "questions", "courses_*" + CONTENT_EXT)
                        .Any()) && examContentId != 1;

            if (skipImported)
                return null;

            return readFile(resolveContentPath("questions/courses" + CONTENT_EXT));
        }

        /// <summary>
        /// Only ids 1 and 5 read their courses from files. All other ids take them from package
        /// metadata.
        /// </summary>
        private static bool isPreloadedExamContent(int examContentId)
        {
            return examContentId == 1 || examContentId == 5;
        }

        public List<Course> getCourses()
        {
            if (!isPreloadedExamContent(examContentId))
            {
                return getDownloadedCoursesFromPackageMetadata();
            }

            string contents = readAllCoursesFile();
            if (contents != null)
                return JsonConvert.DeserializeObject<List<Course>>(contents);
            return new List<Course>();
        }

        /// <summary>
        /// Gathers courses flagged as downloaded from every package's exam contents that match this
        /// id. Nothing is de-duplicated, so a course listed in two packages appears twice.
        /// </summary>
        private List<Course> getDownloadedCoursesFromPackageMetadata()
        {
            return PackageService.getInstance()
                .all()
                .SelectMany(p => p.exam_contents)
                .Where(ec => ec.id == examContentId)
                .SelectMany(ec => ec.courses)
                .Where(c => c.downloaded)
                .Select(c => new Course
                {
                    id = c.id,
                    course_code = c.course_code,
                    course_title = c.course_title,
                    topics_count = c.topics_count,
                    sessions_count = c.sessions_count
                })
                .ToList();
        }

        public JObject getZcountData()
        {
            // This file is read as plain JSON, with no decryption. The method returns null rather
            // than an empty object when the file is missing.
            var contents = readFile(resolveContentPath("questions/zcount" + CONTENT_EXT), false);
            if (contents == null)
            {
                return null;
            }
            return JObject.Parse(contents);
        }

        public List<CourseYear> readCourseYearsFile(string courseId)
        {
            string contents = readFile(resolveContentPath("questions/course_" + courseId + "_sessions" + CONTENT_EXT));
            if (contents != null)
                return JsonConvert.DeserializeObject<List<CourseYear>>(contents);
            return new List<CourseYear>();
        }

        public List<Topic> readCourseTopicFile(int courseId)
        {
            string contents = readFile(resolveContentPath($@"questions/course_{courseId}_topics{CONTENT_EXT}"));
            if (contents != null)
                return JsonConvert.DeserializeObject<List<Topic>>(contents);
            return new List<Topic>();
        }

        public List<Classification> listClasses()
        {
            // Classification files are plain JSON. The per-id file is tried first, then the
            // generic one.
            string contents = readFile(resolveContentPath($@"questions/classes_{examContentId}{CONTENT_EXT}"), false)
                ?? readFile(resolveContentPath("questions/classes" + CONTENT_EXT), false);
            if (contents != null)
                return JsonConvert.DeserializeObject<List<Classification>>(contents);
            return new List<Classification>();
        }
        
        public List<TopicClassification> listTopicClasses(int? classificationId = null)
        {
            var contents = readFile(resolveContentPath($@"questions/topic_classes_{examContentId}{CONTENT_EXT}"), false)
                ?? readFile(resolveContentPath("questions/topic_classes" + CONTENT_EXT), false);
            List<TopicClassification> topicClassifications = contents == null
                ? new List<TopicClassification>()
                : JsonConvert.DeserializeObject<List<TopicClassification>>(contents);

            // With no classification id, every entry is returned. Otherwise only entries whose
            // classification_id matches are kept.
            if (classificationId != null)
            {
                topicClassifications = topicClassifications.Where(item => item.classification_id == classificationId.Value).ToList();
            }

            return topicClassifications;
        }

        public List<Model.Exam.Question> readQuestionsFile(int courseId, int courseYearId)
        {
            string contents = readFile(resolveContentPath($@"questions/course_session_{courseYearId}_questions{CONTENT_EXT}"));
            if (contents != null)
                return JsonConvert.DeserializeObject<List<Model.Exam.Question>>(contents);
            return new List<Model.Exam.Question>();
        }

        /// <summary>
        /// Returns null when the file does not exist. Encrypted files must hold Base64 text, or
        /// Decrypt throws.
        /// </summary>
        public static string readFile(string path, bool isEncrypted = true)
        {
            if (!System.IO.File.Exists(path))
            {
                Console.WriteLine("File not found; Path = " + path);
                return null;
            }
            string contents;
            using (var reader = new System.IO.StreamReader(path))
            {
                contents = reader.ReadToEnd();
            }
            if (!isEncrypted)
            {
                return contents;
            }
            return MCrypt.getInstance().Decrypt(contents);

        }

        public static List<Model.Exam.TheoryQuestion> listTheoryQuestions(int courseSessionId)
        {
            string contents = readFile(resolveContentPath($@"questions/course_session_{courseSessionId}_theory_questions{CONTENT_EXT}"));
            if (contents != null)
                return JsonConvert.DeserializeObject<List<Model.Exam.TheoryQuestion>>(contents);
            return new List<Model.Exam.TheoryQuestion>();
        }
        /// <summary>
        /// Example: image "a.png" for session 12 resolves to images/session12_a.png. Theory images
        /// add "theory_" after the session number.
        /// </summary>
        public static string getCourseSessionImagePath(string imageName, int yearId)
        {
            return resolveContentPath($@"images/session{yearId}_{imageName}");
        }

        public static string getTheoryImagePath(string imageName, int yearId)
        {
            return resolveContentPath($@"images/session{yearId}_theory_{imageName}");
        }

        public static string getTopicImagePath(string imageName, int topicId)
        {
            return resolveContentPath($@"images/topic{topicId}_{imageName}");
        }
    }
}
