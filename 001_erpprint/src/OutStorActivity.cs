/*
 * Records outgoing stock by scanning product QR codes into a local SQLite table named outstor,
 * then uploads the pending rows in the background. ScanOne decodes a code, checks the product
 * against goodsno and stores its id, code, seq, batch and spec in fields, then unlocks the entry
 * controls. Btn_save_Click reads those fields and the entered quantities and inserts a row with
 * isup='N'. The two totals on screen are the sums of the rows with isup='N'; saving adds to them
 * and a successful upload resets them to zero.
 */
using System;
using System.Data;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using baseclass;
using static Android.Provider.Settings;

namespace erp.print
{
    [Activity(Label = "出库")]
    public class OutStorActivity : BaseActivity
    {
        TitleBar menu;
        EditText txt_sarch;
        ImageView iv_pwdClear;
        TextView txt_msg, txt_piece, txt_num;
        Button btn_save;
        EditText ext_piece, ext_num;
        CheckBox ccb_bulk;

        ImageView btn_scan;

        /// <summary>
        /// Values of the last accepted scan. ScanOne writes them and Btn_save_Click writes them
        /// into the new outstor row, so a save always uses the most recent successful scan.
        /// </summary>
        private string ls_id, ls_code, ls_seq, ls_batchseq, ls_validdate;
        /// <summary>
        /// Units per piece, taken from the scanned code's specnum. Btn_save_Click uses it to turn a
        /// piece count into a unit count.
        /// </summary>
        private int li_specnum = 0;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.outstor);

            // Shows the "name" value only when the activity is recreated with saved state.
            if (savedInstanceState != null)
            {
                String name = savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }


            menu = new TitleBar(this, "出库扫描", new string[] { "返回首页", "删除未上传记录" });
            menu.Menu1_Click += (object o, System.EventArgs e) =>
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            // Asks for confirmation, then deletes every outstor row with isup='N'. Rows that are
            // already uploaded are kept.
            menu.Menu2_Click += (object o, EventArgs e) =>
            {
                Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                builder.SetTitle("提示：");
                builder.SetMessage("确认删除未上传的记录吗?");
                builder.SetNegativeButton("确定", (a, b) =>
                 {
                     // Counts the pending rows first, so an empty table gets its own message
                     // instead of a delete that affects nothing.
                     int li_id = SqliteHelper.ExecuteScalarNum("select count(*) from outstor where isup='N'");

                     if (li_id <= 0)
                     {
                         ShowAlter(this, "没有未上传单据", "提示：");
                         return;
                     }
                     int li_ok = SqliteHelper.ExecuteNonQuery("delete from outstor where isup='N'");

                     // A negative result from ExecuteNonQuery counts as a failure. Zero rows
                     // cannot occur here, because the count above was positive.
                     if (li_ok < 0)
                     {
                         ShowAlter(this, "删除失败", "提示：");
                         return;
                     }

                     ShowAlter(this, "删除成功", "提示：");

                 });
                builder.SetNeutralButton("取消", (a, b) =>
                {
                    return;
                });
                builder.SetCancelable(false);
                UIBuilderShow(this, builder);
            };
            menu.Back_Click += (object o, System.EventArgs e) =>
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };


            txt_sarch = FindViewById<EditText>(Resource.Id.txt_sarch);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);

            Button btn_ClearPrimaryCode = FindViewById<Button>(Resource.Id.btn_ClearPrimaryCode);

            Button btn_submit = FindViewById<Button>(Resource.Id.btn_submit);

            txt_piece = FindViewById<TextView>(Resource.Id.txt_piece);
            txt_num = FindViewById<TextView>(Resource.Id.txt_num);

            btn_save = FindViewById<Button>(Resource.Id.btn_save);
            ext_piece = FindViewById<EditText>(Resource.Id.ext_piece);
            ext_num = FindViewById<EditText>(Resource.Id.ext_num);
            ccb_bulk = FindViewById<CheckBox>(Resource.Id.ccb_bulk);



            // Saving and quantity entry stay locked until ScanOne accepts a code.
            btn_save.Enabled = false;
            ext_piece.Enabled = false;
            ext_num.Enabled = false;

            txt_msg = FindViewById<TextView>(Resource.Id.txt_msg);


            btn_submit.Click += new EventHandler(Btn_submit_Click);

            btn_save.Click += Btn_save_Click;

            iv_pwdClear.Click += delegate
            {
                UIVisibility(iv_pwdClear, ViewStates.Invisible);
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };

            txt_sarch.TextChanged += delegate
            {
                if (txt_sarch.Text != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Visible);
                    });
                }
            };

            btn_ClearPrimaryCode.Click += delegate
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
                UIVisibility(iv_pwdClear, ViewStates.Invisible);
            };

            // The Enter key is consumed and starts ScanOne on the typed text. Other keys reach the
            // field as usual.
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanOne();
                }
            };


            //扫描 
            btn_scan = FindViewById<ImageView>(Resource.Id.btn_scan);

            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

            // Scans with the camera. A null result means the user cancelled. An empty text is
            // ignored without a message.
            btn_scan.Click += async delegate
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                var result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描");
                    return;
                }
                if (!string.IsNullOrEmpty(result.Text))
                {
                    ScanOne(result.Text);
                }
            };


            // The totals start from the sums of rows that are not yet uploaded. With no such rows,
            // SUM returns nothing, TryParse fails and the total falls back to 0.
            string ls_num = SqliteHelper.ExecuteScalar("select sum(num) from outstor where isup='N'");
            string ls_piece = SqliteHelper.ExecuteScalar("select sum(piece) from outstor where isup='N'");
            if (!decimal.TryParse(ls_num, out decimal ldec_num))
            {
                ldec_num = 0;
            }
            if (!decimal.TryParse(ls_piece, out decimal ldec_piece))
            {
                ldec_piece = 0;
            }

            // "0.#" keeps at most one decimal, so 20 shows as "20" and 2.5 as "2.5".
            // Btn_save_Click later parses this text back with decimal.Parse.
            txt_num.Text = ldec_num.ToString("0.#");
            txt_piece.Text = ldec_piece.ToString("0.#");
        }

        private void Btn_save_Click(object sender, EventArgs e)
        {
            string ls_piece = ext_piece.Text;
            string ls_num = ext_num.Text;

            decimal ldec_piece = 0;
            int li_num = 0;

            // An empty field counts as zero, but at least one of the two fields must be filled in.
            if ((ls_piece == "") && (ls_num == ""))
            {
                MP3Sound(false);
                ShowAlter(this, "件数与支数至少填一项", "提示：");
                return;
            }
            if (!string.IsNullOrEmpty(ls_piece) && !decimal.TryParse(ls_piece, out ldec_piece))
            {
                MP3Sound(false);
                ShowAlter(this, "件数不正确", "提示：");
                return;
            }
            // The unit count must be a whole number. The piece count may have decimals.
            if (!string.IsNullOrEmpty(ls_num) && !int.TryParse(ls_num, out li_num))
            {
                MP3Sound(false);
                ShowAlter(this, "支数不正确", "提示：");
                return;
            }
            // ScanOne pre-fills ext_num with specnum. If a piece count is entered and ext_num
            // still holds that default, the default is dropped so it is not counted twice.
            // Example: specnum 10, ext_num "10", piece 2 gives 0 + 2*10 = 20. With ext_num changed
            // to 5, the result is 5 + 20 = 25.
            if (ldec_piece != 0 && ls_num == li_specnum.ToString()) li_num = 0; //输入了件数,扫描带出的一件支数不再另加
            // The cast truncates. With specnum 3 and piece 1.5, 4.5 becomes 4.
            li_num += (int)(ldec_piece * li_specnum); //有些可能输入件数 不输入支数
            // This repeats the duplicate check from ScanOne right before the insert, because a row
            // with the same id and seq may have been saved since the scan.
            int li_id = SqliteHelper.ExecuteScalarNum("select count(*) from outstor where id=@id and seq=@seq", new string[]{
                    "@id=" + ls_id, "@seq="+ ls_seq});
            if (li_id > 0)
            {
                MP3Sound(false);
                ShowAlter(this, "此二维码已经出库,不能重复扫描", "提示：");
                return;
            }

            Sqlite_create_sql lsql_create = new Sqlite_create_sql("outstor");

            lsql_create.of_AddCol("id", ls_id);
            lsql_create.of_AddCol("code", ls_code);
            lsql_create.of_AddCol("num", li_num);
            lsql_create.of_AddCol("piece", ldec_piece);
            lsql_create.of_AddCol("seq", ls_seq);
            lsql_create.of_AddCol("batchseq", ls_batchseq);
            lsql_create.of_AddCol("validdate", ls_validdate);
            // Records the local save time. isup 'N' marks the row as pending for the upload and
            // for the delete menu.
            lsql_create.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            lsql_create.of_AddCol("isup", "N");
            lsql_create.of_execute();

            // Adds the saved amounts to the totals shown on screen instead of querying the sums
            // again.
            txt_num.Text = (decimal.Parse(txt_num.Text) + li_num).ToString("0.#");
            txt_piece.Text = (decimal.Parse(txt_piece.Text) + ldec_piece).ToString("0.#");

            MP3Sound(true);

            ext_piece.Text = "";
            ext_num.Text = "";
            ccb_bulk.Checked = false;

            // Locks entry again, so each save needs a new successful scan.
            btn_save.Enabled = false;
            ext_piece.Enabled = false;
            ext_num.Enabled = false;
            ccb_bulk.Enabled = false;
        }

        /// <summary>
        /// With an argument, the camera result replaces the search text. Without one, the text
        /// typed into txt_sarch is used. The field is cleared as soon as its value has been read.
        /// </summary>
        private void ScanOne(string scantext = "")
        {
            //要扫描的条码
            if (!String.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }

            if (txt_sarch.Text.Trim() != "")
            {
                string ls_qrcode = txt_sarch.Text.Trim();
                txt_sarch.Text = "";

                System.Collections.Hashtable goodsImfo = new System.Collections.Hashtable();
                // ReadGoods reports failure through the static ReadQRCode.ErrStr. A non-empty
                // value stops processing before any field is changed.
                ReadQRCode.ReadGoods(ls_qrcode, out goodsImfo);
                if (ReadQRCode.ErrStr != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Invisible);
                    });
                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                    return;
                }

                // These fields are overwritten before the checks below run.
                ls_id = goodsImfo["id"]?.ToString();
                ls_code = goodsImfo["code"]?.ToString();
                string ls_goo_num = goodsImfo["num"]?.ToString();
                ls_seq = goodsImfo["seq"]?.ToString();
                string ls_specnum = goodsImfo["specnum"]?.ToString();//规格
                ls_batchseq = goodsImfo["batchseq"]?.ToString();
                ls_validdate = goodsImfo["validdate"]?.ToString();

                // code, num and seq must all be present, and num, seq and specnum must parse as
                // numbers. Any other result falls through to the "invalid format" message at the
                // end.
                if (!string.IsNullOrEmpty(ls_code) && !string.IsNullOrEmpty(ls_goo_num) && !string.IsNullOrEmpty(ls_seq))
                {
                    if (decimal.TryParse(ls_goo_num, out decimal ldec_num) && int.TryParse(ls_seq, out int li_seq) && int.TryParse(ls_specnum, out li_specnum))
                    {
                        decimal ldec_piece = ldec_num / li_specnum;//求件数 

                        // With the bulk box checked, seq becomes "-1". The duplicate check and the
                        // saved row then use -1 instead of the seq from the code.
                        if (ccb_bulk.Checked)
                        {
                            ls_seq = "-1";//强制为整件
                        }


                        string ls_sql = "select goo_code,goo_no,goo_name,goo_unit,spec,content from goodsno where goo_code=@goo_code";
                        System.Data.DataTable dt = new System.Data.DataTable();
                        dt = SqliteHelper.ExecuteDataTable(ls_sql, new string[] { "@goo_code=" + ls_code });
                        
                        // Exactly one matching goodsno row is required. No match or several
                        // matches both give the "product not found" alert.
                        if (dt != null && dt.Rows.Count == 1)
                        {
                            // An id and seq pair may be stored only once in outstor, whether or
                            // not it has been uploaded.
                            int li_id = SqliteHelper.ExecuteScalarNum("select count(*) from outstor where id=@id and seq=@seq", new string[]{
                                "@id=" + ls_id, "@seq="+ ls_seq});
                            if (li_id > 0)
                            {
                                MP3Sound(false);
                                ShowAlter(this, "此二维码已经出库,不能重复扫描", "提示：");
                                txt_sarch.RequestFocus();
                                return;
                            }

                            txt_msg.Text = "规格:1*" + li_specnum.ToString() + " " + dt.Rows[0]["goo_name"]?.ToString();//显示产品名称
                          
                            btn_save.Enabled = true;
                            ext_piece.Enabled = true;
                            ext_num.Enabled = true;
                            ccb_bulk.Enabled = true;

                            ext_piece.Text = "";
                            // Pre-fills one piece's worth of units. Btn_save_Click recognises this
                            // value and drops it when a piece count is entered.
                            ext_num.Text = ls_specnum;

                            RunOnUiThread(() =>
                            {
                                UIVisibility(iv_pwdClear, ViewStates.Invisible);
                            });

                            MP3Sound(true);
                        }
                        else
                        {
                            MP3Sound(false);
                            ShowAlter(this, "未找到该二维码对应的产品资料,code:" + ls_code, "提示：");
                            txt_sarch.RequestFocus();
                            RunOnUiThread(() =>
                            {
                                UIVisibility(iv_pwdClear, ViewStates.Invisible);
                            });
                        }
                        // Stops here for any code that parsed, so the generic format error below
                        // only follows a failed parse or a missing field.
                        return;
                    }
                }

                RunOnUiThread(() =>
                {
                    UIVisibility(iv_pwdClear, ViewStates.Invisible);
                });
                Tools.HideKeyboard(this);
                txt_sarch.RequestFocus();
                MP3Sound(false);
                ShowAlter(this, "扫描的二维码格式不正确,请重新扫描", "提示：");
                txt_sarch.RequestFocus();
              
            }
            else
            {
                RunOnUiThread(() =>
                {
                    UIVisibility(iv_pwdClear, ViewStates.Invisible);
                });
                Tools.HideKeyboard(this);
            }
        }

        //上传出库未完成的条码
        private void Btn_submit_Click(object sender, EventArgs e)
        {
            // Checks on the UI thread for pending rows before starting the upload thread.
            int li_id = SqliteHelper.ExecuteScalarNum("select count(*) from outstor where isup='N'");

            if (li_id <= 0)
            {
                MP3Sound(false);
                ShowAlter(this, "没有需要上传的数据", "提示：");
                Tools.HideKeyboard(this);
                return;
            }

            // The login check and the upload run on a separate thread. Only the reset of the
            // totals is sent back to the UI thread.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                if (!IsLogin(menu))
                {
                    return;
                }
                
                menu.ShowMessage("正在上传,请稍后...");
                // The totals are reset to "0" only when SendOutStore returns true. ErpSend.Msg is
                // shown whether the upload succeeded or not.
                if (ErpSend.SendOutStore())
                {
                    RunOnUiThread(() =>
                    {
                        txt_num.Text = "0";
                        txt_piece.Text = "0";
                    });
                }

                ShowAlter(this, ErpSend.Msg, "上传结果:");
                menu.HideMessage();

            })).Start();
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {

            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }

            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {

            // Back is caught on key down here: it returns to MainActivity, closes this screen and
            // reports the event as handled.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }

            return base.DispatchKeyEvent(e);
        }
    }
}
