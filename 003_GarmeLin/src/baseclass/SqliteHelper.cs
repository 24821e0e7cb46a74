/*
 * Runs SQL against SQLite database files under dbDir. Each public Execute method reads
 * dbConnection, which builds the file path from UserDB. of_Run then opens a fresh connection,
 * builds the command through of_Command and passes it to a result delegate. A caught exception
 * stores its message in the shared static SqlErr and returns that method's fallback: null, -1 or
 * an empty string.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Data;
using System.Globalization;
using System.IO;

namespace baseclass
{
    public static class SqliteHelper
    {
        public static string dbDir = "/sdcard/erp/stor/db/";
        public static string UserDB = string.Empty;
        public static string as_online = string.Empty;
        public static string SqlErr = string.Empty;

        public static string GetDataBasePath(string as_dbname)
        {
            // A null or empty name falls back to UserDB, so with UserDB "stock" this gives
            // /sdcard/erp/stor/db/stock.db.
            return dbDir + (string.IsNullOrEmpty(as_dbname) ? UserDB : as_dbname) + ".db";
        }

        public static string dbConnection
        {
            get { return of_Connect(GetDataBasePath("")); }
        }

        internal static string of_Connect(string as_path)
        {
            // Creates the folder on every call so that a first open does not fail on a missing
            // directory. Pooling=False makes each Close release the file.
            Directory.CreateDirectory(Path.GetDirectoryName(as_path));
            return "Data Source=" + as_path + ";Pooling=False";
        }

        internal static SqliteCommand of_Command(SqliteConnection ac_conn, string as_sql, string[] as_args)
        {
            SqliteCommand lc_cmd = ac_conn.CreateCommand();
            lc_cmd.CommandText = as_sql;
            foreach (string ls_arg in as_args ?? new string[0])
            {
                // Splits at the first '=', so "@n=a=b" binds @n to "a=b". An argument without '='
                // makes Substring throw, and of_Run reports that through SqlErr.
                int li_pos = ls_arg.IndexOf('=');
                lc_cmd.Parameters.AddWithValue(ls_arg.Substring(0, li_pos), ls_arg.Substring(li_pos + 1));
            }
            return lc_cmd;
        }

        internal static T of_Run<T>(string as_conn, string as_sql, string[] as_args, Func<SqliteCommand, T> af_run, T a_err)
        {
            // Cleared first, so after a successful call it is empty and after a failure it holds
            // only that call's message.
            SqlErr = string.Empty;
            try
            {
                using (SqliteConnection lc_conn = new SqliteConnection(as_conn))
                {
                    lc_conn.Open();
                    using (SqliteCommand lc_cmd = of_Command(lc_conn, as_sql, as_args))
                    {
                        return af_run(lc_cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                SqlErr = ex.Message;
                return a_err;
            }
        }

        internal static DataTable of_Table(SqliteCommand ac_cmd)
        {
            DataTable ldt = new DataTable();
            using (SqliteDataReader lr = ac_cmd.ExecuteReader())
            {
                for (int i = 0; i < lr.FieldCount; i++)
                {
                    string ls_name = lr.GetName(i);
                    // Renames duplicate column names: three columns named id become id, id1 and
                    // id2.
                    for (int n = 1; ldt.Columns.Contains(ls_name); n++) ls_name = lr.GetName(i) + n;
                    ldt.Columns.Add(ls_name);
                }
                while (lr.Read())
                {
                    DataRow ldr = ldt.NewRow();
                    for (int i = 0; i < lr.FieldCount; i++)
                    {
                        // Every value is stored as invariant-culture text in an untyped string
                        // column, so 1.5 stays "1.5" on any device locale.
                        ldr[i] = lr.IsDBNull(i) ? DBNull.Value : Convert.ToString(lr.GetValue(i), CultureInfo.InvariantCulture);
                    }
                    ldt.Rows.Add(ldr);
                }
            }
            return ldt;
        }

        internal static string of_Scalar(SqliteCommand ac_cmd)
        {
            // A null or DBNull result becomes an empty string.
            return Convert.ToString(ac_cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
        }

        internal static int of_ScalarNum(SqliteCommand ac_cmd)
        {
            decimal ldc_num;
            // Text that does not parse leaves 0, and the cast truncates, so "3.9" gives 3 and
            // "2.5e1" gives 25. A value beyond int range throws, and of_Run then returns -1.
            decimal.TryParse(of_Scalar(ac_cmd), NumberStyles.Float, CultureInfo.InvariantCulture, out ldc_num);
            return (int)ldc_num;
        }

        public static DataTable ExecuteDataTable(string as_sql, params string[] as_args)
        {
            return of_Run(dbConnection, as_sql, as_args, of_Table, null);
        }

        public static int ExecuteNonQuery(string as_sql, params string[] as_args)
        {
            return of_Run(dbConnection, as_sql, as_args, c => c.ExecuteNonQuery(), -1);
        }

        public static string ExecuteScalar(string as_sql, params string[] as_args)
        {
            return of_Run(dbConnection, as_sql, as_args, of_Scalar, string.Empty);
        }

        public static int ExecuteScalarNum(string as_sql, params string[] as_args)
        {
            return of_Run(dbConnection, as_sql, as_args, of_ScalarNum, -1);
        }

        public static bool of_ExistTable(string as_table)
        {
            // A failed count gives -1, so the answer is false.
            return ExecuteScalarNum("select count(*) from sqlite_master where type='table' and name=@name", "@name=" + as_table) > 0;
        }
    }
}
