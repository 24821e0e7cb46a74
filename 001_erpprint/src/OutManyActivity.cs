/*
 * Shows the line items of one shipping order from a local SQLite store. It lets the user record
 * shipped quantities by scanning a QR code or through a manual-entry overlay, or upload the
 * finished order. The order number and expected total arrive as Intent extras. GetData reloads
 * adt_main with every line plus the quantity already recorded in pda_outmany, and after each
 * change the list is rebuilt with a new OutManyAdapter. The manual overlay is opened by
 * OutManyAdapter calling ManualOutOne and is submitted through Outmany_hint_submit_Click, and both
 * rely on the shared position field.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Android.Util;
using System.Data;
using System.Collections;
using baseclass;
using Android.Text;
using System.Threading;

namespace erp.print
{
    //出货单详细信息
    [Activity(Label = "出货单明细")]
    public class OutManyActivity : BaseActivity
    {
        private string out_no;
        private string totalnum;
        private ListView list_main;
        private DataTable adt_main;
        private EditText txt_sarch;
        private TextView txt_totalnum;
        private TextView txt_totalpda;
        private TextView txt_checkgooname;
        private ImageView iv_pwdClear;

        /// <summary>
        /// Row index of the last clicked or manually chosen line, -1 until one is chosen;
        /// Outmany_hint_submit_Click indexes adt_main with it, so a row must be selected before the
        /// overlay is submitted.
        /// </summary>
        public int position = -1;
        private TitleBar menu;

        /// <summary>
        /// These fields are public so OutManyAdapter's button handler can write the row's line id
        /// and name before calling ManualOutOne.
        /// </summary>
        public string outmanyid;
        public string gooname;


        /// <summary>
        /// Overlay container: ManualOutOne shows it, and the cancel and submit buttons hide it; the
        /// controls that follow make up the manual quantity form inside it.
        /// </summary>
        private RelativeLayout layer_main;
        private LinearLayout outmany_hint_layer;
        private RadioButton outmany_hint_complete;
        private RadioButton outmany_hint_lack;
        private EditText outmany_hint_num;
        private TextView outmany_hint_title;
        private Button outmany_hint_cancel;
        private Button outmany_hint_submit;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            //定义无标题栏
           
            RequestWindowFeature(WindowFeatures.NoTitle);
            //加载布局
            SetContentView(Resource.Layout.outmany_main);

            //取得PutExtras传过来的值
            out_no = Intent.GetStringExtra("out_no");
            // totalnum is later read with decimal.Parse, so a missing or non-numeric extra throws
            // during OnCreate.
            totalnum = Intent.GetStringExtra("totalnum");
            // The restored bundle carries only the fixed marker written by OnSaveInstanceState,
            // and it is only shown as a toast.
            if (savedInstanceState != null)
            {
                string name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }
            //调用自定义的TitleBar控件显示翻页按钮和文字标题
            menu = new TitleBar(this, string.Format("单号:{0}", out_no), new[] { "返回出货单", "返回首页" });
            //重写TitleBar对应翻页按钮的点击事件处理
            menu.Menu1_Click += delegate
            {
                StartActivity(new Intent(this, typeof(OutOneActivity)));
                Finish();
            };
            menu.Menu2_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += delegate
            {
                StartActivity(new Intent(this, typeof(OutOneActivity)));
                Finish();
            };
            //取得各页面按钮
            txt_sarch = FindViewById<EditText>(Resource.Id.tleditText1);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.logpwd_clear);
            Button btn_sarch = FindViewById<Button>(Resource.Id.tlbtn1);
            Button btn_end = FindViewById<Button>(Resource.Id.tlbtn_end);
            Button btn_express = FindViewById<Button>(Resource.Id.tlbtn_express);

            list_main = FindViewById<ListView>(Resource.Id.listView1);
            txt_totalnum = FindViewById<TextView>(Resource.Id.outonemain_totalnum);
            txt_totalpda = FindViewById<TextView>(Resource.Id.outonemain_totalpda);
            txt_checkgooname = FindViewById<TextView>(Resource.Id.outonemain_checkgoodname);

            layer_main = FindViewById<RelativeLayout>(Resource.Id.outmany_main_container);
            outmany_hint_layer = FindViewById<LinearLayout>(Resource.Id.outmany_hint_layer);
            outmany_hint_complete = FindViewById<RadioButton>(Resource.Id.radio_complete);
            outmany_hint_lack = FindViewById<RadioButton>(Resource.Id.radio_lack);
            outmany_hint_num = FindViewById<EditText>(Resource.Id.outmany_hint_num);
            outmany_hint_title = FindViewById<TextView>(Resource.Id.outmany_hint_title);
            outmany_hint_cancel = FindViewById<Button>(Resource.Id.outmany_hint_cancel);
            outmany_hint_submit = FindViewById<Button>(Resource.Id.outmany_hint_submit);

            //点击遮罩，没有任何响应，避免操作底下的菜单
            layer_main.Click += (a, b) =>
            {
            };
            //取消点击事件:隐藏对话框
            outmany_hint_cancel.Click += (a, b) =>
            {
                UIVisibility(layer_main, ViewStates.Gone);
            };
            //确定点击事件:提交当前行，刷新list
            outmany_hint_submit.Click += new EventHandler(Outmany_hint_submit_Click);

            //按扫描键开始查找
            btn_sarch.Click += new EventHandler(Btn_sarch_Click);
            //扫描文本框的键盘回车事件
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                // Handled is set for every Enter event, down and up, so the EditText never
                // receives Enter itself; Search runs once, on the down action.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down)
                {
                    Search();
                }

            };
            //清除编码过滤条件
            iv_pwdClear.Click += delegate (object o, EventArgs e)
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };

            //出货完成
            btn_end.Click += new EventHandler(Btn_end_Click);

            //出货快递
            btn_express.Click += new EventHandler(Btn_express_Click);

            //配置明细行的事件监听
            list_main.ItemClick += List_main_ItemClick;
            list_main.ItemLongClick += List_main_ItemLongClick;
            list_main.ItemSelected += List_main_ItemSelected;
            //如果PDA已上传则锁定该单的修改为只读状态
            string ls_uploadflag = SqliteHelper.ExecuteScalar("select pda_upload from pda_outone where out_no=@out_no", new[] { "@out_no=" + out_no });
            // A pda_upload value of "Y" marks an order that has already been uploaded; its finish
            // button is relabelled and disabled.
            if (ls_uploadflag == "Y")
            {
                btn_end.Text = "已完成";
                btn_end.Enabled = false;
            }

            //查询出货单内容
            GetData();
            list_main.Adapter = new OutManyAdapter(this, adt_main);
            //已上传则扫描框不可输入
            string ls_uploadflag1 = SqliteHelper.ExecuteScalar("select pda_upload from pda_outone where out_no=@out_no", new[] { "@out_no=" + out_no });
            // An uploaded order also gets a scan box with no input type and grey text, so it
            // cannot be typed into.
            if (ls_uploadflag1 == "Y")
            {
                txt_sarch.SetRawInputType(InputTypes.Null);
                txt_sarch.SetTextColor(Android.Graphics.Color.Gray);
            }
            //查找当前PDA更新数量
            string ls_pdanum = SqliteHelper.ExecuteScalar("select SUM(num) from pda_outmany where out_no=@out_no", new[] { "@out_no=" + out_no });
            Decimal pdanum;
            // If the summed quantity comes back empty or non-numeric, TryParse leaves pdanum at 0.
            Decimal.TryParse(ls_pdanum, out pdanum);
            // Both labels use "0.###"; for example, a total of 120.500 shows as 120.5.
            txt_totalnum.Text = decimal.Parse(totalnum).ToString("0.###");
            txt_totalpda.Text = pdanum.ToString("0.###");

            //初始加载焦点
            txt_sarch.RequestFocus();
        }
        private void GetData()
        {
            // Each line's pdanum is a correlated subquery summing that line's pda_outmany rows,
            // and ifnull gives 0 for lines never scanned. The LEFT JOIN keeps lines whose goods
            // code has no goodsno row, with the goods columns null. Ordering by seq fixes the row
            // order, so list positions match adt_main row indexes, and every handler here depends
            // on that.
            string sql = @"select outmany.out_no,outmany.outmanyid,outmany.manymemo,outmany.remark,outmany.num,outmany.seq,outmany.batchseq,outmany.validdate,outmany.location,
                    goodsno.goo_code,goodsno.goo_no,goodsno.goo_name,goodsno.goo_unit,goodsno.specnum,goodsno.spec,goodsno.content,goodsno.goodfunc,goodsno.barcode,
                    (select ifnull(SUM(num),0) from pda_outmany where pda_outmany.outmanyid=outmany.outmanyid) as pdanum
                    from outmany LEFT OUTER JOIN goodsno 
                    on outmany.goods_code=goodsno.goo_code 
                    where out_no=@out_no 
                    order by outmany.seq asc";
            // The table is replaced, not merged, so the list only shows the new rows once a new
            // adapter is set on it.
            adt_main = new DataTable();
            adt_main = SqliteHelper.ExecuteDataTable(sql, new[] { "@out_no=" + out_no });
        }

        private void List_main_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {

        }

        public void List_main_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            //点击某一行，给相应的行的背景着色
            for (int i = 0; i < list_main.ChildCount; i++)
            {
                View itemView = list_main.GetChildAt(i);
                itemView.SetBackgroundColor(Android.Graphics.Color.Rgb(255, 255, 255));
            }
            e.View.SetBackgroundColor(Android.Graphics.Color.Rgb(196, 237, 255));

            //将当前行的货品名称显示到txt_checkgooname中
            position = e.Position;
            DataRow dr = adt_main.Rows[e.Position];
            gooname = dr["goo_name"]?.ToString();
            outmanyid = dr["outmanyid"]?.ToString();
            string ls_num = dr["num"]?.ToString();
            string ls_goo_code = dr["goo_code"]?.ToString();
            Decimal num;
            Decimal.TryParse(ls_num, out num);
            txt_checkgooname.Text = gooname;
        }

        private void List_main_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            // A long press offers a single menu entry, which opens GoodsPhotoActivity with the
            // row's goods code and name, both trimmed.
            DataRow dr = adt_main.Rows[e.Position];
            string ls_goocode = dr["goo_code"]?.ToString();
            string ls_gooname = dr["goo_name"]?.ToString();

            AlertDialog alertDialog = null;
            var tb = new AlertDialog.Builder(this);
            var players = new string[]{
                            "查看图片",
            };
            alertDialog = tb
                .SetIcon(Resource.Mipmap.icon_247)
                .SetTitle("")
                .SetItems(players, (_o, _e) =>
                {
                    var at = players[_e.Which];

                    Intent intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("goocode", ls_goocode.Trim());
                    bundle.PutString("gooname", ls_gooname.Trim());
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(GoodsPhotoActivity));
                    this.StartActivity(intent);

                })
                .Create();
            alertDialog.Show();
            RunOnUiThread(() =>
            {
                alertDialog.Show();
            });
        }
        
        //手动确定某一行的出货数量:弹出窗口，默认填入剩余未扫描的数量
        public void ManualOutOne(int position)
        {
            //弹出层
            UIVisibility(layer_main, ViewStates.Visible);


            //将当前行的货品名称显示到txt_checkgooname中
            DataRow dr = adt_main.Rows[position];
            gooname = dr["goo_name"]?.ToString();
            outmanyid = dr["outmanyid"]?.ToString();
            string ls_num = dr["num"]?.ToString();
            string ls_goo_code = dr["goo_code"]?.ToString();
            Decimal num;
            Decimal.TryParse(ls_num, out num);
            txt_checkgooname.Text = gooname;
            // The recorded sum is clamped at 0 before being compared with the line quantity. For
            // example, num 10 with 4 recorded pre-fills 6 and enables submit; with 10 or more
            // recorded, submit is disabled and the field cleared.
            Decimal pdanum = (decimal)SqliteHelper.ExecuteScalarNum("select SUM(num) from pda_outmany where outmanyid=@outmanyid", new[] { "@outmanyid=" + outmanyid });
            if (pdanum < 0)
            {
                pdanum = 0;
            }
            if (num > pdanum)
            {
                outmany_hint_submit.Enabled = true;
                outmany_hint_complete.Checked = true;
                outmany_hint_title.Text = "请填出货数量或缺货数量";
                outmany_hint_num.Text = (num - pdanum).ToString("0.###");
            }
            else
            {
                outmany_hint_submit.Enabled = false;
                outmany_hint_title.Text = "该明细已录完";
                outmany_hint_num.Text = "";
            }

        }

        private void Outmany_hint_submit_Click(object sender, EventArgs e)
        {
            //隐藏弹出层
            UIVisibility(layer_main, ViewStates.Gone);
            Tools.HideKeyboard(this);

            // The row is read from the position saved when the overlay was opened, not from any
            // value kept in the overlay itself.
            DataRow dr = adt_main.Rows[position];
            gooname = dr["goo_name"]?.ToString();
            outmanyid = dr["outmanyid"]?.ToString();
            string ls_num = dr["num"]?.ToString();
            string ls_goo_code = dr["goo_code"]?.ToString();
            Decimal num;
            Decimal.TryParse(ls_num, out num);

            string ls_num1 = outmany_hint_num.Text;
            // Only an empty field is rejected. Text that does not parse leaves iReceiveNum at 0,
            // while the raw text ls_num1 is what goes to AddOutMany.
            if (ls_num1 == "")
            {
                ShowAlter(this, "出货数量不能为空", "提示：");
                return;
            }
            Decimal iReceiveNum;
            Decimal.TryParse(ls_num1, out iReceiveNum);
            // The radio choice becomes a type code: complete gives "0" and lack gives "-1".
            // Because lack is checked second, it wins if both are checked.
            string as_radiotype = "0";
            if (outmany_hint_complete.Checked)
            {
                as_radiotype = "0";
            }
            if (outmany_hint_lack.Checked)
            {
                as_radiotype = "-1";
            }
            
            //提交手动出货数量
            if (!BillUpdate.AddOutMany(out_no, outmanyid, ls_num1, ls_goo_code, as_radiotype,"Y",new Hashtable(),out string errText))
            {
                ShowAlter(this, errText, "提示：");
                return;
            }

            // The running total label is increased from its own current text rather than re-summed
            // from pda_outmany; for example, 30 plus 6 shows 36.
            Decimal total;
            Decimal.TryParse(txt_totalpda.Text, out total);
            txt_totalpda.Text = (total + iReceiveNum).ToString("0.###");
            GetData();
            list_main.Adapter = new OutManyAdapter(this, adt_main);
        }

        //出货快递
        private void Btn_express_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("out_no", out_no);
            // totalnum is read again, but only out_no is put into the bundle for
            // OutManyExpressActivity.
            totalnum = Intent.GetStringExtra("totalnum");
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(OutManyExpressActivity));
            this.StartActivity(intent);
            OverridePendingTransition(Resource.Animation.slide_right_in, Resource.Animation.slide_left_out);

        }

        private void Btn_end_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            // The upload runs on a worker thread after an IsLogin check; on success, Search is
            // posted to the UI thread to reload the list. The ErpSend.Msg result is shown whether
            // or not the upload succeeded.
            new Thread(delegate ()
            {
                if (!IsLogin(menu))
                {
                    return;
                }
                menu.ShowMessage("正在上传,请稍后...");
                //上传单据反馈
                if (ErpSend.sendOutOne(out_no) == true)
                {
                    RunOnUiThread(new Action(() =>
                    {
                        Search();
                    }));
                }
                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();
            }).Start();
        }
        private void Btn_sarch_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            Search();
        }
        /// <summary>
        /// 扫描二维码，将对应货品的数量计入当前出货明细
        /// </summary>
        public void Search(string as_scan="")
        {
            Tools.HideKeyboard(this);
            // A non-empty argument is written into the scan box, so scans passed in as an argument
            // follow the same path as typed input.
            if (!string.IsNullOrEmpty(as_scan))
            {
                txt_sarch.Text = as_scan;
            }
            DataTable dt = adt_main;
            // An empty box only hides the clear icon; the final block still reloads the list.
            if (txt_sarch.Text.Trim() != "")
            {
                string ls_qrcode = txt_sarch.Text.Trim();
                // The box is cleared before parsing, so the next scan starts empty even if this
                // one fails.
                txt_sarch.Text = "";
                Hashtable ht = new Hashtable();
                // A failed parse plays the failure sound, refocuses the scan box and shows
                // ReadQRCode.ErrStr.
                if (ReadQRCode.ReadGoods(ls_qrcode, out ht)==false)
                {
                    RunOnUiThread(new Action(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    }));

                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    
                    MP3Sound(false);
                    ShowAlter(this,  ReadQRCode.ErrStr, "提示：");
                    return;
                }
                // ErrStr is checked again after a successful parse, so a code that parses but
                // carries an error message is still rejected, in the same way.
                if (ReadQRCode.ErrStr != "")
                {
                    RunOnUiThread(new Action(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    }));

                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    
                    MP3Sound(false);
                    ShowAlter(this, ReadQRCode.ErrStr, "提示：");

                    return;
                }

                string id = ht["id"]?.ToString();
                string code = ht["code"]?.ToString();
                string num = ht["num"]?.ToString();
                string seq = ht["seq"]?.ToString();
                string ls_specnum = ht["specnum"]?.ToString();
                string ls_gooname = "";

                // Only the goods code is matched against this order's lines; the line found is the
                // one the scan is credited to.
                string ls_outmanyid = SqliteHelper.ExecuteScalar("select outmanyid from outmany where out_no=@out_no and goods_code=@code", new[] { "@out_no=" + out_no, "@code=" + code });
                if (string.IsNullOrEmpty(ls_outmanyid))
                {
                    //扫描的数据不在单据明细中，请确认
                    string ls_temp = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code", new[] { "@code=" + code });
                    if (string.IsNullOrEmpty(ls_temp))
                    {
                        ls_temp = "[未找到]";
                    }
                    RunOnUiThread(new Action(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    }));

                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    
                    MP3Sound(false);
                    ShowAlter(this, string.Format("扫描的二维码不在当前的发货明细内,扫描的产品为:\n{0}", ls_temp), "提示：");
                    return;
                }

                string ls_err;
                // A scan passes specnum as the quantity, the scanned id in the slot where manual
                // entry passes its type code, and "B" instead of "Y".
                if (BillUpdate.AddOutMany(out_no, ls_outmanyid,ls_specnum ,code , id,"B", ht, out ls_err) == false)
                {
                    ShowAlter(this, ls_err, "提示：");
                    txt_sarch.RequestFocus();
                    return;
                }

                //扫描的对应的唯一定位条码的内容
                ls_gooname = SqliteHelper.ExecuteScalar("select goo_name from goodsno where goo_code=@code", new[] { "@code=" + code });
                // The label update waits 200 ms on a worker thread and is then posted to the UI
                // thread. The total adds the scanned specnum (24 on top of 48 shows 72), and
                // Decimal.Parse throws if specnum is empty or not numeric.
                new Thread(delegate ()
                {
                    Thread.Sleep(200);
                    Tools.HideKeyboard(this);
                    RunOnUiThread(new Action(() =>
                    {
                        txt_checkgooname.Text = string.Format("上一个结果:{0}", ls_gooname);
                        //累计数量加上当前扫描的数量
                        Decimal total;
                        total = 0;
                        Decimal.TryParse(txt_totalpda.Text, out total);
                        txt_totalpda.Text = (total + Decimal.Parse(ls_specnum)).ToString("0.###");
                        txt_sarch.Focusable = true;
                        txt_sarch.RequestFocus();
                        GetData();
                        list_main.Adapter = new OutManyAdapter(this, adt_main);
                    }));
                }).Start();
            }
            else
            {
                UIVisibility(iv_pwdClear, ViewStates.Gone);
            }
            // This block runs after a successful scan and after an empty box, but not after the
            // early returns, so a successful scan reloads the list both here and in the delayed
            // update.
            RunOnUiThread(new Action(() =>
            {
                GetData();
                list_main.Adapter = new OutManyAdapter(this, adt_main);
                txt_sarch.RequestFocus();
            }));
        }
        

        
    
        //重写Activity的生命周期OnSaveInstanceState方法
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Only a fixed marker is saved; OnCreate reads it back and shows it in a toast.
            outState.PutString("name", "outone");
            base.OnSaveInstanceState(outState);
        }

        //重写Activity的生命周期onKeyDown方法
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                StartActivity(new Intent(this, typeof(OutOneActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }
        //重写Activity的生命周期dispatchKeyEvent方法
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back is consumed on both down and up, and navigation happens only on up, so one
            // press opens OutOneActivity once.
            if (e.KeyCode == Keycode.Back)
            {
                if (e.Action == KeyEventActions.Up)
                {
                    StartActivity(new Intent(this, typeof(OutOneActivity)));
                    Finish();
                }
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }


}
