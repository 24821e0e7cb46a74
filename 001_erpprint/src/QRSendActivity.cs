/*
 * Takes a code from typed text plus Enter, from the ZXing camera scanner or from a decoder
 * broadcast, and uploads it with ErpSend.SendQRSend. Every source ends in ScanOne, which takes the
 * trimmed box contents and clears the box. It then does the length check, the login check and the
 * upload on a new thread, and shows ErpSend.Msg in an alert. The clear icon appears while the box
 * has text and is hidden after clearing or submitting.
 */
using Android.App;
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
using System.Threading;
using ZXing.Mobile;
using static Android.Widget.TextView;
using Environment = Android.OS.Environment;
using Console = System.Console;
using baseclass;

namespace erp.print
{
    [Activity(Label = "扫描数据上传")]
    public class QRSendActivity : BaseActivity
    {
        TitleBar menu = null;

        EditText txt_sarch = null;
        ImageView iv_pwdClear = null;
        ImageView btn_scan = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // RequestWindowFeature has to run before SetContentView; Android rejects window
            // features once content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.qrsend);

            menu = new TitleBar(this, "扫描单据", new string[] { "返回首页" });
            // Both the menu item and the back control start MainActivity and finish this screen.
            menu.Menu1_Click += (o, e) =>
            {
                base.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += (o, e) =>
            {
                base.StartActivity(new Intent(this, typeof(MainActivity)));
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

            // This handler only shows the clear icon. When ScanOne empties the box it raises this
            // event with empty text, so hiding is left to the clear actions and ScanOne.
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

            // Handled is set only for Enter, so other keys still edit the box. Enter submits
            // whatever the box holds by passing an empty argument to ScanOne.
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

                // A null result means the scan was cancelled; a result with empty text is dropped
                // without any message.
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
            // The receiver is registered for either decode action, and its QrCodeResult event
            // hands the decoded text to ScanOne like the other input sources.
            dereceiver = new DeCodeReceiver();

            //let our receiver know what to do once it receives data
            this.RegisterReceiver(dereceiver, filter);
            dereceiver.QrCodeResult += ScanOne;
        }

        /// <summary>
        /// A non-empty argument replaces the box contents, so scanner and broadcast input go
        /// through the same trimming and clearing as typed input; for example "  ABC  " is
        /// submitted as "ABC".
        /// </summary>
        private void ScanOne(string scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }

            string ls_sarch = txt_sarch.Text.Trim();
            // The box is emptied before any check, so a rejected or failed code has to be scanned
            // again. A repeated call that finds the box empty, such as one for the Enter key-up,
            // only takes the else branch.
            txt_sarch.Text = "";
            RunOnUiThread(() =>
            {
                UIVisibility(iv_pwdClear, ViewStates.Gone);
            });
            if (ls_sarch != "")
            {
                // The upload runs on a new thread so the network call does not hold up the UI;
                // each submission starts its own thread.
                new Thread(new ThreadStart(() =>
                {
                    // Text over 200 characters gets the error sound and an alert before the login
                    // check, so nothing is sent.
                    if (ls_sarch.Length > 200)
                    {
                        //提示错误音
                        RunOnUiThread(() =>
                        {
                            Tools.HideKeyboard(this);
                            txt_sarch.RequestFocus();
                        });
                        MP3Sound(false);
                        ShowAlter(this, "扫描的码不正确,请重新扫描", "提示：");
                        return;
                    }

                    if (!IsLogin(this.menu))
                    {
                        return;
                    }

                    menu.ShowMessage("正在上传,请稍后...");
                    var t = ErpSend.SendQRSend(ls_sarch);
                    // Success plays the success sound and titles the alert 结果; failure shows
                    // ErpSend.Msg under 失败 with no sound.
                    if (t)
                    {
                        menu.HideMessage();
                        MP3Sound( true);
                        ShowAlter(this, ErpSend.Msg, "结果:");
                    }
                    else
                    {
                        menu.HideMessage();
                        ShowAlter(this, ErpSend.Msg, "失败:");
                    }

                })).Start();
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
    }
}
