// Stand-in for the maker's utility library (PriviZo.SDK.Utility), which can't be had here: SQLite
// helpers that report errors through a message instead of throwing.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace PriviZo.SDK.Utility
{
    public static class SQLiteClass
    {
        /// <summary>
        /// Runs every statement of sql and returns the rows of the first one that gives rows;
        /// null, with the error in message, when a statement fails.
        /// </summary>
        public static DataTable ExecuteSQL(string sql, SQLiteConnection conn, ref string message)
        {
            message = string.Empty;
            try
            {
                DataTable table = new DataTable();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                    while (!reader.IsClosed && reader.NextResult())
                    {
                    }
                }
                return table;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// The count of rows changed, or -1 with the error in message.
        /// </summary>
        public static int ExecuteNoneQuery(string sql, SQLiteConnection conn, SQLiteParameter[] parms, SQLiteTransaction tran, ref string message)
        {
            message = string.Empty;
            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn, tran))
                {
                    if (parms != null)
                    {
                        foreach (SQLiteParameter parm in parms)
                        {
                            cmd.Parameters.Add(parm);
                        }
                    }
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// The caller closes the reader; null, with the error in message, when the query fails.
        /// </summary>
        public static IDataReader ExecuteReader(string sql, SQLiteConnection conn, ref string message)
        {
            message = string.Empty;
            try
            {
                return new SQLiteCommand(sql, conn).ExecuteReader();
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return null;
            }
        }

        public static bool CheckHasData(string sql, SQLiteConnection conn, ref string message)
        {
            DataTable table = ExecuteSQL(sql, conn, ref message);
            return table != null && table.Rows.Count > 0;
        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal.
        /// </summary>
        public static string ReplaceSQL(string text)
        {
            return text == null ? string.Empty : text.Replace("'", "''");
        }
    }

    /// <summary>
    /// An insert of some fields of a DataRow into one table.
    /// </summary>
    public class InsertParameter
    {
        private string[] fields;
        private string sql;
        private DateTime? timeBase;

        public InsertParameter(string fields, string tableName, DataColumnCollection columns)
            : this(fields, tableName, columns, null)
        {
        }

        /// <summary>
        /// DateTime values are written as phone times from timeBase.
        /// </summary>
        public InsertParameter(string fields, string tableName, DataColumnCollection columns, DateTime timeBase)
            : this(fields, tableName, columns, (DateTime?)timeBase)
        {
        }

        private InsertParameter(string fields, string tableName, DataColumnCollection columns, DateTime? timeBase)
        {
            this.fields = fields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            this.timeBase = timeBase;
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            for (int i = 0; i < this.fields.Length; i++)
            {
                this.fields[i] = this.fields[i].Trim();
                names.Add("[" + this.fields[i] + "]");
                values.Add("@p" + i);
            }
            sql = "insert into " + tableName + "(" + string.Join(",", names.ToArray()) + ") values(" + string.Join(",", values.ToArray()) + ")";
        }

        /// <summary>
        /// Runs the insert with the row's values; a field the row lacks is NULL.
        /// </summary>
        internal int Execute(DataColumnCollection columns, DataRow row, SQLiteConnection conn, SQLiteTransaction tran)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn, tran))
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    object value = columns.Contains(fields[i]) ? row[fields[i]] : DBNull.Value;
                    if (value is DateTime)
                    {
                        value = timeBase.HasValue ? Common.GetPhoneTime((DateTime)value, timeBase.Value) : Common.GetPhoneTime((DateTime)value);
                    }
                    cmd.Parameters.AddWithValue("@p" + i, value);
                }
                return cmd.ExecuteNonQuery();
            }
        }
    }

    public static class SQLiteOperator
    {
        /// <summary>
        /// Adds the column when the table lacks it, and fills its empty cells from sourceColumn.
        /// </summary>
        public static void CheckField(DataTable table, string column, string sourceColumn, Type type)
        {
            if (!table.Columns.Contains(column))
            {
                table.Columns.Add(column, type);
            }
            foreach (DataRow row in table.Rows)
            {
                if (row[column] is DBNull && !(row[sourceColumn] is DBNull))
                {
                    row[column] = Convert.ChangeType(row[sourceColumn], type);
                }
            }
        }

        /// <summary>
        /// Adds the column when the table lacks it and numbers the rows from seed up.
        /// </summary>
        public static void CheckField(DataTable table, string column, Type type, object seed)
        {
            if (!table.Columns.Contains(column))
            {
                table.Columns.Add(column, type);
            }
            long next = Convert.ToInt64(seed);
            foreach (DataRow row in table.Rows)
            {
                row[column] = Convert.ChangeType(next++, type);
            }
        }

        /// <summary>
        /// Adds the column, filled with defaultValue, when the table lacks it.
        /// </summary>
        public static void CheckField(object defaultValue, DataTable table, string column, Type type)
        {
            if (!table.Columns.Contains(column))
            {
                table.Columns.Add(column, type).DefaultValue = defaultValue;
                foreach (DataRow row in table.Rows)
                {
                    row[column] = defaultValue;
                }
            }
        }

        public static void InsertExecuteNonQuery(List<InsertParameter> parameters, DataColumnCollection columns, DataRow row, SQLiteConnection conn)
        {
            foreach (InsertParameter parameter in parameters)
            {
                parameter.Execute(columns, row, conn, null);
            }
        }

        public static void InsertExecuteNonQuery(InsertParameter parameter, DataColumnCollection columns, DataRow row, SQLiteConnection conn, SQLiteTransaction tran)
        {
            parameter.Execute(columns, row, conn, tran);
        }
    }
}
