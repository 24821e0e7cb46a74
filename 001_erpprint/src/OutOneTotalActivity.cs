/*
 * Looks up a consolidated outbound bill by a typed or scanned number, stores its tables locally
 * through OutOneActivity's save methods, and opens OutManyActivity with the bill number and a
 * quantity total. Input handling mirrors the single-bill screen: the Enter key, the search button
 * and the barcode button all funnel into Search. Search checks the format, then does the ERP call
 * and local saves on a new thread before switching screens. Back returns to MainActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using baseclass;
using System;
using System.Data;
using System.Linq;
using System.Text;
using ZXing;
using ZXing.Mobile;

namespace erp.print
{
  [Activity(Label = "出货汇总单" )]
    public  class OutOneTotalActivity : BaseActivity
    {
        private ListView list_main;
        private DataTable adt_main;
        private EditText txt_sarch;
        private ImageView iv_pwdClear;
        private CheckBox  cb_out;
        private TitleBar menu;
        private ImageView btn_scan;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_outonetotal );
            Button  btn_sarch;
            if (savedInstanceState != null)
            {
                string name= savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }

            menu = new TitleBar(this,"出货汇总单查询", "返回首页" );
            menu.Menu1_Click += (object o, EventArgs e) => {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            menu.Back_Click += (object o, EventArgs e) =>
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };

            txt_sarch = this.FindViewById<EditText>(Resource.Id.txt_sarch);
            iv_pwdClear =(ImageView ) FindViewById(Resource.Id.iv_pwdClear);
            cb_out = this.FindViewById<CheckBox>(Resource.Id.cb_pdauto);
            cb_out.Visibility= ViewStates.Gone ;
            btn_sarch = this.FindViewById<Button>(Resource.Id.btn_sarch);
            list_main = this.FindViewById<ListView>(Resource.Id.list_main);

            btn_sarch.Click +=  Btn_sarch_Click;
            iv_pwdClear.Click+= delegate(object o, EventArgs e) {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            txt_sarch.KeyPress+=delegate(object sender, View.KeyEventArgs e) {
                 // Handled starts false for every key and is set true only for Enter, which sends
                 // the box's text to Search; other keys type normally.
                 e.Handled = false;
                 if (e.KeyCode==Keycode.Enter)
                    {
                    e.Handled = true;
                    Search(txt_sarch.Text, true);
                    }
            };



            btn_scan = this.FindViewById<ImageView>(Resource.Id.btn_scan);
            MobileBarcodeScanner.Initialize(Application);
            btn_scan.Click += async (object o, EventArgs e) =>
            {
                  menu.ShowMessage("正在调起扫描程序,请稍后...");
                    var scanner = new MobileBarcodeScanner();
                    var result = await scanner.Scan();
                    menu.HideMessage();
                    // A cancelled scan returns null and shows a toast; a non-empty result is
                    // searched as if it had been typed.
                    if (result == null)
                    {
                        this.UIToast("取消了扫描");
                        return;
                    }
                    if (!string.IsNullOrEmpty(result.Text))
                    {
                        Search(result.Text, true);
                    }
            };

               adt_main = new DataTable();
               // With no argument Search reads the box as it is; an empty box only hides the clear
               // icon and keyboard.
               Search();
                                                          
                txt_sarch.RequestFocus();
        }



        private void Txt_sarch_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search();
        }

        private void Btn_sarch_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            Search();
        }
         public void Search(String scantext = "", bool isScan = false)
         {
             if (!string.IsNullOrEmpty( scantext))
             {
                this.txt_sarch.Text = scantext;
             }
            String ls_billno = txt_sarch.Text.Trim();
            // The box is cleared right after its trimmed text is taken, so a failed lookup leaves
            // it blank for the next scan.
            txt_sarch.Text = "";
            if (ls_billno != "")
            {
                // Same rule as the single-bill screen: 3 to 20 characters with none of &, =, :, ;,
                // +, comma or space; "OT-1234" passes, "X,Y" is refused before any network call.
                if (ls_billno.IndexOf("&") != -1 || ls_billno.IndexOf("=") != -1 || ls_billno.IndexOf(":") != -1 ||
                    ls_billno.IndexOf(";") != -1 || ls_billno.IndexOf("+") != -1 || ls_billno.IndexOf(",") != -1 ||
                    ls_billno.IndexOf(" ") != -1 || ls_billno.Length < 3 || ls_billno.Length > 20)
                {

                    RunOnUiThread(() => {
                        UIVisibility(iv_pwdClear, ViewStates.Gone);
                    });
                    Tools.HideKeyboard(this);
                    txt_sarch.RequestFocus();
                    MP3Sound(false);
                    ShowAlter(this, "扫描的二维码格式不正确,未被识别为有效的出货单号,请重新扫描", "提示：");
                    txt_sarch.RequestFocus();
                    return;
                }

                    new System.Threading.Thread(new System.Threading.ThreadStart(() => {

                            if (!IsLogin(menu))
                            {
                                return;
                            }


                            menu.ShowMessage("正在获取出货汇总单信息,请稍后...");
                            var ldt_table = new DataTable();
                            var ldt_outno = new DataTable();
                      

                            var ldt_invoiceno = new DataTable();


                            // On success GetOutOneTotal returns "OK" and fills three tables:
                            // ldt_table, used here only for the total, ldt_invoiceno, saved to
                            // outmany, and ldt_outno, saved to outone.
                            String msg = ERPGet.GetOutOneTotal(ls_billno, out ldt_table, out ldt_invoiceno, out ldt_outno);
                         
                            menu.HideMessage();
                            // Any reply other than "OK" is shown in a dialog, and nothing is
                            // cleared or saved.
                            if (msg != "OK")
                            {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("提示");
                                builder.SetMessage(msg);
                                builder.SetNegativeButton("确定", delegate (object a, DialogClickEventArgs b) { });
                                UIBuilderShow(this, builder);
                                RunOnUiThread(() => { txt_sarch.RequestFocus(); });
                                return;
                            }
                            // Both tables are cleared before the saves, so outone and outmany hold
                            // only this lookup's data.
                            SqliteHelper.ExecuteNonQuery("delete from outone");
                            SqliteHelper.ExecuteNonQuery("delete from outmany");

                            // Both save methods also receive the scanned number ls_billno rather
                            // than a value taken from the rows.
                            OutOneActivity.of_SaveOutone(ldt_outno, ls_billno);
                            OutOneActivity.of_SaveOutmany(ldt_invoiceno, ls_billno);
                           MP3Sound(true);
                            // A success alert is raised before the screen switch is posted to the
                            // UI thread.
                            ShowAlter(this, "成功", "提示：");
                   
                                this.RunOnUiThread(() =>
                                 {
                                                           
                                     Intent intent = new Intent();
                                     Bundle bundle = new Bundle();
                                     // out_no is the scanned number itself; totalnum sums every
                                     // ldt_table row's num through GyConvert.of_ToDecimal, so rows
                                     // converting to 4 and 6.5 give "10.5", and an empty table
                                     // gives "0".
                                     bundle.PutString("out_no",ls_billno );
                                     bundle.PutString("totalnum", ldt_table.AsEnumerable().Sum(r => GyConvert.of_ToDecimal(r["num"].ToString())).ToString());
                                        intent.PutExtras(bundle);
                                         // This screen opens OutManyActivity with the bottom_in
                                         // animation, then finishes so Back from there skips it.
                                         intent.SetClass(this, typeof(OutManyActivity));
                                         this.StartActivity(intent);

                                        this.OverridePendingTransition(Resource.Animation.bottom_in, Resource.Animation.bottom_silent);
                                     this.Finish();

                            });
                        



                    })).Start();
            }
            else
            {

                RunOnUiThread(() => {
                    UIVisibility(iv_pwdClear, ViewStates.Gone);
                });
                Tools.HideKeyboard(this);
            }
        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The same "name" value as the single-bill screen is written; OnCreate only shows it
            // in a toast after recreation.
            outState.PutString("name", "outone");
            base.OnSaveInstanceState(outState);
        }
        public override Boolean OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
               
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override Boolean DispatchKeyEvent( KeyEvent e)
        {
         
            // Only the down event of Back is consumed and navigates; the up event and every other
            // key go to the base dispatcher.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
                return true;
            }
            return base.DispatchKeyEvent( e);
        }
    }
}
