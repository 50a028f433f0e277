/*
 * Saves finished exam attempts to a local SQLite database and reads them back for the active or a
 * given local user. ExamResultRepository writes one summary row per attempt and, in the same
 * transaction, hands each course and question to ExamCourseResultRepository,
 * QuestionAttemptRepository and MistakeReviewItemRepository. Reading goes the other way: summary
 * rows are loaded first, then each one gets its course rows from ExamCourseResultRepository.
 * TheoryExamResultRepository is separate: it keeps each written-answer result as a JSON blob. That
 * blob is updated in place while the user works on it, and a new row is inserted when no matching
 * row exists.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using DalveRix.Model;
using DalveRix.Model.Exam;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Users;
using Newtonsoft.Json;

namespace DalveRix.Util.DB
{
    /// <summary>
    /// Summary rows for objective exams, one per submitted attempt, tied to the local user who was
    /// active when it was saved.
    /// </summary>
    public static class ExamResultRepository
    {
        public const string TABLE = "exam_results";

        /// <summary>
        /// created_at and updated_at are filled by SQLite defaults and are not in the fillable
        /// list. uploaded_at starts as NULL and is set only through markAsUploaded.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `exam_results` (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,local_user_id VARCHAR,exam_content_id INTEGER,username VARCHAR,reg_no VARCHAR,reference VARCHAR,event_code VARCHAR,mode VARCHAR,exam_type VARCHAR,is_tutor_exam INTEGER,show_result INTEGER,duration INTEGER,total_score INTEGER,total_num_of_questions INTEGER,total_attempted INTEGER,total_visited INTEGER,exam_score REAL,total_score_percent REAL,uploaded_at DATETIME, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)";

        /// <summary>
        /// Column names passed to DBHelper with the anonymous fill object; each name matches a
        /// property of the object built in create.
        /// </summary>
        static readonly string[] fillable = new string[] { "local_user_id", "exam_content_id", "username", "reg_no", "reference", "event_code", "mode", "exam_type", "is_tutor_exam", "show_result", "duration", "total_score", "total_num_of_questions", "total_attempted", "total_visited", "exam_score", "total_score_percent" };

        /// <summary>
        /// Writes the summary row, then one course row per exam and, for each of its questions, an
        /// attempt row and a mistake-review record. All of these writes share one connection and
        /// one transaction, so an exception before Commit leaves none of them saved. On return
        /// examResult.id holds the new row id.
        /// </summary>
        public static void create(ExamResult examResult, ExamSession fullSession)
        {
            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                // Read once so the summary, course, attempt and review rows all carry the same
                // user id even if the active user changes mid-save.
                create(cnn, ActiveUserService.getInstance().activeLocalUserId, examResult, fullSession);
            }

            // Posted only after the connection is closed and the commit has succeeded; if any step
            // above throws, no event is sent.
            MyEventBus.post(
                new EventMessage(13, null)
                );

        }

        /// <summary>
        /// Same as create(), on the caller's open connection and for the given local user; it posts
        /// no event.
        /// </summary>
        public static void create(SQLiteConnection cnn, string localUserId, ExamResult examResult, ExamSession fullSession)
        {
            // Booleans are stored as 1/0 integers; fromReader turns them back by comparing with 1.
            var fillObject = new
            {
                local_user_id = localUserId,
                exam_content_id = examResult.examContentId,
                username = examResult.username,
                reg_no = examResult.regNo,
                reference = examResult.reference,
                event_code = examResult.eventCode,
                mode = examResult.mode,
                exam_type = examResult.examType,
                is_tutor_exam = examResult.IsTutorExam ? 1 : 0,
                show_result = examResult.showResult ? 1 : 0,
                duration = examResult.duration,
                total_score = examResult.totalScore,
                total_num_of_questions = examResult.totalNumOfQuestions,
                total_attempted = examResult.totalAttempted,
                total_visited = examResult.totalVisited,
                exam_score = examResult.examScore,
                total_score_percent = examResult.totalScorePercent
            };

            string insertQuery = DBHelper.prepareInsertQuery(TABLE, fillObject, fillable);

            using (var txn = cnn.BeginTransaction())
            {
                using (var command = new SQLiteCommand(cnn))
                {
                    // Insert into exam_results
                    command.CommandText = insertQuery;
                    // Binding the command to the transaction makes the insert part of it
                    // rather than autocommitting.
                    command.Transaction = txn;
                    command.Prepare();
                    DBHelper.fillParams(command, fillObject, fillable);
                    command.ExecuteNonQuery();

                    // Fetch last inserted id
                    command.CommandText = "SELECT last_insert_rowid()";
                    // last_insert_rowid is per connection, so this must run on the same
                    // connection straight after the insert. The id is needed as the foreign
                    // key for the child rows below.
                    examResult.id = Convert.ToInt32(command.ExecuteScalar());

                    // Save course-level results and question attempts
                    if (fullSession?.examsList != null)
                    {
                        // When fullSession or its examsList is null, only the summary row is
                        // written.
                        foreach (var exam in fullSession.examsList)
                        {
                            // The course row is inserted first because its id links each
                            // question attempt to its course.
                            int courseResultId = ExamCourseResultRepository.create(cnn, txn, examResult.id, localUserId, exam);

                            if (exam.questionsList != null)
                            {
                                foreach (var question in exam.questionsList)
                                {
                                    QuestionAttemptRepository.create(cnn, txn, examResult.id, courseResultId, localUserId, fullSession.examContentId, exam, question);
                                    MistakeReviewItemRepository.record(cnn, txn, localUserId, fullSession.examContentId, exam, question);
                                }
                            }
                        }
                    }

                    // Committing here, after every child insert, is what makes the save
                    // all-or-nothing. Disposing an uncommitted SQLiteTransaction rolls it
                    // back.
                    txn.Commit();
                }
            }
        }

        public static List<ExamResult> allForActiveUser()
        {
            return allForUser(ActiveUserService.getInstance().activeLocalUserId);
        }

        /// <summary>
        /// Returns up to the 200 newest results for the user, each with its examsList filled from
        /// exam_course_results. That takes one extra query per result.
        /// </summary>
        public static List<ExamResult> allForUser(string localUserId)
        {
            using (var connection = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                connection.Open();
                return allForUser(connection, localUserId);
            }
        }

        /// <summary>
        /// Same as allForUser(), on the caller's open connection.
        /// </summary>
        public static List<ExamResult> allForUser(SQLiteConnection connection, string localUserId)
        {
            // ORDER BY id DESC puts the newest first, since AUTOINCREMENT ids grow with each
            // insert.
            string sqlQuery = "SELECT * FROM exam_results WHERE local_user_id = @local_user_id ORDER BY id DESC LIMIT 200";
            var list = new List<ExamResult>();

            SQLiteCommand command = new SQLiteCommand(sqlQuery, connection);
            command.Parameters.AddWithValue("@local_user_id", localUserId);

            SQLiteDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                list.Add(fromReader(reader));
            }
            reader.Close();

            // Populate exam course results for each ExamResult
            foreach (var er in list)
            {
                // Runs after the reader is closed, on the same connection.
                er.examsList = ExamCourseResultRepository.getExamsForResult(connection, er.id);
            }

            return list;
        }

        /// <summary>
        /// Maps one exam_results row to an ExamResult. Only exam_content_id and uploaded_at are
        /// checked for NULL here; the other numeric columns go straight to Convert.
        /// </summary>
        private static ExamResult fromReader(SQLiteDataReader reader)
        {
            // exam_content_id NULL becomes 0. The string columns read as null when the column is
            // NULL or not a string.
            var examResult = new ExamResult(null, null)
            {
                id = Convert.ToInt32(reader["id"]),
                examContentId = reader["exam_content_id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["exam_content_id"]),
                username = reader["username"] as string,
                regNo = reader["reg_no"] as string,
                reference = reader["reference"] as string,
                eventCode = reader["event_code"] as string,
                mode = reader["mode"] as string,
                examType = reader["exam_type"] as string,
                IsTutorExam = Convert.ToInt32(reader["is_tutor_exam"]) == 1,
                showResult = Convert.ToInt32(reader["show_result"]) == 1,
                duration = Convert.ToInt32(reader["duration"]),
                totalScore = Convert.ToInt32(reader["total_score"]),
                totalNumOfQuestions = Convert.ToInt32(reader["total_num_of_questions"]),
                totalAttempted = Convert.ToInt32(reader["total_attempted"]),
                totalVisited = Convert.ToInt32(reader["total_visited"]),
                examScore = Convert.ToDouble(reader["exam_score"]),
                totalScorePercent = (float)Convert.ToDouble(reader["total_score_percent"]),
                created_at = Convert.ToDateTime(reader["created_at"]).ToString("yyyy-MM-dd HH:mm:ss"),
            };
            // The content name is not stored; it is derived back from exam_content_id.
            examResult.activeContent = ExamSession.activeContentFor(examResult.examContentId);
            var uploadedAt = reader["uploaded_at"];
            // A NULL uploaded_at stays null, so callers can tell results that were never uploaded.
            examResult.uploaded_at = uploadedAt == DBNull.Value ? null : uploadedAt.ToString();
            
            return examResult;
        }

        /// <summary>
        /// Update the table using updateData for all elements that has the id
        /// </summary>
        /// <param name="id">The Id</param>
        public static void update(int id, object updateData)
        {
            // updateData supplies the SET columns and the anonymous { id } object supplies the
            // WHERE condition. Both sets of parameters are filled below with a null fillable list,
            // so every property of each object is bound.
            string updateQuery = DBHelper.prepareUpdateQuery(TABLE, updateData, new { id = id });
            using (var connection = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                connection.Open();
                SQLiteCommand command = new SQLiteCommand(connection);
                command.CommandText = updateQuery;
                command.Prepare();
                DBHelper.fillParams(command, updateData, null);
                DBHelper.fillParams(command, new { id = id }, null);
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        public static void markAsUploaded(ExamResult examResult)
        {
            // Stored in the layout the DATETIME column reads back; other text fails to read as a date.
            update(examResult.id, new { uploaded_at = DBHelper.dateText(DateTime.Now) });
        }
    }

    /// <summary>
    /// Written-answer exam results. The whole object is serialized into the content column, and a
    /// few fields are copied out into their own columns for filtering.
    /// </summary>
    public static class TheoryExamResultRepository
    {
        public const string TABLE = "theory_exam_results";

        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `theory_exam_results` (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,local_user_id VARCHAR,username VARCHAR,course_code VARCHAR,content Text, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)";

        /// <summary>
        /// Only these four columns are inserted. id, created_at and updated_at come from the table.
        /// </summary>
        static readonly string[] fillable = new string[] { "local_user_id", "content", "username", "course_code" };

        /// <summary>
        /// Returns up to 200 of the active user's theory results, newest first.
        /// </summary>
        public static List<TheoryExamResult> allForActiveUser()
        {
            string localUserId = ActiveUserService.getInstance().activeLocalUserId;
            string sqlQuery = "SELECT * FROM theory_exam_results WHERE local_user_id = @local_user_id ORDER BY id DESC LIMIT 200";

            using (var connection = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                connection.Open();
                var list = new List<TheoryExamResult>();
                using (SQLiteCommand command = new SQLiteCommand(sqlQuery, connection))
                {
                    command.Parameters.AddWithValue("@local_user_id", localUserId);

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Fields come from the JSON blob. id, local_user_id and created_at are then
                            // overwritten from the columns, because the JSON can hold stale values. For
                            // example, insert serializes a new result while its id is still 0.
                            var result = JsonConvert.DeserializeObject<TheoryExamResult>(reader["content"].ToString());
                            // If the id text does not parse, id is left at 0.
                            int.TryParse(reader["id"].ToString(), out int id);
                            result.id = id;
                            result.local_user_id = reader["local_user_id"] as string;
                            result.created_at = reader["created_at"].ToString();
                            list.Add(result);
                        }
                    }
                }
                connection.Close();
                return list;
            }
        }

        /// <summary>
        /// Always inserts a new row, even when result.id is already set.
        /// </summary>
        public static void create(TheoryExamResult result)
        {
            result.local_user_id = ActiveUserService.getInstance().activeLocalUserId;
            insert(result);
        }

        /// <summary>
        /// Forces isEvaluated to false before saving, so a draft never reads back as evaluated.
        /// complete keeps whatever flag the caller set.
        /// </summary>
        public static void saveDraft(TheoryExamResult result)
        {
            result.local_user_id = ActiveUserService.getInstance().activeLocalUserId;
            result.isEvaluated = false;
            saveSnapshot(result);
        }

        public static void complete(TheoryExamResult result)
        {
            result.local_user_id = ActiveUserService.getInstance().activeLocalUserId;
            saveSnapshot(result);
        }

        /// <summary>
        /// Updates the row when result.id is set and that row belongs to the active user; otherwise
        /// inserts a new one. For example, id 7 owned by another local user matches 0 rows, so a
        /// new row is inserted and result.id changes to the new id.
        /// </summary>
        private static void saveSnapshot(TheoryExamResult result)
        {
            if (result.id > 0)
            {
                var fillObject = new
                {
                    id = result.id,
                    local_user_id = result.local_user_id,
                    username = result.username,
                    course_code = result.course_code,
                    content = JsonConvert.SerializeObject(result)
                };

                using (var connection = new SQLiteConnection(DBCreator.getDbConnectionString()))
                {
                    connection.Open();
                    // The local_user_id condition stops one user's save from overwriting another
                    // user's row with the same id. updated_at is set here because the column
                    // default only applies on insert.
                    string updateQuery = "UPDATE theory_exam_results SET local_user_id = @local_user_id, username = @username, course_code = @course_code, content = @content, updated_at = CURRENT_TIMESTAMP WHERE id = @id AND local_user_id = @local_user_id";
                    using (var cmd = new SQLiteCommand(updateQuery, connection))
                    {
                        cmd.Parameters.AddWithValue("@id", fillObject.id);
                        cmd.Parameters.AddWithValue("@local_user_id", fillObject.local_user_id);
                        // Null username or course_code is stored as an empty string on update. The
                        // insert path binds them as they are.
                        cmd.Parameters.AddWithValue("@username", fillObject.username ?? "");
                        cmd.Parameters.AddWithValue("@course_code", fillObject.course_code ?? "");
                        cmd.Parameters.AddWithValue("@content", fillObject.content);
                        if (cmd.ExecuteNonQuery() > 0)
                        {
                            // The row was found and changed, so there is no fall-through to
                            // insert.
                            return;
                        }
                    }
                }
            }
            
            insert(result);
        }

        /// <summary>
        /// Inserts the serialized result and writes the new row id back into result.id. The stored
        /// JSON still holds the id from before the insert.
        /// </summary>
        private static void insert(TheoryExamResult result)
        {
            result.local_user_id = ActiveUserService.getInstance().activeLocalUserId;
            var fillObject = new
            {
                local_user_id = result.local_user_id,
                username = result.username,
                course_code = result.course_code,
                content = JsonConvert.SerializeObject(result)
            };

            string insertQuery = DBHelper.prepareInsertQuery(TABLE, fillObject, fillable);

            using (var connection = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                connection.Open();

                using (var _cmd = new SQLiteCommand(connection) { CommandText = insertQuery })
                {
                    _cmd.Prepare();
                    DBHelper.fillParams(_cmd, fillObject, fillable);
                    _cmd.ExecuteNonQuery();

                    _cmd.CommandText = "SELECT last_insert_rowid()";
                    // ExecuteScalar returns last_insert_rowid as a boxed long. It has to be
                    // unboxed to long before narrowing to int, because unboxing straight to int
                    // throws.
                    result.id = (int)(long)_cmd.ExecuteScalar();
                }
                connection.Close();
            }
        }
    }

    /// <summary>
    /// Per-course breakdown rows for an exam_results summary, linked by exam_result_id.
    /// </summary>
    public static class ExamCourseResultRepository
    {
        public const string TABLE = "exam_course_results";

        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `exam_course_results` (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,exam_result_id INTEGER NOT NULL,local_user_id VARCHAR,course_id INTEGER,course_code VARCHAR,course_session_id INTEGER,selected_num_of_question INTEGER,score_count INTEGER,score_percent REAL,total_attempted INTEGER,total_visited INTEGER, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)";

        static readonly string[] fillable = new string[] { "exam_result_id", "local_user_id", "course_id", "course_code", "course_session_id", "selected_num_of_question", "score_count", "score_percent", "total_attempted", "total_visited" };

        /// <summary>
        /// Standalone variant: it opens its own connection and passes no transaction, so the insert
        /// commits on its own.
        /// </summary>
        public static int create(int examResultId, string localUserId, Exams exam)
        {
            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                return create(cnn, null, examResultId, localUserId, exam);
            }
        }

        /// <summary>
        /// Inserts one course row and returns its id. A null txn means autocommit; when called from
        /// ExamResultRepository.create it joins that transaction. A missing course or courseYear is
        /// stored as id 0.
        /// </summary>
        public static int create(SQLiteConnection cnn, SQLiteTransaction txn, int examResultId, string localUserId, Exams exam)
        {
            var fillObject = new
            {
                exam_result_id = examResultId,
                local_user_id = localUserId,
                course_id = exam.course?.id ?? 0,
                course_code = exam.course?.course_code,
                course_session_id = exam.courseYear?.id ?? 0,
                selected_num_of_question = exam.selectedNumOfQuestion,
                score_count = exam.scoreCount,
                score_percent = exam.scorePercent,
                total_attempted = exam.totalAttempted,
                total_visited = exam.totalVisited
            };

            string insertQuery = DBHelper.prepareInsertQuery(TABLE, fillObject, fillable);

            using (var command = new SQLiteCommand(cnn))
            {
                command.CommandText = insertQuery;
                command.Transaction = txn;
                command.Prepare();
                DBHelper.fillParams(command, fillObject, fillable);
                command.ExecuteNonQuery();

                command.CommandText = "SELECT last_insert_rowid()";
                // Read on the same connection as the insert, so it returns this row's id.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Rebuilds Exams objects in insert order, which matches the order of examsList at save
        /// time. Course and CourseYear are filled only with the stored ids and code; no title is
        /// kept, so the code stands as the course title. Their other fields and the questions are
        /// left unset. Runs on the caller's open connection.
        /// </summary>
        public static List<Exams> getExamsForResult(SQLiteConnection connection, int examResultId)
        {
            string sqlQuery = "SELECT * FROM exam_course_results WHERE exam_result_id = @exam_result_id ORDER BY id";
            var list = new List<Exams>();

            SQLiteCommand command = new SQLiteCommand(sqlQuery, connection);
            command.Parameters.AddWithValue("@exam_result_id", examResultId);

            SQLiteDataReader reader = command.ExecuteReader();

            while (reader.Read())
            {
                var exam = new Exams
                {
                    course = new Course { id = Convert.ToInt32(reader["course_id"]), course_code = reader["course_code"] as string, course_title = reader["course_code"] as string },
                    courseYear = new CourseYear { id = Convert.ToInt32(reader["course_session_id"]) },
                    selectedNumOfQuestion = Convert.ToInt32(reader["selected_num_of_question"]),
                    scoreCount = Convert.ToInt32(reader["score_count"]),
                    scorePercent = (float)Convert.ToDouble(reader["score_percent"]),
                    totalAttempted = Convert.ToInt32(reader["total_attempted"]),
                    totalVisited = Convert.ToInt32(reader["total_visited"])
                };
                list.Add(exam);
            }
            reader.Close();
            return list;
        }

        /// <summary>
        /// Returns every course row for the user and course across all attempts, oldest first and
        /// with no limit.
        /// </summary>
        public static List<ExamCourseResult> historyForCourse(string localUserId, int courseId)
        {
            string sqlQuery = "SELECT * FROM exam_course_results WHERE local_user_id = @local_user_id AND course_id = @course_id ORDER BY id";
            var list = new List<ExamCourseResult>();

            using (var connection = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sqlQuery, connection))
                {
                    command.Parameters.AddWithValue("@local_user_id", localUserId);
                    command.Parameters.AddWithValue("@course_id", courseId);

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var ecr = new ExamCourseResult
                            {
                                id = Convert.ToInt32(reader["id"]),
                                exam_result_id = Convert.ToInt32(reader["exam_result_id"]),
                                local_user_id = reader["local_user_id"] as string,
                                course_id = Convert.ToInt32(reader["course_id"]),
                                course_code = reader["course_code"] as string,
                                course_session_id = Convert.ToInt32(reader["course_session_id"]),
                                selected_num_of_question = Convert.ToInt32(reader["selected_num_of_question"]),
                                score_count = Convert.ToInt32(reader["score_count"]),
                                score_percent = (float)Convert.ToDouble(reader["score_percent"]),
                                total_attempted = Convert.ToInt32(reader["total_attempted"]),
                                total_visited = Convert.ToInt32(reader["total_visited"]),
                                created_at = Convert.ToDateTime(reader["created_at"]).ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            list.Add(ecr);
                        }
                    }
                }
                connection.Close();
            }
            return list;
        }
    }
}
