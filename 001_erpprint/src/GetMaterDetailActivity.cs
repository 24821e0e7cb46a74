/*
 * Shows the detail lines of one material-requisition bill, named by the gm_no Intent extra, from
 * local SQLite tables, and records picked quantities against them. OnCreate wires the controls and
 * locks the finish button and search box when pda_upload is "Y". It then loads rows through
 * GetData and shows the bill total beside the sum already recorded. Search handles typed or
 * scanned text: a goods QR code is recorded through BillUpdate.AddGetMaterDetail, a plain barcode
 * or goods number scrolls to its line, and an empty box reloads. When a scan is refused while
 * BillUpdate.GetMaterDetailID is set, ManualOutOne opens an overlay for the remaining quantity,
 * and its submit handler records it for the row kept in position; the finish button uploads
 * through ErpSend on a background thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Text;
using System;
using baseclass;
using System.Threading;
using System.Data;
using System.Collections;

namespace erp.print
{
    [Activity(Label = "领料单明细")]
    public class GetMaterDetailActivity : BaseActivity
    {
        
      
        /// <summary>
        /// Bill number read from the Intent; it parameterises every query here and is passed back
        /// as the "gm_no" extra whenever this screen returns to GetMaterMainActivity.
        /// </summary>
        private string gm_no;
        private ListView list_main;
        /// <summary>
        /// Detail rows in seq order; list positions map one to one onto its rows. Each refresh
        /// replaces the table and binds a new GetMaterDetailAdapter to it.
        /// </summary>
        private DataTable adt_main;
        private EditText txt_sarch;
        private TextView txt_totalnum;
        private TextView txt_totalpda;
        private TextView txt_checkgooname;
        private RadioButton rb_box;
        private RadioButton rb_piece;
        private ImageView iv_pwdClear;
        private TitleBar menu;
        public string gm_detailid;              //单号+明细
        public string gooname;             //产品
 
        /// <summary>
        /// Row index read by Outmany_hint_submit_Click; it stays -1 until a row is clicked or
        /// ManualOutOne runs, so submit depends on one of them having set it.
        /// </summary>
        public int position = -1;
        /// <summary>
        /// Remainder-entry overlay and its children; cancel only hides it, while submit hides it
        /// and records the typed quantity.
        /// </summary>
        RelativeLayout layer_main = null;
        LinearLayout outmany_hint_layer = null;
        RadioButton outmany_hint_lack = null;
        EditText outmany_hint_num = null;
        TextView outmany_hint_title = null;
        Button outmany_hint_cancel = null;
        Button outmany_hint_submit = null;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            base.RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.getmaterdetail);

          

            gm_no = Intent.GetStringExtra("gm_no");
            // The saved state holds only the "name" value written in OnSaveInstanceState, so a
            // recreated activity toasts "onCreate --->  outone".
            if (savedInstanceState != null)
            {
                String name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }
            // Menu1 and the back arrow both return to GetMaterMainActivity with gm_no, and Menu2
            // goes to MainActivity; each calls Finish so this screen is not left beneath the new
            // one.
            menu = new TitleBar(this, string .Format("单号:{0}",gm_no), new string[] { "返回领料单", "返回首页" });
            menu.Menu1_Click += delegate
            {
                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("gm_no", gm_no);
                intent.PutExtras(bundle);
                intent.SetClass(this, typeof(GetMaterMainActivity));
                this.StartActivity(intent);
                this.Finish();
            };
            menu.Menu2_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            menu.Back_Click += delegate
            {
                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("gm_no", gm_no);
                intent.PutExtras(bundle);
                intent.SetClass(this, typeof(GetMaterMainActivity));
                this.StartActivity(intent);
                this.Finish();
            };


            #region 关联控件
            txt_sarch = FindViewById<EditText>(Resource.Id.getmane_sarch);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            Button btn_sarch = FindViewById<Button>(Resource.Id.getmane_btn_sarch);
            Button btn_end = FindViewById<Button>(Resource.Id.getmane_check);
            list_main = FindViewById<ListView>(Resource.Id.list2);
            txt_totalnum = FindViewById<TextView>(Resource.Id.taper_totalnum);
            txt_totalpda = FindViewById<TextView>(Resource.Id.taper_totalpda);
            txt_checkgooname = FindViewById<TextView>(Resource.Id.taper_tvgoodsname);
            rb_box = FindViewById<RadioButton>(Resource.Id.taper_check_box);
            rb_piece = FindViewById<RadioButton>(Resource.Id.taper_check_piece);

             layer_main = FindViewById<RelativeLayout>(Resource.Id.outmany_hint_layer);
             outmany_hint_layer = FindViewById<LinearLayout>(Resource.Id.outmany_linear);
             outmany_hint_lack = FindViewById<RadioButton>(Resource.Id.outmany_hint_item1);
             outmany_hint_num = FindViewById<EditText>(Resource.Id.outmany_hint_edit);
             outmany_hint_title = FindViewById<TextView>(Resource.Id.outmany_hint_title);
             outmany_hint_cancel = FindViewById<Button>(Resource.Id.outmany_hint_btncancel);
             outmany_hint_submit = FindViewById<Button>(Resource.Id.outmany_hint_btncomfirm);

            // A click handler makes the overlay clickable, so taps on it are consumed instead of
            // reaching the list below.
            layer_main.Click += delegate
            {

            };
            outmany_hint_cancel.Click += delegate
            {
                this.UIVisibility(layer_main, ViewStates.Gone);
            };
            outmany_hint_submit.Click += Outmany_hint_submit_Click;
            #endregion
            btn_sarch.Click += Btn_sarch_Click;
            // Enter is marked handled on both key-down and key-up so the field does not act on it,
            // but the search runs only on key-down, once per press.
            txt_sarch.KeyPress += delegate (object sender, View.KeyEventArgs e) //输入物料
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down)
                {

                    Search("");


                }
            };
            iv_pwdClear.Click += delegate //查询 清除操作
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            btn_end.Click += Btn_end_Click;
            list_main.ItemClick += List_main_ItemClick;
            list_main.ItemLongClick += List_main_ItemLongClick;
            list_main.ItemSelected += List_main_ItemSelected;


           // When pda_upload is "Y", the finish button shows a completed label and is disabled;
           // the same flag is read again below to lock the search box.
           string ls_upload= SqliteHelper.ExecuteScalar("select pda_upload from pdagetmatermain where gm_no=@gm_no", new string[] { "@gm_no=" + gm_no });
            if (ls_upload == "Y")
            {
                btn_end.Text = "已完成";
                btn_end.Enabled = false;
            }

            this.GetData();

            list_main.Adapter = new GetMaterDetailAdapter(this, adt_main);

            string _ls_upload = SqliteHelper.ExecuteScalar("select pda_upload from pdagetmatermain where gm_no=@gm_no", new string[] { "@gm_no=" + gm_no });
            if (_ls_upload == "Y")
            {
                // With a null raw input type the field takes no keyboard input; the grey text
                // shows it is locked.
                txt_sarch.SetRawInputType(InputTypes.Null);
                txt_sarch.SetTextColor(Color.Gray);
            }
            // decimal.Parse needs a numeric totalnum for this gm_no and throws otherwise. SUM is
            // NULL when no pda rows exist, so TryParse leaves 0. Example: totalnum 12.500 shows
            // "12.5", and no scans shows "0".
            string ls_totalnum = SqliteHelper.ExecuteScalar("select totalnum from getmatermain where gm_no=@gm_no", new string[] { "@gm_no=" + gm_no });

            string _ls_totalpda = SqliteHelper.ExecuteScalar("select SUM(num) from pdagetmaterdetail where gm_no=@gm_no", new string[] { "@gm_no=" + gm_no });

            decimal ldc_totalpda;
            decimal.TryParse(_ls_totalpda, out ldc_totalpda);
            txt_totalnum.Text = decimal.Parse(ls_totalnum).ToString("0.###");
            txt_totalpda.Text = ldc_totalpda.ToString("0.###");
            txt_sarch.RequestFocus();
        }

        /// <summary>
        /// The LEFT OUTER JOIN keeps detail lines whose goo_code has no goodsno entry, with empty
        /// goods columns. The pdanum subquery sums quantities already recorded per line, and ifnull
        /// makes a line with none read 0.
        /// </summary>
        private void GetData()
        {
            string ls_sql = "select getmaterdetail.gm_no,getmaterdetail.gm_detailid,getmaterdetail.quanty,getmaterdetail.seq,getmaterdetail.batchseq,getmaterdetail.validdate,getmaterdetail.location,\r\n                    goodsno.goo_code,goodsno.goo_no,goodsno.goo_name,goodsno.goo_unit,goodsno.specnum,goodsno.spec,goodsno.content,goodsno.goodfunc,goodsno.barcode,\r\n                    (select ifnull(SUM(num),0) from pdagetmaterdetail where pdagetmaterdetail.gm_no=getmaterdetail.gm_no and pdagetmaterdetail.gm_detailid=getmaterdetail.gm_detailid) as pdanum\r\n                    from getmaterdetail LEFT OUTER JOIN goodsno \r\n                    on getmaterdetail.goo_code=goodsno.goo_code \r\n                    where gm_no=@gm_no \r\n                    order by getmaterdetail.seq asc";
            adt_main = new DataTable();
            adt_main = SqliteHelper.ExecuteDataTable(ls_sql, new string[] { "@gm_no=" + gm_no });
        }

      

        private void List_main_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {

        }

        /// <summary>
        /// A ListView holds child views only for visible rows, so only those are reset to white
        /// before the clicked row is highlighted. The row's position, name and gm_detailid are then
        /// kept for later handlers.
        /// </summary>
        public void List_main_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {

            for (int i = 0; i < list_main.ChildCount; i++)
            {
                View view2 = list_main.GetChildAt(i);
                view2.SetBackgroundColor(Color.Rgb(255, 255, 255));
            }
            e.View.SetBackgroundColor(Color.Rgb(196, 237, 255));

            position = e.Position;
            DataRow dr = adt_main.Rows[e.Position];

            gooname = dr["goo_name"].ToString();
            gm_detailid = dr["gm_detailid"].ToString();
            string quanty = dr["quanty"].ToString();
            string goo_code = dr["goo_code"].ToString();
            decimal specnum;
            decimal.TryParse(quanty, out specnum);
            this.txt_checkgooname.Text = gooname;
        }
        /// <summary>
        /// A long press offers a single dialog entry that opens GoodsPhotoActivity with the row's
        /// trimmed goo_code and goo_name.
        /// </summary>
        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            DataRow dr = this.adt_main.Rows[e.Position];
            string ls_goocode = dr["goo_code"].ToString();
            string ls_gooname = dr["goo_name"].ToString();

            AlertDialog alertDialog = null;
            AlertDialog.Builder builder = null;
            builder = new AlertDialog.Builder(this);
            var players = new string[] { "查看图片" };
            alertDialog = builder.SetIcon(Resource.Drawable.erp).SetTitle("").SetItems(players, (_o, _e) =>
            {
                var player = players[_e.Which];
                Intent intent_up = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("goocode", ls_goocode.Trim());
                bundle.PutString("gooname", ls_gooname.Trim());
                intent_up.PutExtras(bundle);
                intent_up.SetClass(this, typeof(GoodsPhotoActivity));
                StartActivity(intent_up);
            }).Create();
            alertDialog.Show();
            RunOnUiThread(() =>
            {
                alertDialog.Show();
            });
        }

        /// <summary>
        /// Proceeds only when BillUpdate.GetMaterDetailID is set; Search calls this after
        /// AddGetMaterDetail refuses a scan in that state, and otherwise the user is told to scan
        /// the product first. The chosen row is remembered in position for the submit handler.
        /// </summary>
        public void ManualOutOne( int position)
        {
            if (string.IsNullOrEmpty(BillUpdate.GetMaterDetailID))
            {
                MP3Sound(false);
                ShowAlter(this, "请先扫描需要补尾数的产品二维码", "提示：");
                return;
            }
            this.UIVisibility(layer_main, ViewStates.Visible);
            DataRow dr = this.adt_main.Rows[position];
            this.position = position;
            gooname = dr["goo_name"].ToString();
            gm_detailid = dr["gm_detailid"].ToString();
            string quanty = dr["quanty"].ToString();
            string goo_code = dr["goo_code"].ToString();
            decimal specnum;
            decimal.TryParse(quanty, out specnum);
            this.txt_checkgooname.Text = gooname;
            this.outmany_hint_lack.Text = gooname;
            // The remainder is the line's quanty minus everything recorded for it, with a negative
            // sum treated as 0. Example: quanty 10 with 7.5 recorded prefills 2.5 and enables
            // submit; quanty 10 with 10 recorded disables submit and clears the field.
            decimal pdanum = (decimal)SqliteHelper.ExecuteScalarNum("select SUM(num) from pdagetmaterdetail where gm_no=@gm_no and gm_detailid=@gm_detailid", new string[] { "@gm_no=" + gm_no, "@gm_detailid=" + gm_detailid });
            if (pdanum < 0)
            {
                pdanum = 0;
            }
            if (specnum > pdanum)
            {
                outmany_hint_submit.Enabled = true;
                outmany_hint_title.Text = "请填领料尾数,当前数量还差" + (specnum - pdanum).ToString("0.###");
                outmany_hint_num.Text = (specnum - pdanum).ToString("0.###");
            }
            else
            {
                outmany_hint_submit.Enabled = false;
                outmany_hint_title.Text = "该明细已录完";
                outmany_hint_num.Text = "";
            }
        }
        //补尾数
        private void Outmany_hint_submit_Click(object sender, EventArgs e)
        {
            // The overlay is hidden before validation, so an empty quantity ends with an alert and
            // the overlay closed.
            this.UIVisibility(layer_main, ViewStates.Gone);
            Tools.HideKeyboard(this);
            DataRow dr = this.adt_main.Rows[position];
            gooname = dr["goo_name"].ToString();
            gm_detailid = dr["gm_detailid"].ToString();
            string quanty = dr["quanty"].ToString();
            string goo_code = dr["goo_code"].ToString();
            decimal specnum;
            decimal.TryParse(quanty, out specnum);
            string ls_num = this.outmany_hint_num.Text;
            if (ls_num == "")
            {
                ShowAlter(this, "领料数量不能为空", "提示：");
                return;
            }
            decimal ldc_num;
            decimal.TryParse(ls_num, out ldc_num);
            // The pending BillUpdate.GetMaterDetailID is used here and then cleared, so another
            // remainder entry needs a fresh refused scan; with none pending, "0" is passed.
            string ls_seq = "0";
            if (string.IsNullOrEmpty(BillUpdate.GetMaterDetailID) == false)
            {
                ls_seq = BillUpdate.GetMaterDetailID;
                BillUpdate.GetMaterDetailID = "";
            }
            Hashtable ht = BillUpdate.GetMaterDetailHatable;//需要判定的条件

            string ls_Message;
            // On refusal only the message is shown; on success GetData and a new adapter show the
            // updated pdanum.
            if (BillUpdate.AddGetMaterDetail(gm_no, gm_detailid, ls_num, goo_code, ls_seq, "9999", ht, out ls_Message) == false)
            {
                ShowAlter(this, ls_Message, "提示：");
                return;
            }
            GetData();
            list_main.Adapter = new GetMaterDetailAdapter(this, adt_main);
 
        }
        /// <summary>
        /// The upload runs off the UI thread and stops if IsLogin returns false. After a successful
        /// ErpSend.SendGetMaterMain, Search runs on the UI thread and, with the box empty, reloads
        /// the list; ErpSend.Msg is shown in either case.
        /// </summary>
        private void Btn_end_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            Thread t = new Thread(new ThreadStart(() =>
            {

                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage("正在上传,请稍后...");
                if (ErpSend.SendGetMaterMain(gm_no))
                {
                    RunOnUiThread(() =>
                    {
                        Search();
          
                    });
                }

                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();


            }));
            t.Start();
            
        }
        private void Btn_sarch_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            this.Search();

        }
        /// <summary>
        /// When as_scan is given, it replaces the box text. The trimmed text then picks one of
        /// three paths, and a non-empty entry clears the box before it is processed.
        /// </summary>
        public void Search(string as_scan="")
        {
            Tools.HideKeyboard(this);
            if (string.IsNullOrEmpty(as_scan) == false)
            {
                txt_sarch.Text = as_scan;
            }
            DataTable _adt_main = this.adt_main;
            #region  扫描处理
            if (this.txt_sarch.Text.Trim() != "")//扫描
            {

                string ls_scan = this.txt_sarch.Text.Trim();
                this.txt_sarch.Text = "";

                Hashtable ht = new Hashtable();
                // ReadGoods returning true sends the text down the QR path; a non-empty ErrStr
                // still rejects it with a failure sound and an alert.
                if (ReadQRCode.ReadGoods(ls_scan, out ht))
                {
                    if (ReadQRCode.ErrStr != "")
                    {

                        RunOnUiThread(() => { this.UIVisibility(iv_pwdClear, ViewStates.Gone); });
                        Tools.HideKeyboard(this);
                        this.txt_sarch.RequestFocus();
                        MP3Sound(false);
                        ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                        return;
                    }
                    #region 扫描二维码
                    string ls_id;
                    string ls_goocode;
                    string ls_num;
                    string ls_seq;

                    ls_id = ht["id"].ToString();          //生产条码/配组明细id
                    ls_goocode = ht["code"].ToString();     //商品ID编码
                    ls_num = ht["num"].ToString();   //包装数量
                    ls_seq = ht["seq"].ToString();    //自编码
                    string ls_specnum = ht["specnum"].ToString();
                    string ls_gooname = "";
                    // The scanned goo_code must match a detail line of this bill. If it does not,
                    // the alert names the product, or shows a not-found marker when goodsno lacks
                    // it too.
                    string ls_gmdid = SqliteHelper.ExecuteScalar("select gm_detailid from getmaterdetail where gm_no=@gm_no and goo_code=@code",new string[] {"@gm_no="+ gm_no,"@code="+ ls_goocode });
                    if (string .IsNullOrEmpty (ls_gmdid))
                    {
                        string ls_name = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code",new string[] {"@code="+ ls_goocode });
                        if (string .IsNullOrEmpty (ls_name))
                        {
                            ls_name = "[未找到]";
                        }
                        RunOnUiThread(() => { this.UIVisibility(iv_pwdClear, ViewStates.Gone); });
                        Tools.HideKeyboard(this);
                        this.txt_sarch.RequestFocus();
                        MP3Sound(false);
                        ShowAlter(this, string .Format("扫描的二维码不在当前的领料明细内,扫描的产品为:\n{0}", ls_name), "提示：");
                        return;
                    }
                  
                    string ls_msg;
                    // When AddGetMaterDetail refuses and BillUpdate.GetMaterDetailID is set, the
                    // first row with the same goo_code gets the remainder overlay instead of an
                    // alert; with no such row, the refusal message is shown.
                    if (BillUpdate.AddGetMaterDetail(gm_no, ls_gmdid,ls_num, ls_goocode, ls_id, ls_seq, ht, out ls_msg) == false)
                    {
                        MP3Sound(false);
                        if (string.IsNullOrEmpty(BillUpdate.GetMaterDetailID) == false)
                        {
                            int ls_row = -1;
                            foreach (DataRow item in adt_main.Rows)
                            {
                                if (item["goo_code"].ToString() == ls_goocode)
                                {
                                    ls_row = adt_main.Rows.IndexOf(item);
                                    break;
                                }
                            }
                            if (ls_row != -1)
                            {
                                ManualOutOne(ls_row);
                                return;
                            }
                        }
                        ShowAlter(this, ls_msg, "提示：");
                        this.txt_sarch.RequestFocus();
                        return;
                    }
                    ls_gooname = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code", new string[] { "@code=" + ls_goocode });
                    #endregion
                    // After a 200 ms pause on a worker thread, the UI thread shows the last
                    // product, adds the scanned num to the displayed total and reloads. Example:
                    // "7.5" shown and num "2" give "9.5". decimal.Parse throws if num is not
                    // numeric.
                    Thread t = new Thread(new ThreadStart(() =>
                    {
                        Thread.Sleep(200);

                        Tools.HideKeyboard(this);
                        RunOnUiThread(() =>
                        {

                            this.txt_checkgooname.Text = string.Format("上一个结果:{0}", ls_gooname);
                            decimal ldc_pdanum;
                            ldc_pdanum = 0;
                            decimal.TryParse(this.txt_totalpda.Text, out ldc_pdanum);
                            this.txt_totalpda.Text = (ldc_pdanum + decimal.Parse(ls_num)).ToString("0.###");

                            this.txt_sarch.Focusable = true;
                            this.txt_sarch.RequestFocus();
                            GetData();
                            list_main.Adapter = new GetMaterDetailAdapter(this, adt_main);
                        });

                    }));
                    t.Start();
                    return;

                }
                else
                { 
                    // Text that is not a QR code is matched against goodsno barcode or goo_no; a
                    // match only scrolls to its line and records nothing.
                    string ls_code = SqliteHelper.ExecuteScalar("select goo_code from goodsno where barcode=@barcode or goo_no=@goo_no", new string[] { @"@barcode=" + ls_scan, @"@goo_no=" + ls_scan });
                    if (string.IsNullOrEmpty(ls_code))
                    {
                        RunOnUiThread(() => { this.UIVisibility(iv_pwdClear, ViewStates.Gone); });
                        Tools.HideKeyboard(this);
                        this.txt_sarch.RequestFocus();
                        MP3Sound(false);
                        ShowAlter(this, "扫描的可能是条码,但是未找到对应的产品,请重新扫描", "提示：");
                        return;
                    }
              
                    string ls_id = SqliteHelper.ExecuteScalar("select gm_detailid from getmaterdetail where gm_no=@gm_no and goo_code=@code", new string[] { "@gm_no=" +gm_no, "@code=" + ls_code });
                    if (string.IsNullOrEmpty(ls_id))
                    {
                        string ls_name = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code", new string[] { "@code=" + ls_code });
                        if (string.IsNullOrEmpty(ls_name))
                        {
                            ls_name = "[未找到]";
                        }
                        RunOnUiThread(() => { this.UIVisibility(iv_pwdClear, ViewStates.Gone); });
                        Tools.HideKeyboard(this);
                        this.txt_sarch.RequestFocus();
                        MP3Sound(false);
                        ShowAlter(this, string.Format("扫描的二维码不在当前的领料明细内,扫描的产品为:\n{0}", ls_name), "提示：");
                        return;
                    }
                    // If no loaded row has the trimmed goo_code, ls_position stays 0 and the list
                    // scrolls to the top.
                    int ls_position = 0;
                    foreach (DataRow dr in adt_main.Rows)
                    {
                        if (dr["goo_code"].ToString().Trim() == ls_code.Trim())
                        {
                            ls_position = adt_main.Rows.IndexOf(dr);
                            break;
                        }
                    }
                    list_main.SetSelection(ls_position);
                    return;
                }

            }
            #endregion


            // An empty box just reloads the rows and binds a fresh adapter.
            this.UIVisibility(iv_pwdClear, ViewStates.Gone);
            RunOnUiThread(() =>
            { 
                GetData();
                list_main.Adapter = new GetMaterDetailAdapter(this, adt_main);
                this.txt_sarch.RequestFocus();
               
            });


        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("name", "outone");
            base.OnSaveInstanceState(outState);
        }

 
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                BackToMain();
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        /// <summary>
        /// Back is consumed here on both key-down and key-up. Navigation fires only on the first
        /// key-down, so holding Back does not start GetMaterMainActivity repeatedly. Because the
        /// base dispatch is skipped for Back, this path does not reach OnKeyDown's Back branch.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                if (e.Action == KeyEventActions.Down && e.RepeatCount == 0)
                {
                    BackToMain();
                }
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
        /// <summary>
        /// Same destination and gm_no extra as the title bar's return actions; Finish removes this
        /// screen.
        /// </summary>
        private void BackToMain()
        {
            Intent intent = new Intent(this, typeof(GetMaterMainActivity));
            intent.PutExtra("gm_no", gm_no);
            this.StartActivity(intent);
            this.Finish();
        }
 
    }
}
