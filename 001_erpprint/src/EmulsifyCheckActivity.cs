/*
 * Records an emulsifier feeding check in two scans. The first scan gives the emulsifier code,
 * which ReadQRCode.ReadLocation checks and outone_txt_location keeps; the second gives an item
 * code, sent with it through ErpSend.SendEmulsifyCheck. Either code can come from a hardware
 * scanner typing into an edit box or from the ZXing camera scanner. The accepted location stays
 * until another one is scanned, so several items can be sent against one emulsifier.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ZXing.Mobile;

namespace erp.print
{
    [Activity(Label = "乳化投料")]
    public class EmulsifyCheckActivity : BaseActivity
    {
        private TitleBar menu;
        private EditText txt_sarch;
        private ImageView iv_pwdClear;
        private ImageView btn_scan;
        private LinearLayout outone_lay_location;
        private TextView outone_txt_location;
        private EditText outone_edit_location;
        private ImageView outone_btn_scan_location;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Create your application here
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.emulsifycheck);
            // Both the single menu entry and the back button open MainActivity and close this
            // screen.
            menu = new TitleBar(this, "乳化投料", new string[] { "返回首页" });
            menu.Menu1_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return;
            };
            menu.Back_Click += delegate
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return;
            };
            txt_sarch = (EditText)FindViewById(Resource.Id.editText1);
            iv_pwdClear = (ImageView)FindViewById(Resource.Id.pwdResetImageView);
            Button btn_query = (Button)FindViewById(Resource.Id.button2);

            //扫描乳化机
            outone_lay_location = (LinearLayout)FindViewById(Resource.Id.lay_location);
            outone_txt_location = (TextView)FindViewById(Resource.Id.textView2);
            outone_edit_location = (EditText)FindViewById(Resource.Id.edit_location);
            outone_btn_scan_location = (ImageView)FindViewById(Resource.Id.btn_scan_location);
            // AfterCount above 1 means several characters arrived in one change, as when a scanner
            // inserts a whole code; characters typed one at a time wait for Enter. Clearing the
            // box in ScanLocation fires this again, but the empty-text check stops it.
            outone_edit_location.TextChanged += (o, e) =>
            {
                if (outone_edit_location.Text != "" && e.AfterCount > 1)
                {
                    ScanLocation("");
                    return;
                }
            };
            outone_edit_location.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                // Enter is consumed so it is not inserted into the box; other keys keep their
                // default handling.
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanLocation("");
                }
            };
            outone_btn_scan_location.Click += async delegate
            {
                this.menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan();
                menu.HideMessage();
                // A null result means the user cancelled the camera scan; an empty text is ignored
                // without a message.
                if (result == null)
                {
                    UIToast("取消了扫描"); return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(result.Text))
                    {
                        ScanLocation(result.Text);
                        return;
                    }
                }
            };

            // The clear icon empties the search box and hides both itself and the keyboard.
            iv_pwdClear.Click += delegate
            {
                //确保右侧的按钮消失
                UIVisibility(iv_pwdClear, ViewStates.Gone);
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };

            txt_sarch.TextChanged += delegate
            {
                if (txt_sarch.Text != "")
                {
                    RunOnUiThread(new Action(delegate ()
                    {
                        //确保右侧的按钮显示
                        UIVisibility(iv_pwdClear, ViewStates.Visible);
                    }));
                }
            };
            // This button only clears the box and hides the keyboard; sending happens on Enter or
            // after a camera scan.
            btn_query.Click += delegate
            {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
                //确保右侧的按钮消失
                UIVisibility(iv_pwdClear, ViewStates.Gone);
            };
            txt_sarch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                e.Handled = e.KeyCode == Keycode.Enter;
                if (e.KeyCode == Keycode.Enter)
                {
                    ScanOne("");
                }
            };

            btn_scan = (ImageView)FindViewById(Resource.Id.button1);
            // The scanner library is initialised here, before any scan button can start it.
            MobileBarcodeScanner.Initialize(Application);

            btn_scan.Click += async delegate
            {
                this.menu.ShowMessage("正在调起扫描程序,请稍后...");
                var scanner = new MobileBarcodeScanner();
                var result = await scanner.Scan();
                menu.HideMessage();
                if (result == null)
                {
                    UIToast("取消了扫描"); return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(result.Text))
                    {
                        ScanOne(result.Text);
                        return;
                    }
                }
            };
            // Focus moves to the location box after a 200 ms delay, so the first scan lands there.
            outone_edit_location.PostDelayed(new Action(delegate ()
            {
                outone_edit_location.RequestFocus();
            }), 200);
        }

        //扫描库位
        private void ScanLocation(String scantext = "")
        {
            // A camera result is first copied into the box, so both input paths are read the same
            // way.
            if (!string.IsNullOrEmpty(scantext))
            {
                outone_edit_location.Text = scantext;
            }
            if (outone_edit_location.Text.Trim() == "")
            {
                return;
            }
            string ls_sarch = outone_edit_location.Text.Trim();
            // The box is cleared before validation, so a rejected code must be scanned again; the
            // code shows in outone_txt_location only once accepted.
            outone_edit_location.Text = "";
            outone_txt_location.Text = "";
            Tools.HideKeyboard(this);
            if (!ReadQRCode.ReadLocation(ls_sarch))
            {
                MP3Sound(false);
                BaseActivity.ShowAlter(this, ReadQRCode.ErrStr, "提示：");
                return;
            }
            else
            {
                MP3Sound(true);
                outone_txt_location.Text = ls_sarch;
                // On success, focus moves to the item box for the second scan.
                txt_sarch.RequestFocus();
            }
        }


        //扫描明细
        private void ScanOne(String scantext = "")
        {
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }
            // The text is taken and the box cleared at once, so the next scan starts from an empty
            // box.
            string ls_sarch = txt_sarch.Text.Trim();
            txt_sarch.Text = "";
            if (ls_sarch != "")
            {
                // Without an accepted location, the item is rejected before any network work.
                if (outone_txt_location.Text == "")
                {
                    MP3Sound(false);
                    BaseActivity.ShowAlter(this, "请先扫描乳化锅编码", "提示：");
                    outone_txt_location.RequestFocus();
                    return;
                }
                // The upload runs on a background thread; UI changes are posted with
                // RunOnUiThread.
                new Thread(delegate ()
                {

                    // Codes shorter than 10 characters are rejected with an error sound before
                    // login is checked.
                    if (ls_sarch.Length < 10)
                    {
                        RunOnUiThread(new Action(delegate ()
                        {
                            //确保右侧的按钮消失
                            UIVisibility(iv_pwdClear, ViewStates.Gone);
                            Tools.HideKeyboard(this);
                            txt_sarch.RequestFocus();
                        }));
                        MP3Sound(false);
                        BaseActivity.ShowAlter(this, "扫描的码不正确,请重新扫描", "提示：");
                        return;
                    }
                    // Stops without sending when IsLogin(menu) returns false.
                    if (!IsLogin(menu))
                    {
                        return;
                    }
                    menu.ShowMessage("正在上传,请稍后...");
                    // ErpSend.Msg carries the message for either outcome; only success plays the
                    // confirmation sound.
                    if (ErpSend.SendEmulsifyCheck(ls_sarch, outone_txt_location.Text.Trim()))
                    {
                        menu.HideMessage();
                        MP3Sound(true);
                        BaseActivity.ShowAlter(this, ErpSend.Msg, "结果:");
                        return;
                    }
                    else
                    {
                        menu.HideMessage();
                        BaseActivity.ShowAlter(this, ErpSend.Msg, "失败:");
                        return;
                    }
                }).Start();
            }
            else
            {
                // Empty input only hides the clear icon and the keyboard.
                RunOnUiThread(new Action(delegate ()
                {
                    //确保右侧的按钮消失
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                }));
                Tools.HideKeyboard(this);
            }
        }
    }
}
