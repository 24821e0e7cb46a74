/*
 * Runs the anti-counterfeit code scan screen for one shipment order and provides the list adapter
 * that draws the order's line items. OnCreate reads the order number and expected total from the
 * intent and loads the lines from local SQLite through GetData into adt_main, which backs
 * OutManyFwAdapter. Tapping a row, or pressing a row's manual-ship button, stores the selected
 * line in the public fields position, outmanyid, goocode and gooname. Search reads those fields
 * when it records a scanned code, and Outmany_hint_submit_Click reads them when it records a typed
 * quantity. Search does nothing until speceNum has been entered through CheckSpecNum. The finish
 * button uploads the whole order through ErpSend on a background thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Database;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Data;
using Android.Graphics;
using System.Security.Cryptography;
using ZXing.Mobile;
using Android.Media;
using System.Net.Sockets;

namespace erp.print
{
    /// <summary>
    /// 出货单防伪码扫码
    /// </summary>
    [Activity(Label = "OutManyFwActivity")]
    public class OutManyFwActivity : BaseActivity
    {
        /// <summary>
        /// Order number taken from the "out_no" intent extra; every SQLite query, BillUpdate call
        /// and upload in this class is keyed by it.
        /// </summary>
        string out_no;
        /// <summary>
        /// Expected order total from the "totalnum" intent extra; OnCreate passes it to
        /// decimal.Parse, so it must be a numeric string.
        /// </summary>
        string totalnum;
        ListView list_main;
        /// <summary>
        /// Line items of the order, ordered by seq so that a row index equals a list position;
        /// every call to GetData replaces it.
        /// </summary>
        DataTable adt_main;
        EditText txt_sarch;
        TextView txt_totalnum;
        TextView txt_totalpda;
        TextView txt_checkgooname;
        ImageView iv_pwdClear;
        TitleBar menu;
        /// <summary>
        /// Units recorded for a scanned code whose tail starts with "9"; -1 means not entered yet,
        /// and Search opens CheckSpecNum instead of processing a scan while it is negative.
        /// </summary>
        private int speceNum = -1;
        /// <summary>
        /// Id of the selected order line; it is set by a row tap, ManualOutOne or the hint submit,
        /// and Search passes it to BillUpdate.AddOutManyFw.
        /// </summary>
        public string outmanyid;
        public string goocode;
        public string gooname;
        /// <summary>
        /// Overlay holding the manual-quantity form; ManualOutOne shows it, and the cancel and
        /// submit buttons hide it.
        /// </summary>
        RelativeLayout layer_main;
        LinearLayout outmany_hint_layer;
        RadioButton outmany_hint_complete;
        RadioButton outmany_hint_lack;
        EditText outmany_hint_num;
        TextView outmany_hint_title;
        Button outmany_hint_cancel;
        Button outmany_hint_submit;
        /// <summary>
        /// Index into adt_main of the selected row; it stays -1 until a row is tapped or its
        /// manual-ship button is pressed.
        /// </summary>
        public int position = -1;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.outmany_fw);
            // Both extras are read before any query, because GetData and the totals below depend
            // on out_no.
            this.out_no = Intent.GetStringExtra("out_no");
            this.totalnum = Intent.GetStringExtra("totalnum");
            // After a restore, shows the "name" value that OnSaveInstanceState wrote.
            if (savedInstanceState != null)
            {
                string value = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + value);
            }
            // Both the first menu entry and the title bar back action return to OutOneFwActivity
            // and finish this activity.
            menu = new TitleBar(this, string.Format("单号:{0}", out_no), new string[] { "返回出货单", "返回首页" });

            menu.Menu1_Click += (o, e) =>
            {
                this.StartActivity(new Intent(this, typeof(OutOneFwActivity)));
                Finish();
            };
            menu.Menu2_Click += (o, e) =>
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += (o, e) =>
            {
                this.StartActivity(new Intent(this, typeof(OutOneFwActivity)));
                Finish();
            };
            //取得控件ID
            txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);
            iv_pwdClear = FindViewById<ImageView>(Resource.Id.iv_pwdClear);
            Button btn_sarch = FindViewById<Button>(Resource.Id.btn_sarch);
            Button btn_end = FindViewById<Button>(Resource.Id.btn_end);
            Button btn_express = FindViewById<Button>(Resource.Id.btn_express);
            list_main = FindViewById<ListView>(Resource.Id.list_main);
            txt_totalnum = FindViewById<TextView>(Resource.Id.txt_totalnum);
            txt_totalpda = FindViewById<TextView>(Resource.Id.txt_totalpda);
            txt_checkgooname = FindViewById<TextView>(Resource.Id.txt_checkgooname);

            layer_main = FindViewById<RelativeLayout>(Resource.Id.layer_main);
            outmany_hint_layer = FindViewById<LinearLayout>(Resource.Id.outmany_hint_layer);
            outmany_hint_complete = FindViewById<RadioButton>(Resource.Id.outmany_hint_complete);
            outmany_hint_lack = FindViewById<RadioButton>(Resource.Id.outmany_hint_lack);
            outmany_hint_num = FindViewById<EditText>(Resource.Id.outmany_hint_num);
            outmany_hint_title = FindViewById<TextView>(Resource.Id.outmany_hint_title);
            outmany_hint_cancel = FindViewById<Button>(Resource.Id.outmany_hint_cancel);
            outmany_hint_submit = FindViewById<Button>(Resource.Id.outmany_hint_submit);

            // Attaching a listener makes the overlay clickable, so taps on it are consumed there
            // instead of reaching the list underneath.
            layer_main.Click += (a, b) =>
            {
                return;
            };
            outmany_hint_cancel.Click += (a, b) =>
            {
                this.UIVisibility(layer_main, ViewStates.Gone);
            };
            outmany_hint_submit.Click += Outmany_hint_submit_Click;
            //btn查
            btn_sarch.Click += Btn_sarch_Click;
            // Only Enter is marked handled and triggers Search; every other key keeps Handled
            // false and is typed normally.
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    Search();
                }
            };
            iv_pwdClear.Click += (object o, EventArgs e) =>
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            //btn完成
            btn_end.Click += Btn_end_Click;
            //btn快递
            btn_express.Click += Btn_express_Click;
            //list行点击事件
            list_main.ItemClick += List_main_ItemClick;
            list_main.ItemLongClick += List_main_ItemLongClick;
            list_main.ItemSelected += List_main_ItemSelected;
            //发送后，不能再更走此单
            string pda_upload = baseclass.SqliteHelper.ExecuteScalar("select pda_upload from pda_outone where out_no=@out_no", new string[] { "@out_no=" + this.out_no });
            if (pda_upload == "Y")
            {
                btn_end.Text = "已完成";
                btn_end.Enabled = false;
            }
            //数据源
            GetData();
            list_main.Adapter = new OutManyFwAdapter(this, adt_main);
            // For an uploaded order the search box no longer accepts typed input and is greyed
            // out.
            string ls_pda = baseclass.SqliteHelper.ExecuteScalar("select pda_upload from pda_outone where out_no=@out_no", new string[] { "@out_no=" + this.out_no });
            if (ls_pda == "Y")
            {
                txt_sarch.SetRawInputType(InputTypes.Null);
                txt_sarch.SetTextColor(Android.Graphics.Color.Gray);
            }


            // SUM returns nothing when there are no scan rows; TryParse then leaves lde_totalpda
            // at 0.
            string totalpda = baseclass.SqliteHelper.ExecuteScalar("select SUM(num) from pda_outmany where out_no=@out_no", new string[] { "@out_no=" + this.out_no });
            decimal lde_totalpda;
            decimal.TryParse(totalpda, out lde_totalpda);

            // The "0.###" format drops trailing zeros, so 12.500 shows as "12.5" and 3 as "3".
            txt_totalnum.Text = decimal.Parse(this.totalnum).ToString("0.###");
            txt_totalpda.Text = lde_totalpda.ToString("0.###");
            txt_sarch.RequestFocus();
        }
        /// <summary>
        /// Reloads adt_main. The LEFT JOIN keeps lines with no matching goodsno row, and their
        /// goods columns come back null. The correlated subquery puts the recorded quantity of each
        /// line in pdanum, and ifnull turns a line with no scans into 0.
        /// </summary>
        private void GetData()
        {
            string sqlStr = @"select outmany.out_no,outmany.outmanyid,outmany.manymemo,outmany.remark,outmany.num,outmany.seq,outmany.batchseq,outmany.validdate,outmany.location,
                    goodsno.goo_code,goodsno.goo_no,goodsno.goo_name,goodsno.goo_unit,goodsno.specnum,goodsno.spec,goodsno.content,goodsno.goodfunc,goodsno.barcode,
                    (select ifnull(SUM(num),0) from pda_outmany where pda_outmany.outmanyid=outmany.outmanyid) as pdanum
                    from outmany LEFT OUTER JOIN goodsno 
                    on outmany.goods_code=goodsno.goo_code 
                    where out_no=@out_no 
                    order by outmany.seq asc";
            adt_main = new DataTable();
            adt_main = baseclass.SqliteHelper.ExecuteDataTable(sqlStr, new string[] { "@out_no=" + this.out_no });
        }
        void List_main_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
        }
        /// <summary>
        /// ChildCount covers only the rows currently on screen, so only those are reset to white
        /// before the tapped row is highlighted; after that the tapped line becomes the target of
        /// later scans.
        /// </summary>
        public void List_main_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            for (int i = 0; i < list_main.ChildCount; i++)
            {
                View v = list_main.GetChildAt(i);
                v.SetBackgroundColor(Android.Graphics.Color.Rgb((int)255, (int)255, (int)255));
            }
            e.View.SetBackgroundColor(Android.Graphics.Color.Rgb((int)196, (int)237, (int)255));
            position = e.Position;
            DataRow dr = adt_main.Rows[e.Position];
            gooname = dr["goo_name"]?.ToString();
            outmanyid = dr["outmanyid"]?.ToString();
            goocode = dr["goo_code"]?.ToString();
            string s_num = dr["num"]?.ToString();
            decimal num;
            decimal.TryParse(s_num, out num);
            txt_checkgooname.Text = gooname;
        }
        /// <summary>
        /// Long press offers one dialog entry, which opens GoodsPhotoActivity with the row's
        /// trimmed goods code and name.
        /// </summary>
        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            DataRow row = (DataRow)adt_main.Rows[e.Position];
            string ls_goocode = row["goo_code"]?.ToString();
            string ls_gooname = row["goo_name"]?.ToString();
            AlertDialog alertDialog = null;
            AlertDialog.Builder builder = null;
            builder = new AlertDialog.Builder(this);
            //指定列表数组
            string[] players = new string[] { "查看图片" };
            //设置列表对话框
            alertDialog = builder.SetIcon(Resource.Drawable.IconBlue)
                .SetTitle("")
                .SetItems(players, (_o, _e) =>
                {
                    string select = players[_e.Which];
                    //打开图片窗
                    Intent it = new Intent();
                    Bundle b = new Bundle();
                    b.PutString("goocode", ls_goocode.Trim());
                    b.PutString("gooname", ls_gooname.Trim());
                    it.PutExtras(b);
                    it.SetClass(this, typeof(GoodsPhotoActivity));
                    this.StartActivity(it);
                }).Create();
            alertDialog.Show();//显示对话框
            RunOnUiThread(() =>
            {
                alertDialog.Show();
            });
        }

        /// <summary>
        /// 手动选择出货单
        /// </summary>
        public void ManualOutOne(int position)
        {
            this.UIVisibility(layer_main, ViewStates.Visible);
            DataRow dr = adt_main.Rows[position];
            gooname = dr["goo_name"]?.ToString();
            outmanyid = dr["outmanyid"]?.ToString();
            string s_num = dr["num"]?.ToString();
            goocode = dr["goo_code"]?.ToString();
            decimal num;
            decimal.TryParse(s_num, out num);

            txt_checkgooname.Text = gooname;
            decimal totalnum = (decimal)baseclass.SqliteHelper.ExecuteScalarNum("select SUM(num) from pda_outmany where outmanyid=@outmanyid", new string[] { "@outmanyid=" + this.outmanyid });
            if (totalnum < 0) totalnum = 0;
            if (num > totalnum)//没有完成
            {
                this.outmany_hint_submit.Enabled = true;
                this.outmany_hint_complete.Checked = true;
                this.outmany_hint_title.Text = "请填出货数量或缺货数量";
                this.outmany_hint_num.Text = (num - totalnum).ToString("0.###");
            }
            else
            {
                this.outmany_hint_submit.Enabled = false;
                this.outmany_hint_title.Text = "该明细已录完";
                this.outmany_hint_num.Text = "";
            }

        }

        /// <summary>
        /// Records a typed quantity for the row at position. An empty field is rejected; "0" is
        /// sent when the complete option is checked and "-1" when the lack option is checked. After
        /// success, the typed amount is added to the displayed PDA total and the list is reloaded.
        /// </summary>
        private void Outmany_hint_submit_Click(object sender, EventArgs e)
        {
            this.UIVisibility(layer_main, ViewStates.Gone);
            Tools.HideKeyboard(this);
            DataRow dr = adt_main.Rows[position];
            gooname = dr["goo_name"]?.ToString();
            outmanyid = dr["outmanyid"]?.ToString();
            // This local variable hides the goocode field, so the field is not changed here.
            string goocode = dr["goo_code"]?.ToString();

            string s_num = this.outmany_hint_num.Text;
            if (s_num == "")
            {
                ShowAlter(this, "出货数量不能为空", "提示：");
                return;
            }
            decimal receiveNum;
            // A value that does not parse leaves receiveNum at 0 for the on-screen total, while
            // the raw text is still what AddOutMany receives.
            decimal.TryParse(s_num, out receiveNum);
            string radiotype = "0";
            if (this.outmany_hint_complete.Checked) radiotype = "0";
            if (this.outmany_hint_lack.Checked) radiotype = "-1";
            //提交手动出货数量
            if (!BillUpdate.AddOutMany(out_no, outmanyid, s_num, goocode, radiotype, "Y", new System.Collections.Hashtable(), out string errText))
            {
                ShowAlter(this, errText, "提示：");
                return;
            }
            decimal totalPdla = 0;
            decimal.TryParse(txt_totalpda.Text, out totalPdla);
            txt_totalpda.Text = (totalPdla + receiveNum).ToString("0.###");
            GetData();
            list_main.Adapter = new OutManyFwAdapter(this, adt_main);
        }
        /// <summary>
        /// 快递
        /// </summary>
        private void Btn_express_Click(object sender, EventArgs e)
        {
            Bundle b = new Bundle();
            b.PutString("out_no", out_no);
            totalnum = this.Intent.GetStringExtra("totalnum");

            Intent it = new Intent();
            it.PutExtras(b);
            it.SetClass(this, typeof(OutManyExpressActivity));
            this.StartActivity(it);
            OverridePendingTransition(Resource.Animation.push_left_in, Resource.Animation.push_left_out);
        }

        /// <summary>
        /// 完成出货单
        /// </summary>
        private void Btn_end_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            new Thread(new ThreadStart(delegate
            {
                if (!IsLogin(menu)) return;
                menu.ShowMessage("正在上传,请稍后...");
                if (ErpSend.sendOutOneFw(out_no))
                {
                    RunOnUiThread(() =>
                    {
                        Search();
                    });
                }
                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();
            })).Start();
        }



        /// <summary>
        /// 查询btn事件
        /// </summary>
        private void Btn_sarch_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            Search();
        }

        //检测防伪规格数
        private void CheckSpecNum()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            LayoutInflater inflater = LayoutInflater.From(this);
            EditText layout = new EditText(this);
            layout.InputType = InputTypes.ClassNumber;
            layout.SetFilters(new IInputFilter[] { new Android.Text.InputFilterLengthFilter(2) });
            layout.Gravity = GravityFlags.Center;
            alert.SetView(layout);
            alert.SetTitle("提示：");
            alert.SetMessage("请输入防伪码规格数(每件有多少支)");
            alert.SetNegativeButton("确定", (o, e) =>
            {
                string ls_txt = layout.Text;
                if (ls_txt == "")
                {
                    ShowAlter(this, "不能为空", "提示：");
                    return;
                }
                if (!int.TryParse(ls_txt, out this.speceNum))
                {
                    ShowAlter(this, "输入有误", "提示：");
                    return;
                }
                else
                {
                    if (this.speceNum < 0)
                    {
                        this.speceNum = -1;
                        ShowAlter(this, "不能小于0", "提示：");
                        return;
                    }
                    else
                    {
                        if (this.speceNum > 500)
                        {
                            this.speceNum = -1;
                            ShowAlter(this, "不能大于500", "提示：");
                            return;
                        }
                            

                    }
                }
            });
            alert.SetPositiveButton("取消", (o, e) =>
            {
            });
            UIBuilderShow(this, alert);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="as_scan">扫描</param>
        public void Search(string as_scan = "")
        {
            Tools.HideKeyboard(this);
            if (speceNum < 0)
            {
                CheckSpecNum();
                return;
            }

            //扫描如果不为空则替换
            if (!string.IsNullOrEmpty(as_scan))
            {
                // A value passed in as as_scan replaces whatever is in the box, so both input
                // paths continue the same way.
                txt_sarch.Text = as_scan;
            }
            //判断是否为扫描
            DataTable dt = adt_main;
            if (txt_sarch.Text.Trim() != "")
            {
                string barcode = txt_sarch.Text.Trim();
                // The box is cleared before validation, so a rejected code must be scanned again.
                txt_sarch.Text = "";
                if (!barcode.StartsWith("http"))
                {
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码不是防窜码", "提示：");
                    return;
                }
                if (barcode.Length > 30)
                {
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码不是防窜码", "提示：");
                    return;
                }
                if (barcode.IndexOf("c=") == -1)
                {
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码不是防窜码", "提示：");
                    return;
                }
                //处理扫描防伪码
                string security = barcode.Substring(barcode.IndexOf("c="));
                string filenumber = security.Substring(security.IndexOf("_") + 1);//去掉“主防数”部分，其实就是拿一个尾数

                // A tail beginning with "9" records speceNum units in one call; any other tail
                // records a single unit.
                if (filenumber.StartsWith("9"))
                {
                    if (!BillUpdate.AddOutManyFw(out_no, outmanyid, speceNum, goocode, barcode, out String ls_msg))
                    {
                        ShowAlter(this, ls_msg, "提示：");
                        txt_sarch.RequestFocus();
                        return;
                    }
                }
                else
                {
                    if (!BillUpdate.AddOutManyFw(out_no, outmanyid, 1, goocode, barcode, out String ls_msg))
                    {
                        ShowAlter(this, ls_msg, "提示：");
                        txt_sarch.RequestFocus();
                        return;
                    }
                }
                // The worker thread only posts back to the UI thread. There the displayed total
                // grows by the same amount that was recorded, speceNum or 1, and the list is
                // rebuilt.
                new Thread(new ThreadStart(delegate
                {
                    RunOnUiThread(() =>
                    {
                        //保存成功，更新总pda
                        decimal totalPdla = 0;
                        decimal.TryParse(txt_totalpda.Text, out totalPdla);
                        txt_totalpda.Text = (totalPdla + (filenumber.StartsWith("9") ? speceNum : 1)).ToString("0.###");
                        txt_sarch.RequestFocus();
                        //更新列表
                        GetData();
                        list_main.Adapter = new OutManyFwAdapter(this, adt_main);
                    });
                })).Start();
            }
            else
            {
                // With an empty box nothing is recorded; only the clear icon is hidden.
                this.UIVisibility(iv_pwdClear, ViewStates.Gone);
            }
            // This runs on every path that reaches it, so after a successful scan the list is
            // reloaded here and again by the posted update above.
            RunOnUiThread(() =>
            {
                GetData();
                list_main.Adapter = new OutManyFwAdapter(this, adt_main);
                txt_sarch.RequestFocus();
            });
        }

        /// <summary>
        /// Saves the "name" value that OnCreate shows in a toast after a restore.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("name", "outone");//savedInstanceState
            base.OnSaveInstanceState(outState);
        }
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(OutOneFwActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// The Back key-down is consumed here by navigating to OutOneFwActivity, and returning true
        /// stops the default finish-only behaviour.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, typeof(OutOneFwActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
    /// <summary>
    /// adapter
    /// </summary>
    public class OutManyFwAdapter : BaseAdapter<DataTable>
    {
        DataTable tables;
        Activity context;
        /// <summary>
        /// Time of the last accepted manual-ship press; it is shared by every row's button in this
        /// adapter instance and resets whenever the activity creates a new adapter.
        /// </summary>
        DateTime clickDate;

        public OutManyFwAdapter(Activity context, DataTable tables) : base()
        {
            this.tables = tables;
            this.context = context;
        }
        public override int Count
        {
            get { return tables.Rows.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override DataTable this[int position]
        {
            get { return tables; }
        }
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }
        /// <summary>
        /// Builds a row using the ViewHolder kept in the view's Tag. A fresh view is inflated and
        /// its controls are looked up once, and a recycled view reuses its holder. The row is then
        /// filled from the DataTable.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;

            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.outmany_list_fw, null);
                int id = (int)view.Tag;
                holder = new ViewHolder();
                holder.outno = view.FindViewById<TextView>(Resource.Id.outno);
                holder.cus = view.FindViewById<TextView>(Resource.Id.cus);
                holder.outdate = view.FindViewById<TextView>(Resource.Id.outdate);
                holder.totalpiece = view.FindViewById<TextView>(Resource.Id.totalpiece);
                holder.totalnum = view.FindViewById<TextView>(Resource.Id.totalnum);
                holder.pdanum = view.FindViewById<TextView>(Resource.Id.pdanum);
                holder.type = view.FindViewById<TextView>(Resource.Id.type);
                holder.barcode = view.FindViewById<TextView>(Resource.Id.barcode);
                holder.submit = view.FindViewById<Button>(Resource.Id.submit);
                holder.pos = position;
                view.Tag = holder;//储存holder到视图的tag中，用于重复使用     
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }
            string outno = tables.Rows[position]["out_no"]?.ToString();
            string ls_outmanyid = tables.Rows[position]["outmanyid"]?.ToString();
            string qty = tables.Rows[position]["num"]?.ToString();//总数
            string spec = tables.Rows[position]["specnum"]?.ToString();//每箱数量
            string barcode = tables.Rows[position]["barcode"]?.ToString();
            string goocode = tables.Rows[position]["goo_code"]?.ToString();
            string gooname = tables.Rows[position]["goo_name"]?.ToString();
            string gooNo = tables.Rows[position]["goo_no"]?.ToString();
            string spec2 = tables.Rows[position]["manymemo"]?.ToString();
            string gooPos = tables.Rows[position]["content"]?.ToString();//产地产商
            string gooUnit = tables.Rows[position]["goo_unit"]?.ToString();//单位
            string batchseq = tables.Rows[position]["batchseq"]?.ToString();//批次

            // When a product has no barcode, its goo_no is shown in its place.
            if (string.IsNullOrEmpty(barcode))
            {
                barcode = tables.Rows[position]["goo_no"]?.ToString();
            }

            // The piece count is num divided by specnum. TryParse overwrites the initial 1s with 0
            // on failure, so the zero check restores a divisor of 1. Example: num 24 with specnum
            // 6 shows "4件"; an empty specnum shows "24件".
            decimal totalnum = 1, allspec = 1;
            decimal.TryParse(qty, out totalnum);
            decimal.TryParse(spec, out allspec);
            if (allspec == 0) allspec = 1;

            holder.outno.Text = gooname + " " + spec2;
            holder.type.Tag = ls_outmanyid;
            holder.cus.Text = gooNo + "-" + gooPos + "/" + gooUnit;
            holder.outdate.Text = "批次:" + batchseq;
            holder.barcode.Text = "条码:" + barcode;
            holder.totalpiece.Text = (totalnum / allspec).ToString("0.###") + "件";
            holder.totalnum.Text = totalnum.ToString("0.###");

            string pdanum = tables.Rows[position]["pdanum"]?.ToString();
            decimal lde_pdanum;
            decimal.TryParse(pdanum, out lde_pdanum);
            holder.pdanum.Text = lde_pdanum.ToString("0.###");
            // Chooses the row's status from the recorded quantity. Example for num 10: pdanum 0
            // gives 未处理, pdanum 4 gives 未扫完, and pdanum 10 or 12 gives 已扫完 with the button
            // disabled.
            if (holder.type.Tag?.ToString() == ls_outmanyid)
            {
                if (lde_pdanum <= 0)
                {
                    holder.type.Text = "未处理";
                    holder.submit.Text = "手动发货";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Color.White);
                    holder.submit.SetBackgroundResource(Resource.Mipmap.btn_up);
                }
                if (lde_pdanum > 0 && lde_pdanum < totalnum)
                {
                    holder.type.Text = "未扫完";
                    holder.submit.Text = "手动发货";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Color.White);
                    holder.submit.SetBackgroundResource(Resource.Mipmap.btn_up);
                }
                if (lde_pdanum >= totalnum)
                {
                    holder.type.Text = "已扫完";
                    holder.submit.Text = "已扫完";
                    holder.submit.Enabled = false;
                    holder.submit.SetTextColor(Color.Gray);
                    holder.submit.SetBackgroundResource(Resource.Mipmap.btn_edit);
                }
            }
            // A handler is added each time the row is bound. It acts only while the holder's tag
            // still equals the line id captured here, and it ignores presses within 200 ms of the
            // last accepted one. It then copies the selection into the activity and opens
            // ManualOutOne.
            holder.submit.Click += (object sender, EventArgs args) =>
            {
                if (holder.type.Tag?.ToString() == ls_outmanyid)
                {
                    //解决重复提交
                    if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                            return;
                    clickDate = DateTime.Now;
                    ((OutManyFwActivity)context).position = position;
                    ((OutManyFwActivity)context).gooname = holder.outno.Text;
                    ((OutManyFwActivity)context).outmanyid = holder.type.Tag?.ToString();
                    TextView goo = context.FindViewById<TextView>(Resource.Id.txt_checkgooname);
                    goo.Text = holder.outno.Text;
                    AdapterView.ItemClickEventArgs ee = new AdapterView.ItemClickEventArgs(null, view, position, 0);
                    ((OutManyFwActivity)context).ManualOutOne(position);
                }
            };
            return view;
        }
        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView outno;
            public TextView cus;
            public TextView outdate;
            public TextView totalpiece;
            public TextView totalnum;
            public TextView type;
            public TextView pdanum;
            public TextView barcode;
            public Button submit;
            public int pos;
        }
    }
}
