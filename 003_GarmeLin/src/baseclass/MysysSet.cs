/*
 * Stores settings as name/value rows grouped by project in the SQLite table mysysset, reached
 * through the connection string in dbConn, which must be set first. CreateSysParamTable builds the
 * table from the columns and key of gnv_app.MySysSetTable; the other methods read, upsert and
 * delete rows by project and name.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace baseclass
{
    public static class MysysSet
    {
        public static string dbConn;

        public static void CreateSysParamTable(string as_conn = null)
        {
            List<string> ls_cols = new List<string>();
            foreach (DataColumn col in gnv_app.MySysSetTable.Columns)
            {
                // DateTime columns become DATETIME and every other type VARCHAR(200), all
                // nullable.
                ls_cols.Add(col.ColumnName + (col.DataType == typeof(DateTime) ? " DATETIME NULL" : " VARCHAR(200) NULL"));
            }
            List<string> ls_keys = new List<string>();
            foreach (DataColumn col in gnv_app.MySysSetTable.PrimaryKey)
            {
                ls_keys.Add(col.ColumnName);
            }
            // IF NOT EXISTS leaves an existing table untouched, so columns added to MySysSetTable
            // later are not created here; the primary key list needs at least one column.
            string ls_sql = "CREATE TABLE IF NOT EXISTS mysysset (" + string.Join(",", ls_cols) + ", primary key (" + string.Join(",", ls_keys) + "))";
            // A non-null as_conn is used instead of dbConn.
            SqliteHelper.of_Run(as_conn ?? dbConn, ls_sql, null, c => c.ExecuteNonQuery(), -1);
        }

        public static string of_GetMySysSet(string as_group, string as_key, string as_default = "")
        {
            DataTable ldt = SqliteHelper.of_Run(dbConn, "select kvalue from mysysset where project=@project and name=@name",
                new string[] { "@project=" + as_group, "@name=" + as_key }, SqliteHelper.of_Table, null);
            // A null result or no matching row gives as_default; a database null value reads as an
            // empty string.
            if (ldt == null || ldt.Rows.Count == 0)
            {
                return as_default;
            }
            return ldt.Rows[0][0].ToString();
        }

        public static void of_SetMySysSet(string as_group, string as_key, string as_value, string as_memo = "")
        {
            Sqlite_create_sql lnv_sql = new Sqlite_create_sql(CommandType.Text, dbConn, "mysysset");
            lnv_sql.of_AddCol("project", as_group);
            lnv_sql.of_AddCol("name", as_key);
            lnv_sql.of_AddCol("kvalue", as_value);
            lnv_sql.of_AddCol("memo", as_memo);
            lnv_sql.of_AddCol("dt_dt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Updates the row matching project and name or inserts it, stamping dt_dt with the
            // current local time.
            lnv_sql.of_executeInsertOrUpdate("project=@project and name=@name", "@project=" + as_group, "@name=" + as_key);
        }

        public static void of_DelMySysSet(string as_group)
        {
            // Deletes every setting in the group.
            SqliteHelper.of_Run(dbConn, "delete from mysysset where project=@project", new string[] { "@project=" + as_group }, c => c.ExecuteNonQuery(), -1);
        }

        public static Dictionary<string, string> of_GetMySysSetItem(string as_group)
        {
            Dictionary<string, string> ldic = new Dictionary<string, string>();
            // Rows come in rowid order, and an empty DataTable is passed as the default result; if
            // a name repeats, the later row's value wins.
            DataTable ldt = SqliteHelper.of_Run(dbConn, "select name,kvalue from mysysset where project=@project order by rowid",
                new string[] { "@project=" + as_group }, SqliteHelper.of_Table, new DataTable());
            foreach (DataRow ldr in ldt.Rows)
            {
                ldic[ldr["name"].ToString()] = ldr["kvalue"].ToString();
            }
            return ldic;
        }
    }
}
