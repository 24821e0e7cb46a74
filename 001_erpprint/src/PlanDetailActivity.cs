/*
 * Shows the goods lines of one production plan, named by the "planno" intent extra, and lets each
 * line open a photo browser for its product. The data comes from the local SQLite tables that the
 * plan download in PlanMainActivity fills. OnCreate builds the title bar, wires navigation and the
 * search box, queries getproduceplan joined with goodsno, and binds the rows through
 * PlanDetailAdapter. The adapter shows each row's name, code/content/unit, barcode and quantities.
 * Its button starts PhotoBrowseActivity with the row's goo_code and name. Every way of leaving the
 * screen starts the target activity and then finishes this one.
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
	using System.Linq;
	using System.Text;
	using System;
	using Android.Views;
	using baseclass;

	//生产单明细
	[Activity(Label = "生产单明细")]
	public class PlanDetailActivity : BaseActivity
	{

		/// <summary>
		/// Plan number from the calling intent; it is used in the title text and as the query
		/// parameter.
		/// </summary>
		private string planno;
		private TitleBar menu;

		private ListView list_main;
		/// <summary>
		/// Full query result for the plan; Search rebinds the list from this table and does not
		/// query again.
		/// </summary>
		private DataTable adt_main;

		private EditText txt_sarch;
		private ImageView iv_pwdClear;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.Print_planDetail);
			planno = Intent.GetStringExtra("planno");
			// The bundle is non-null only when the activity is being recreated; the "name" key is
			// the one written in OnSaveInstanceState.
			if (savedInstanceState != null)
			{
				var name = savedInstanceState.GetString("name");
				UIToast("onCreate --->  " + name);
			}
			menu = new TitleBar(this, string.Format("单号:{0}", planno), new string[] { "返回生产单", "返回首页" });
			//绑定菜单事件
			menu.Menu1_Click += (o, e) =>
			{
				this.StartActivity(new Intent(this, typeof(PlanMainActivity)));
				Finish();
			};
			menu.Menu2_Click += (o, e) =>
			{
				this.StartActivity(new Intent(this, typeof(MainActivity)));
				Finish();
			};
			menu.Back_Click += (o, e) =>
			{
				this.StartActivity(new Intent(this, typeof(PlanMainActivity)));
				Finish();
			};


			list_main = FindViewById<ListView>(Resource.Id.list_main);
			txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);

			//查询模块默认关闭
			LinearLayout ll_sarch = FindViewById<LinearLayout>(Resource.Id.ll_sarch);
			RadioGroup rg_searchTab = FindViewById<RadioGroup>(Resource.Id.rg_searchTab);
			// The search panel and tab group start hidden, so at first the list shows every line
			// of the plan.
			UIVisibility(ll_sarch, ViewStates.Gone);
			UIVisibility(rg_searchTab, ViewStates.Gone);

			iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
			Button btn_sarch = FindViewById<Button>(Resource.Id.btn_sarch);
			btn_sarch.Hint = "搜索品种";
			btn_sarch.Click += Btn_sarch_Click;

			// Enter is marked handled so the key does not go on to the text box's default
			// handling; Search is called instead.
			txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
			{
				e.Handled = e.KeyCode == Keycode.Enter;
				if (e.KeyCode == Keycode.Enter)
				{
					Search();
				}
			};

			iv_pwdClear.Click += (o, e) =>
			{
				txt_sarch.Text = "";
				Tools.HideKeyboard(this);
			};

			adt_main = new DataTable();
			// The LEFT OUTER JOIN keeps plan lines whose goo_code has no goodsno row. Their goods
			// columns come back as DBNull, which the adapter shows as empty text.
			adt_main = baseclass.SqliteHelper.ExecuteDataTable(@"select * from getproduceplan LEFT OUTER JOIN goodsno on getproduceplan.goo_code=goodsno.goo_code where planno=@planno", "@planno=" + planno);
			list_main.Adapter = new PlanDetailAdapter(this, adt_main);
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
		/// 查询
		/// </summary>
		public void Search()
		{

			DataTable tmpDt = this.adt_main;
			DataRow[] drs = null;
			if (this.txt_sarch.Text.Trim() != "")
			{
				this.txt_sarch.Text = "";

				drs = adt_main.Select("");
				this.txt_sarch.Text = "";

				if (drs.Length != 0)
				{
					tmpDt = drs[0].Table.Clone();
					foreach (DataRow dr in drs)
					{
						tmpDt.Rows.Add(dr.ItemArray);
					}
				}

				// The adapter swap must run on the UI thread. The worker thread waits 200 ms,
				// hides the keyboard, then posts the swap through RunOnUiThread.
				new Thread(() =>
				{
					Thread.Sleep(200);
					Tools.HideKeyboard(this);
					this.RunOnUiThread(() =>
					{
						this.list_main.Adapter = new PlanDetailAdapter(this, tmpDt);
					});
				}).Start();
			}
			else
			{
				// An empty or blank box hides the clear icon and rebinds the list to the full,
				// unfiltered table.
				this.UIVisibility(this.iv_pwdClear, ViewStates.Gone);
				Tools.HideKeyboard(this);
				RunOnUiThread(() =>
				{
					this.list_main.Adapter = new PlanDetailAdapter(this, adt_main);
					txt_sarch.RequestFocus();
				});
			}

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
				this.StartActivity(new Intent(this, typeof(OutOneActivity)));
				Finish();
			}
			return base.OnKeyDown(keyCode, e);
		}
		public override bool DispatchKeyEvent(KeyEvent e)
		{
			// Back is consumed on key down and true is returned, so neither the base dispatch nor
			// OnKeyDown receives that event. Back from the keyboard goes to OutOneActivity, while
			// the title bar's back goes to PlanMainActivity.
			if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
			{
				this.StartActivity(new Intent(this, typeof(OutOneActivity)));
				Finish();
				return true;
			}
			return base.DispatchKeyEvent(e);
		}
	}


	/// <summary>
	/// Adapter over a DataTable in which each list position is a row index. A new adapter is
	/// created whenever the shown table changes.
	/// </summary>
	public class PlanDetailAdapter : BaseAdapter<DataTable>
	{
		private DataTable Items;
		private Activity context;

		/// <summary>
		/// Time of the last accepted photo click, shared by the buttons of all rows. It starts at
		/// DateTime's default value, so the first click always passes the 200 ms check.
		/// </summary>
		private DateTime clickDate;
		public PlanDetailAdapter(Activity context, DataTable items) : base()
		{
			this.Items = items;
			this.context = context;
		}
		public override int Count { get => Items.Rows.Count; }

		public override long GetItemId(int position)
		{
			return position;
		}

		public override DataTable this[int position] { get => Items.Rows[position].Table; }
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		//重写父类的方法
		public override View GetView(int position, View convertView, ViewGroup parent)
		{

			View view = convertView;
			// A holder is built once per inflated view and kept in its Tag, so recycled views skip
			// the FindViewById lookups.
			ViewHolder holder = null;

			if (convertView == null)
			{
				view = context.LayoutInflater.Inflate(Resource.Layout.Print_planDetailItem, null);
				holder = new ViewHolder();
				holder.outno = view.FindViewById<TextView>(Resource.Id.txt_outno);
				holder.cus = view.FindViewById<TextView>(Resource.Id.txt_goodname);
				holder.outdate = view.FindViewById<TextView>(Resource.Id.txt_productbatch);
				holder.totalpiece = view.FindViewById<TextView>(Resource.Id.txt_totalpiece);
				holder.totalnum = view.FindViewById<TextView>(Resource.Id.txt_totalnum);
				holder.pdanum = view.FindViewById<TextView>(Resource.Id.txt_pdanum);
				holder.type = view.FindViewById<TextView>(Resource.Id.txt_type);
				holder.barcode = view.FindViewById<TextView>(Resource.Id.txt_barcode);
				holder.submit = view.FindViewById<Button>(Resource.Id.btn_photoactivity);

				holder.pos = position;
				view.Tag = holder;
			}
			else
			{
				holder = (ViewHolder)view.Tag;
			}


			string getproduceplanid = Items.Rows[position]["getproduceplanid"]?.ToString();
			var piecenum = Items.Rows[position]["piecenum"]?.ToString();
			var specnum = Items.Rows[position]["specnum"]?.ToString();
			var barcode = Items.Rows[position]["barcode"]?.ToString();
			var goo_code = Items.Rows[position]["goo_code"]?.ToString();
			// DBNull.ToString() returns an empty string, so a missing or empty barcode falls back
			// to the goods number.
			if (string.IsNullOrEmpty(barcode))
			{
				barcode = Items.Rows[position]["goo_no"]?.ToString();
			}
			decimal pn = decimal.One, sn = decimal.One;
			// TryParse writes 0 when parsing fails, overwriting the initial One. For example,
			// piecenum "2.5" and specnum "12" show "2.5件" and "30", while an unparsable piecenum
			// shows "0件" and "0".
			decimal.TryParse(piecenum, out pn);
			decimal.TryParse(specnum, out sn);
			holder.outno.Text = Items.Rows[position]["goo_name"]?.ToString();
			// The row id kept in the Tag is compared in the click handler to tell which row the
			// view currently shows.
			holder.outno.Tag = getproduceplanid;
			holder.cus.Text = Items.Rows[position]["goo_no"]?.ToString() + "-" + Items.Rows[position]["content"]?.ToString() + "/" + Items.Rows[position]["goo_unit"]?.ToString();
			holder.outdate.Text = "批次:";
			holder.barcode.Text = "条码:" + barcode;
			holder.totalpiece.Text = pn.ToString("0.###") + "件";
			holder.totalnum.Text = (pn * sn).ToString("0.###");
			holder.pdanum.Text = "1";

			holder.submit.Text = "查看图片";
			holder.submit.Click += (sender, args) =>
			{
				// The handler goes on only if the view's Tag still equals the id captured when it
				// was attached, that is, only for the row the view is showing now.
				if (holder.outno.Tag?.ToString() == getproduceplanid)
				{
					// Clicks within 200 ms of the last accepted one are ignored. Math.Abs also
					// rejects a click when the clock has moved back by less than 200 ms.
					if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200) { return; }
					clickDate = DateTime.Now;
					Intent intent = new Intent();
					Bundle bundle = new Bundle();
					bundle.PutString("goo_code", goo_code);
					bundle.PutString("goo_name", holder.outno.Text);
					intent.PutExtras(bundle);
					intent.SetClass(context, typeof(PhotoBrowseActivity));
					context.StartActivity(intent);
					// This list activity is finished after the photo browser starts.
					context.Finish();
				}
			};
			return view;
		}
		/// <summary>
		/// Derives from Java.Lang.Object so it can be stored in View.Tag.
		/// </summary>
		private class ViewHolder : Java.Lang.Object
		{
			public TextView outno;
			public TextView cus;
			public TextView outdate;
			public TextView totalpiece;
			public TextView totalnum;//总支数
			public TextView type;
			public TextView pdanum;//总数

			public TextView barcode;//条码

			public Button submit;
			public int pos;
		}
	}
}
