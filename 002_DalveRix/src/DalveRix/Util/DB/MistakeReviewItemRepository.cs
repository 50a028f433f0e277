/*
 * Keeps a per-user, per-exam-content list of missed questions in SQLite and schedules each one for
 * review on a stepped ladder of day intervals. Answer outcomes go through record. It looks up the
 * row for the user, exam content and question, then either inserts a new row at the first step or
 * moves the existing row up or down the ladder. addForManualReview adds a row at the first step on
 * request, or resets an existing one there. Writes go through insert and update, which build SQL
 * with the shared DBHelper builders on a caller-supplied connection and optional transaction. The
 * list and count queries read only rows for the active user and the exam content taken from the
 * active product.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using MireLio.Model;
using MireLio.Model.Exam;
using MireLio.Util.Users;
using static MireLio.Util.DBCreator;
using static DalveRix.Util.DB.DBHelper;


namespace DalveRix.Util.DB
{
    public static class MistakeReviewItemRepository
    {
        public const string TABLE = "mistake_review_items";

        // Review intervals in days, indexed by interval_index.
        public static readonly int[] REVIEW_INTERVALS_IN_DAYS = new int[] { 1, 3, 7, 14 };

        /// <summary>
        /// Column names passed with the data object to prepareInsertQuery and fillParams. id,
        /// created_at and updated_at are left out, so the table defaults fill them; update binds
        /// its own anonymous object instead of this list.
        /// </summary>
        private static readonly string[] fillable = new[]
        {
            "local_user_id", "exam_content_id", "question_id", "course_id", "course_code",
            "course_session_id", "question_no", "question_text", "topic_id",
            "interval_index", "missed_count", "next_review_date", "last_outcome"
        };

        // id is INTEGER PRIMARY KEY AUTOINCREMENT; created_at/updated_at are DB defaults not writable via fillable.
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `" + TABLE + "` (" +
            "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +
            "local_user_id VARCHAR," +
            "exam_content_id INTEGER," +
            "question_id INTEGER," +
            "course_id INTEGER," +
            "course_code VARCHAR," +
            "course_session_id INTEGER," +
            "question_no INTEGER," +
            "question_text VARCHAR," +
            "topic_id INTEGER," +
            "interval_index INTEGER," +
            "missed_count INTEGER," +
            "next_review_date DATETIME," +
            "last_outcome VARCHAR, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)";

        /// <summary>
        /// Current UTC time in the same text layout that SQLite's datetime('now') returns, so text
        /// comparisons in the due queries line up.
        /// </summary>
        private static string nowUtc() =>
            dateText(DateTime.UtcNow);

        /// <summary>
        /// Due date for a ladder step, counted from now in UTC. index must be 0 to
        /// REVIEW_INTERVALS_IN_DAYS.Length - 1, or the array lookup throws; for example, index 2
        /// gives now plus 7 days.
        /// </summary>
        private static string dueDateForIndex(int index) =>
            dateText(DateTime.UtcNow.AddDays(REVIEW_INTERVALS_IN_DAYS[index]));

        /// <summary>
        /// Records the outcome of an answered question. Unanswered questions are skipped.
        /// Correct answer climbs the interval; wrong answer steps back one interval.
        /// Opens its own connection; use the overload below to share the caller's transaction.
        /// </summary>
        public static void record(string localUserId, int examContentId, Exams exam, Question question)
        {
            // The connection lives only for this call, and the inner overload gets a null
            // transaction, so each statement it runs commits on its own.
            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                record(cnn, null, localUserId, examContentId, exam, question);
            }
        }

        /// <summary>
        /// Same as <see cref="record(string, int, Exams, Question)"/> but runs its SELECT/INSERT/UPDATE on the given
        /// connection/transaction.
        /// </summary>
        public static void record(SQLiteConnection cnn, SQLiteTransaction txn, string localUserId, int examContentId, Exams exam, Question question)
        {
            // A skipped question neither creates a row nor moves an existing one on the ladder.
            if (!question.isAttempted) return;

            bool correct = question.isCorrect();
            // The lookup uses the caller's connection and transaction, so rows written earlier in
            // that transaction are visible here.
            MistakeReviewItem existing = findByQuestion(cnn, txn, localUserId, examContentId, question.id);

            if (existing == null)
            {
                if (correct) return; // no missed-review item for a correct answer on a never-missed question

                // On the first miss the row starts at step 0 with missed_count 1, so it falls due
                // one day from now. A missing course gives course_id 0 and a null course_code.
                insert(cnn, txn, new MistakeReviewItem
                {
                    local_user_id = localUserId,
                    exam_content_id = examContentId,
                    question_id = question.id,
                    course_id = exam.course?.id ?? 0,
                    course_code = exam.course?.course_code,
                    course_session_id = exam.getSourceSessionId(question),
                    question_no = question.question_no,
                    question_text = question.question,
                    topic_id = question.topicId,
                    interval_index = 0,
                    missed_count = 1,
                    next_review_date = dueDateForIndex(0),
                    last_outcome = "wrong"
                });
                return;
            }

            // A correct answer moves one step up, capped at the last step; a wrong answer moves
            // one step down, floored at 0. For example, step 2 (7 days) answered correctly becomes
            // step 3 (14 days), and step 3 answered correctly stays at 3. Step 2 answered wrongly
            // becomes step 1 (3 days), and step 0 answered wrongly stays at 0.
            int newInterval = correct
                ? Math.Min(existing.interval_index + 1, REVIEW_INTERVALS_IN_DAYS.Length - 1)
                : Math.Max(existing.interval_index - 1, 0);

            // missed_count grows only on a wrong answer. updated_at is set here because the column
            // default applies only when the row is inserted.
            update(cnn, txn, existing.id, new
            {
                interval_index = newInterval,
                missed_count = existing.missed_count + (correct ? 0 : 1),
                next_review_date = dueDateForIndex(newInterval),
                last_outcome = correct ? "correct" : "wrong",
                updated_at = nowUtc(),
            });
        }

        /// <summary>
        /// Copies the item into an anonymous object whose property names match fillable. The query
        /// is built, prepared and then bound, in that order, on the caller's connection and
        /// transaction.
        /// </summary>
        private static void insert(SQLiteConnection cnn, SQLiteTransaction txn, MistakeReviewItem item)
        {
            var data = new
            {
                local_user_id = item.local_user_id,
                exam_content_id = item.exam_content_id,
                question_id = item.question_id,
                course_id = item.course_id,
                course_code = item.course_code,
                course_session_id = item.course_session_id,
                question_no = item.question_no,
                question_text = item.question_text,
                topic_id = item.topic_id,
                interval_index = item.interval_index,
                missed_count = item.missed_count,
                next_review_date = item.next_review_date,
                last_outcome = item.last_outcome,
            };

            string query = prepareInsertQuery(TABLE, data, fillable);
            SQLiteCommand command = new SQLiteCommand(cnn) { CommandText = query, Transaction = txn };
            command.Prepare();
            fillParams(command, data, fillable);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds a question to the review list whatever its answer was. A null exam or question, or
        /// a blank user id, makes the call do nothing. It runs on its own connection with no
        /// transaction.
        /// </summary>
        public static void addForManualReview(string localUserId, int examContentId, Exams exam, Question question)
        {
            if (exam == null || question == null || string.IsNullOrWhiteSpace(localUserId)) return;

            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                MistakeReviewItem existing = findByQuestion(cnn, null, localUserId, examContentId, question.id);
                // An existing row goes back to step 0, due in one day, and keeps its missed_count.
                if (existing != null)
                {
                    update(cnn, null, existing.id, new
                    {
                        interval_index = 0,
                        next_review_date = dueDateForIndex(0),
                        last_outcome = "manual",
                        updated_at = nowUtc(),
                    });
                    return;
                }

                // missed_count is 0 only when the question was attempted and answered correctly;
                // an unattempted or wrong question counts as one miss.
                insert(cnn, null, new MistakeReviewItem
                {
                    local_user_id = localUserId,
                    exam_content_id = examContentId,
                    question_id = question.id,
                    course_id = exam.course?.id ?? 0,
                    course_code = exam.course?.course_code,
                    course_session_id = exam.getSourceSessionId(question),
                    question_no = question.question_no,
                    question_text = question.question,
                    topic_id = question.topicId,
                    interval_index = 0,
                    missed_count = question.isAttempted && question.isCorrect() ? 0 : 1,
                    next_review_date = dueDateForIndex(0),
                    last_outcome = "manual",
                });
            }
        }

        // updateData is an anonymous object with the columns to change. Built with prepareUpdateQuery
        // and fillParams, on the given cnn/txn so it shares the caller's transaction when there is one.
        private static void update(SQLiteConnection cnn, SQLiteTransaction txn, int id, object updateData)
        {
            // The id object supplies the WHERE column, so only the row with this id changes. Both
            // objects are bound to the same command after Prepare.
            string query = prepareUpdateQuery(TABLE, updateData, new { id });
            SQLiteCommand command = new SQLiteCommand(cnn) { CommandText = query, Transaction = txn };
            command.Prepare();
            fillParams(command, updateData);
            fillParams(command, new { id });
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Overload that opens its own connection and uses no transaction.
        /// </summary>
        public static MistakeReviewItem findByQuestion(string localUserId, int examContentId, int questionId)
        {
            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                return findByQuestion(cnn, null, localUserId, examContentId, questionId);
            }
        }

        public static MistakeReviewItem findByQuestion(SQLiteConnection cnn, SQLiteTransaction txn, string localUserId, int examContentId, int questionId)
        {
            // Matches on user, exam content and question together, and record and
            // addForManualReview use the result to choose between insert and update. LIMIT 1
            // returns the first match if several exist.
            string query = "SELECT * FROM " + TABLE + " WHERE local_user_id = @local_user_id AND question_id = @question_id AND exam_content_id = @exam_content_id LIMIT 1";
            using (var command = new SQLiteCommand(query, cnn) { Transaction = txn })
            {
                command.Parameters.AddWithValue("@local_user_id", localUserId);
                command.Parameters.AddWithValue("@question_id", questionId);
                command.Parameters.AddWithValue("@exam_content_id", examContentId);

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // Returns null when no row matches, which callers treat as a question not yet tracked.
                    if (!reader.Read()) return null;
                    return fromReader(reader);
                }
            }
        }

        public static List<MistakeReviewItem> dueForActiveUser()
        {
            string localUserId = ActiveUserService.getInstance().activeLocalUserId;
            // next_review_date is stored as UTC text in the layout datetime('now') returns, so the
            // <= text comparison picks rows whose due time has passed, with the earliest due
            // first.
            const string query = "SELECT * FROM " + TABLE + " WHERE local_user_id = @local_user_id AND exam_content_id = @exam_content_id AND next_review_date <= datetime('now') ORDER BY next_review_date";
            return runListQuery(localUserId, query);
        }

        public static int dueCountForActiveUser()
        {
            string localUserId = ActiveUserService.getInstance().activeLocalUserId;
            // Uses the same filter as dueForActiveUser but fetches no rows, so on the same data
            // the count equals that list's length.
            const string query = "SELECT COUNT(*) FROM " + TABLE + " WHERE local_user_id = @local_user_id AND exam_content_id = @exam_content_id AND next_review_date <= datetime('now')";
            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                var command = new SQLiteCommand(query, cnn);
                command.Parameters.AddWithValue("@local_user_id", localUserId);
                command.Parameters.AddWithValue("@exam_content_id", activeExamContentId());
                int count = Convert.ToInt32(command.ExecuteScalar());
                cnn.Close();
                return count;
            }
        }

        public static List<MistakeReviewItem> allForActiveUser()
        {
            string localUserId = ActiveUserService.getInstance().activeLocalUserId;
            // Every row for the active user and exam content, due or not, earliest due first.
            const string query = "SELECT * FROM " + TABLE + " WHERE local_user_id = @local_user_id AND exam_content_id = @exam_content_id ORDER BY next_review_date";
            return runListQuery(localUserId, query);
        }

        private static List<MistakeReviewItem> runListQuery(string localUserId, string sql)
        {
            var list = new List<MistakeReviewItem>();
            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                using (var command = new SQLiteCommand(sql, cnn))
                {
                    command.Parameters.AddWithValue("@local_user_id", localUserId);
                    command.Parameters.AddWithValue("@exam_content_id", activeExamContentId());
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(fromReader(reader));
                        }
                    }
                }
                cnn.Close();
            }
            return list;
        }

        /// <summary>
        /// Maps one row to an item. A NULL exam_content_id becomes 0, and text columns read through
        /// as string come back null for database NULL. updated_at is not read.
        /// </summary>
        private static MistakeReviewItem fromReader(SQLiteDataReader reader)
        {
            return new MistakeReviewItem
            {
                id = Convert.ToInt32(reader["id"]),
                local_user_id = reader["local_user_id"] as string,
                exam_content_id = reader["exam_content_id"] == DBNull.Value ? 0 : Convert.ToInt32(reader["exam_content_id"]),
                question_id = Convert.ToInt32(reader["question_id"]),
                course_id = Convert.ToInt32(reader["course_id"]),
                course_code = reader["course_code"] as string,
                course_session_id = Convert.ToInt32(reader["course_session_id"]),
                question_no = Convert.ToInt32(reader["question_no"]),
                question_text = reader["question_text"] as string,
                topic_id = Convert.ToInt32(reader["topic_id"]),
                interval_index = Convert.ToInt32(reader["interval_index"]),
                missed_count = Convert.ToInt32(reader["missed_count"]),
                next_review_date = dateText(reader["next_review_date"]),
                last_outcome = reader["last_outcome"] as string,
                created_at = dateText(reader["created_at"]),
            };
        }

        // List queries (due/all) are scoped to the exam content of the active product.
        private static int activeExamContentId() =>
            new ExamSession(ExamSession.getModeFromActiveProduct(), false).examContentId;
    }
}
