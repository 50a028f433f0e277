/*
 * Builds INSERT and UPDATE statements from the properties of an object and binds their values as
 * parameters named after the columns, so no value is ever written into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace DalveRix.Util.DB
{
    public static class DBHelper
    {
        /// <summary>
        /// A date, or a DATETIME column's value, as text in the layout SQLite's datetime() writes,
        /// whatever the current culture. Any other value comes back as a string, or null.
        /// </summary>
        public static string dateText(object value) =>
            value is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : value as string;

        /// <summary>
        /// The columns to use: the object's property names, kept to those in fillable when fillable
        /// is given.
        /// </summary>
        private static IEnumerable<string> columns(object data, IEnumerable<string> fillable)
        {
            var names = data.GetType().GetProperties().Select(p => p.Name);
            return fillable == null ? names : names.Where(fillable.Contains);
        }

        public static string prepareInsertQuery(string table, object data, IEnumerable<string> fillable)
        {
            var cols = columns(data, fillable).ToList();
            return "INSERT INTO " + table + " (" + string.Join(", ", cols) + ") VALUES ("
                + string.Join(", ", cols.Select(c => "@" + c)) + ")";
        }

        public static string prepareUpdateQuery(string table, object set, object where)
        {
            return "UPDATE " + table + " SET " + string.Join(", ", columns(set, null).Select(c => c + " = @" + c))
                + " WHERE " + string.Join(" AND ", columns(where, null).Select(c => c + " = @" + c));
        }

        public static void fillParams(SQLiteCommand command, object data, IEnumerable<string> fillable = null)
        {
            foreach (var name in columns(data, fillable))
            {
                command.Parameters.AddWithValue("@" + name, data.GetType().GetProperty(name).GetValue(data) ?? DBNull.Value);
            }
        }
    }
}
