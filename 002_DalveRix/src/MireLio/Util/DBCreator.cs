/*
 * Creates and upgrades the local SQLite database that holds results, course results, question
 * attempts, bookmarks, theory results, mistake-review items, notifications and streaks. init makes
 * sure the file exists and then runs createTables. createTables switches the file to WAL, creates
 * missing tables, adds columns that older files lack and back-fills exam content ids. Other code
 * reaches the same file through getDbConnectionString, whose path depends on the application
 * folder setting and DB_VERSION. Each step only fills in what is missing, so init can run on every
 * start.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Newtonsoft.Json;

namespace MireLio.Util {
    internal class DBCreator {
		private static DBCreator instance;
		public static DBCreator getInstance() {
			if (instance == null)
				instance = new DBCreator();
			return instance;
		}

		public void init() {
			// Check if db exists, if not create
			string dbFilePath = getDbFilePath();
			// CreateFile only makes an empty file; the tables come from createTables, which init
			// runs afterwards whether or not the file already existed.
			if (!File.Exists(dbFilePath)) SQLiteConnection.CreateFile(dbFilePath);

			createTables();
		}

		/// <summary>
		/// The version is part of the file name, so version 4 opens appsystemDb4.db. Raising it
		/// points the app at a different, new file instead of upgrading the old one, so column
		/// changes for the current file go through ensureColumn.
		/// </summary>
		private static readonly int DB_VERSION = 4;
		private static string getDbFilePath() {
			return Path.Combine(Settings.getInstance().applicationFolder, string.Format("appsystemDb{0}.db", DB_VERSION));
		}

		public static string getDbConnectionString() {
			// BusyTimeout makes a connection wait for a lock held by another writer, up to the
			// timeout, before it fails.
			return string.Format("Data Source={0};BusyTimeout=5000;", getDbFilePath());
		}

		public void createTables() {
			// IF NOT EXISTS leaves existing tables and rows untouched, so columns listed here only
			// reach new files; that is why later columns are also added through ensureColumn
			// below. The streaks UNIQUE constraint allows one row per user, streak type and
			// activity date, and rejects a second insert of the same three values.
			string[] tables = {
													@"CREATE TABLE IF NOT EXISTS `exam_results` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,local_user_id VARCHAR,exam_content_id INTEGER,username VARCHAR,reg_no VARCHAR,reference VARCHAR,event_code VARCHAR,mode VARCHAR,exam_type VARCHAR,is_tutor_exam INTEGER,show_result INTEGER,duration INTEGER,total_score INTEGER,total_num_of_questions INTEGER,total_attempted INTEGER,total_visited INTEGER,exam_score REAL,total_score_percent REAL,uploaded_at DATETIME, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)",
													@"CREATE TABLE IF NOT EXISTS `exam_course_results` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,exam_result_id INTEGER NOT NULL,local_user_id VARCHAR,course_id INTEGER,course_code VARCHAR,course_session_id INTEGER,selected_num_of_question INTEGER,score_count INTEGER,score_percent REAL,total_attempted INTEGER,total_visited INTEGER, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)",
													@"CREATE TABLE IF NOT EXISTS `question_attempts` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,exam_result_id INTEGER NOT NULL,exam_course_result_id INTEGER NOT NULL,local_user_id VARCHAR,exam_content_id INTEGER,course_id INTEGER,course_code VARCHAR,course_session_id INTEGER,question_id INTEGER,question_no INTEGER,topic_id INTEGER,selected_option VARCHAR,correct_option VARCHAR,is_attempted INTEGER,is_correct INTEGER,time_spent INTEGER, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)",
													@"CREATE TABLE IF NOT EXISTS `bookmarked_questions` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,local_user_id VARCHAR,exam_content_id INTEGER,question_id INTEGER,course_id INTEGER,course_code VARCHAR,course_session_id INTEGER,question_no INTEGER,question_text VARCHAR,question VARCHAR,topic_id INTEGER,topic VARCHAR,session VARCHAR, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)",
													@"CREATE TABLE IF NOT EXISTS `theory_exam_results` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,local_user_id VARCHAR,username VARCHAR,course_code VARCHAR,content Text, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)",
					@"CREATE TABLE IF NOT EXISTS `mistake_review_items` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,local_user_id VARCHAR,exam_content_id INTEGER,question_id INTEGER,course_id INTEGER,course_code VARCHAR,course_session_id INTEGER,question_no INTEGER,question_text VARCHAR,topic_id INTEGER,interval_index INTEGER,missed_count INTEGER,next_review_date DATETIME,last_outcome VARCHAR, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)",
					@"CREATE TABLE IF NOT EXISTS `app_notifications` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,message VARCHAR,source VARCHAR,is_read INTEGER, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)",
					@"CREATE TABLE IF NOT EXISTS `streaks` (
					id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,local_user_id VARCHAR,streak_type VARCHAR,activity_date VARCHAR, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,UNIQUE(local_user_id, streak_type, activity_date))"
					};

			using (SQLiteConnection connection = new SQLiteConnection(getDbConnectionString())) {
				connection.Open();
				var command = new SQLiteCommand();
				command = connection.CreateCommand();
				// The GUI reads while imports/background refreshes write. WAL keeps those readers
				// non-blocking, while the connection busy-timeout absorbs brief write contention.
				command.CommandText = "PRAGMA journal_mode=WAL;";
				command.ExecuteNonQuery();
				foreach (var s in tables) {

					command.CommandText = s;
					command.ExecuteNonQuery();
				}

				// Upgrade existing local databases that were created before exam content identity existed.
				ensureColumn(connection, "exam_results", "exam_content_id", "INTEGER");
                ensureColumn(connection, "bookmarked_questions", "exam_content_id", "INTEGER");
                ensureColumn(connection, "bookmarked_questions", "question", "VARCHAR");
                ensureColumn(connection, "bookmarked_questions", "topic", "VARCHAR");
                ensureColumn(connection, "bookmarked_questions", "session", "VARCHAR");
                ensureColumn(connection, "mistake_review_items", "exam_content_id", "INTEGER");
				ensureColumn(connection, "question_attempts", "exam_content_id", "INTEGER");
                ensureColumn(connection, "theory_exam_results", "local_user_id", "VARCHAR");
                ensureColumn(connection, "theory_exam_results", "username", "VARCHAR");
                ensureColumn(connection, "theory_exam_results", "course_code", "VARCHAR");
                ensureColumn(connection, "theory_exam_results", "content", "TEXT");
                ensureColumn(connection, "theory_exam_results", "created_at", "DATETIME");
                ensureColumn(connection, "theory_exam_results", "updated_at", "DATETIME");
				// The back-fills must run after the columns exist and in this order.
				// question_attempts takes its content id from its parent exam result first, so the
				// next statement can copy those ids into mistake-review items and bookmarks.
				using (var update = connection.CreateCommand()) {
					// Only rows with NULL or 0 are touched, so ids that are already set are never
					// overwritten. An attempt whose exam result row is gone gets NULL.
					update.CommandText = "UPDATE question_attempts SET exam_content_id = (SELECT exam_content_id FROM exam_results WHERE exam_results.id = question_attempts.exam_result_id) WHERE exam_content_id IS NULL OR exam_content_id = 0";
					update.ExecuteNonQuery();
				}
				using (var update = connection.CreateCommand()) {
					// A mistake item or bookmark matches attempts by the same user, question and
					// course. If the question was answered under several contents, MAX takes the
					// highest content id. With no matching attempt, the subquery gives NULL, and
					// the row stays unset until a later start finds a match.
					update.CommandText = "UPDATE mistake_review_items SET exam_content_id = (SELECT MAX(exam_content_id) FROM question_attempts WHERE question_attempts.local_user_id = mistake_review_items.local_user_id AND question_attempts.question_id = mistake_review_items.question_id AND question_attempts.course_id = mistake_review_items.course_id) WHERE exam_content_id IS NULL OR exam_content_id = 0;UPDATE bookmarked_questions SET exam_content_id = (SELECT MAX(exam_content_id) FROM question_attempts WHERE question_attempts.local_user_id = bookmarked_questions.local_user_id AND question_attempts.question_id = bookmarked_questions.question_id AND question_attempts.course_id = bookmarked_questions.course_id) WHERE exam_content_id IS NULL OR exam_content_id = 0";
					update.ExecuteNonQuery();
				}
				connection.Close();
			}
		}

		private static void ensureColumn(SQLiteConnection connection, string table, string column, string type) {
			using (var pragma = connection.CreateCommand()) {
				pragma.CommandText = "PRAGMA table_info(" + table + ")";
				using (var reader = pragma.ExecuteReader())
					while (reader.Read()) if (column.Equals(reader["name"].ToString(), StringComparison.OrdinalIgnoreCase)) return;
			}
			using (var alter = connection.CreateCommand()) {
				alter.CommandText = "ALTER TABLE " + table + " ADD COLUMN " + column + " " + type;
				alter.ExecuteNonQuery();
			}
		}
    }
}
