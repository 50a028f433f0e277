/*
 * Records one row per user, streak type and activity day in SQLite, and reads a user's activity
 * days back. recordIfNotExists calls exists first and inserts only when no match is found. The
 * table's UNIQUE constraint on the same three columns also rejects duplicates in the database. The
 * readers filter only by the user id passed in, and each method uses its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using MireLio.Model.Streak;
using static MireLio.Util.DBCreator;
using static DalveRix.Util.DB.DBHelper;


namespace DalveRix.Util.DB
{
    public static class StreakRepository
    {
        public const string TABLE = "streaks";

        /// <summary>
        /// Columns the insert binds; id and the timestamps come from table defaults.
        /// </summary>
        private static readonly string[] fillable = new[]
        {
            "local_user_id", "streak_type", "activity_date"
        };

        // id is INTEGER PRIMARY KEY AUTOINCREMENT; created_at/updated_at are DB defaults not writable via fillable.
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `" + TABLE + "` (" +
            "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +
            "local_user_id VARCHAR," +
            "streak_type VARCHAR," +
            "activity_date VARCHAR, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,UNIQUE(local_user_id, streak_type, activity_date))";

        /// <summary>
        /// activity_date is stored as the caller's text, and exists compares it by exact equality,
        /// so the same string form must be used on every call.
        /// </summary>
        public static void recordIfNotExists(string localUserId, string streakType, string activityDate)
        {
            // Returns early when the day is already recorded, so repeat calls for the same day
            // write nothing. exists and the insert each open their own connection.
            if (exists(localUserId, streakType, activityDate)) return;

            var data = new
            {
                local_user_id = localUserId,
                streak_type = streakType,
                activity_date = activityDate,
            };
            string query = prepareInsertQuery(TABLE, data, fillable);

            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                var command = new SQLiteCommand(cnn) { CommandText = query };
                command.Prepare();
                fillParams(command, data, fillable);
                command.ExecuteNonQuery();
                cnn.Close();
            }
        }

        public static bool exists(string localUserId, string streakType, string activityDate)
        {
            string query = "SELECT COUNT(*) FROM " + TABLE + " WHERE local_user_id = @local_user_id AND streak_type = @streak_type AND activity_date = @activity_date";

            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                var command = new SQLiteCommand(query, cnn);
                command.Parameters.AddWithValue("@local_user_id", localUserId);
                command.Parameters.AddWithValue("@streak_type", streakType);
                command.Parameters.AddWithValue("@activity_date", activityDate);
                int count = Convert.ToInt32(command.ExecuteScalar());
                cnn.Close();
                // Any count above zero means the triple is present; the UNIQUE constraint keeps
                // the count at 1 or less.
                return count > 0;
            }
        }

        /// <summary>
        /// Filters by the localUserId argument and does not look up the active user itself.
        /// </summary>
        public static List<string> distinctActivityDatesForActiveUser(string localUserId)
        {
            // DISTINCT merges rows that share a date across streak types, giving one entry per
            // day. Rows are ordered as text, so newest first holds only when the activity_date
            // text sorts the same way as the dates it names.
            string query = "SELECT DISTINCT activity_date FROM " + TABLE + " WHERE local_user_id = @local_user_id ORDER BY activity_date DESC";
            var dates = new List<string>();

            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                using (var command = new SQLiteCommand(query, cnn))
                {
                    command.Parameters.AddWithValue("@local_user_id", localUserId);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dates.Add(reader["activity_date"] as string);
                        }
                    }
                }
                cnn.Close();
            }

            return dates;
        }

        public static List<StreakRecord> allForActiveUser(string localUserId)
        {
            var list = new List<StreakRecord>();
            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                // Uses the same filter and order as the date list but keeps every streak type, so
                // one day can appear once per type. The using blocks dispose the command and the
                // reader.
                using (var command = new SQLiteCommand("SELECT id, local_user_id, streak_type, activity_date, created_at FROM " + TABLE + " WHERE local_user_id = @local_user_id ORDER BY activity_date DESC", cnn))
                {
                    command.Parameters.AddWithValue("@local_user_id", localUserId);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new StreakRecord
                            {
                                id = Convert.ToInt32(reader["id"]),
                                local_user_id = reader["local_user_id"] as string,
                                streak_type = reader["streak_type"] as string,
                                activity_date = reader["activity_date"] as string,
                                created_at = dateText(reader["created_at"]),
                            });
                        }
                    }
                }
            }
            return list;
        }
    }
}
