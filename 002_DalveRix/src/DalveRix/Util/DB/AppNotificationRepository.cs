/*
 * Stores in-app notifications in SQLite with a read flag, and offers creation, a newest-first
 * listing, an unread count and a bulk mark-as-read. Each method opens and closes its own
 * connection, so calls share nothing but the table. is_read holds 0 for unread and 1 for read.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using MireLio.Model;
using static MireLio.Util.DBCreator;
using static DalveRix.Util.DB.DBHelper;


namespace DalveRix.Util.DB
{
    public static class AppNotificationRepository
    {
        public const string TABLE = "app_notifications";

        /// <summary>
        /// Columns written by create; id and the timestamps come from the table defaults.
        /// </summary>
        private static readonly string[] fillable = new[]
        {
            "message", "source", "is_read"
        };

        // id is INTEGER PRIMARY KEY AUTOINCREMENT; created_at/updated_at are DB defaults not writable via fillable.
        public const string CREATE_TABLE = "CREATE TABLE IF NOT EXISTS `" + TABLE + "` (" +
            "id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +
            "message VARCHAR," +
            "source VARCHAR," +
            "is_read INTEGER, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL,  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)";

        public static void create(AppNotification notification)
        {
            // is_read is fixed at 0, so every new notification starts unread whatever the passed
            // object holds.
            var data = new
            {
                message = notification.message,
                source = notification.source,
                is_read = 0,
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

        public static List<AppNotification> allOrderedByNewest()
        {
            // Autoincrement ids rise with each insert, so id DESC lists the most recent
            // notification first.
            string query = "SELECT * FROM " + TABLE + " ORDER BY id DESC";
            var list = new List<AppNotification>();

            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                using (var command = new SQLiteCommand(query, cnn))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // isRead is true only for a stored 1; 0 or any other number reads as unread.
                        list.Add(new AppNotification
                        {
                            id = Convert.ToInt32(reader["id"]),
                            message = reader["message"] as string,
                            source = reader["source"] as string,
                            isRead = Convert.ToInt32(reader["is_read"]) == 1,
                            created_at = dateText(reader["created_at"])
                        });
                    }
                }
                cnn.Close();
            }

            return list;
        }

        public static int unreadCount()
        {
            // Counts rows whose flag is exactly 0, the value create writes.
            string query = "SELECT COUNT(*) FROM " + TABLE + " WHERE is_read = 0";

            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                var command = new SQLiteCommand(query, cnn);
                int count = Convert.ToInt32(command.ExecuteScalar());
                cnn.Close();
                return count;
            }
        }

        public static void markAllRead()
        {
            // Sets the flag to 1 on all unread rows in one statement; rows already read are not
            // touched.
            string query = "UPDATE " + TABLE + " SET is_read = 1 WHERE is_read = 0";

            using (var cnn = new SQLiteConnection(getDbConnectionString()))
            {
                cnn.Open();
                var command = new SQLiteCommand(query, cnn);
                command.ExecuteNonQuery();
                cnn.Close();
            }
        }
    }
}
