/*
 * Lists the material-requisition orders stored locally, refreshes that local copy from the server,
 * and opens an order found by a typed or scanned number. OnCreate wires up the title bar, search
 * box, clear icon and barcode scanner, loads up to 100 orders from SQLite into adt_main, and shows
 * them through Search; when there are no local orders it opens the download dialog at once.
 * DownTable runs on a worker thread. It fetches requisition headers within the chosen number of
 * months, replaces the local getmatermain and getmaterdetail tables, then adds supplier supplement
 * orders into the same two tables before reloading adt_main. Search filters adt_main by order
 * number and either fills the list or, on a single match, moves to GetMaterDetailActivity.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using baseclass;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using erp.print;
using System.Threading;
using static ZXing.Mobile.MobileBarcodeScanner;
using ZXing.Mobile;
using ZXing;
using Android.Graphics;
namespace erp.print
{
    [Activity(Label = "领料单")]
    public class GetMaterMainActivity : BaseActivity
    {
        private ListView list_main;
        /// <summary>
        /// Local order list as read from SQLite. Search never changes it; it only filters copies of
        /// its rows.
        /// </summary>
        private DataTable adt_main;
        /// <summary>
        /// Search box for the order number; Search clears it once it has read the value.
        /// </summary>
        private EditText txt_sarch;
        /// <summary>
        /// Clear icon, shown after a successful filtered search and hidden when the box is empty or
        /// the input is rejected.
        /// </summary>
        private ImageView iv_pwdClear;
        /// <summary>
        /// When checked, Search keeps only matches whose isend is 'Y'.
        /// </summary>
        private CheckBox cb_out;
        private TitleBar menu;  //标题
        private ImageView btn_scan;//扫描

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            /**
            *无title
            */
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.getmatermain);

            // Present only when the activity is recreated; it carries the value stored by
            // OnSaveInstanceState.
            if (savedInstanceState != null)
            {
                String name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);

            }

            //标题
            menu = new TitleBar(this, "领料单查询", new string[] { "下载领料单", "返回首页" });
            // The first menu item asks how many months back to download. The chosen label ("1月",
            // "2月" or "3月") goes to DownTable, which strips 月 to get the month count.
            menu.Menu1_Click += delegate
            {
                AlertDialog build = null;
                AlertDialog.Builder builder = null;
                build = null;
                builder = new AlertDialog.Builder(this);
                string[] players = new string[] { "1月", "2月", "3月" };//等资源文件
                build = builder.SetIcon(Resource.Mipmap.Icon).SetTitle("选择你下载几月内的领料单")
                               .SetItems(players, (_o, _e) =>
                               {
                                   DownTable(players[_e.Which]);
                               })
                               .Create();
                build.Show();
            };
            menu.Menu2_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            // The title bar's back button does the same as the second menu item: it opens
            // MainActivity and finishes this activity.
            menu.Back_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            //控件
            txt_sarch = FindViewById<EditText>(Resource.Id.txt_msg);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.imgbtncleartxt);
            cb_out = FindViewById<CheckBox>(Resource.Id.checkBoxoutall);
            list_main = FindViewById<ListView>(Resource.Id.lv_main);
            Button btn_sarch = FindViewById<Button>(Resource.Id.btn_search); //查询
            btn_sarch.Click += Btn_sarch_Click;
            iv_pwdClear.Click += (object o, EventArgs e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            // Enter is marked handled for both its down and up events, but only the down event
            // runs Search, so one press searches once.
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e)=>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down)
                {
                    Search();
                }
            };
            //扫描按钮
            btn_scan = FindViewById<ImageView>(Resource.Id.iv_scan);
            // The scanner is initialized with the Application here so that Scan can be called from
            // the button below.
            MobileBarcodeScanner.Initialize(Application);
            btn_scan.Click += async (object o, EventArgs e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new MobileBarcodeScanner();
                // The call is awaited, so the status message stays up until the scan screen
                // returns. A null result means the scan was cancelled; a non-empty text becomes
                // the search value and goes through the same filter as a typed number.
                var result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描");
                }
                else
                {
                    if (!string.IsNullOrEmpty(result.Text))
                    {
                        Search(result.Text);
                    }
                }
            };
            //加载数据
            string ls_sql = "";
            adt_main = new DataTable();
            //列表中只显示100笔
            ls_sql = @"select gm_no,gm_date,selfno,type,sto_name,cus_code,
	                                    cus_name,human,memo,totalnum,
                                      (select ifnull(sum(num),0) from pdagetmaterdetail where pdagetmaterdetail.gm_no=getmatermain.gm_no) as pdanum,(select isend from pdagetmatermain where pdagetmatermain.gm_no=getmatermain.gm_no) as isend
                                      from getmatermain,store
                                      where getmatermain.store=store.sto_code
                                      limit 100";
            // pdanum sums the quantities already recorded in pdagetmaterdetail for each order (0
            // when there are none), and isend comes from pdagetmatermain. The inner join with
            // store supplies sto_name, so an order whose store code has no store row is not
            // listed. At most 100 rows are read.
            adt_main = SqliteHelper.ExecuteDataTable(ls_sql);
            // Runs even when the table is empty; with an empty search box, Search shows adt_main
            // as it is.
            Search();
            // With no local orders, the user has to pick a download range before the list can show
            // anything.
            if (adt_main == null || adt_main.Rows.Count == 0)
            {
                AlertDialog build = null;
                AlertDialog.Builder builder = null;
                build = null;
                builder = new AlertDialog.Builder(this);
                string[] players = new string[] { "1月", "2月", "3月" };//等资源文件
                build = builder.SetIcon(Resource.Mipmap.Icon)
                               .SetTitle("必须先下载领料单.\r\n选择你下载几月内的领料单")
                               .SetItems(players, (_o, _e) =>
                               {
                                   DownTable(players[_e.Which]);
                               })
                               .Create();
                build.Show();
            }
        }

        //下载领料单
        private void DownTable(string ls_day)
        {
            // Turns a label such as "3月" into 3. If parsing fails, TryParse leaves 0, and the date
            // window then starts at the current moment.
            ls_day = ls_day.Replace("月", "");
            int li_day = 1;
            int.TryParse(ls_day, out li_day);
            //领料单主表SQL
            string ls_sql_main = @"select
	                        getmatermain.gm_no,        --领料单号
	                        getmatermain.gm_date,      --领料日期
	                        getmatermain.selfno,       --自编号
	                        getmatermain.type,         --领料类型
	                        getmatermain.store,        --领料仓库
	                        vw_customer.cus_code,      --领料单位编号
	                        vw_customer.cus_name,      --领料单位名称
	                        getmatermain.human,        --制单人
	                        getmatermain.memo,         --备注
	                        sum(gd.quanty) as totalnum --总数量
                          from getmatermain join getmaterdetail as gd on getmatermain.gm_no=gd.gm_no
	                        join goodsno on goodsno.goo_code = gd.goo_code 
	                        left join vw_customer on vw_customer.cus_code=getmatermain.cus_code 
                         where 1=1 
                          and (haveout is null or haveout='' or haveout='n') 
                          and (goodsno.isserver<>'Y' or goodsno.isserver is null)
                             and (isnull(getmatermain.isextra,'n')='n') 
                         group by getmatermain.gm_no,
	                        getmatermain.gm_date,
	                        getmatermain.selfno,
	                        getmatermain.type,
	                        getmatermain.store,
	                        vw_customer.cus_code,
	                        vw_customer.cus_name,
	                        getmatermain.human,
	                        getmatermain.memo";
            //领料单明细表SQL
            string ls_sql_detail = @"SELECT gd.gm_no,          --领料单号
	                                gd.goo_code,               --品种编码
	                                gd.quanty,                 --数量
	                                gd.otherno,                --主计划号
	                                gd.gm_detailid,            --主键
	                                gd.seq,                    --排序
	                                gd.BatchSeq,               --批次
	                                gd.ValidDate,              --有效期
	                                gd.Location,               --库位
	                                stocknum=(select sum(stocknum) 
		                                from vw_batchstocknum as batchnumstocknum,
			                                getmatermain
		                                where batchnumstocknum.stockcode=getmatermain.store
                                            and batchnumstocknum.batchseq=gd.BatchSeq 
			                                and batchnumstocknum.ValidDate=gd.ValidDate 
			                                and batchnumstocknum.Location=gd.Location
			                                and getmatermain.gm_no = gd.gm_no ) --库存
                                FROM getmaterdetail gd 
                                WHERE gd.gm_no in(#detail)";
            //补料单主表SQL
            string ls_sql_supp = @"select
                         repairmain.repairno as gm_no,      --补料单号   
                         repairmain.repairdate as gm_date,  --补料日期
		                 repairmain.selfno,                 --自编号
                         repairmain.type,                   --补料类型
                         repairmain.stockcode as store,     --补料仓库
		                 repairmain.shop as cus_code,       --补料单位编号
		                 vw_customer.cus_name as cus_name,  --补料单位名称
                         repairmain.repairhuman as human,   --制单人  
                         repairmain.memo,                   --备注
                         sum(repairdetail.num) as totalnum  --总数量
                       from repairmain join repairdetail on repairmain.repairno=repairdetail.repairno
                       left join vw_customer on vw_customer.cus_code=repairmain.shop 
                       where (haveout is null or haveout='' or haveout='n') 
                        group by 
	                        repairmain.repairno,
	                        repairmain.selfno,
                            repairmain.repairdate,
                            repairmain.type,
                            repairmain.shop,
	                        vw_customer.cus_name,
                            repairmain.stockcode,
                            repairmain.repairhuman,
                            repairmain.memo";
            //补料单明细表SQL
            string ls_sql_detail_supp = @"SELECT    
                         repairdetail.repairno as gm_no,        --补料单号
                         repairdetail.goo_code,        --品种编码
                         repairdetail.num as quanty,             --数量
		                 repairdetail.otherno,         --主计划号
		                 repairdetail.gm_detailid,     --主键
		                 0 as seq,                     --排序
                         repairdetail.batchseq,               --批次
	                     repairdetail.validdate,              --有效期
	                     repairdetail.location,               --库位
		                 stocknum=(select sum(stocknum) 
		                    from vw_batchstocknum as batchnumstocknum,
			                    repairmain
		                    where batchnumstocknum.stockcode=repairmain.stockcode
                                and batchnumstocknum.batchseq=repairdetail.BatchSeq 
			                    and batchnumstocknum.ValidDate=repairdetail.ValidDate 
			                    and batchnumstocknum.Location=repairdetail.Location
			                    and repairmain.repairno = repairdetail.repairno ) --库存
                    FROM repairdetail  
                    WHERE repairdetail.repairno in(#detail)";
            //本地领料单列表SQL
            string ls_sql_list = @"select gm_no,gm_date,selfno,type,sto_name,cus_code,
	                                    cus_name,human,memo,totalnum,
                                      (select ifnull(sum(num),0) from pdagetmaterdetail where pdagetmaterdetail.gm_no=getmatermain.gm_no) as pdanum,(select isend from pdagetmatermain where pdagetmatermain.gm_no=getmatermain.gm_no) as isend
                                      from getmatermain,store
                                      where getmatermain.store=store.sto_code
                                      limit 100";
            //线程

new System.Threading.Thread(new ThreadStart(() => {
    //加载权限
    if (!IsLogin(menu))  //判断权限
    {
        // When IsLogin returns false, the thread ends before anything is downloaded or deleted.
        return;
    }
    //领料主表
    n_findby_From findby = new n_findby_From();
    // The server query selects requisition headers not yet issued (haveout null, empty or 'n'),
    // not marked as extra, and excluding service items. totalnum is summed over each order's
    // detail lines. The date bounds are passed separately through of_SetCol.
    findby.SetSQL(ls_sql_main);
    findby.PageSize = 200;
    //加载下载日期范围
    findby.of_SetCol("date_b", "gm_date", ">=", DateTime.Now.AddMonths(-li_day).ToString("yyyy-MM-dd HH:mm:ss"));
    // The window starts li_day months before the current moment and ends at the last second of
    // today. For "2月" it covers the past two months up to today 23:59:59, with both bounds
    // formatted as yyyy-MM-dd HH:mm:ss.
    findby.of_SetCol("date_e", "gm_date", "<", DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
    menu.ShowMessage(string.Format("正在下载{0},请稍后...", "领料主表"));
    DataTable rev = new DataTable();
    rev = findby.ExecuteDataTable(-1);
    // A null result stops here, before anything local is deleted. An empty table does not stop the
    // run, so both local tables are still cleared below.
    if (rev == null)
    {
        MP3Sound(false);
        menu.HideMessage();
        BaseActivity.ShowAlter(this, "没有查询到领料单记录", "提示：");
        return;
    }
    //先删除本地信息
    string ls_sql = "delete from getmatermain";
    // Local requisition headers and details are wiped before the fresh download is saved. From
    // here on, any early return leaves the local tables empty or only partly filled.
    SqliteHelper.ExecuteNonQuery(ls_sql);
    ls_sql = "delete from getmaterdetail";
    SqliteHelper.ExecuteNonQuery(ls_sql);

    if (rev.Rows.Count != 0)
    {
    //领料明细表
    menu.ShowMessage(string.Format("正在下载{0},请稍后...", "领料明细表"));
    // Builds the order-number list for the IN clause from rev's gm_no column, comma-separated and
    // quoted with single quotes, and substitutes it for #detail. The detail query also sums stock
    // with the same store, batch, valid date and location as stocknum.
    string ls_in_nos = Tools.DataTableColumnsToString(rev, "gm_no", ",", "'");//开单查询的out_no串一个
    ls_sql_detail = ls_sql_detail.Replace("#detail", ls_in_nos);
    n_findby_From findby_detail = new n_findby_From();
    findby_detail.SetSQL(ls_sql_detail);
    findby_detail.PageSize = 20000;
    DataTable adt_detail = new DataTable();
    adt_detail = findby_detail.ExecuteDataTable(-1);
    // Unlike the supplement branch, an empty detail result counts as a failure here.
    if (adt_detail == null || adt_detail.Rows.Count == 0)
    {
        MP3Sound(false);
        menu.HideMessage();
        BaseActivity.ShowAlter(this, "领料单明细表下载失败", "提示：");
        return;
    }
    //领料主表存入数据库
    menu.ShowMessage(string.Format("正在保存{0}...", "领料主表"));
    // All header inserts share one SqliteDbca and are committed together by CommitAndClose; the
    // detail inserts use a second instance opened afterwards.
    SqliteDbca MyDB = new SqliteDbca();
    foreach (DataRow dr in rev.Rows)
    {
        Sqlite_create_sql MySC = new Sqlite_create_sql(MyDB, "getmatermain");
        MySC.of_AddCol("gm_no", dr["gm_no"]);               //领料单号
        MySC.of_AddCol("gm_date", dr["gm_date"]);           //领料日期
        MySC.of_AddCol("selfno", dr["selfno"]);             //自编号
        MySC.of_AddCol("type", dr["type"]);                 //领料类型
        MySC.of_AddCol("store", dr["store"]);               //领料仓库
        MySC.of_AddCol("cus_code", dr["cus_code"]);         //领料单位编号
        MySC.of_AddCol("cus_name", dr["cus_name"]);         //领料单位名称
        MySC.of_AddCol("human", dr["human"]);               //制单人
        MySC.of_AddCol("memo", dr["memo"]);                 //备注
        MySC.of_AddCol("totalnum", dr["totalnum"]);          //总数量
        // downtype tells the two kinds of order apart in the shared local tables: Y for
        // requisitions and U for supplier supplements.
        MySC.of_AddCol("downtype", "Y");                    //增加领料表的下载类型字段:Y表示领料,U表领供应商补料
        MySC.of_execute();
    }
    MyDB.CommitAndClose();


    //领料明细表存入数据库
    menu.ShowMessage(string.Format("正在保存{0}...", "领料明细表"));
    MyDB = new SqliteDbca();
    foreach (DataRow dr_detail in adt_detail.Rows)
    {
        Sqlite_create_sql MySC = new Sqlite_create_sql(MyDB, "getmaterdetail");
        MySC.of_AddCol("gm_no", dr_detail["gm_no"]);              //领料单号
        MySC.of_AddCol("gm_detailid", dr_detail["gm_detailid"]);  //主键 
        MySC.of_AddCol("goo_code", dr_detail["goo_code"]);        //品种编码
        MySC.of_AddCol("quanty", dr_detail["quanty"]);              //数量
        MySC.of_AddCol("otherno", dr_detail["otherno"]);          //主计划号
        MySC.of_AddCol("seq", dr_detail["seq"]);                    //排序
        MySC.of_AddCol("batchseq", dr_detail["batchseq"]);            //批次
        MySC.of_AddCol("validdate", dr_detail["validdate"]);          //有效期
        MySC.of_AddCol("location", dr_detail["location"]);            //库位
        MySC.of_AddCol("stocknum", dr_detail["stocknum"]);            //库存
        MySC.of_execute();
    }
    MyDB.CommitAndClose();
    }

    //供应商补料，补料主表
    n_findby_From findby_supp = new n_findby_From();
    // Supplement headers come from repairmain with columns renamed to the requisition names
    // (repairno as gm_no, repairdate as gm_date, stockcode as store, shop as cus_code). This lets
    // the rows be saved into the same local tables. The same month window is applied to
    // repairdate.
    findby_supp.SetSQL(ls_sql_supp);
    findby_supp.PageSize = 200;
    //加载下载日期范围
    findby_supp.of_SetCol("date_b", "repairdate", ">=", DateTime.Now.AddMonths(-li_day).ToString("yyyy-MM-dd HH:mm:ss"));
    findby_supp.of_SetCol("date_e", "repairdate", "<", DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
    menu.ShowMessage(string.Format("正在下载{0},请稍后...", "补料主表"));
    DataTable rev_supp = new DataTable();
    rev_supp = findby_supp.ExecuteDataTable(-1);
    // A null supplement result ends the thread here, after the requisitions have been saved, so
    // adt_main and the list are not reloaded.
    if (rev_supp == null)
    {
        MP3Sound(false);
        menu.HideMessage();
        BaseActivity.ShowAlter(this, "没有查询到补料单记录", "提示：");
        return;
    }
    if (rev_supp.Rows.Count != 0)
    {
        //供应商补料，补料单明细表下载
        menu.ShowMessage(string.Format("正在下载{0},请稍后...", "补料明细表"));
        string ls_in_nos_supp = Tools.DataTableColumnsToString(rev_supp, "gm_no", ",", "'");//开单查询的out_no串一个
        // Fills #detail with the quoted supplement numbers. In the detail query, repair lines have
        // seq fixed at 0 and num renamed to quanty, so they match the requisition detail columns.
        ls_sql_detail_supp = ls_sql_detail_supp.Replace("#detail", ls_in_nos_supp);
        n_findby_From findby_detail_supp = new n_findby_From();
        findby_detail_supp.SetSQL(ls_sql_detail_supp);
        findby_detail_supp.PageSize = 20000;
        DataTable adt_detail_supp = new DataTable();
        adt_detail_supp = findby_detail_supp.ExecuteDataTable(-1);
        // Only a null detail result stops the run; an empty one still lets the supplement headers
        // be saved.
        if (adt_detail_supp == null)
        {
            MP3Sound(false);
            menu.HideMessage();
            BaseActivity.ShowAlter(this, "补料单明细表下载失败", "提示：");
            return;
        }
        //补料单主表存入数据库
        menu.ShowMessage(string.Format("正在保存{0}...", "补料主表"));
        SqliteDbca MyDB = new SqliteDbca();
        foreach (DataRow dr in rev_supp.Rows)
        {
            Sqlite_create_sql MySC = new Sqlite_create_sql(MyDB, "getmatermain");
            MySC.of_AddCol("gm_no", dr["gm_no"]);               //补料单号
            MySC.of_AddCol("gm_date", dr["gm_date"]);           //补料日期
            MySC.of_AddCol("selfno", dr["selfno"]);                 //自编号
            MySC.of_AddCol("type", dr["type"]);                 //补料类型
            MySC.of_AddCol("store", dr["store"]);               //补料仓库
            MySC.of_AddCol("cus_code", dr["cus_code"]);         //补料单位编号
            MySC.of_AddCol("cus_name", dr["cus_name"]);         //补料单位名称
            MySC.of_AddCol("human", dr["human"]);               //制单人
            MySC.of_AddCol("memo", dr["memo"]);                 //备注
            MySC.of_AddCol("totalnum", dr["totalnum"]);          //总数量
            MySC.of_AddCol("downtype", "U");                    //增加领料表的下载类型字段:Y表示领料,U表领供应商补料
            MySC.of_execute();
        }
        MyDB.CommitAndClose();


        //补料单明细表存入数据库
        menu.ShowMessage(string.Format("正在保存{0}...", "补料明细表"));
        MyDB = new SqliteDbca();
        foreach (DataRow dr_datail in adt_detail_supp.Rows)
        {
            Sqlite_create_sql MySC = new Sqlite_create_sql(MyDB, "getmaterdetail");
            MySC.of_AddCol("gm_no", dr_datail["gm_no"]);                   //补料单号
            MySC.of_AddCol("gm_detailid", dr_datail["gm_detailid"]);       //主键 
            MySC.of_AddCol("goo_code", dr_datail["goo_code"]);             //品种编码
            MySC.of_AddCol("quanty", dr_datail["quanty"]);                    //数量
            MySC.of_AddCol("otherno", dr_datail["otherno"]);               //主计划号
            MySC.of_AddCol("seq", dr_datail["seq"]);                         //排序
            MySC.of_AddCol("batchseq", dr_datail["batchseq"]);               //批次
            MySC.of_AddCol("validdate", dr_datail["validdate"]);             //有效期
            MySC.of_AddCol("location", dr_datail["location"]);               //库位
            MySC.of_AddCol("stocknum", dr_datail["stocknum"]);               //库存
            MySC.of_execute();
        }
        MyDB.CommitAndClose();
    }


    //显示本地信息
    menu.ShowMessage(string.Format("正在加载{0}...", "领料单"));
    // Reloads adt_main with the same 100-row query OnCreate uses. Search is posted to the UI
    // thread because it reads and changes views.
    adt_main = SqliteHelper.ExecuteDataTable(ls_sql_list);
    RunOnUiThread(() => Search());
    menu.HideMessage();
            }
            )).Start();
        }


        #region 输入完成，过滤,跳转
        private void Txt_sarch_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            Search();
        }
        #endregion


        /// <summary>
        /// 查询按钮事件：查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_sarch_Click(object sender, EventArgs e)
        {
            // Hides the keyboard first; Search then reads whatever is currently in the box.
            Tools.HideKeyboard(this);
            Search();
        }

        #region 查询，进行数据过滤
        /// <summary>
        /// Filters adt_main by a typed or scanned order number, checks the input format, and
        /// decides whether to show a list or open a single order.
        /// </summary>
        public void Search(string scantext="")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                // A scanned value is written into the box so it follows the same path as typed
                // text.
                txt_sarch.Text = scantext;
            }
            // With an empty box, tmp stays adt_main, so the whole local list is shown.
            DataTable tmp = adt_main;
            if (txt_sarch.Text.Trim() != "")
            {
                string ls_out_no = txt_sarch.Text.Trim();                //获取文本框的内容
                // The box is cleared before validation, so rejected input is not left behind for
                // the next search.
                txt_sarch.Text = "";
                // Accepted numbers are 3 to 20 characters long and contain none of & = : ; + , or
                // a space. For example, "AB" and "GM 001" are both rejected with an alert and an
                // error sound.
                if (ls_out_no.IndexOf("&") != -1 ||
              ls_out_no.IndexOf("=") != -1 ||
              ls_out_no.IndexOf(":") != -1 ||
              ls_out_no.IndexOf(";") != -1 ||
              ls_out_no.IndexOf("+") != -1 ||
              ls_out_no.IndexOf(",") != -1 ||
              ls_out_no.IndexOf(" ") != -1 ||
              ls_out_no.Length < 3 ||
              ls_out_no.Length > 20)
                {
                    RunOnUiThread(delegate {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    });
                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "扫描的二维码格式不正确,未被识别为有效的领料单号,请重新扫描", "提示：");
                    txt_sarch.RequestFocus();
                    return;
                }
                //根据扫描出来的领料单号，再过滤出相应的数据
               string ls_like = EscapeFilterValue(ls_out_no);
               // The filter goes to DataTable.Select, whose LIKE treats * and % as wildcards, so
               // the escaped number matches anywhere within gm_no.
               string ls_filter = "gm_no like '%" + ls_like + "%'";
                if (cb_out.Checked)//查询已出库
                {
                    ls_filter = "gm_no like '%" + ls_like + "%' and isend='Y'";
                }
                DataRow[] adr = adt_main.Select(ls_filter);
                txt_sarch.Text = "";
                if (adr.Length != 0)//查询到数据时
                {
                    // Clone copies only the schema. The matched rows are added by value, so tmp is
                    // a table separate from adt_main.
                    tmp = adr[0].Table.Clone();
                    foreach (DataRow dr in adr)
                    {
                        tmp.Rows.Add(dr.ItemArray);
                    }
                }
                else //未搜索到想要的记录
                {
                    // With no match, the dialog's 查询 button passes the number to
                    // BillUpdate.vf_GetHaveSave and shows the text it returns. Search returns
                    // without changing the list.
                    tmp = null;
                    AlertDialog.Builder dialog = new AlertDialog.Builder(this);
                    dialog.SetTitle("提示");
                    dialog.SetMessage("没有查询到相关记录,该单可能已出仓.\n点击查询按钮查询该单状态");
                    dialog.SetNegativeButton("确定", delegate { });
                    dialog.SetNeutralButton("查询", delegate 
                    {
                        //判断该出库单有没有保存
                        string ls_text = BillUpdate.vf_GetHaveSave(ls_out_no);
                        BaseActivity.ShowAlter(this, ls_text, "提示：");
                        txt_sarch.RequestFocus();
                    });
                    UIBuilderShow(this,dialog);
                    txt_sarch.RequestFocus();
                    return;
                }

                RunOnUiThread(delegate {
                    UIVisibility(iv_pwdClear, ViewStates.Visible);
                });
            }
            else
            {
                RunOnUiThread(delegate {
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                });
                Tools.HideKeyboard(this);
            }
            RunOnUiThread(delegate {
                // tmp is null when adt_main is null or nothing matched, and the list is then left
                // unchanged.
                if (tmp == null)
                {
                    return;
                }
                // A single row opens GetMaterDetailActivity with that gm_no and finishes this
                // activity, whether it came from a filter or adt_main itself holds one order.
                // Otherwise the rows feed a new GetMaterMainAdapter.
                if (tmp.Rows.Count == 1)  //只有一条记录则直接跳转到领料单内容确认
                {
                    MP3Sound(true);
                    Intent intentText = new Intent();//根据string的值来跳转页面
                    Bundle bundletext = new Bundle();
                    bundletext.PutString("gm_no", tmp.Rows[0]["gm_no"].ToString());//选中项的值赋值到要跳转的页面，参数是类型和key-名值对
                    intentText.PutExtras(bundletext);
                    intentText.SetClass(this, typeof(GetMaterDetailActivity));
                    this.StartActivity(intentText);
                    OverridePendingTransition(Resource.Animation.anim_left_in, Resource.Animation.anim_right_out);
                    Finish();
                }
                else
                {
                    //搜索结果赋到ListView中
                    list_main.Adapter = new GetMaterMainAdapter(this, tmp);
                }
                txt_sarch.RequestFocus();
            });
        }

        /// <summary>
        /// Escapes a value for a LIKE pattern in a DataColumn expression. A single quote is
        /// doubled, and [, ], * and % are wrapped in brackets so they match literally; "A%1'"
        /// becomes "A[%]1''".
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '\'')
                {
                    sb.Append("''");
                }
                else if (c == '[' || c == ']' || c == '*' || c == '%')
                {
                    sb.Append('[').Append(c).Append(']');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }




        #endregion



        protected override void OnSaveInstanceState(Bundle outState)
        {
            // This value is what OnCreate shows in a toast when the activity is recreated from
            // saved state.
            outState.PutString("name", "outone");//保存当前状态，通常是activity被destroy会调用这个方法
            base.OnSaveInstanceState(outState);
        }


        /// <summary>
        /// Keydown按键监控
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // 监听到返回按钮点击事件
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Enter按键监控
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back is handled on its down event and consumed by returning true, which returns to
            // MainActivity. Any other key goes through the base dispatch.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                // 监听到返回按钮点击事件
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
