/*
 * Lists order lines whose ordered quantity is still above the received quantity, keeps a
 * per-company copy of them in a local SQLite table, and lets the user download fresh lines from
 * the server and search them by order number. OnCreate loads the cached rows into adt_main and
 * calls Search. Search either opens OutManyActivity when exactly one row matches or hands the rows
 * to OutsourcingAdapter. DownOutsourcing clears the cache, queries the server on a background
 * thread, writes each row back to SQLite and then calls Search again, which is why Search does its
 * UI work through RunOnUiThread. OutsourcingAdapter keeps each row's checkbox, quantity, batch and
 * expiry input in collections keyed by list position, so recycled row views can be refilled.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using baseclass;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using ZXing.Mobile;
using static Android.Views.Animations.Animation;
using static Android.Widget.CompoundButton;
using static erp.print.TitleBar;

namespace erp.print
{
    [Activity(Label = "外购单进仓")]

    public class OutsourcingActivity : BaseActivity
    {
        ListView list_main;
        EditText txt_sarch, txt_datebegin, txt_dateend;
        LinearLayout ly_searchDetail;
        ImageView iv_pwdClear;
        TitleBar menu;
        /// <summary>
        /// Rows that Search filters and shows. OnCreate fills it from the local buydetail cache,
        /// and a successful download replaces it with the server result. Search only reads it.
        /// </summary>
        DataTable adt_main;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // 设置全屏(去掉标题栏)  
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.OutsourcingView);

            txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);
            txt_datebegin = FindViewById<EditText>(Resource.Id.txt_datebegin);
            txt_dateend = FindViewById<EditText>(Resource.Id.txt_dateend);
            ly_searchDetail = FindViewById<LinearLayout>(Resource.Id.ly_searchDetail);
            list_main = FindViewById<ListView>(Resource.Id.list_main);
            Button btn_sarch = FindViewById<Button>(Resource.Id.btn_sarch);
            Button btn_cancel = FindViewById<Button>(Resource.Id.btn_cancel);

            // Non-null only when the activity is re-created; the "name" value read here is the one
            // written in OnSaveInstanceState.
            if (savedInstanceState != null)
            {
                var name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }

            // Two menu entries: the first opens the download dialog, the second returns to
            // MainActivity.
            menu = new TitleBar(this, "外购单查询", new string[2] { "下载外购单", "返回首页" });
            menu.Menu1_Click += (o, e) =>
            {
                AlertDialog mDialog = null;
                AlertDialog.Builder tDialog = null;
                mDialog = null;
                tDialog = new AlertDialog.Builder(this);
                // Each entry is a day count followed by the character 天. DownOutsourcing strips
                // that character, so picking "5天" downloads orders dated within the last 5 days.
                string[] players = { "1天", "3天", "5天", "10天", "15天", "30天" };
                mDialog = tDialog.SetIcon(Resource.Drawable.login_login)
                        .SetTitle("选择你下载几天内的外购单")
                        .SetItems(players, (_o, _e) =>
                        {
                            // _e.Which is the index of the tapped entry, so it selects the
                            // matching string from players.
                            DownOutsourcing(players[_e.Which]);
                        }).Create();
                mDialog.Show();
            };
            // Both this entry and the title bar's back button start MainActivity and finish this
            // activity, so it is not kept on the back stack.
            menu.Menu2_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            iv_pwdClear = FindViewById(Resource.Id.iv_pwdClear) as ImageView;
            txt_sarch.Click += Txt_sarch_Click;
            txt_sarch.FocusChange += Txt_sarch_FocusChange;
            btn_sarch.Click += Btn_sarch_Click;
            btn_cancel.Click += Btn_cancel_Click;
            // Clearing the text does not run Search again; the list keeps what it shows until the
            // search button is pressed.
            iv_pwdClear.Click += (o, e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };

            // Each box gets its own listener instance, because the listener remembers which
            // EditText was touched in order to write the chosen date back into it.
            txt_datebegin.SetOnTouchListener(new DateOnTouchListener(this));
            txt_dateend.SetOnTouchListener(new DateOnTouchListener(this));

            adt_main = new DataTable();
            // Reads only the current company's cached rows, newest order date first; the parameter
            // is passed as a "name=value" string.
            adt_main = SqliteHelper.ExecuteDataTable("select * from buydetail where comname=@comname order by buydate desc", "@comname=" + ErpEntity.ComName);
            // With an empty search box this shows every cached row, or jumps straight to
            // OutManyActivity if the cache holds exactly one row.
            Search();

            // An empty cache forces the download dialog right away, with the same day choices as
            // the menu.
            if (adt_main == null || adt_main.Rows.Count == 0)
            {
                AlertDialog mDialog = null;
                AlertDialog.Builder tDialog = null;
                mDialog = null;
                tDialog = new AlertDialog.Builder(this);
                string[] players = { "1天", "3天", "5天", "10天", "15天", "30天" };
                mDialog = tDialog.SetIcon(Resource.Drawable.login_login)
                        .SetTitle("必须先下载外购单.\r\n选择你下载几天内的外购单")
                        .SetItems(players, (_o, _e) =>
                        {
                            DownOutsourcing(players[_e.Which]);
                        }).Create();
                mDialog.Show();
            }
        }

        /// <summary>
        /// Runs both when the box gains focus and when it loses focus. The branch tests
        /// txt_sarch.Focusable rather than the event's focus state, so while the box stays
        /// focusable every focus change shows the detail panel.
        /// </summary>
        void Txt_sarch_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (txt_sarch.Focusable)
            {
                ShowDetailSearch();
            }
            else
            {
                HideDetailSearch();
            }
        }

        void Btn_sarch_Click(object sender, EventArgs e)
        {
            HideDetailSearch();
            Search();
        }

        void Btn_cancel_Click(object sender, EventArgs e)
        {
            HideDetailSearch();
        }

        void Txt_sarch_Click(object sender, EventArgs e)
        {
            ShowDetailSearch();
        }

        /// <summary>
        /// Stores the marker that OnCreate reads back and toasts when the activity is re-created.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("name", "outsourcing");
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Filters adt_main by the search text and updates the UI on the UI thread. DownOutsourcing
        /// calls it from a worker thread.
        /// </summary>
        public void Search()
        {
            DataTable tmp_from = this.adt_main;
            if (txt_sarch.Text.Trim() != "")
            {
                // Substring match on buyno in a DataTable filter expression. Single quotes are
                // doubled so that text containing ' still forms a valid expression, e.g. O'1
                // becomes like '%O''1%'.
                var rows = adt_main.Select("buyno like '%" + txt_sarch.Text.Trim().Replace("'", "''") + "%'");
                if (rows.Length > 0)
                {
                    // Clone copies only the columns. Each row's values are then added through
                    // ItemArray, because a DataRow can belong to only one table.
                    tmp_from = rows[0].Table.Clone();
                    foreach (DataRow row in rows)
                    {
                        tmp_from.Rows.Add(row.ItemArray);
                    }
                }
                else
                {
                    // A null result means no match; the UI block below then returns and leaves the
                    // list showing its previous contents.
                    tmp_from = null;
                }

                // The clear icon is visible only while there is search text.
                RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Visible); });
            }
            else
            {
                RunOnUiThread(() => { UIVisibility(iv_pwdClear, ViewStates.Gone); });
                Tools.HideKeyboard(this);
            }

            RunOnUiThread(() =>
            {
                if (tmp_from == null) return;

                // Exactly one row, whether from a match or from an unfiltered table with one row,
                // skips the list and opens the detail screen for that order.
                if (tmp_from.Rows.Count == 1)
                {
                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    // Passes the order number and the ordered quantity of that single row as
                    // string extras.
                    bundle.PutString("out_no", tmp_from.Rows[0]["buyno"].ToString());
                    bundle.PutString("totalnum", tmp_from.Rows[0]["quanty"].ToString());
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(OutManyActivity));
                    StartActivity(intent);
                    OverridePendingTransition(Resource.Layout.anim_push_enter, Resource.Layout.anim_push_exit);
                    Finish();
                     }
                else
                {
                    // A new adapter is built on every search, so checkbox and input state held by
                    // the previous adapter is discarded.
                    list_main.Adapter = new OutsourcingAdapter(this, tmp_from);
                }
            });
        }

        /// <summary>
        /// ls_day is one of the dialog strings, such as "3天". Builds a server query for order lines
        /// dated within the last that many days, then runs it and saves the result on a new thread.
        /// </summary>
        private void DownOutsourcing(string ls_day)
        {

            // Deletes every cached row, for all companies, before the server query runs. If the
            // download then finds nothing, the local cache stays empty.
            SqliteHelper.ExecuteNonQuery("delete from buydetail");
            ls_day = ls_day.Replace("天", "");
            int li_day = 1;
            int.TryParse(ls_day, out li_day);
            DataTable ldt_outsourcing = new DataTable();
            // comname is emitted as a constant column holding the current company name, with
            // quotes doubled. supplyno and cus_name take the detail line's value and fall back to
            // the header supplier and the customer name. stocknum sums stock for the goods code
            // across all stocknum rows. goodtype is joined with the *= outer-join form. haveend
            // becomes Z, Y or N, but the WHERE clause already drops 'z' lines and lines with
            // haveget at or above quanty, so the rows returned come out as N.
            string ls_sql = @"SELECT '" + (ErpEntity.ComName ?? "").Replace("'", "''") + @"' as comname,
                                    goodsno.goo_name,
	                                goodsno.goo_unit,
	                                goodsno.spec,
	                                goodsno.barcode,
                                    goodsno.content,
	                                goodsno.goo_no,
	                                isnull(buydetail.supplyno,buymain.supplyno) as supplyno,  
	                                isnull(buydetail.cus_name,customer.cus_name) as cus_name,		
	                                buymain.buyno,
                                    buydetail.buydetailid,
	                                buydetail.quanty,
	                                buydetail.haveget,
	                                buydetail.comedate,
	                                buymain.haveout,
	                                case when isnull(buydetail.haveend,'n')='z' then upper('z') 
			                                when isnull(haveget,0)>=quanty then upper('y') 
		                                else upper('n') 
	                                end as haveend,
                                    stocknum=(select sum(stocknum.stocknum) 
		                            from stocknum 
		                            where stocknum.goo_code=goodsno.goo_code),
	                                buymain.buydate
                                  from buydetail,
	                                buymain,
	                                goodsno,
	                                customer,
	                                goodtype 
                                 where buydetail.buyno = buymain.buyno 
	                                and buydetail.goo_code = goodsno.goo_code 
	                                and goodsno.goo_type*=goodtype.typeno
	                                and buymain.supplyno = customer.cus_code 
                                    and (isnull(buydetail.haveend,'n')<>'z' and buydetail.quanty > isnull(buydetail.haveget,0)) 
                                    and (isnull(buymain.isextra,'n')='n') 
                                  order by buymain.buydate desc";

            n_findby_From lnv_sql_main = new n_findby_From();
            lnv_sql_main.SetSQL(ls_sql);
            // The date window runs from now minus li_day days up to now. For example, with li_day
            // 5 it covers the last 120 hours, not whole calendar days.
            lnv_sql_main.of_SetCol("buydate_b", "buymain.buydate", ">=", DateTime.Now.AddDays(-li_day).ToString("yyyy-MM-dd HH:mm:ss"));
            lnv_sql_main.of_SetCol("buydate_e", "buymain.buydate", "<", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // The server query and the SQLite writes run off the UI thread, and Search marshals
            // its own UI updates.
            System.Threading.Thread thr = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                menu.ShowMessage(string.Format("正在下载{0},请稍后...", "主表"));
                ldt_outsourcing = lnv_sql_main.ExecuteDataTable(-1);
                // On an empty or failed result, adt_main and the list are left unchanged; only a
                // message is shown.
                if (ldt_outsourcing == null || ldt_outsourcing.Rows.Count == 0)
                {
                    menu.HideMessage();
                    ShowAlter(this, "没有查询到出货单记录", "提示：");
                }
                else
                {
                    // From here adt_main holds the server table, which has the same column names
                    // as the cache, so Search and the adapter read it the same way.
                    this.adt_main = ldt_outsourcing;
                    menu.ShowMessage(string.Format("正在下载{0},请稍后...", "明细表"));

                    menu.ShowMessage("正在保存数据...");
                    // One connection is shared by all inserts and committed once after the loop,
                    // so the rows are saved together.
                    SqliteDbca lnv_sqlca = new SqliteDbca();
                    foreach (DataRow ro in ldt_outsourcing.Rows)
                    {
                        // Inserts one cache row per downloaded line, copying the 18 query columns
                        // under the same names.
                        Sqlite_create_sql create_sql = new Sqlite_create_sql(lnv_sqlca, "buydetail");
                        create_sql.of_AddCol("buyno", ro["buyno"]);
                        create_sql.of_AddCol("buydetailid", ro["buydetailid"]);
                        create_sql.of_AddCol("comname", ro["comname"]);
                        create_sql.of_AddCol("goo_name", ro["goo_name"]);
                        create_sql.of_AddCol("goo_unit", ro["goo_unit"]);
                        create_sql.of_AddCol("spec", ro["spec"]);
                        create_sql.of_AddCol("barcode", ro["barcode"]);
                        create_sql.of_AddCol("content", ro["content"]);
                        create_sql.of_AddCol("goo_no", ro["goo_no"]);
                        create_sql.of_AddCol("supplyno", ro["supplyno"]);
                        create_sql.of_AddCol("cus_name", ro["cus_name"]);
                        create_sql.of_AddCol("quanty", ro["quanty"]);
                        create_sql.of_AddCol("haveget", ro["haveget"]);
                        create_sql.of_AddCol("comedate", ro["comedate"]);
                        create_sql.of_AddCol("haveout", ro["haveout"]);
                        create_sql.of_AddCol("haveend", ro["haveend"]);
                        create_sql.of_AddCol("stocknum", ro["stocknum"]);
                        create_sql.of_AddCol("buydate", ro["buydate"]);
                        create_sql.of_execute();
                    }
                    lnv_sqlca.CommitAndClose();
                    menu.HideMessage();
                    // Re-runs the current search on the new data. If exactly one row matches, this
                    // leaves the screen for OutManyActivity right after the download.
                    Search();
                }
            }));
            thr.Start();
        }

        /// <summary>
        /// Animates the panel in only when it is not already visible, so repeated focus or click
        /// events do not restart the animation.
        /// </summary>
        public void ShowDetailSearch()
        {
            if (ly_searchDetail.Visibility == ViewStates.Visible)
                return;
            SetShowAnimation(ly_searchDetail, 50);
            SetShowTranslateAnimation(ly_searchDetail, 50);
        }

        /// <summary>
        /// The keyboard is hidden on every call, even when the panel is already gone.
        /// </summary>
        public void HideDetailSearch()
        {
            Tools.HideKeyboard(this);
            if (ly_searchDetail.Visibility == ViewStates.Gone)
                return;
            SetHideAnimation(ly_searchDetail, 50);
            SetHideTranslateAnimation(ly_searchDetail, 50);
            // Sets the panel to Gone after starting the hide animations, which also makes the
            // early return in ShowDetailSearch and HideDetailSearch work on the next call.
            UIVisibility(ly_searchDetail, ViewStates.Gone);
        }

        /// <summary>
        /// Back leaves this screen for MainActivity and finishes it, then still passes the key to
        /// the base class.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Catches Back before normal key handling and returns true for both its down and up
        /// events, so the base class never sees them.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                // Acts only on the first down event; RepeatCount above 0 means the key is being
                // held, and ignoring those stops MainActivity from being started repeatedly.
                if (e.Action == KeyEventActions.Down && e.RepeatCount == 0)
                {
                    StartActivity(new Intent(this, typeof(MainActivity)));
                    Finish();
                }
                return true;
            }

            return base.DispatchKeyEvent(e);
        }

        /// <summary>
        /// Opens a date picker when a date box is touched and writes the picked date back into that
        /// box as yyyy-MM-dd.
        /// </summary>
        private class DateOnTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            Activity context;
            EditText view;
            public DateOnTouchListener(Activity context)
            {
                this.context = context;
            }

            public bool OnTouch(View v, MotionEvent e)
            {
                if (e.Action == MotionEventActions.Up)
                {
                    view = (EditText)v;
                    // The picker opens on today's date. Month is lowered by 1 because
                    // DatePickerDialog counts months from 0, so March is passed as 2.
                    var dialog = new DatePickerDialog(this.context, OnDatePickerSelect, DateTime.Today.Year, DateTime.Today.Month - 1, DateTime.Today.Day);
                    dialog.Show();
                }

                // Returning false lets the EditText handle the touch normally as well.
                return false;
            }

            private void OnDatePickerSelect(object sender, DatePickerDialog.DateSetEventArgs e)
            {
                // Writes to the box remembered in OnTouch, on the UI thread.
                context.RunOnUiThread(() => { view.Text = e.Date.ToString("yyyy-MM-dd"); });
            }
        }
    }

    /// <summary>
    /// Binds order-line rows to list items. Because Android recycles item views, every user choice
    /// is kept in position-keyed collections here and copied back into the view on each GetView.
    /// </summary>
    public class OutsourcingAdapter : BaseAdapter<DataTable>, View.IOnTouchListener
    {
        DataTable Items;
        Activity context;
        /// <summary>
        /// Time of the last handled checkbox click. It starts at DateTime's default value, so the
        /// first click always passes the 200 ms check.
        /// </summary>
        DateTime dateClick = new DateTime();
        /// <summary>
        /// Positions whose checkbox is ticked; each position is listed at most once.
        /// </summary>
        List<int> listCheck = new List<int>();
        /// <summary>
        /// Text typed into the quantity, batch and expiry boxes, keyed by row position.
        /// </summary>
        Dictionary<int, string> listNum = new Dictionary<int, string>();
        Dictionary<int, string> listBatchseq = new Dictionary<int, string>();
        Dictionary<int, string> listValiddate = new Dictionary<int, string>();
        /// <summary>
        /// Position whose quantity, batch or expiry box was last touched, or -1. OnTouch sets these
        /// and GetView resets all three after using one.
        /// </summary>
        int focusNum = -1;
        int focusBatchseq = -1;
        int focusValiddate = -1;

        public OutsourcingAdapter(Activity context, DataTable items)
        : base()
        {
            this.Items = items;
            this.context = context;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override int Count
        {
            get { return Items.Rows.Count; }
        }

        /// <summary>
        /// Returns the whole table for any valid position; the position only checks that the row
        /// exists.
        /// </summary>
        public override DataTable this[int position]
        {
            get { return Items.Rows[position].Table; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// Fills a row view and attaches its handlers. The handlers are added again on every call,
        /// including calls that reuse a recycled view.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.OutsourcingItem, null);
                var pos = (int)view.Tag;
                holder = new ViewHolder();
                holder.gooname = view.FindViewById<TextView>(Resource.Id.tv_code_desp);
                holder.goomemo = view.FindViewById<TextView>(Resource.Id.tv_code_memo);
                holder.cusname = view.FindViewById<TextView>(Resource.Id.tv_cus);
                holder.buynum = view.FindViewById<TextView>(Resource.Id.tv_buynum);
                holder.unnum = view.FindViewById<TextView>(Resource.Id.tv_unnum);
                holder.stocknum = view.FindViewById<TextView>(Resource.Id.tv_stocknum);
                holder.num = view.FindViewById<EditText>(Resource.Id.txt_num);
                holder.batchseq = view.FindViewById<EditText>(Resource.Id.txt_batchseq);
                holder.validdate = view.FindViewById<EditText>(Resource.Id.txt_validdate);
                holder.checkbox = view.FindViewById<CheckBox>(Resource.Id.my_checkbox);
                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }
            // The id of the row's order line. It is also stored in the checkbox tag below and
            // identifies the row inside every handler.
            string buydetailid = Items.Rows[position]["buydetailid"]?.ToString().Trim();
            string ls_goo_name = Items.Rows[position]["goo_name"]?.ToString().Trim();
            string ls_goo_unit = Items.Rows[position]["goo_unit"]?.ToString().Trim();
            string ls_spec = Items.Rows[position]["spec"]?.ToString().Trim();
            string ls_content = Items.Rows[position]["content"]?.ToString().Trim();
            string ls_goo_no = Items.Rows[position]["goo_no"]?.ToString().Trim();
            string ls_quanty = Items.Rows[position]["quanty"]?.ToString().Trim();
            string ls_haveget = Items.Rows[position]["haveget"]?.ToString().Trim();
            string ls_stocknum = Items.Rows[position]["stocknum"]?.ToString().Trim();
            string ls_supplyno = Items.Rows[position]["supplyno"]?.ToString().Trim();
            string ls_cus_name = Items.Rows[position]["cus_name"]?.ToString().Trim();
            string ls_buyno = Items.Rows[position]["buyno"]?.ToString().Trim();
            string ls_comedate = Items.Rows[position]["comedate"]?.ToString().Trim();
            string ls_haveout = Items.Rows[position]["haveout"]?.ToString().Trim();
            string ls_haveend = Items.Rows[position]["haveend"]?.ToString().Trim();
            string ls_buydate = Items.Rows[position]["buydate"]?.ToString().Trim();

            DateTime comedate;
            // A comedate that does not parse leaves DateTime's default, and the quantities default
            // to 0 when they do not parse.
            DateTime.TryParse(ls_comedate, out comedate);
            decimal quanty, haveget, stocknum;
            decimal.TryParse(ls_quanty, out quanty);
            decimal.TryParse(ls_haveget, out haveget);
            decimal.TryParse(ls_stocknum, out stocknum);

            // The tag is set before the saved texts are restored below. Handlers left on a
            // recycled view from another row then see a different id and ignore the TextChanged
            // events those restores raise.
            holder.checkbox.Tag = buydetailid;
            holder.gooname.Text = ls_goo_no + " " + ls_goo_name;
            holder.goomemo.Text = string.Format("规格:{0} 单位:{1} 净含量:{2}", ls_spec, ls_goo_unit, ls_content);
            holder.cusname.Text = string.Format("供应商号:{0} 预交货:{1}", ls_supplyno, comedate.ToString("yyyy/MM/dd"));
            // "0.###" shows at most three decimals and drops trailing zeros, e.g. 12.000 becomes
            // "12" and 2.5 stays "2.5".
            holder.buynum.Text = quanty.ToString("0.###");
            // Quantity still to receive, e.g. quanty 10 and haveget 3.5 show "6.5".
            holder.unnum.Text = (quanty - haveget).ToString("0.###");
            holder.stocknum.Text = stocknum.ToString("0.###");
            // Each input box carries its row position as its tag; OnTouch parses it back from that
            // tag.
            holder.num.Tag = position;
            holder.num.SetOnTouchListener(this);
            holder.batchseq.Tag = position;
            holder.batchseq.SetOnTouchListener(this);
            holder.validdate.Tag = position;
            holder.validdate.SetOnTouchListener(this);

            // Restores the saved state for this position, clearing it otherwise, so a recycled
            // view does not show the previous row's values.
            if (listCheck.Contains(position))
            {
                holder.checkbox.Checked = true;
            }
            else
            {
                holder.checkbox.Checked = false;
            }

            if (listNum.ContainsKey(position))
            {
                holder.num.Text = listNum[position];
            }
            else
            {
                holder.num.Text = "";
            }

            if (listBatchseq.ContainsKey(position))
            {
                holder.batchseq.Text = listBatchseq[position];
            }
            else
            {
                holder.batchseq.Text = "";
            }

            if (listValiddate.ContainsKey(position))
            {
                holder.validdate.Text = listValiddate[position];
            }
            else
            {
                holder.validdate.Text = "";
            }

            // Each GetView adds another handler to the checkbox, so a recycled view carries
            // handlers from earlier rows. Only a handler whose captured buydetailid equals the row
            // now shown passes the tag test. The 200 ms window then drops duplicate runs of the
            // same click, such as one from an earlier binding of the same row.
            holder.checkbox.Click += (object sender, EventArgs args) =>
            {
                //防止这个事件循环触发
                if (holder.checkbox.Tag?.ToString() == buydetailid)
                {
                    //防止这个事件循环触发
                    if (Math.Abs((DateTime.Now - dateClick).TotalMilliseconds) < 200)
                    {
                        return;
                    }
                    dateClick = DateTime.Now;

                    // Keeps listCheck in step with the checkbox: adds the position on tick, and
                    // removes it on untick only when it is present.
                    if (holder.checkbox.Checked)
                    {
                        if (!listCheck.Contains(position))
                        {
                            listCheck.Add(position);
                        }
                    }
                    else if (listCheck.IndexOf(position) != -1)
                    {
                        listCheck.Remove(position);
                    }
                    Toast.MakeText(context, string.Format("选中单号:{0}", buydetailid), ToastLength.Long).Show();
                }
            };

            //获得焦点事件
            if (focusNum == position)
            {
                // The box touched in this row becomes focusable and the other two do not. All
                // three markers are then reset, so the rule applies to a single GetView only.
                holder.num.Focusable = true;
                holder.validdate.Focusable = false;
                holder.batchseq.Focusable = false;
                focusNum = -1;
                focusBatchseq = -1;
                focusValiddate = -1;
            }
            if (focusBatchseq == position)
            {
                holder.batchseq.Focusable = true;
                holder.validdate.Focusable = false;
                holder.num.Focusable = false;
                focusNum = -1;
                focusBatchseq = -1;
                focusValiddate = -1;
            }
            if (focusValiddate == position)
            {
                holder.validdate.Focusable = true;
                holder.batchseq.Focusable = false;
                holder.num.Focusable = false;
                focusNum = -1;
                focusBatchseq = -1;
                focusValiddate = -1;
            }

            // Saves every edit under this row's position so it survives recycling. The tag test
            // skips handlers that were bound to other rows.
            holder.num.TextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
            {
                //防止这个事件循环触发
                if (holder.checkbox.Tag?.ToString() == buydetailid)
                {
                    if (!listNum.ContainsKey(position))
                    {
                        listNum.Add(position, holder.num.Text);
                    }
                    else
                    {
                        listNum[position] = holder.num.Text;
                    }
                }
            };
            holder.batchseq.TextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
            {
                //防止这个事件循环触发
                if (holder.checkbox.Tag?.ToString() == buydetailid)
                {
                    if (!listBatchseq.ContainsKey(position))
                    {
                        listBatchseq.Add(position, holder.batchseq.Text);
                    }
                    else
                    {
                        listBatchseq[position] = holder.batchseq.Text;
                    }
                }
            };
            holder.validdate.TextChanged += (object sender, Android.Text.TextChangedEventArgs args) =>
            {
                //防止这个事件循环触发
                if (holder.checkbox.Tag?.ToString() == buydetailid)
                {
                    if (!listValiddate.ContainsKey(position))
                    {
                        listValiddate.Add(position, holder.validdate.Text);
                    }
                    else
                    {
                        listValiddate[position] = holder.validdate.Text;
                    }
                }
            };
            return view;
        }

        /// <summary>
        /// Records which row's box was touched, telling the boxes apart by their hint text. The
        /// next GetView for that row applies the focus rule. Returning false keeps normal touch
        /// handling.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Up)
            {
                if ((((EditText)v).Hint)?.ToString() == "请填数量")
                {
                    focusNum = int.Parse(v.Tag?.ToString());
                }
                if ((((EditText)v).Hint)?.ToString() == "请填批次号")
                {
                    focusBatchseq = int.Parse(v.Tag?.ToString());
                }
                if ((((EditText)v).Hint)?.ToString() == "请填有效期")
                {
                    focusValiddate = int.Parse(v.Tag?.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// Caches the item's child views in the view tag so that a recycled view does not need
        /// FindViewById again.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView gooname;
            public TextView goomemo;
            public TextView cusname;
            public TextView buynum;
            public TextView unnum;
            public TextView stocknum;
            public EditText num;
            public EditText batchseq;
            public EditText validdate;
            public CheckBox checkbox;
            public int pos;
        }
    }
}
