/*
 * Runs SQL against the SQLite database that SqliteHelper locates under the name "base", building
 * the connection string again on each call. Every method hands SqliteHelper.of_Run the SQL, the
 * arguments, a function that reads the result and a default result of null, -1 or an empty string.
 */
using System.Data;

namespace baseclass
{
    public static class BaseSql
    {
        public static string baseDBConnect
        {
            get { return SqliteHelper.of_Connect(SqliteHelper.GetDataBasePath("base")); }
        }

        public static DataTable ExecuteDataTable(string as_sql, params string[] as_args)
        {
            return SqliteHelper.of_Run(baseDBConnect, as_sql, as_args, SqliteHelper.of_Table, null);
        }

        public static int ExecuteNonQuery(string as_sql, params string[] as_args)
        {
            return SqliteHelper.of_Run(baseDBConnect, as_sql, as_args, c => c.ExecuteNonQuery(), -1);
        }

        public static string ExecuteScalar(string as_sql, params string[] as_args)
        {
            return SqliteHelper.of_Run(baseDBConnect, as_sql, as_args, SqliteHelper.of_Scalar, string.Empty);
        }

        public static int ExecuteScalarNum(string as_sql, params string[] as_args)
        {
            return SqliteHelper.of_Run(baseDBConnect, as_sql, as_args, SqliteHelper.of_ScalarNum, -1);
        }

        public static bool of_ExistTable(string as_table)
        {
            // Arguments use the "@name=value" form; a missing table counts 0, and a -1 default
            // also yields false.
            return ExecuteScalarNum("select count(*) from sqlite_master where type='table' and name=@name", "@name=" + as_table) > 0;
        }
    }
}
