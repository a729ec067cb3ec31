using System;
using System.Data;
using System.Data.SQLite;

namespace PriviZo.Functions.WebBackup
{
    /// <summary>
    /// Database helpers shared by the Sync classes and the DB readers, on a connection the caller
    /// has opened.
    /// </summary>
    internal static class Util
    {
        #region Database Operators
        /// <summary>
        /// Never returns null. A failed query gives an empty table.
        /// </summary>
        public static DataTable ExecuteQuery(SQLiteConnection conn, string sql)
        {
            SQLiteDataAdapter dbAdapter = null;
            DataTable result = new DataTable();
            try
            {
                dbAdapter = new SQLiteDataAdapter(sql, conn);
                dbAdapter.Fill(result);
            }
            catch
            {
            }
            finally
            {
                if (dbAdapter != null)
                {
                    dbAdapter.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the affected row count, or -1 if the statement throws.
        /// </summary>
        public static int ExecuteNoneQuery(SQLiteConnection conn, string sql)
        {
            return ExecuteNoneQuery(conn, sql, null);
        }

        public static int ExecuteNoneQuery(SQLiteConnection conn, string sql, SQLiteTransaction tran)
        {
            int result = -1;
            using (SQLiteCommand dbCmd = new SQLiteCommand(sql, conn, tran))
            {
                try
                {
                    result = dbCmd.ExecuteNonQuery();
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first column of the first row as an int. It gives -1 for no row, NULL or
        /// non-integer text.
        /// </summary>
        public static int ExecuteAndGetId(SQLiteConnection conn, string sql)
        {
            int result = -1;
            using (SQLiteCommand dbCmd = new SQLiteCommand(sql, conn))
            using (IDataReader dbReader = dbCmd.ExecuteReader())
            {
                try
                {
                    if (dbReader.Read())
                    {
                        string strID = dbReader[0].ToString();
                        if (!string.IsNullOrEmpty(strID))
                        {
                            result = int.Parse(strID.Trim());
                        }
                    }
                }
                catch { }
            }
            return result;
        }

        /// <summary>
        /// True when the query returns at least one row.
        /// </summary>
        public static bool ExecuteHasData(SQLiteConnection conn, string sql)
        {
            using (SQLiteCommand dbCmd = new SQLiteCommand(sql, conn))
            using (IDataReader dbReader = dbCmd.ExecuteReader())
            {
                return dbReader.Read();
            }
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal or a DataTable filter.
        /// </summary>
        public static string ReplaceSQL(string text)
        {
            return text == null ? string.Empty : text.Replace("'", "''");
        }

        /// <summary>
        /// Returns defaultValue for null, DBNull or a failed conversion. A defaultValue of another
        /// type, such as 0 for a long, is converted to T.
        /// </summary>
        public static T GetValue<T>(object DBData, object defaultValue)
        {
            try
            {
                if (DBData == null || DBData is System.DBNull)
                {
                    return ToDefault<T>(defaultValue);
                }
                return (T)Convert.ChangeType(DBData, typeof(T));
            }
            catch
            {
                return ToDefault<T>(defaultValue);
            }
        }

        private static T ToDefault<T>(object defaultValue)
        {
            return defaultValue is T ? (T)defaultValue : (T)Convert.ChangeType(defaultValue, typeof(T));
        }
        #endregion

        /// <summary>
        /// The "owner\tpath\tmode" line that gives a phone file back to its user: mobile (501) on
        /// versions from 113 on or under var/mobile/, else root.
        /// </summary>
        public static string SetAttributes(int versionNumber, string phonePath, string mode)
        {
            string owner = (versionNumber >= 113 || phonePath.Contains("var/mobile/")) ? "501" : "0";
            return owner + '\t' + phonePath + '\t' + mode + '\n';
        }
    }
}
