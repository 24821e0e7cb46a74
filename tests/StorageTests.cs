using System.Data;
using System.IO;
using baseclass;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class StorageTests : IDisposable
    {
        private readonly string is_path = SqliteHelper.GetDataBasePath("storagetest");
        private readonly string is_conn;
        private readonly List<string> il_made = new List<string>();

        public StorageTests()
        {
            for (string ls_dir = SqliteHelper.dbDir.TrimEnd('/'); !Directory.Exists(ls_dir); ls_dir = Path.GetDirectoryName(ls_dir))
            {
                il_made.Add(ls_dir);
            }
            Directory.CreateDirectory(SqliteHelper.dbDir);
            is_conn = "Data Source=" + is_path;
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(is_path);
            foreach (string ls_dir in il_made)
            {
                if (Directory.Exists(ls_dir) && Directory.GetFileSystemEntries(ls_dir).Length == 0)
                {
                    Directory.Delete(ls_dir);
                }
            }
        }

        [Fact]
        public void MysysSet_SetGetDefaultAndDeleteGroup()
        {
            MysysSet.dbConn = is_conn;
            MysysSet.CreateSysParamTable();
            MysysSet.of_SetMySysSet("comnamelist", "0", "公司甲", "");
            MysysSet.of_SetMySysSet("comnamelist", "1", "公司乙", "");
            MysysSet.of_SetMySysSet("default", "comname", "公司乙");

            Assert.Equal("公司乙", MysysSet.of_GetMySysSet("default", "comname"));
            Assert.Equal("无", MysysSet.of_GetMySysSet("default", "username", "无"));
            Assert.Equal(new[] { "公司甲", "公司乙" }, MysysSet.of_GetMySysSetItem("comnamelist").Values);

            MysysSet.of_DelMySysSet("comnamelist");
            Assert.Empty(MysysSet.of_GetMySysSetItem("comnamelist"));
            Assert.Equal("公司乙", MysysSet.of_GetMySysSet("default", "comname", "无"));
        }

        [Fact]
        public void Sqlite_create_sql_InsertOrUpdateSameKey()
        {
            of_Sql("create table pda_expressno (out_no VARCHAR(30) NOT NULL, filename VARCHAR(50) NULL, insdate VARCHAR(20) NULL, primary key (out_no,filename))");
            foreach (string ls_date in new[] { "2024-01-01", "2024-02-02" })
            {
                Sqlite_create_sql lnv_sql = new Sqlite_create_sql(CommandType.Text, is_conn, "pda_expressno");
                lnv_sql.of_AddCol("out_no", "CK001");
                lnv_sql.of_AddCol("filename", "a.jpg");
                lnv_sql.of_AddCol("insdate", ls_date);
                Assert.Equal(1, lnv_sql.of_executeInsertOrUpdate("out_no=@out_no and filename=@filename", "@out_no=CK001", "@filename=a.jpg"));
            }
            Sqlite_create_sql lnv_dup = new Sqlite_create_sql(CommandType.Text, is_conn, "pda_expressno");
            lnv_dup.of_AddCol("out_no", "CK001");
            lnv_dup.of_AddCol("filename", "a.jpg");
            Assert.Equal(-1, lnv_dup.of_execute());
            Assert.Contains("UNIQUE", lnv_dup.SqlErr);

            Assert.Equal("1 2024-02-02", of_Sql("select count(*) || ' ' || max(insdate) from pda_expressno"));
        }

        [Fact]
        public void n_findby_From_GetNextdata_SecondPage()
        {
            TransportServer.Instance.Server.Exec("insert or ignore into goodfunc values('S1','s1'),('S2','s2'),('S3','s3')");
            TransportServer.Login();
            n_findby_From lnv_find = new n_findby_From();
            lnv_find.SetSQL("select no,funname from goodfunc where no like 'S%' order by no");
            lnv_find.PageSize = 2;
            int li_pages = 0;
            lnv_find.ExecuteDataTable(ref li_pages);
            DataTable ldt = lnv_find.GetNextdata(2);
            Assert.Equal("", lnv_find.ErrStr);
            Assert.Equal(new[] { "S3" }, ldt.Rows.Cast<DataRow>().Select(r => r["no"].ToString()));
        }

        private object of_Sql(string as_sql)
        {
            using (SqliteConnection lc_conn = new SqliteConnection(is_conn))
            {
                lc_conn.Open();
                SqliteCommand lc_cmd = lc_conn.CreateCommand();
                lc_cmd.CommandText = as_sql;
                return lc_cmd.ExecuteScalar();
            }
        }
    }
}
