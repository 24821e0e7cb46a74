/*
 * Reprints a goods QR label from a code that arrives as typed text plus Enter, from the ZXing
 * camera scanner or from a decoder broadcast. ScanOne parses the code with ReadQRCode.ReadGoods,
 * looks up the spec count for its goods code in the local goodsno table, and opens a two-field
 * dialog for sequence number and quantity. Once the entries pass their range checks, PrientQrCode
 * checks for a configured Bluetooth printer. On a new thread it then switches Bluetooth on if
 * needed, connects, and draws a label with the goods name, batch and spec text, quantity and
 * sequence. The label also carries two copies of a QR code built from the parsed fields and the
 * entered values.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Threading;
using ZXing.Mobile;
using static Android.Widget.TextView;
using Environment = Android.OS.Environment;
using Console = System.Console;
using baseclass;

namespace erp.print
{
    [Activity(Label = "补打二维码")]
    public class RePrintActivity : BaseActivity
    {
        TitleBar menu = null;

        EditText txt_sarch = null;
        ImageView iv_pwdClear = null;
        ImageView btn_scan = null;
        MergePrint print = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            // Uses the qrsend layout, so the same view ids as the upload screen are looked up
            // below.
            SetContentView(Resource.Layout.qrsend);

            menu = new TitleBar(this, "补打二维码", new string[] { "返回首页" });
            // Both the menu item and the back control return to MainActivity and finish this
            // screen.
            menu.Menu1_Click += (o, e) =>
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += (o, e) =>
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            this.txt_sarch = FindViewById<EditText>(Resource.Id.txt_account);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.iv_pwdClear);
            var btn_pwdCler = FindViewById<Button>(Resource.Id.btn_pwdClear);

            iv_pwdClear.Click += (o, e) => {
                UIVisibility(iv_pwdClear, ViewStates.Gone);
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };

            // Only shows the clear icon; emptying the box raises this event with empty text, so
            // hiding is done by the clear actions and ScanOne.
            this.txt_sarch.TextChanged += (o, e) => {
                if (txt_sarch.Text != "")
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Visible);
                    });
                }
            };

            btn_pwdCler.Click += (o, e) => {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
                UIVisibility(iv_pwdClear, ViewStates.Gone);
            };

            // Enter is consumed and submits the box contents by calling ScanOne with an empty
            // argument; other keys pass through to the box.
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) => {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)//Enter键
                {
                    this.ScanOne("");
                }
            };

            btn_scan = FindViewById<ImageView>(Resource.Id.btn_scan);

            //扫描二维码ZXing.Net.Mobile
            MobileBarcodeScanner.Initialize(Application);
            btn_scan.Click += async (o, e) =>
            {
                menu.ShowMessage("正在调起扫描程序,请稍后...");

                MobileBarcodeScanner scanner = new MobileBarcodeScanner();
                ZXing.Result result = await scanner.Scan();
                menu.HideMessage();

                // A null result means the scan was cancelled; empty text is ignored silently.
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

            IntentFilter filter = new IntentFilter();
            filter.AddAction("android.intent.ACTION_DECODE_DATA");
            filter.AddAction("com.android.decodewedge.decode_action");
            filter.AddCategory("com.android.decodewedge.decode_category");
            // Decoded broadcasts reach ScanOne through the receiver's QrCodeResult event, the same
            // path as typed and camera input.
            dereceiver = new DeCodeReceiver();

            //let our receiver know what to do once it receives data
            this.RegisterReceiver(dereceiver, filter);
            dereceiver.QrCodeResult += ScanOne;
            // Focus starts in the text box so typed input lands there without a tap.
            txt_sarch.RequestFocus();
        }

        private void ScanOne(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }

            string ls_sarch = txt_sarch.Text.Trim();
            // The box is cleared before parsing, so every rejection below needs a fresh scan.
            txt_sarch.Text = "";
            RunOnUiThread(() =>
            {
                UIVisibility(iv_pwdClear, ViewStates.Gone);
            });
            if (ls_sarch != "")
            {
                // ld_specnum, ls_seq and ls_num are captured by the dialog's submit handler below.
                // The seq and num read from the code are replaced by the dialog entries.
                decimal ld_specnum = 0;
                string ls_seq = "";
                string ls_num = "";
                Hashtable ls_param = new System.Collections.Hashtable();
                // ReadGoods fills ls_param from the code, and ReadQRCode.ErrStr is checked right
                // after; any non-empty message is shown to the user as the error.
                ReadQRCode.ReadGoods(ls_sarch, out ls_param);
                string ls_id = ls_param["id"]?.ToString();
                string ls_code = ls_param["code"]?.ToString();
                ls_num = ls_param["num"]?.ToString();
                ls_seq = ls_param["seq"]?.ToString();

                // On a read error the clear icon is set to Invisible, the error sound plays and
                // the reader's own message is shown.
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

                // A code that was read but lacks id or code cannot be matched to goods, so it is
                // refused with a fixed message.
                if (string.IsNullOrEmpty(ls_id) || string.IsNullOrEmpty(ls_code))
                {
                    RunOnUiThread(() =>
                    {
                        UIVisibility(iv_pwdClear, ViewStates.Invisible);
                    });
                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码不正确", "提示：");
                    return;
                }

                // Spec count for the goods code from SQLite. If nothing numeric comes back,
                // TryParse leaves ld_specnum at 0, and the spec check in the submit handler then
                // refuses every quantity, since an accepted quantity is at least 1.
                var objnum = baseclass.SqliteHelper.ExecuteScalar("select specnum from goodsno where goo_code=@code", $"@code={ls_code}");
                decimal.TryParse(objnum, out ld_specnum);

                var dialog = new DialogTwoEdit(this);
                // Both fields take digits only; the length filters cap the sequence at 4
                // characters and the quantity at 5.
                dialog.editText1.InputType = InputTypes.ClassNumber;
                dialog.editText1.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(4) });
                dialog.editText1.Gravity = GravityFlags.Center;
                dialog.editText2.InputType = InputTypes.ClassNumber;
                dialog.editText2.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(5) });
                dialog.editText2.Gravity = GravityFlags.Center;

                // The quantity starts as the spec count without trailing zeros, so 24.0000 shows
                // as 24 and a full unit needs no typing.
                dialog.editText2.Text = ld_specnum.ToString("0.####");
                dialog.Text1 = "序号";
                dialog.Text2 = "数量";
                dialog.Title = "请输入需要打印的序号(尾数需要改数量)";
                // Non-numeric entries parse as 0 and fail the range checks. Valid values are
                // sequence 1 to 500 and quantity 1 to 100000, and the quantity may not exceed the
                // spec count. With a spec count of 24, entering 30 is refused, while 10 is
                // accepted and later printed with the tail mark.
                dialog.Submit_Click += (_o, _e) =>
                {
                    ls_seq = dialog.editText1.Text;
                    ls_num = dialog.editText2.Text;
                    int li_seq = 0;
                    int.TryParse(ls_seq, out li_seq);
                    int li_num = 0;
                    int.TryParse(ls_num, out li_num);
                    if (li_seq <= 0 || li_seq>500)
                    {
                        ShowAlter(this, "序号错误", "提示：");
                        return;
                    }
                    if (li_num <= 0 || li_num>100000)
                    {
                        ShowAlter(this, "数量错误", "提示：");
                        return;
                    }

                    if (ld_specnum < li_num)
                    {
                        ShowAlter(this, "数量不得大于规格数", "提示：");
                        return;
                    }

                    // ls_param still carries the scanned fields; only sequence and quantity come
                    // from the dialog.
                    PrientQrCode(ls_param, li_seq, li_num);
                };
                dialog.Show();

                // Printing starts only from the dialog's submit handler, so ScanOne returns as
                // soon as the dialog is shown.
                return;
            }
            else
            {
                RunOnUiThread(() =>
                {
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                });
                Tools.HideKeyboard(this);
            }
        }

        /// <summary>
        /// Checks for a printer address and a Bluetooth adapter on the calling thread. The
        /// enabling, connecting and drawing run on a new thread, so the waits and printer I/O stay
        /// off the UI thread.
        /// </summary>
        private void PrientQrCode(Hashtable ls_param, int li_seq,int li_num)
        {
            string ls_defprintName = ErpPrint.DefaulBluetoothAddress;
            string ls_lphone = ErpPrint.DefaultBluetoothName;
            // With no printer address set, a dialog that only its button can close offers the way
            // back to the main screen.
            if (string.IsNullOrEmpty(ls_defprintName))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);//实例化提示框
                builder.SetTitle("提示");
                builder.SetMessage("未配置蓝牙打印机，无法进行初期盘点。\n点击确定返回主页");
                builder.SetNegativeButton("确定", (aa, ee) => {
                    this.StartActivity(new Intent(this, typeof(MainActivity)));
                    Finish();
                });
                builder.SetCancelable(false);
                BaseActivity.UIBuilderShow(this, builder);
            }


            // DefaultAdapter is null on devices without Bluetooth; the adapter is kept in
            // ErpPrint.localAdapter for the thread below.
            ErpPrint.localAdapter = BluetoothAdapter.DefaultAdapter;
            if (ErpPrint.localAdapter == null)
            {
                this.menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                return;
            }

            new Thread(new ThreadStart(() =>
            {
                this.menu.ShowMessage($"正在连接打印机{ls_lphone},请稍后...");
                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    // Enable returns before the radio is on, so IsEnabled is polled every 100 ms
                    // for at most 50 rounds, about 5 seconds in all.
                    ErpPrint.localAdapter.Enable();
                    for (int i = 0; i < 50 && !ErpPrint.localAdapter.IsEnabled; i++)
                    {
                        Thread.Sleep(100);
                    }
                }

                // If Bluetooth is still off after the wait, the progress text is hidden and a
                // dialog offers the way back to the main screen.
                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    this.menu.HideMessage();
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);//实例化提示框
                    builder.SetTitle("提示");
                    builder.SetMessage($"无法打开蓝牙,打印机:{ls_lphone}\r\n点击确定返回主页");
                    builder.SetNegativeButton("确定", (aa, ee) => {
                        this.StartActivity(new Intent(this, typeof(MainActivity)));
                        Finish();                       
                    });
                    builder.SetCancelable(false);
                    BaseActivity.UIBuilderShow(this, builder);
                    return;
                }


                //打印机初始化
                 string ls_id = ls_param["id"]?.ToString();
                string ls_code = ls_param["code"]?.ToString();
                string ls_num = ls_param["num"]?.ToString();
                string ls_seq = ls_param["seq"]?.ToString();
                string ls_batchseq = ls_param["batchseq"]?.ToString();
                string ls_validdate = ls_param["validdate"]?.ToString();
                string ls_specnum = ls_param["specnum"]?.ToString();
                // The QR payload is key=value pairs, each ended by a semicolon, in the order id,
                // code, num, seq, s, b, v. num and seq are the dialog entries and the rest come
                // from the scanned code, so quantity 10 and sequence 3 give num=10;seq=3; in the
                // middle.
                string ls_qrcode = $"id={ls_id};code={ls_code};num={li_num};seq={li_seq};s={ls_specnum};b={ls_batchseq};v={ls_validdate};";
                decimal ld_specnum = 0;

                // The spec count is read again so the label can tell below whether it is a tail.
                var objnum = baseclass.SqliteHelper.ExecuteScalar("select specnum from goodsno where goo_code=@code", $"@code={ls_code}");
                decimal.TryParse(objnum, out ld_specnum);

                this.menu.ShowMessage($"正在连接打印机{ErpPrint.DefaultBluetoothName}...");
                print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                // On a failed connection the printer's own error message is shown and nothing is
                // drawn.
                if (!print.Connect())
                {
                    BaseActivity.ShowAlter(this, print.ErrMsg, "提示：");
                    return;
                }
                string msg = $"批次:{ls_batchseq} 有效期:{ls_validdate}";
                string sql = "select goo_code,goo_no,goo_name,goo_unit,specnum,content from goodsno where goo_code=@code";
                DataTable dt_erpsql = new DataTable();
                dt_erpsql = baseclass.SqliteHelper.ExecuteDataTable(sql, $"@code={ls_code}");
                // Only the first matching goods row is used. Its spec count, not the one in the
                // scanned code, goes into the printed spec text.
                DataRow dr = dt_erpsql.Rows[0];
                string goo_name = dr["goo_name"]?.ToString();

                string cgoo_code = dr["goo_code"]?.ToString();
                string cgoo_no = dr["goo_no"]?.ToString();
                ls_specnum = dr["specnum"]?.ToString();
                string ls_unit = dr["goo_unit"]?.ToString();
                string content = dr["content"]?.ToString();
                decimal specnum = 0;
                decimal.TryParse(ls_specnum, out specnum);
                // The spec text is the count without trailing zeros, a slash, the unit, then the
                // content column; with specnum 12.50 and unit U it starts 12.5/U.
                string spec = specnum.ToString("0.##") + "/" + ls_unit + " " + content;

                content = msg + " " + spec;

                print.drawInit(75, 50);
                // The name is trimmed, each pair of spaces is replaced once in a single pass (four
                // spaces become two), and full-width brackets become ASCII ones before the goods
                // number is put in front.
                goo_name = goo_name.Trim();
                goo_name = goo_name.Replace("  ", " ");
                goo_name = goo_name.Replace("（", "(");
                goo_name = goo_name.Replace("）", ")");
                string cgoo_name2 = "";
                goo_name = cgoo_no + " " + goo_name;
                int ll_sum = Tools.StrLength(goo_name);
                // Names shorter than 24 by Tools.StrLength print whole on the first line, with the
                // goods number alone on the second. For longer names, the part from
                // Tools.StrLengthGB(goo_name, 24) goes on the first line, and the remainder is
                // stored in cgoo_no and printed on the second.
                if (ll_sum < 24)
                {
                    print.drawText(goo_name, 15, 15, 2);
                }
                else
                {
                    cgoo_name2 = Tools.StrLengthGB(goo_name, 24);
                    String cgoo_name3 = goo_name.Replace(cgoo_name2, "");
                    print.drawText(cgoo_name2, 15, 15, 2);
                    cgoo_no = cgoo_name3;
                }
                print.drawText(cgoo_no, 15, 70, 2);
                // Batch, validity and spec text go on the third line in the smaller size.
                print.drawText(content, 15, 130, 1);

                print.drawText("数量:" + li_num.ToString("0.####"), 228, 200, 1);
                // The tail mark is printed whenever the entered quantity differs from the spec
                // count read from SQLite.
                if (ld_specnum != li_num)
                {
                    print.drawText("【尾数】", 218, 230, 1);
                }
                print.drawText(li_seq.ToString(), 265, 300, 1);


                // The same payload is drawn twice on one row, at x 15 and x 350.
                print.drawQRcode(ls_qrcode, 15, 170, 5);
                print.drawQRcode(ls_qrcode, 350, 170, 5);


                print.drawPrint();
                // Waits 500 ms after sending the label before the progress text is hidden.
                System.Threading.Thread.Sleep(500);

                this.menu.HideMessage();
            })).Start();

        }
    }
}
