/*
 * Construction opens a connection to the current database and begins a transaction.
 * Sqlite_create_sql can run commands on both until CommitAndClose commits and closes them.
 */
using Microsoft.Data.Sqlite;

namespace baseclass
{
    public class SqliteDbca
    {
        internal SqliteConnection conn;
        internal SqliteTransaction trans;

        public SqliteDbca()
        {
            conn = new SqliteConnection(SqliteHelper.dbConnection);
            conn.Open();
            trans = conn.BeginTransaction();
        }

        public void CommitAndClose()
        {
            trans.Commit();
            conn.Close();
        }
    }
}
