/*
 * Saves, lists, checks and deletes bookmarked questions in a local table. A bookmark is unique per
 * local user, exam content and question. createIfNotExists first stamps the active user onto the
 * bookmark and then asks exists before inserting. allForActiveUser reads the active user and
 * product at call time, in the same way the attempt aggregations do. remove deletes by row id.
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
    public static class BookmarkedQuestionRepository
    {
        /// <summary>
        /// Table name handed to the insert builder together with fillable.
        /// </summary>
        public const string TABLE = "bookmarked_questions";
        /// <summary>
        /// IF NOT EXISTS makes a repeat run a no-op. No UNIQUE constraint exists here, so
        /// duplicates are avoided only through the exists check.
        /// </summary>
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `bookmarked_questions` (" +
            "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +
            "local_user_id VARCHAR," +
            "exam_content_id INTEGER," +
            "question_id INTEGER," +
            "course_id INTEGER," +
            "course_code VARCHAR," +
            "course_session_id INTEGER," +
            "question_no INTEGER," +
            "question_text VARCHAR," +
            "question VARCHAR," +
            "topic_id INTEGER," +
            "topic VARCHAR," +
            "session VARCHAR, " +
            "created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  " +
            "updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)";

        public static bool createIfNotExists(BookmarkedQuestion bookmark)
        {
            // Overwrites whatever user the caller set, and this change stays on the caller's
            // object.
            bookmark.local_user_id = ActiveUserService.getInstance().activeLocalUserId;

            // The check and the insert use separate connections. A return of false means a
            // bookmark for this user, content and question was already stored.
            if (exists(bookmark.local_user_id, bookmark.exam_content_id, bookmark.question_id)) {
                return false;
            }

            // The question column falls back to question_text when question is null, so the stored
            // row always has text there if question_text does.
            var values = new
            {
                local_user_id = bookmark.local_user_id,
                exam_content_id = bookmark.exam_content_id,
                question_id = bookmark.question_id,
                course_id = bookmark.course_id,
                course_code = bookmark.course_code,
                course_session_id = bookmark.course_session_id,
                question_no = bookmark.question_no,
                question_text = bookmark.question_text,
                question = bookmark.question ?? bookmark.question_text,
                topic_id = bookmark.topic_id,
                topic = bookmark.topic,
                session = bookmark.session
            };

            // fillable is a static readonly field declared at the end of the class, and it is
            // initialized before this method first runs.
            string sql = DBHelper.prepareInsertQuery(TABLE, values, fillable);

            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                var cmd = new SQLiteCommand(cnn) { CommandText = sql };
                cmd.Prepare();
                DBHelper.fillParams(cmd, values, fillable);
                cmd.ExecuteNonQuery();
                cnn.Close();
            }

            // True only after the insert has run.
            return true;
        }

        public static bool exists(string localUserId, int examContentId, int questionId)
        {
            string sql = "SELECT COUNT(*) FROM bookmarked_questions WHERE local_user_id = @local_user_id " +
                        "AND question_id = @question_id AND exam_content_id = @exam_content_id";

            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                var cmd = new SQLiteCommand(sql, cnn);
                cmd.Parameters.AddWithValue("@local_user_id", localUserId);
                cmd.Parameters.AddWithValue("@question_id", questionId);
                cmd.Parameters.AddWithValue("@exam_content_id", examContentId);

                // ExecuteScalar returns the single COUNT value. Any count above zero, including
                // duplicates left by earlier inserts, counts as existing.
                int count = Convert.ToInt32(cmd.ExecuteScalar());
                cnn.Close();
                return count > 0;
            }
        }

        public static List<BookmarkedQuestion> allForActiveUser()
        {
            string localUserId = ActiveUserService.getInstance().activeLocalUserId;
            // The product is resolved at call time, so bookmarks made under another product are
            // not listed.
            int examContentId = new ExamSession(ExamSession.getModeFromActiveProduct(), false).examContentId;

            // Newest first, because the autoincrement id grows with each insert.
            string sql = "SELECT * FROM bookmarked_questions WHERE local_user_id = @local_user_id " +
                        "AND exam_content_id = @exam_content_id ORDER BY id DESC";

            var results = new List<BookmarkedQuestion>();

            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                using (var cmd = new SQLiteCommand(sql, cnn))
                {
                    cmd.Parameters.AddWithValue("@local_user_id", localUserId);
                    cmd.Parameters.AddWithValue("@exam_content_id", examContentId);

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // exam_content_id alone maps NULL to 0. created_at keeps its stored layout.
                    results.Add(new BookmarkedQuestion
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
                        question = reader["question"] as string,
                        topic_id = Convert.ToInt32(reader["topic_id"]),
                        topic = reader["topic"] as string,
                        session = reader["session"] as string,
                        created_at = DBHelper.dateText(reader["created_at"])
                    });
                }
                }
                cnn.Close();
            }

            return results;
        }

        public static void remove(int id)
        {
            // Deletes by row id without checking the user. An unknown id affects zero rows and
            // does not raise an error.
            string sql = "DELETE FROM bookmarked_questions WHERE id = @id";

            using (var cnn = new SQLiteConnection(DBCreator.getDbConnectionString()))
            {
                cnn.Open();
                var cmd = new SQLiteCommand(sql, cnn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
        }

        /// <summary>
        /// Columns written on insert. Each name matches a property of the anonymous object in
        /// createIfNotExists. id and the timestamps are left out and have defaults in CREATE_TABLE.
        /// </summary>
        private static readonly string[] fillable = {
            "local_user_id",
            "exam_content_id",
            "question_id",
            "course_id",
            "course_code",
            "course_session_id",
            "question_no",
            "question_text",
            "question",
            "topic_id",
            "topic",
            "session"
        };
    }
}
