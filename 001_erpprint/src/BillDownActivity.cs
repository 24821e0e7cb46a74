/*
 * Downloads master data from the server into local SQLite tables: products (goodsno, paged 1000
 * rows at a time), categories (goodfunc), stores and shops. Each download runs on a worker thread,
 * clears a local table once its first server response arrives, inserts the rows through
 * SqliteDbca, and records a timestamp in MysysSet under the "download" section. Progress goes
 * through the title bar messages, and the record count and timestamps are shown on screen. A
 * screen-dim wake lock is held from creation until the activity pauses.
 */
using System.Data;
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.App;
using baseclass;
using System.Threading;


namespace erp.print
{
    [Activity(Label = "下载基础数据")]
    public class BillDownActivity : BaseActivity
    {
        TitleBar menu;
        TextView txt_goodsno;
        TextView txt_other;
        /// <summary>
        /// Screen-dim wake lock held from OnCreate until OnPause, so the device stays awake during
        /// a long download while this screen is in front.
        /// </summary>
        private PowerManager.WakeLock m_wklk;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.DataDownload);
            // Menu1 recreates the local tables. Menu2 and the back arrow both go to MainActivity
            // and finish this activity.
            menu = new TitleBar(this, "下载基础数据", new String[] { "创建相关表", "返回首页" });
            menu.Menu1_Click += delegate (object o, EventArgs e)
            {
                CreateAllTables();
            };
            menu.Menu2_Click += delegate (object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            menu.Back_Click += delegate (object o, EventArgs e)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };

            Button Btn_goodsno = FindViewById<Button>(Resource.Id.Btn_goodsno);
            Button Btn_other = FindViewById<Button>(Resource.Id.Btn_other);
            txt_goodsno = FindViewById<TextView>(Resource.Id.txt_goodsno);
            txt_other = FindViewById<TextView>(Resource.Id.txt_other);

            Btn_goodsno.Click += Btn_goodsno_Click;
            Btn_other.Click += Btn_other_Click;
            PowerManager power = (PowerManager)GetSystemService(Context.PowerService);
            m_wklk = power.NewWakeLock(WakeLockFlags.ScreenDim, Class.CanonicalName);
            m_wklk.Acquire();
            // goodfunc serves as the marker: if it is absent, every local table is created.
            // Creation runs on its own thread, which is why the goodsno count below first checks
            // that the table exists.
            if(!SqliteHelper.of_ExistTable("goodfunc"))
            {
                CreateAllTables();
            }

            // An empty stamp is shown as the no-record placeholder.
            string last_goodsno = MysysSet.of_GetMySysSet("download", "goodsno");
            int row_goodsno = 0;
            if (SqliteHelper.of_ExistTable("goodsno"))
            {
                // The query also returns max(modifydate), but only the number that
                // ExecuteScalarNum returns is shown, as the record count.
                row_goodsno = SqliteHelper.ExecuteScalarNum("select count(*) as count ,max(modifydate) as lastdate from goodsno");
            }
            if (string.IsNullOrEmpty(last_goodsno))
            {
                last_goodsno = "[无记录]";
            }
            txt_goodsno.Text = string.Format("有{0}条记录,最后更新:{1}", row_goodsno, last_goodsno);

            string last_store = MysysSet.of_GetMySysSet("download", "store");
            if (string.IsNullOrEmpty(last_store))
            {
                last_store = "[无记录]";
            }
            txt_other.Text = string.Format("最后更新:{0}", last_store);

        }
        protected override void OnPause()
        {
            // Releases only a lock that is still held, because releasing an unheld wake lock
            // throws.
            if (m_wklk != null && m_wklk.IsHeld)
            {
                m_wklk.Release();
            }
            base.OnPause();
        }
        private void CreateAllTables()
        {
            // Runs table creation off the UI thread. The progress message stays up for one second
            // after CreateAll returns, then the done message shows for half a second before being
            // hidden.
            Thread t = new Thread(new ThreadStart(() =>
            {

                menu.ShowMessage("正在创建相关表,请稍后");

                SqlCreateAllTable.CreateAll();
                Thread.Sleep(1000);
                menu.ShowMessage("创建完成");
                Thread.Sleep(500);
                menu.HideMessage();
            }));
            t.Start();
        }
        void Btn_goodsno_Click(object sender, EventArgs e)
        {
            // The warning tells the user to keep the app in the foreground because the download
            // can take a long time. The negative button, labelled OK, starts DownGoodsno; the
            // positive button, labelled Cancel, only closes the dialog.
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("提示：");
            builder.SetMessage("获取数据过程不能退出程序！\n请保持在前台运行。\n下载可能需要较长时间。");
            builder.SetNegativeButton("确定", delegate (object a, DialogClickEventArgs b)
            {
                DownGoodsno();
            });
            builder.SetPositiveButton("取消", delegate (object a, DialogClickEventArgs b)
            {
                return;
            });
            UIBuilderShow(this, builder);

        }
        void Btn_other_Click(object sender, EventArgs e)
        {
            // Same prompt as the goods button, but OK starts DownOther, which refreshes only
            // categories, stores and shops.
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle("提示：");
            builder.SetMessage("获取数据过程不能退出程序！\n请保持在前台运行。\n下载可能需要较长时间。");
            builder.SetNegativeButton("确定", delegate (object a, DialogClickEventArgs b)
            {
                DownOther();
            });
            builder.SetPositiveButton("取消", delegate (object a, DialogClickEventArgs b)
            {
                return;
            });
            UIBuilderShow(this, builder);

        }

        private void DownGoodsno()
        {
            // Server-side query in SQL Server syntax (isnull). It fetches goods whose visible
            // value is null or 'Y'.
            string ls_sql_goodsno = @"select goo_code,goo_no,goo_name,goo_unit,specnum,spec,content,goodfunc,barcode,savestockcode,modifydate
                        from goodsno where isnull(visible,'Y')='Y'";

            // The whole download runs on a worker thread and does nothing if IsLogin reports no
            // login. The order is goods, categories, stores, shops. The first failure shows ErrStr
            // and stops, so tables already replaced keep their new rows and the remaining tables
            // keep their old ones.
            Thread t = new Thread(new ThreadStart(() =>
            {
                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage(string.Format("正在下载{0}第{1}页,请稍后...", "产品资料表", 1));
                n_findby_From xyfb = new n_findby_From();
                xyfb.SetSQL(ls_sql_goodsno);
                xyfb.PageSize = 1000;
                DataTable tb_goodsno = new DataTable();
                int totalpage = 0;
                // Page 0 is fetched first with PageSize 1000, and totalpage is filled through ref.
                // The local goodsno table is cleared only after this page arrives, so a failed
                // first request leaves the old data in place.
                tb_goodsno = xyfb.ExecuteDataTable(ref totalpage, 0);
                if (tb_goodsno == null)
                {
                    menu.HideMessage();
                    ShowAlter(this, "产品资料表下载失败:" + xyfb.ErrStr, "提示：");
                    return;
                }
                SqliteHelper.ExecuteNonQuery("delete from goodsno");
                Thread.Sleep(500);
                saveTable(tb_goodsno, 1, totalpage);
                // Further pages are requested with i * PageSize, e.g. 1000 for i = 1 and 2000 for
                // i = 2, and each page is saved as it arrives. A failure part way through leaves
                // goodsno holding only the pages saved so far.
                if (totalpage > 1)
                {
                    for (int i = 1; i <= totalpage + 1; i++)
                    {
                        menu.ShowMessage(string.Format("正在下载{0}第{1}页\n共{2}页,请稍后...", "产品资料表", i, totalpage));
                        tb_goodsno = xyfb.GetNextdata(i * xyfb.PageSize);
                        if (tb_goodsno == null)
                        {
                            menu.HideMessage();
                            ShowAlter(this, "产品资料表下载失败:" + xyfb.ErrStr, "提示：");
                            return;
                        }
                        saveTable(tb_goodsno, i, totalpage);
                    }
                }
                // The goods stamp is written only after every page has been saved.
                MysysSet.of_SetMySysSet("download", "goodsno", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                menu.ShowMessage(string.Format("正在下载{0}第{1}页,请稍后...", "分类表", 1));
                n_findby_From xyfb2 = new n_findby_From();
                xyfb2.SetSQL(@"select no,funname from goodfunc");
                xyfb2.PageSize = 2000;
                DataTable tb_goodfunc = new DataTable();
                // totalpage is reused here but not read afterward. Each of the three smaller
                // tables makes a single request with PageSize 2000 and asks for no further pages.
                tb_goodfunc = xyfb2.ExecuteDataTable(ref totalpage, 0);
                if (tb_goodfunc == null)
                {
                    menu.HideMessage();
                    ShowAlter(this, "分类表下载失败," + xyfb2.ErrStr, "提示：");
                    return;
                }
                SqliteHelper.ExecuteNonQuery("delete from goodfunc");
                Thread.Sleep(500);
                // One SqliteDbca collects every insert for the table, and CommitAndClose is called
                // once after the loop. A new instance is created for each table.
                SqliteDbca ld_dbca = new SqliteDbca();
                foreach (DataRow row in tb_goodfunc.Rows)
                {
                    Sqlite_create_sql lssql = new Sqlite_create_sql(ld_dbca, "goodfunc");
                    lssql.of_AddCol("no", row["no"]);
                    lssql.of_AddCol("funname", row["funname"]);
                    lssql.of_execute();
                }
                ld_dbca.CommitAndClose();
                MysysSet.of_SetMySysSet("download", "goodfunc", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                menu.ShowMessage(string.Format("正在下载{0}第{1}页,请稍后...", "仓库表", 1));
                n_findby_From xyfb3 = new n_findby_From();
                // Stores are limited to a visible value of null or 'Y' and codes of at most three
                // characters. len is SQL Server syntax and is evaluated on the server.
                xyfb3.SetSQL(@"select sto_code,sto_name,disporder,needbatch,needlocation,storetype from store where isnull(visible,'Y')='Y' and len(sto_code)<=3");
                xyfb3.PageSize = 2000;
                DataTable tb_store = new DataTable();
                tb_store = xyfb3.ExecuteDataTable(ref totalpage, 0);
                if (tb_store == null)
                {
                    menu.HideMessage();
                    ShowAlter(this, "仓库表下载失败," + xyfb3.ErrStr, "提示：");
                    return;
                }
                SqliteHelper.ExecuteNonQuery("delete from store");
                Thread.Sleep(500);
                ld_dbca = new SqliteDbca();
                foreach (DataRow row in tb_store.Rows)
                {
                    Sqlite_create_sql lssql = new Sqlite_create_sql(ld_dbca, "store");
                    lssql.of_AddCol("sto_code", row["sto_code"]);
                    lssql.of_AddCol("sto_name", row["sto_name"]);
                    lssql.of_AddCol("disporder", row["disporder"]);
                    lssql.of_AddCol("needbatch", row["needbatch"]);
                    lssql.of_AddCol("needlocation", row["needlocation"]);
                    lssql.of_AddCol("storetype", row["storetype"]);
                    lssql.of_execute();
                }
                ld_dbca.CommitAndClose();
                MysysSet.of_SetMySysSet("download", "store", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                menu.ShowMessage(string.Format("正在下载{0}第{1}页,请稍后...", "车间表", 1));
                n_findby_From xyfb4 = new n_findby_From();
                // Shops are limited to a visible value of 'Y' or null.
                xyfb4.SetSQL(@"select sho_code,sho_name,subcom,type,packshoptype from shop where visible='Y' or visible is null");
                xyfb4.PageSize = 2000;
                DataTable tb_shop = new DataTable();
                tb_shop = xyfb4.ExecuteDataTable(ref totalpage, 0);
                if (tb_shop == null)
                {
                    menu.HideMessage();
                    ShowAlter(this, "车间表下载失败," + xyfb4.ErrStr, "提示：");
                    return;
                }
                SqliteHelper.ExecuteNonQuery("delete from shop");
                Thread.Sleep(500);
                ld_dbca = new SqliteDbca();
                foreach (DataRow row in tb_shop.Rows)
                {
                    Sqlite_create_sql lssql = new Sqlite_create_sql(ld_dbca, "shop");
                    lssql.of_AddCol("sho_code", row["sho_code"]);
                    lssql.of_AddCol("sho_name", row["sho_name"]);
                    lssql.of_AddCol("subcom", row["subcom"]);
                    lssql.of_AddCol("type", row["type"]);
                    lssql.of_AddCol("packshoptype", row["packshoptype"]);
                    lssql.of_execute();
                }
                ld_dbca.CommitAndClose();
                MysysSet.of_SetMySysSet("download", "shop", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                // After all four tables are done, the count and stamps are read again so the
                // screen shows the new state. The TextViews are set through RunOnUiThread because
                // Android views may only be changed on the UI thread.
                menu.HideMessage();
                string last_goodsno = MysysSet.of_GetMySysSet("download", "goodsno");
                int row_goodsno = SqliteHelper.ExecuteScalarNum("select count(*) as count ,max(modifydate) as lastdate from goodsno");
                if (string.IsNullOrEmpty(last_goodsno))
                {
                    last_goodsno = "[无记录]";
                }
                string last_store = MysysSet.of_GetMySysSet("download", "store");
                if (string.IsNullOrEmpty(last_store))
                {
                    last_store = "[无记录]";
                }
                RunOnUiThread(() => { txt_goodsno.Text = string.Format("共{0}条记录,最后更新:{1}", row_goodsno, last_goodsno); });
                RunOnUiThread(() => { txt_other.Text = string.Format("最后更新:{0}", last_store); });
                // SetCancelable(false) keeps Back and outside touches from dismissing the
                // completion dialog. The home button starts MainActivity through the application
                // context without finishing this screen, and the other button just closes the
                // dialog.
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示:");
                builder.SetMessage("产品资料表下载完成");
                builder.SetNegativeButton("返回首页", delegate (object a, DialogClickEventArgs b)
                {
                    Intent intent = new Intent();
                    //声明我将要跳转的界面.class就是界面
                    intent.SetClass(ApplicationContext, typeof(MainActivity));
                    //启动界面
                    StartActivity(intent);
                    return;
                });
                builder.SetPositiveButton("取消", delegate (object a, DialogClickEventArgs b)
                {
                    return;
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            }));
            t.Start();

        }
        /// <summary>
        /// Appends one page of goods rows to the local goodsno table, one insert per row with the
        /// same eleven columns the server query selects, committed together by CommitAndClose. page
        /// and totalpage appear only in the progress text. The table is not cleared here, which is
        /// why DownGoodsno deletes it before the first page.
        /// </summary>
        void saveTable(DataTable adt_goodsno, int page, int totalpage)
        {
            menu.ShowMessage(string.Format("正在保存{0}第{1}页\n共{2}页,请稍后...", "产品资料表", page, totalpage));
            SqliteDbca ld_dbca = new SqliteDbca();
            foreach (DataRow row in adt_goodsno.Rows)
            {
                Sqlite_create_sql lssql = new Sqlite_create_sql(ld_dbca, "goodsno");
                lssql.of_AddCol("goo_code", row["goo_code"]);
                lssql.of_AddCol("goo_no", row["goo_no"]);
                lssql.of_AddCol("goo_name", row["goo_name"]);
                lssql.of_AddCol("goo_unit", row["goo_unit"]);
                lssql.of_AddCol("specnum", row["specnum"]);
                lssql.of_AddCol("spec", row["spec"]);
                lssql.of_AddCol("content", row["content"]);
                lssql.of_AddCol("goodfunc", row["goodfunc"]);
                lssql.of_AddCol("barcode", row["barcode"]);
                lssql.of_AddCol("savestockcode", row["savestockcode"]);
                lssql.of_AddCol("modifydate", row["modifydate"]);
                lssql.of_execute();
            }
            ld_dbca.CommitAndClose();

        }

        /// <summary>
        /// Repeats the category, store and shop steps of DownGoodsno with the same queries,
        /// clearing and refilling each table in that order and stopping at the first failure.
        /// goodsno and its stamp are not touched, so only the store stamp is refreshed on screen.
        /// </summary>
        private void DownOther()
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                if (!IsLogin(menu))
                {
                    return;
                }
                int totalpage = 0;
                menu.ShowMessage(string.Format("正在下载{0}第{1}页,请稍后...", "分类表", 1));
                n_findby_From xyfb2 = new n_findby_From();
                xyfb2.SetSQL(@"select no,funname from goodfunc");
                xyfb2.PageSize = 2000;
                DataTable tb_goodfunc = new DataTable();
                tb_goodfunc = xyfb2.ExecuteDataTable(ref totalpage, 0);
                if (tb_goodfunc == null)
                {
                    menu.HideMessage();
                    ShowAlter(this, "分类表下载失败," + xyfb2.ErrStr, "提示：");
                    return;
                }
                SqliteHelper.ExecuteNonQuery("delete from goodfunc");
                Thread.Sleep(500);
                SqliteDbca ld_dbca = new SqliteDbca();
                foreach (DataRow row in tb_goodfunc.Rows)
                {
                    Sqlite_create_sql lssql = new Sqlite_create_sql(ld_dbca, "goodfunc");
                    lssql.of_AddCol("no", row["no"]);
                    lssql.of_AddCol("funname", row["funname"]);
                    lssql.of_execute();
                }
                ld_dbca.CommitAndClose();
                MysysSet.of_SetMySysSet("download", "goodfunc", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                menu.ShowMessage(string.Format("正在下载{0}第{1}页,请稍后...", "仓库表", 1));
                n_findby_From xyfb3 = new n_findby_From();
                xyfb3.SetSQL(@"select sto_code,sto_name,disporder,needbatch,needlocation,storetype from store where isnull(visible,'Y')='Y' and len(sto_code)<=3");
                xyfb3.PageSize = 2000;
                DataTable tb_store = new DataTable();
                tb_store = xyfb3.ExecuteDataTable(ref totalpage, 0);
                if (tb_store == null)
                {
                    menu.HideMessage();
                    ShowAlter(this, "仓库表下载失败," + xyfb3.ErrStr, "提示：");
                    return;
                }
                SqliteHelper.ExecuteNonQuery("delete from store");
                Thread.Sleep(500);
                ld_dbca = new SqliteDbca();
                foreach (DataRow row in tb_store.Rows)
                {
                    Sqlite_create_sql lssql = new Sqlite_create_sql(ld_dbca, "store");
                    lssql.of_AddCol("sto_code", row["sto_code"]);
                    lssql.of_AddCol("sto_name", row["sto_name"]);
                    lssql.of_AddCol("disporder", row["disporder"]);
                    lssql.of_AddCol("needbatch", row["needbatch"]);
                    lssql.of_AddCol("needlocation", row["needlocation"]);
                    lssql.of_AddCol("storetype", row["storetype"]);
                    lssql.of_execute();
                }
                ld_dbca.CommitAndClose();
                MysysSet.of_SetMySysSet("download", "store", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                menu.ShowMessage(string.Format("正在下载{0}第{1}页,请稍后...", "车间表", 1));
                n_findby_From xyfb4 = new n_findby_From();
                xyfb4.SetSQL(@"select sho_code,sho_name,subcom,type,packshoptype from shop where visible='Y' or visible is null");
                xyfb4.PageSize = 2000;
                DataTable tb_shop = new DataTable();
                tb_shop = xyfb4.ExecuteDataTable(ref totalpage, 0);
                if (tb_shop == null)
                {
                    menu.HideMessage();
                    ShowAlter(this, "车间表下载失败," + xyfb4.ErrStr, "提示：");
                    return;
                }
                SqliteHelper.ExecuteNonQuery("delete from shop");
                Thread.Sleep(500);
                ld_dbca = new SqliteDbca();
                foreach (DataRow row in tb_shop.Rows)
                {
                    Sqlite_create_sql lssql = new Sqlite_create_sql(ld_dbca, "shop");
                    lssql.of_AddCol("sho_code", row["sho_code"]);
                    lssql.of_AddCol("sho_name", row["sho_name"]);
                    lssql.of_AddCol("subcom", row["subcom"]);
                    lssql.of_AddCol("type", row["type"]);
                    lssql.of_AddCol("packshoptype", row["packshoptype"]);
                    lssql.of_execute();
                }
                ld_dbca.CommitAndClose();
                MysysSet.of_SetMySysSet("download", "shop", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                menu.HideMessage();
                string last_store = MysysSet.of_GetMySysSet("download", "store");
                if (string.IsNullOrEmpty(last_store))
                {
                    last_store = "[无记录]";
                }
                RunOnUiThread(() => { txt_other.Text = string.Format("最后更新:{0}", last_store); });
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("提示:");
                builder.SetMessage("产品资料表下载完成");
                builder.SetNegativeButton("返回首页", delegate (object a, DialogClickEventArgs b)
                {
                    Intent intent = new Intent();
                    //声明我将要跳转的界面.class就是界面
                    intent.SetClass(ApplicationContext, typeof(MainActivity));
                    //启动界面
                    StartActivity(intent);
                    return;
                });
                builder.SetPositiveButton("取消", delegate (object a, DialogClickEventArgs b)
                {
                    return;
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            }));
            t.Start();
        }


        /// <summary>
        /// Back starts MainActivity and finishes this screen, and the key is still passed to the
        /// base handler. Under normal dispatch, Back does not reach this method, because
        /// DispatchKeyEvent below consumes it.
        /// </summary>
        public override bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent e)
        {
            if (keyCode == Android.Views.Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// Consumes both the down and the up Back event by returning true. Only the down event
        /// navigates home, so a single press starts MainActivity once.
        /// </summary>
        public override bool DispatchKeyEvent(Android.Views.KeyEvent e)
        {
            if (e.KeyCode == Android.Views.Keycode.Back)
            {
                if (e.Action == KeyEventActions.Down)
                {
                    this.StartActivity(new Intent(this, typeof(MainActivity)));
                    this.Finish();
                }
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
