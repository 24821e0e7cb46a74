/*
 * Builds one INSERT or UPDATE on one table from the columns collected by of_AddCol, binding values
 * as @gycol0, @gycol1 and so on in the order they were added. Given a SqliteDbca, it runs on that
 * connection and transaction and leaves both open for CommitAndClose; otherwise each call opens
 * and disposes its own connection. Failures are caught into this instance's SqlErr and return -1.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;

namespace baseclass
{
    public class Sqlite_create_sql
    {
        public string SqlErr = string.Empty;
        private string is_table;
        private string is_conn;
        private SqliteDbca inv_dbca;
        private CommandType ie_type = CommandType.Text;
        private List<string> il_col = new List<string>();
        private List<object> il_value = new List<object>();

        public Sqlite_create_sql(string as_table)
        {
            is_conn = SqliteHelper.dbConnection;
            is_table = as_table;
        }

        public Sqlite_create_sql(SqliteDbca anv_dbca, string as_table)
        {
            inv_dbca = anv_dbca;
            is_table = as_table;
        }

        public Sqlite_create_sql(CommandType ae_type, string as_conn, string as_table)
        {
            ie_type = ae_type;
            is_conn = as_conn;
            is_table = as_table;
        }

        public void of_AddCol(string as_col, object ao_value)
        {
            il_col.Add(as_col);
            // null is stored as DBNull so that the parameter binds SQL NULL.
            il_value.Add(ao_value ?? DBNull.Value);
        }

        public int of_execute()
        {
            List<string> ls_values = new List<string>();
            for (int i = 0; i < il_col.Count; i++)
            {
                ls_values.Add("@gycol" + i);
            }
            // Names are concatenated into the text and only values are parameters: columns a and b
            // on table t give insert into t (a,b) values (@gycol0,@gycol1).
            return of_Run("insert into " + is_table + " (" + string.Join(",", il_col) + ") values (" + string.Join(",", ls_values) + ")", null);
        }

        public int of_execute(string as_where, params string[] as_args)
        {
            List<string> ls_set = new List<string>();
            for (int i = 0; i < il_col.Count; i++)
            {
                ls_set.Add(il_col[i] + "=@gycol" + i);
            }
            // as_where is inserted as written and binds its own name=value args first. Names
            // beginning with @gycol would clash with the column parameters added after them.
            return of_Run("update " + is_table + " set " + string.Join(",", ls_set) + " where " + as_where, as_args);
        }

        public int of_executeInsertOrUpdate(string as_where, params string[] as_args)
        {
            int li_ret = of_execute(as_where, as_args);
            // Only a count of exactly 0 triggers the insert. A failed update returns -1, which is
            // passed on without trying the insert.
            if (li_ret == 0)
            {
                li_ret = of_execute();
            }
            return li_ret;
        }

        private int of_Run(string as_sql, string[] as_args)
        {
            SqlErr = string.Empty;
            SqliteConnection lc_conn = inv_dbca?.conn;
            try
            {
                if (lc_conn == null)
                {
                    lc_conn = new SqliteConnection(is_conn);
                    lc_conn.Open();
                }
                using (SqliteCommand lc_cmd = SqliteHelper.of_Command(lc_conn, as_sql, as_args))
                {
                    lc_cmd.CommandType = ie_type;
                    // Null without a SqliteDbca, so the command then runs outside a transaction.
                    lc_cmd.Transaction = inv_dbca?.trans;
                    for (int i = 0; i < il_col.Count; i++)
                    {
                        lc_cmd.Parameters.AddWithValue("@gycol" + i, il_value[i]);
                    }
                    return lc_cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                SqlErr = ex.Message;
                return -1;
            }
            finally
            {
                if (inv_dbca == null)
                {
                    lc_conn?.Dispose();
                }
            }
        }
    }
}
