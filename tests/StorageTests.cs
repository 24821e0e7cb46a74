/*
 * Tests the local storage layer with little or no UI: table creation, a scan on the outbound
 * screen, the settings table, the insert-or-update SQL builder and paged server reads. The
 * constructor points SqliteHelper.UserDB at a scratch database under storagetest and records every
 * path that did not yet exist; Dispose restores UserDB, closes pooled connections and deletes the
 * recorded paths deepest first. Parallel execution is off for the whole assembly, since these
 * tests change static state such as SqliteHelper.UserDB and MysysSet.dbConn.
 */
using System.Data;
using System.IO;
using System.Reflection;
using Android.App;
using Android.Widget;
using baseclass;
using erp.print;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// Scratch database used through is_conn by the settings and SQL-builder tests; is_userdb
        /// keeps the previous UserDB for Dispose.
        /// </summary>
        private readonly string is_path = SqliteHelper.GetDataBasePath("storagetest");
        private readonly string is_conn;
        private readonly string is_userdb = SqliteHelper.UserDB;
        private readonly List<string> il_made = new List<string>();

        public StorageTests()
        {
            // Walks up from each path to its first existing ancestor, recording the path and every
            // missing folder on the way; duplicates reached from two paths are dropped in Dispose.
            foreach (string ls_file in new[] { is_path, SqliteHelper.GetDataBasePath("storagetest/pda"), SqliteHelper.GetDataBasePath("base") })
            {
                for (string ls = ls_file; !Path.Exists(ls); ls = Path.GetDirectoryName(ls))
                {
                    il_made.Add(ls);
                }
            }
            Directory.CreateDirectory(SqliteHelper.dbDir);
            is_conn = "Data Source=" + is_path;
            SqliteHelper.UserDB = "storagetest/pda";
        }

        public void Dispose()
        {
            SqliteHelper.UserDB = is_userdb;
            // Pooled connections keep database files open; clearing them lets those files be
            // deleted.
            SqliteConnection.ClearAllPools();
            // Longest path first, so files and inner folders go before their parents; a folder is
            // removed only when empty, so anything else placed in it survives.
            foreach (string ls in il_made.Distinct().OrderByDescending(x => x.Length))
            {
                if (File.Exists(ls))
                {
                    File.Delete(ls);
                }
                else if (Directory.Exists(ls) && Directory.GetFileSystemEntries(ls).Length == 0)
                {
                    Directory.Delete(ls);
                }
            }
        }

        /// <summary>
        /// The table count must equal SqlTables' declared public static methods minus 2, and a
        /// second CreateAll must leave the schema text identical and keep the inserted store row.
        /// </summary>
        [Fact]
        public void CreateAll_EveryTable_SecondCallChangesNothing()
        {
            SqlCreateAllTable.CreateAll();
            int li_creates = typeof(SqlTables).GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public).Length;
            Assert.Equal(li_creates - 2, SqliteHelper.ExecuteScalarNum("select count(*) from sqlite_master where type='table'"));
            Assert.True(BaseSql.of_ExistTable("mygroup") && BaseSql.of_ExistTable("myuser"));
            string ls_schema = SqliteHelper.ExecuteScalar("select group_concat(sql, ';') from sqlite_master");
            SqliteHelper.ExecuteNonQuery("insert into store(sto_code,sto_name) values('01','成品仓')");

            SqlCreateAllTable.CreateAll();
            Assert.Equal(ls_schema, SqliteHelper.ExecuteScalar("select group_concat(sql, ';') from sqlite_master"));
            Assert.Equal("成品仓", SqliteHelper.ExecuteScalar("select sto_name from store"));
        }

        /// <summary>
        /// The outbound line allows 20. The first q1 label (12) is taken, q1 again is a repeat, and
        /// q2 would make 24, above 20; one pda_outmany row remains with barcode id-seq (q1-1) and
        /// the header total is 12.
        /// </summary>
        [Fact]
        public void OutMany_Scan_GoodRepeatedAndAboveOrder()
        {
            SqlCreateAllTable.CreateAll();
            SqliteHelper.ExecuteNonQuery("insert into goodsno(goo_code,goo_no,goo_name) values('1001','P-1001','演示产品')");
            string[] ls_msgs = of_ScanOutMany("1001", "演示产品", "q1", "q1", "q2");
            Assert.Equal(2, ls_msgs.Length);
            Assert.Contains("已扫描", ls_msgs[0]);
            Assert.Contains("超出", ls_msgs[1]);
            Assert.Equal("q1-1 12 B b1", SqliteHelper.ExecuteScalar("select group_concat(barcode || ' ' || num || ' ' || type || ' ' || batchseq) from pda_outmany"));
            Assert.Equal("12", SqliteHelper.ExecuteScalar("select totalnum from pda_outone where out_no='CK1'"));
        }

        /// <summary>
        /// Goods 2001 exists only on the server, so the scan must download it, and no dialog may
        /// appear.
        /// </summary>
        [Fact]
        public void OutMany_ScanUnknownCode_DownGoodsNoOne()
        {
            TransportServer.Instance.Server.Exec("insert or ignore into goodsno(goo_code,goo_no,goo_name,modifydate,visible) values('2001','P-2001','下载产品','2024-01-01 00:00:00','Y')");
            TransportServer.Login();
            SqlCreateAllTable.CreateAll();
            Assert.Empty(of_ScanOutMany("2001", "下载产品", "q1"));
            Assert.Equal("P-2001", SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code='2001'"));
        }

        /// <summary>
        /// Seeds line CK1 with 20 allowed, opens OutManyActivity for it, types and submits each
        /// label, waits until the last result shows the goods name and returns the messages of
        /// alert dialogs owned by that activity; finishing it in finally lets the next call start
        /// fresh.
        /// </summary>
        private string[] of_ScanOutMany(string as_code, string as_name, params string[] as_ids)
        {
            SqliteHelper.ExecuteNonQuery("insert into outmany(outmanyid,out_no,goods_code,num,seq) values('11','CK1',@code,20,1)", "@code=" + as_code);
            Host.App.StartActivity(new Android.Content.Intent(Host.App, typeof(OutManyActivity)).PutExtra("out_no", "CK1").PutExtra("totalnum", "20"));
            Assert.True(Host.WaitFor(() => Host.Current is OutManyActivity));
            Activity la = Host.Current;
            try
            {
                foreach (string ls_id in as_ids)
                {
                    Host.Type(Host.Find("tleditText1"), $"id={ls_id};code={as_code};num=12;seq=1;s=12;b=b1;v=2027-01-01;");
                    Host.Click(Host.Find("tlbtn1"));
                }
                Assert.True(Host.WaitFor(() => Host.Run(() => ((TextView)Host.Find("outonemain_checkgoodname")).Text) == "上一个结果:" + as_name));
                return Host.Run(() => Host.Dialogs.OfType<AlertDialog>().Where(d => d.Context == la).Select(d => d.Message).ToArray());
            }
            finally
            {
                Host.Run(() => la.Finish());
            }
        }

        /// <summary>
        /// A missing key returns the given default, and deleting comnamelist must leave the default
        /// group untouched.
        /// </summary>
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

        /// <summary>
        /// Both insert-or-update calls report one row and leave a single row holding the later
        /// date; a plain insert of the same key returns -1 with SQLite's UNIQUE error in SqlErr.
        /// </summary>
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

        /// <summary>
        /// Three S rows with page size 2: after the first read, page 2 holds only S3 and no error
        /// is set.
        /// </summary>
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

        /// <summary>
        /// Runs one statement on its own connection to the scratch database and returns the first
        /// cell.
        /// </summary>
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
