/*
 * Looks up one outbound bill by a typed or scanned bill number, copies it into the local SQLite
 * tables outone and outmany, and opens OutManyFwActivity for it. OnCreate wires the search box,
 * clear icon, Enter key and barcode button so that each input path ends in Search. Search checks
 * the text's format first. It then fetches the bill through ERPGet.GetOutOne on a new thread,
 * replaces both local tables with the result, totals the detail quantities and hands the bill
 * number and total to the next screen. Back returns to MainActivity.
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
  [Activity(Label = "防窜出货" )]
    public  class OutOneFwActivity : BaseActivity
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
            SetContentView(Resource.Layout.activity_outonefw );
            Button  btn_sarch;
            // A restored instance carries the "name" value written in OnSaveInstanceState; it is
            // only echoed in a toast.
            if (savedInstanceState != null)
            {
                string name= savedInstanceState.GetString("name");
                UIToast("onCreate --->  " + name);
            }

            menu = new TitleBar(this,"出货单查询", "返回首页" );
            // Both title bar actions start MainActivity and finish this screen, so it is not left
            // on the back stack.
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
            // The checkbox is hidden as soon as it is found, and nothing else in this class shows
            // it again.
            cb_out.Visibility= ViewStates.Gone ;
            btn_sarch = this.FindViewById<Button>(Resource.Id.btn_sarch);
            list_main = this.FindViewById<ListView>(Resource.Id.list_main);

            btn_sarch.Click +=  Btn_sarch_Click;
            // Clearing the box does not search; it only empties the text and hides the keyboard.
            iv_pwdClear.Click+= delegate(object o, EventArgs e) {
                txt_sarch.Text = "";
                Tools.HideKeyboard(this);
            };
            txt_sarch.KeyPress+=delegate(object sender, View.KeyEventArgs e) {
                 // Only Enter is marked handled, so other keys still reach the EditText and type
                 // normally; Enter passes the box's current text to Search.
                 e.Handled = e.KeyCode == Keycode.Enter;
                 if (e.KeyCode==Keycode.Enter)
                    {
                    Search(txt_sarch.Text, true);
                    }
            };



            btn_scan = this.FindViewById<ImageView>(Resource.Id.btn_scan);
            // The scanner is initialised with the application here, before any button press
            // creates a MobileBarcodeScanner.
            MobileBarcodeScanner.Initialize(Application);
            btn_scan.Click += async (object o, EventArgs e) =>
            {
                  menu.ShowMessage("正在调起扫描程序,请稍后...");
                    var scanner = new MobileBarcodeScanner();
                    // Scan returns null when the user backs out, which only produces a toast; a
                    // result with empty text is ignored without a message.
                    var result = await scanner.Scan();
                    menu.HideMessage();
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
               // Search with no argument works on whatever the box holds; an empty box only hides
               // the clear icon and keyboard.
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
             // A non-empty scantext replaces the box's text before it is read, so scans and typed
             // entries go through the same checks.
             if (!string.IsNullOrEmpty( scantext))
             {
                this.txt_sarch.Text = scantext;
             }
            String ls_billno = txt_sarch.Text.Trim();
            // The box is emptied right after reading, so the next scan or entry starts from blank
            // whether or not this one succeeds.
            txt_sarch.Text = "";
            if (ls_billno != "")
            {
                // A bill number must be 3 to 20 characters with no &, =, :, ;, +, comma or space;
                // "SO12345" (7 characters) passes, while "AB" (too short) and "a=1" (contains =)
                // get a failure sound and an alert, and nothing is fetched.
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

                    // The ERP call and SQLite writes run on a new thread; the final screen change
                    // is posted back with RunOnUiThread.
                    new System.Threading.Thread(new System.Threading.ThreadStart(() => {

                            if (!IsLogin(menu))
                            {
                                return;
                            }


                            menu.ShowMessage("正在获取出货单信息,请稍后...");
                            var ldt_main = new DataTable();
                            var ldt_detail = new DataTable();
     

                            // GetOutOne fills the header and detail tables through its out
                            // parameters and returns "OK" on success; any other string is shown
                            // as-is in the dialog, and the local tables are left untouched.
                            String msg = ERPGet.GetOutOne(ls_billno, out ldt_main, out ldt_detail);
                            menu.HideMessage();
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
                        

                            // Both local tables are emptied first, so after the inserts they hold
                            // only the rows of the bill just fetched.
                            SqliteHelper.ExecuteNonQuery("delete from outone");
                            SqliteHelper.ExecuteNonQuery("delete from outmany");
                            // Header rows go in through one SqliteDbca and are committed with
                            // CommitAndClose before a fresh SqliteDbca is created for the detail
                            // rows.
                            SqliteDbca ltsc_mysqlca = new SqliteDbca();
                            foreach (DataRow row in ldt_main.Rows)
                            {
                                //插入主表
                                Sqlite_create_sql lcst_save1 = new Sqlite_create_sql(ltsc_mysqlca, "outone");
                                lcst_save1.of_AddCol("out_no", row["out_no"]);
                                lcst_save1.of_AddCol("out_date", row["out_date"]);
                                lcst_save1.of_AddCol("modifydate", row["modifydate"]);
                                lcst_save1.of_AddCol("cus_code", row["cus_code"]);
                                lcst_save1.of_AddCol("salecusname", row["salecusname"]);
                                lcst_save1.of_AddCol("human", row["human"]);
                                lcst_save1.of_AddCol("remark", row["remark"]);

                                lcst_save1.of_AddCol("haveout", row["haveout"]);
                                lcst_save1.of_AddCol("stockcode", row["stockcode"]);
                                lcst_save1.of_execute();

                            }
                            ltsc_mysqlca.CommitAndClose();



                           menu.ShowMessage(string.Format("正在保存{0}...", "明细表"));
                            ltsc_mysqlca = new SqliteDbca();
                            foreach (DataRow row in ldt_detail.Rows)
                            {
                                Sqlite_create_sql lcst_save1 = new Sqlite_create_sql(ltsc_mysqlca, "outmany");
                                lcst_save1.of_AddCol("outmanyid", row["outmanyid"]);
                                lcst_save1.of_AddCol("out_no", row["out_no"]);
                                lcst_save1.of_AddCol("goods_code", row["goods_code"]);
                                lcst_save1.of_AddCol("manymemo", row["manymemo"]);
                                lcst_save1.of_AddCol("remark", row["remark"]);
                                lcst_save1.of_AddCol("num", row["num"]);
                                lcst_save1.of_AddCol("seq", row["seq"]);
                                lcst_save1.of_AddCol("batchseq", row["batchseq"]);
                                lcst_save1.of_AddCol("validdate", row["validdate"]);
                                lcst_save1.of_AddCol("location", row["location"]); 
                                lcst_save1.of_execute();
                            }

                        
                            ltsc_mysqlca.CommitAndClose();




                            MP3Sound(true);
                            // The total piece count is summed in SQLite over outmany rows whose
                            // out_no matches the first header row; detail rows with num 5, 3 and 2
                            // give "10".
                            String totalpiecenum = SqliteHelper.ExecuteScalar("select SUM(outmany.num) from outmany where outmany.out_no = @out_no ", new String[] { "@out_no=" + ldt_main.Rows[0]["out_no"].ToString() });
                            // An empty result is replaced by "0" so the next screen receives a
                            // non-empty total.
                            if (string.IsNullOrEmpty(totalpiecenum))
                            {
                                totalpiecenum = "0";
                            }
                   
                                // The next screen gets out_no and totalnum in a bundle and slides
                                // in with bottom_in; this activity finishes so Back from there
                                // does not return here.
                                this.RunOnUiThread(() =>
                                 {
                                                           
                               Intent intent = new Intent();
                                     Bundle bundle = new Bundle();
                                     bundle.PutString("out_no", ldt_main.Rows[0]["out_no"].ToString());
                                     bundle.PutString("totalnum", totalpiecenum);
                                        intent.PutExtras(bundle);
                                  intent.SetClass(this, typeof(OutManyFwActivity));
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
            // This is the value OnCreate echoes when the activity is recreated.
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
         
            // Back is consumed for both its down and up events, and only the down event navigates,
            // so one press starts MainActivity once and the default back handling does not run.
            if (e.KeyCode == Keycode.Back)
            {
                if (e.Action == KeyEventActions.Down)
                {
                    this.StartActivity(new Intent(this, typeof(MainActivity)));
                    this.Finish();
                }
                return true;
            }
            return base.DispatchKeyEvent( e);
        }
    }
}
