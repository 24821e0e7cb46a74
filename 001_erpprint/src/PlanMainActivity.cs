/*
 * Lists the production plans cached in the local SQLite table getproducemain and searches them by
 * plan number; a single match opens PlanDetailActivity. The user can also download fresh plans
 * from the server for the last 1, 6 or 24 months. OnCreate loads the local list and runs Search,
 * then asks for a download when nothing is cached. DownOutOne runs on a worker thread: it fetches
 * the main rows in the date window, then the detail lines for those plan numbers, then the goods
 * rows for their product codes. Only after all three succeed does it replace the three local
 * tables and reload the list on the UI thread. Search filters the in-memory adt_main and swaps the
 * list adapter.
 */
namespace erp.print
{
	using Android.App;
	using Android.Widget;
	using Android.OS;
	using Android.Content;
	using Android.Content.PM;
	using ZXing.Mobile;
	using System.Data;
	using System.Threading;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System;
	using Android.Views;
	using baseclass;

	//生产单主页
	[Activity(Label = "生产单")]
	public class PlanMainActivity : BaseActivity
	{
		private ListView list_main;
		/// <summary>
		/// Local plan list ordered newest first; DownOutOne replaces it and Search reads from it.
		/// </summary>
		private DataTable adt_main;

		private EditText txt_sarch;
		private ImageView iv_pwdClear;
		/// <summary>
		/// When checked, Search also requires ischeck='Y', but only when the search text is not
		/// empty.
		/// </summary>
		CheckBox cb_out;
		private TitleBar menu;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.Print_planMain);
			if (savedInstanceState != null)
			{
				var name = savedInstanceState.GetString("name");
				UIToast("onCreate --->  " + name);
			}
			menu = new TitleBar(this, "生产单查询", new string[] { "下载生产单", "返回首页" });
			//绑定菜单事件
			menu.Menu1_Click += (o, e) =>
			{
				AlertDialog dialog = null;
				AlertDialog.Builder builder = null;
				dialog = null;
				builder = new Android.App.AlertDialog.Builder(this);
				// The label the user picks is passed to DownOutOne, which strips "月" to get the
				// month count; for example, "6月" gives 6.
				string[] players = new string[] { "1月", "6月", "24月" };
				dialog = builder.SetIcon(Resource.Drawable.ic_dialog_map).SetTitle("选择你下载几月内的生产单").SetItems(players, (_o, _e) =>
				{
					DownOutOne(players[_e.Which]);
				}).Create();
				dialog.Show();
			};

			menu.Menu2_Click += (o, e) =>
			{
				this.StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
				Finish();
			};

			menu.Back_Click += (o, e) =>
			{
				this.StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
				Finish();
			};


			txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);
			iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
			cb_out = FindViewById<CheckBox>(Resource.Id.cb_out);

			Button btn_sarch = FindViewById<Button>(Resource.Id.btn_sarch);
			list_main = FindViewById<ListView>(Resource.Id.list_main);
			cb_out.Text = "只显示已审核";
			btn_sarch.Click += Btn_sarch_Click;

			iv_pwdClear.Click += (o, e) =>
			{
				txt_sarch.Text = "";
				Tools.HideKeyboard(this);
			};

			txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
			{
				// Enter is marked handled on both key down and key up, but Search runs only on key
				// up, so one press searches once.
				e.Handled = e.KeyCode == Keycode.Enter;
				if (e.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Up)
				{
					Search();
				}
			};


			adt_main = new DataTable();
			adt_main = baseclass.SqliteHelper.ExecuteDataTable(@"select getproducemain.planno,   
                     getproducemain.human,   
                     getproducemain.insdate,   
                     getproducemain.memo,   
                     getproducemain.plantype,   
                     getproducemain.ischeck,   
                     getproducemain.checkman,   
                     getproducemain.checkdate,
                     getproducemain.packshop,
			         getproducemain.selfno,
                     getproducemain.plannum,
                     getproducemain.specnum,
		             getproducemain.subcom
                    from getproducemain
                    order by insdate desc");
			// Runs with an empty search box, so it binds the whole cached table. If that table
			// holds exactly one plan, Search opens that plan's detail screen right away.
			Search();
			// With no cached plans the user must download first; the same month choices as the
			// title bar menu are offered.
			if (adt_main == null || adt_main.Rows.Count == 0)
			{

				AlertDialog dialog = null;
				AlertDialog.Builder builder = null;
				dialog = null;
				builder = new AlertDialog.Builder(this);
				string[] players = new string[] { "1月", "6月", "24月" };
				dialog = builder.SetIcon(Resource.Drawable.ic_dialog_map).SetTitle("必须先下载生产单.\r\n选择你下载几月内的生产单").SetItems(players, (_o, _e) =>
				{
					DownOutOne(players[_e.Which]);
				}).Create();
				dialog.Show();

			}
		}
		/// <summary>
		/// 下载生产单
		/// </summary>
		/// <param name="ls_day">下载1个月、6个月或24个月的单据</param>
		private void DownOutOne(string ls_day)
		{
			// The labels are "1月", "6月" and "24月", so removing "月" leaves 1, 6 or 24.
			ls_day = ls_day.Replace("月", "");
			int i = 1;
			// TryParse sets i to 0 on failure, which would shrink the window to a start of the
			// current moment.
			int.TryParse(ls_day, out i);
			string ls_sql_main = @"select getproducemain.planno,   
                     getproducemain.human,   
                     getproducemain.insdate,   
                     getproducemain.memo,   
                     isnull(lower(getproducemain.plantype),'a') as plantype,   
                     getproducemain.ischeck,   
                     getproducemain.checkman,   
                     getproducemain.checkdate,
                     getproducemain.packshop,
			            getproducemain.selfno,
                     plannum=(select sum(getproduceplan.plannum) from getproduceplan where getproduceplan.planno = getproducemain.planno ),
                     specnum=(select sum(plannum  /  dbo.fun_getspecnum(getproduceplan.goo_code)) from getproduceplan where getproduceplan.planno = getproducemain.planno ),
		             subcom=(select comname from subcom where subNo=getproducemain.subcom)
                    from getproducemain ";
			string ls_sql_detail = @"SELECT getproduceplan.planno,   
                     getproduceplan.plannum,   
                     getproduceplan.goo_code,
                     getproduceplan.needbuypacknum,         
                     getproduceplan.memo,getproduceplan.finishdate,
			            getproduceplan.plannum/dbo.fun_GetSpecNum(getproduceplan.goo_code) as piecenum,
                     cast(getproduceplan.plancusname as text) as plancusname,
                     getproduceplan.undoplan,
                     getproduceplan.getproduceplanid,
                     getproduceplan.pstocknum, 
                     getproduceplan.Selectednum,
			            getproduceplan.packselfno,
		 	            getproduceplan.MonthPlanID,
		 	            getproduceplan.ReworkOption,
			            getproduceplan.DeliveryDate,
			            getproduceplan.DeptNo,
                        getproduceplan.isbuy,
                        getproduceplan.getdetailid 
                FROM getproduceplan
               WHERE getproduceplan.planno in (#detail)";
			string ls_sql_goodsno = @"select goo_code,goo_no,goo_name,goo_unit,specnum,spec,content,goodfunc,barcode,modifydate
                        from goodsno
                        where goo_code in(#detail)";

			n_findby_From lnv_sql_main = new n_findby_From();
			lnv_sql_main.SetSQL(ls_sql_main);
			// The window runs from i months before now up to today's date at 23:59:59. For
			// example, with i = 6 it starts six months back at the current time of day.
			lnv_sql_main.of_SetCol("insdate_b", "insdate", ">=", DateTime.Now.AddMonths(-i).ToString("yyyy-MM-dd HH:mm:ss"));
			lnv_sql_main.of_SetCol("insdate_e", "insdate", "<", DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

			new Thread(() =>
			{
				// Nothing is downloaded or deleted unless the login check passes.
				if (!IsLogin(menu)) { return; }
				menu.ShowMessage(string.Format("正在下载{0},请稍后...", "主表"));
				DataTable lds_outmain = new DataTable();
				lds_outmain = lnv_sql_main.ExecuteDataTable(-1);
				// Returning here, or after either later failure, happens before the local tables
				// are deleted, so a failed download leaves the cached data as it was.
				if (lds_outmain == null || lds_outmain.Rows.Count == 0)
				{
					menu.HideMessage();
					ShowAlter(this, "没有查询到生产单记录", "提示：");
					return;
				}
				//先拿主表的单号获取明细表的数据
				menu.ShowMessage(string.Format("正在下载{0},请稍后...", "明细表"));
				// The plan numbers of the main rows, quoted and comma-joined, replace the #detail
				// placeholder in the detail query.
				var lds_pono_where = Tools.DataTableColumnsToString(lds_outmain, "planno", ",", "'");
				ls_sql_detail = ls_sql_detail.Replace("#detail", lds_pono_where);
				var lnv_sql_detail = new n_findby_From();
				lnv_sql_detail.SetSQL(ls_sql_detail);

				DataTable lds_outdetail = new DataTable();
				lds_outdetail = lnv_sql_detail.ExecuteDataTable(10000);

				if (lds_outdetail == null || lds_outdetail.Rows.Count == 0)
				{
					menu.HideMessage();
					ShowAlter(this, "生产单明细表下载失败", "提示：");
					return;
				}
				//明细表下载全部完成


				menu.ShowMessage(string.Format("正在下载{0},请稍后...", "产品资料表"));
				var dsItems = new List<string>();


				// Builds the distinct trimmed product codes of all detail lines; they fill the
				// #detail placeholder in the goods query.
				foreach (DataRow r in lds_outdetail.Rows)
				{
					var value = r["goo_code"].ToString().Trim();
					if (!dsItems.Contains(value))
					{
						dsItems.Add(value);
					}
				}
				var where = Tools.ListToSqlString(dsItems);

				ls_sql_goodsno = ls_sql_goodsno.Replace("#detail", where);
				var lnd_goodsno = new n_findby_From();
				lnd_goodsno.SetSQL(ls_sql_goodsno);

				var lds_goodsno = new DataTable();
				lds_goodsno = lnd_goodsno.ExecuteDataTable(-1);
				// Only a null result counts as a failure here; an empty goods table still goes on
				// to replace the local data.
				if (null == lds_goodsno)
				{
					menu.HideMessage();
					ShowAlter(this, "产品资料表下载失败", "提示：");
					return;
				}
				// All three local tables are cleared before any insert, so after a successful
				// download they hold only the newly fetched plans.
				baseclass.SqliteHelper.ExecuteNonQuery(@"delete from goodsno");
				baseclass.SqliteHelper.ExecuteNonQuery(@"delete from getproducemain");
				baseclass.SqliteHelper.ExecuteNonQuery(@"delete from getproduceplan");
				menu.ShowMessage("正在保存数据...");
				baseclass.SqliteDbca ldca_sqlc;
				// Each table is written through its own SqliteDbca, and CommitAndClose runs after
				// that table's rows are inserted.
				ldca_sqlc = new baseclass.SqliteDbca();
				//保存主表
				foreach (DataRow r in lds_outmain.Rows)
				{
					Sqlite_create_sql NewPdaSql = new Sqlite_create_sql(ldca_sqlc, "getproducemain");
					NewPdaSql.of_AddCol("planno", r["planno"]);
					NewPdaSql.of_AddCol("human", r["human"]);
					NewPdaSql.of_AddCol("insdate", r["insdate"]);
					NewPdaSql.of_AddCol("memo", r["memo"]);
					NewPdaSql.of_AddCol("plantype", r["plantype"]);
					NewPdaSql.of_AddCol("ischeck", r["ischeck"]);
					NewPdaSql.of_AddCol("checkman", r["checkman"]);
					NewPdaSql.of_AddCol("checkdate", r["checkdate"]);
					NewPdaSql.of_AddCol("packshop", r["packshop"]);
					NewPdaSql.of_AddCol("selfno", r["selfno"]);
					NewPdaSql.of_AddCol("plannum", r["plannum"]);
					NewPdaSql.of_AddCol("specnum", r["specnum"]);
					NewPdaSql.of_AddCol("subcom", r["subcom"]);
					NewPdaSql.of_execute();
				}
				ldca_sqlc.CommitAndClose();

				//保存明细表
				ldca_sqlc = new baseclass.SqliteDbca();
				foreach (DataRow r in lds_outdetail.Rows)
				{
					Sqlite_create_sql NewPdaSql = new Sqlite_create_sql(ldca_sqlc, "getproduceplan");
					NewPdaSql.of_AddCol("planno", r["planno"]);
					NewPdaSql.of_AddCol("goo_code", r["goo_code"]);
					NewPdaSql.of_AddCol("needbuypacknum", r["needbuypacknum"]);
					NewPdaSql.of_AddCol("memo", r["memo"]);
					NewPdaSql.of_AddCol("finishdate", r["finishdate"]);
					// Stores the server-computed piecenum; the detail screen reads it for the
					// piece count.
					NewPdaSql.of_AddCol("piecenum", r["piecenum"]);
					NewPdaSql.of_AddCol("plancusname", r["plancusname"]);
					NewPdaSql.of_AddCol("undoplan", r["undoplan"]);
					NewPdaSql.of_AddCol("getproduceplanid", r["getproduceplanid"]);
					NewPdaSql.of_AddCol("pstocknum", r["pstocknum"]);
					NewPdaSql.of_AddCol("Selectednum", r["Selectednum"]);
					NewPdaSql.of_AddCol("packselfno", r["packselfno"]);
					NewPdaSql.of_AddCol("MonthPlanID", r["MonthPlanID"]);
					NewPdaSql.of_AddCol("ReworkOption", r["ReworkOption"]);
					NewPdaSql.of_AddCol("DeliveryDate", r["DeliveryDate"]);
					NewPdaSql.of_AddCol("DeptNo", r["DeptNo"]);
					NewPdaSql.of_AddCol("isbuy", r["isbuy"]);
					NewPdaSql.of_AddCol("getdetailid", r["getdetailid"]);
					NewPdaSql.of_execute();
				}
				ldca_sqlc.CommitAndClose();

				ldca_sqlc = new baseclass.SqliteDbca();
				//保存产品资料表
				foreach (DataRow r in lds_goodsno.Rows)
				{
					Sqlite_create_sql NewPdaSql = new Sqlite_create_sql(ldca_sqlc, "goodsno");
					NewPdaSql.of_AddCol("goo_code", r["goo_code"]);
					NewPdaSql.of_AddCol("goo_no", r["goo_no"]);
					NewPdaSql.of_AddCol("goo_name", r["goo_name"]);
					NewPdaSql.of_AddCol("goo_unit", r["goo_unit"]);
					NewPdaSql.of_AddCol("specnum", r["specnum"]);
					NewPdaSql.of_AddCol("spec", r["spec"]);
					NewPdaSql.of_AddCol("content", r["content"]);
					NewPdaSql.of_AddCol("goodfunc", r["goodfunc"]);
					NewPdaSql.of_AddCol("barcode", r["barcode"]);
					NewPdaSql.of_AddCol("modifydate", r["modifydate"]);
					NewPdaSql.of_execute();
				}
				ldca_sqlc.CommitAndClose();
				menu.HideMessage();
				// Re-reads the saved plans from SQLite using the same query as OnCreate, so the
				// list shows the stored columns.
				var ldt_main = baseclass.SqliteHelper.ExecuteDataTable(@"select getproducemain.planno,   
                     getproducemain.human,   
                     getproducemain.insdate,   
                     getproducemain.memo,   
                     getproducemain.plantype,   
                     getproducemain.ischeck,   
                     getproducemain.checkman,   
                     getproducemain.checkdate,
                     getproducemain.packshop,
			         getproducemain.selfno,
                     getproducemain.plannum,
                     getproducemain.specnum,
		             getproducemain.subcom
                    from getproducemain
                    order by insdate desc");
				// adt_main and the adapter are changed only on the UI thread; Search then rebinds,
				// and it auto-opens the detail screen if exactly one plan was saved.
				RunOnUiThread(() =>
				{
					adt_main = ldt_main;
					Search();
				});
			}).Start();


		}
		/// <summary>
		/// Calls Search directly on each text change.
		/// </summary>
		private void Txt_sarch_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			Search();
		}
		/// <summary>
		/// 搜索按钮
		/// </summary>
		private void Btn_sarch_Click(object sender, System.EventArgs e)
		{
			Tools.HideKeyboard(this);
			Search();
		}

		/// <summary>
		/// 转义筛选表达式中 LIKE 的值
		/// </summary>
		private static string EscapeLikeValue(string value)
		{
			var sb = new StringBuilder();
			foreach (char c in value)
			{
				if (c == '*' || c == '%' || c == '[' || c == ']')
					sb.Append('[').Append(c).Append(']');
				else if (c == '\'')
					sb.Append("''");
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 查询
		/// </summary>

		public void Search()
		{
			DataTable tmpDt = this.adt_main;
			if (this.txt_sarch.Text.Trim() != "")
			{
				var filter = EscapeLikeValue(this.txt_sarch.Text.Trim());
				// Matches plan numbers that contain the text anywhere. The checkbox adds the
				// check-status condition.
				var wh = "planno like '%" + filter + "%'";
				if (cb_out.Checked)
					wh = "planno like '%" + filter + "%' and ischeck='Y'";
				var drs = adt_main.Select(wh);
				// The box is cleared after every non-empty search, whether or not anything
				// matched.
				this.txt_sarch.Text = "";

				if (drs.Length != 0)
				{
					tmpDt = drs[0].Table.Clone();
					foreach (DataRow dr in drs)
					{
						tmpDt.Rows.Add(dr.ItemArray);
					}
				}
				else
				{
					// No match shows a notice and returns with the list left as it was.
					tmpDt = null;
					Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
					builder.SetTitle("提示");
					builder.SetMessage("没有查询到相关记录.");
					builder.SetNegativeButton("确定", delegate
					{
					});
					BaseActivity.UIBuilderShow(this, builder);
					txt_sarch.RequestFocus();
					return;
				}
				RunOnUiThread(() =>
				{
					this.UIVisibility(this.iv_pwdClear, ViewStates.Visible);
				});
			}
			else
			{
				RunOnUiThread(() =>
				{
					this.UIVisibility(this.iv_pwdClear, ViewStates.Gone);
				});
				Tools.HideKeyboard(this);
			}
			// Exactly one row, whether from a filter or from the unfiltered table, opens that
			// plan's detail screen and finishes this one. Otherwise the list is rebound to the
			// rows.
			RunOnUiThread(() =>
			{
				// A null table, for example when nothing is cached and no load has happened,
				// leaves the list unchanged.
				if (null == tmpDt) { return; }
				if (tmpDt.Rows.Count == 1)
				{
					Intent intent = new Intent();
					Bundle bundle = new Bundle();
					bundle.PutString("planno", tmpDt.Rows[0]["planno"].ToString());
					intent.PutExtras(bundle);
					intent.SetClass(this, typeof(PlanDetailActivity));
					StartActivity(intent);
					Finish();
					return;
				}
				this.list_main.Adapter = new PlanMainAdapter(this, tmpDt);
			});
		}




		/// <summary>
		/// 保存
		/// </summary>
		protected override void OnSaveInstanceState(Bundle outState)
		{
			// OnCreate reads and toasts this value when the activity is recreated.
			outState.PutString("name", "outone");
			base.OnSaveInstanceState(outState);
		}

		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back)
			{
				this.StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
				Finish();
			}
			return base.OnKeyDown(keyCode, e);
		}
		public override bool DispatchKeyEvent(KeyEvent e)
		{
			// Back is consumed on both key down and key up, so OnKeyDown never receives it from
			// here. The activity navigates to MainActivity only on key up, which avoids a second
			// start.
			if (e.KeyCode == Keycode.Back)
			{
				if (e.Action == KeyEventActions.Up)
				{
					this.StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
					Finish();
				}
				return true;
			}
			return base.DispatchKeyEvent(e);
		}
	}
}
