/*
 * Creates the local SQLite database on first run. init builds the file path from the settings'
 * application folder and a versioned file name. Only when that file is missing does it create it
 * and run the table statements. An existing file is left untouched, so edits to the exam_results
 * schema here do not reach it unless DB_VERSION changes the file name.
 */
using System;
using DalveRix.RESTService;
using DalveRix.Util;
using System.Data.SQLite;
using System.Data.Common;
using System.IO;

namespace MireLio.Util
{
    class DBCreator
    {
        static DBCreator instance;
        /// <summary>
        /// Part of the database file name; raising it points the app at a new, empty database file.
        /// </summary>
        private static readonly int DB_VERSION = 2;
 
       public static DBCreator getInstance()
        {
            if (instance == null)
            {
                instance = new DBCreator();
            }
            return instance;
            
        }

        public void init()
        {
            string dbFilePath = getDbFilePath();
            if (!File.Exists(dbFilePath))
            {
                SQLiteConnection.CreateFile(dbFilePath);
                createTables();
            }

        }

       static string getDbFilePath()
        {
            return Path.Combine(Settings.getInstance().applicationFolder, string.Format("appsystemDb{0}.db", DB_VERSION));
        }


        public static string getDbConnectionString()
        {
            // Connection string for this database, built from the same versioned path that init
            // checks.
            return string.Format("Data Source={0};", getDbFilePath());
        }

        public void createTables()
        {
            // Each statement uses IF NOT EXISTS, so running createTables against a file that
            // already has the table is harmless.
            String[] sqls =
            {
                                 "CREATE TABLE IF NOT EXISTS `exam_results` (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL," +
                                 "username VARCHAR," +
                                 "reference VARCHAR," +
                                 "uploaded_at DATETIME," +
                                 "content Text, created_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL," +
                                 "  updated_at DATETIME DEFAULT CURRENT_TIMESTAMP NOT NULL)"
            };
    
            
            using (SQLiteConnection c = new SQLiteConnection(getDbConnectionString()))
            {
                c.Open();
                SQLiteCommand cmd = new SQLiteCommand();
                cmd = c.CreateCommand();

                // One command object is reused, with its text replaced for each statement in
                // order.
                foreach (var dbQuery in sqls)
                {
                    cmd.CommandText = dbQuery;
                    cmd.ExecuteNonQuery();
                }

                c.Close();
            }
        }


    }
}
