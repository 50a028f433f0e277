/*
 * Stores one row per answered practice-exam question and reads those rows back as per-course and
 * per-topic totals, as one overall total over a time window, or as the question list of one exam
 * result. Writes go through create, which maps an Exams/Question pair onto the columns named in
 * fillable. Each query opens its own connection. Every aggregation is filtered by the local user
 * and by the exam_content_id of the product active at call time, so switching product changes what
 * the same user sees. Timestamps are stored by the database as CURRENT_TIMESTAMP text and compared
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util;
using MireLio.Util.Users;

namespace DalveRix.Util.DB
{
    public static class QuestionAttemptRepository
    {
        /// <summary>
        /// Table name passed to the insert builder; the SQL strings below spell it out themselves.
        /// </summary>
        public const string TABLE = "question_attempts";
        /// <summary>
        /// Because of IF NOT EXISTS, running this against a database that already has the table
        /// does nothing. Later column changes would not reach existing databases through this
        /// statement.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `question_attempts` (" +
            "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +
            "exam_result_id INTEGER NOT NULL," +
            "exam_course_result_id INTEGER NOT NULL," +
            "local_user_id VARCHAR," +
            "exam_content_id INTEGER," +
            "course_id INTEGER," +
            "course_code VARCHAR," +
            "course_session_id INTEGER," +
            "question_id INTEGER," +
            "question_no INTEGER," +
            "topic_id INTEGER," +
            "selected_option VARCHAR," +
            "correct_option VARCHAR," +
            "is_attempted INTEGER," +
            "is_correct INTEGER," +
            "time_spent INTEGER, " +
            "created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  " +
            "updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)";

        /// <summary>
        /// Columns the insert writes. Each name matches a property of the anonymous object built in
        /// create. id, created_at and updated_at are left out and have defaults in CREATE_TABLE.
        /// </summary>
        private static readonly string[] fillable = {
            "exam_result_id",
            "exam_course_result_id",
            "local_user_id",
            "exam_content_id",
            "course_id",
            "course_code",
            "course_session_id",
            "question_id",
            "question_no",
            "topic_id",
            "selected_option",
            "correct_option",
            "is_attempted",
            "is_correct",
            "time_spent"
        };

        /// <summary>
        /// Opens a private connection and delegates with a null transaction, so each call is its
        /// own implicit SQLite transaction.
        /// </summary>
        public static void create(int examResultId, int examCourseResultId, string localUserId, int examContentId, Exams exam, Question question)
        {
            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                create(cnn, null, examResultId, examCourseResultId, localUserId, examContentId, exam, question);
            }
        }

        /// <summary>
        /// Same as create(), but lets the caller supply an existing SQLite connection and an optional open
        /// transaction.
        /// </summary>
        public static void create(SQLiteConnection cnn, SQLiteTransaction txn, int examResultId, int examCourseResultId, string localUserId, int examContentId, Exams exam, Question question)
        {
            // course_id falls back to 0 when the exam has no course, and such rows are later
            // skipped by the course aggregation's course_id > 0 filter. course_session_id prefers
            // the question's own session id and otherwise uses the exam's courseYear. The two
            // booleans are stored as 1/0 so the aggregations can SUM them.
            var query = new
            {
                exam_result_id = examResultId,
                exam_course_result_id = examCourseResultId,
                local_user_id = localUserId,
                exam_content_id = examContentId,
                course_id = exam.course?.id ?? 0,
                course_code = exam.course?.course_code,
                course_session_id = exam.getSourceSessionId(question),
                question_id = question.id,
                question_no = question.question_no,
                topic_id = question.topicId,
                selected_option = question.selectedOption,
                correct_option = question.answer,
                is_attempted = question.isAttempted ? 1 : 0,
                is_correct = question.isCorrect() ? 1 : 0,
                time_spent = question.timeSpent
            };

            string sql = DBHelper.prepareInsertQuery(TABLE, query, fillable);

            // With a non-null txn, the insert joins the caller's transaction, so many questions of
            // one result can be committed or rolled back together.
            var command = new SQLiteCommand(cnn)
            {
                CommandText = sql,
                Transaction = txn
            };

            // The command is prepared first and its parameters are filled afterwards from the same
            // object and column list used to build the SQL.
            command.Prepare();
            DBHelper.fillParams(command, query, fillable);
            command.ExecuteNonQuery();
        }

        // ----------------------------------------------------------------
        // Performance aggregation and drill-down queries.
        //
        // Aggregations are scoped per local user and per active product's exam_content_id.
        // ----------------------------------------------------------------

        public static List<CoursePerformance> aggregateByCourse(string localUserId)
        {
            // An empty filter and a null binder give the unrestricted per-course totals.
            return aggregateByCourseCore(localUserId, "", null);
        }

        // Returns the per-question rows for one course inside one exam result.
        public static List<QuestionAttempt> forResultCourse(int examResultId, int courseId)
        {
            // Rows are selected by exam result and course alone, without the user or product
            // filter used by the aggregations, and come back in question order.
            string sql = "SELECT * FROM question_attempts WHERE exam_result_id = @exam_result_id AND course_id = @course_id ORDER BY question_no";
            var list = new List<QuestionAttempt>();
            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                using (var cmd = new SQLiteCommand(sql, cnn))
                {
                cmd.Parameters.AddWithValue("@exam_result_id", examResultId);
                cmd.Parameters.AddWithValue("@course_id", courseId);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // exam_content_id is the one numeric column whose NULL is mapped to 0 here.
                    // is_attempted and is_correct go back from 1/0 to bool.
                    list.Add(new QuestionAttempt
                    {
                        id = Convert.ToInt32(reader["id"]),
                        exam_result_id = Convert.ToInt32(reader["exam_result_id"]),
                        exam_course_result_id = Convert.ToInt32(reader["exam_course_result_id"]),
                        local_user_id = reader["local_user_id"] as string,
                        exam_content_id = reader["exam_content_id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["exam_content_id"]),
                        course_id = Convert.ToInt32(reader["course_id"]),
                        course_code = reader["course_code"] as string,
                        course_session_id = Convert.ToInt32(reader["course_session_id"]),
                        question_id = Convert.ToInt32(reader["question_id"]),
                        question_no = Convert.ToInt32(reader["question_no"]),
                        topic_id = Convert.ToInt32(reader["topic_id"]),
                        selected_option = reader["selected_option"] as string,
                        correct_option = reader["correct_option"] as string,
                        is_attempted = Convert.ToInt32(reader["is_attempted"]) == 1,
                        is_correct = Convert.ToInt32(reader["is_correct"]) == 1,
                        time_spent = Convert.ToInt32(reader["time_spent"]),
                        created_at = DBHelper.dateText(reader["created_at"])
                    });
                }
                }
            }
            return list;
        }

        // Restricts attempts to a date window.
        public static List<CoursePerformance> aggregateByCourseInRange(string localUserId, DateTime fromUtc, DateTime toUtc)
        {
            // BETWEEN includes both ends. The bounds use the same "yyyy-MM-dd HH:mm:ss" text shape
            // that CURRENT_TIMESTAMP writes, so the text comparison orders correctly.
            return aggregateByCourseCore(localUserId, "AND created_at BETWEEN @from AND @to",
                command => {
                    command.Parameters.AddWithValue("@from", DBHelper.dateText(fromUtc));
                    command.Parameters.AddWithValue("@to", DBHelper.dateText(toUtc));
                });
        }

        // Restricts attempts to everything up to (and including) a single date.
        public static List<CoursePerformance> aggregateByCourseUpTo(string localUserId, DateTime asOfUtc)
        {
            // Inclusive upper bound on the stored text, so an asOf at 00:00:00 leaves out rows
            // written later that same day.
            return aggregateByCourseCore(localUserId, "AND created_at <= @asOf",
                command => command.Parameters.AddWithValue("@asOf", DBHelper.dateText(asOfUtc)));
        }

        // Shared core behind the plain, range-restricted, and date-capped course aggregations.
        private static List<CoursePerformance> aggregateByCourseCore(string localUserId, string extraWhereSql, Action<SQLiteCommand> bindExtraParams)
        {
            // extraWhereSql is spliced in before GROUP BY, so it must be empty or begin with AND.
            // Its parameter names must match what bindExtraParams binds. course_code is not
            // aggregated, so SQLite takes it from one row of each course group.
            string sql = "SELECT course_id, course_code, " +
                        "SUM(is_attempted) AS num_attempts, " +
                        "SUM(is_correct) AS num_correct " +
                        "FROM question_attempts " +
                        "WHERE local_user_id = @local_user_id " +
                        "AND exam_content_id = @exam_content_id " +
                        "AND course_id > 0 " +
                        extraWhereSql + " " +
                        "GROUP BY course_id " +
                        "ORDER BY course_code";

            var list = new List<CoursePerformance>();
            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                using (var cmd = new SQLiteCommand(sql, cnn))
                {
                cmd.Parameters.AddWithValue("@local_user_id", localUserId);
                // Looked up on every call, so the result follows the currently active product.
                cmd.Parameters.AddWithValue("@exam_content_id", activeExamContentId());
                if (bindExtraParams != null)
                {
                    bindExtraParams(cmd);
                }
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // Each group has at least one row, so the SUMs are never NULL. For example,
                    // three rows of one course with is_attempted 1,1,0 and is_correct 1,0,0 give
                    // numOfAttempts 2 and numOfCorrectAttempts 1.
                    list.Add(new CoursePerformance
                    {
                        courseId = Convert.ToInt32(reader["course_id"]),
                        courseCode = reader["course_code"] as string,
                        numOfAttempts = Convert.ToInt32(reader["num_attempts"]),
                        numOfCorrectAttempts = Convert.ToInt32(reader["num_correct"])
                    });
                }
                }
                cnn.Close();
            }
            return list;
        }

        public static PeriodStats aggregateOverallInRange(string localUserId, DateTime fromUtc, DateTime toUtc)
        {
            // Without GROUP BY, this query always returns exactly one row. When nothing matches,
            // every SUM in that row is NULL.
            string sql = "SELECT SUM(is_attempted) AS num_attempts, " +
                        "SUM(is_correct) AS num_correct, " +
                        "SUM(time_spent) AS total_time " +
                        "FROM question_attempts " +
                        "WHERE local_user_id = @local_user_id AND exam_content_id = @exam_content_id " +
                        "AND created_at BETWEEN @from AND @to";
            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                using (var cmd = new SQLiteCommand(sql, cnn))
                {
                cmd.Parameters.AddWithValue("@local_user_id", localUserId);
                cmd.Parameters.AddWithValue("@exam_content_id", activeExamContentId());
                cmd.Parameters.AddWithValue("@from", DBHelper.dateText(fromUtc));
                cmd.Parameters.AddWithValue("@to", DBHelper.dateText(toUtc));
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                if (reader.Read())
                {
                    // The DBNull checks turn an empty window into zeros. For example, no attempts
                    // in the range gives totalAttempted 0, totalCorrect 0 and studyTimeMs 0.
                    // total_time is read as 64 bits because it sums many time_spent values.
                    return new PeriodStats
                    {
                        totalAttempted = reader["num_attempts"] == DBNull.Value ? 0 : Convert.ToInt32(reader["num_attempts"]),
                        totalCorrect = reader["num_correct"] == DBNull.Value ? 0 : Convert.ToInt32(reader["num_correct"]),
                        studyTimeMs = reader["total_time"] == DBNull.Value ? 0 : Convert.ToInt64(reader["total_time"])
                    };
                }
                }
                cnn.Close();
            }
            // Reached only when the reader yields no row, and returns the default stats.
            return new PeriodStats();
        }

        public static List<TopicPerformance> aggregateByTopic(string localUserId, int courseId)
        {
            // topic_id > 0 drops attempts without a topic. MAX(created_at) compares the stored
            // text, which, in this fixed format, picks the latest attempt per topic.
            string sql = "SELECT topic_id, SUM(is_attempted) AS num_attempts, SUM(is_correct) AS num_correct, " +
                        "MAX(created_at) AS last_attempt_at " +
                        "FROM question_attempts WHERE local_user_id = @local_user_id AND exam_content_id = @exam_content_id " +
                        "AND course_id = @course_id AND topic_id > 0 GROUP BY topic_id ORDER BY topic_id";

            var list = new List<TopicPerformance>();
            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                using (var cmd = new SQLiteCommand(sql, cnn))
                {
                cmd.Parameters.AddWithValue("@local_user_id", localUserId);
                cmd.Parameters.AddWithValue("@exam_content_id", activeExamContentId());
                cmd.Parameters.AddWithValue("@course_id", courseId);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // lastAttemptAt is null when the column is NULL or when its text cannot be
                    // parsed.
                    list.Add(new TopicPerformance
                    {
                        topicId = Convert.ToInt32(reader["topic_id"]),
                        numOfAttempts = Convert.ToInt32(reader["num_attempts"]),
                        numOfCorrectAttempts = Convert.ToInt32(reader["num_correct"]),
                        lastAttemptAt = reader["last_attempt_at"] != DBNull.Value ? ParseDatabaseDate(reader["last_attempt_at"].ToString()) : null
                    });
                }
                }
                cnn.Close();
            }
            return list;
        }

        /// <summary>
        /// TryParse uses the current culture. Text it cannot read becomes null instead of throwing.
        /// </summary>
        private static DateTime? ParseDatabaseDate(string value) {
            DateTime dt;
            if (DateTime.TryParse(value, out dt)) { return dt; }
            return null;
        }

        // The exam_content_id for whichever product the app is currently set to play.
        private static int activeExamContentId() {
            // Builds a throwaway ExamSession only to read its examContentId for the active
            // product.
            return new ExamSession(ExamSession.getModeFromActiveProduct(), false).examContentId;
        }
    }
}
