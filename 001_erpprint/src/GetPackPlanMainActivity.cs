/*
 * Activity for the packaging-material requisition plan that, as soon as it is created, opens
 * GetPackPlanDetailActivity with bill type P and closes itself. Its other members form a lookup
 * flow: a scanned or typed plan number is checked for format, then fetched through
 * ERPGet.GetPlanDetail on a background thread. The result is written row by row into the local
 * SQLite table getpackplandetail after both plan tables are emptied, and is passed, serialized, to
 * the detail activity. A spinner choice maps to a get-type flag, and the Back key returns to
 * MainActivity.
 */
using System;
using System.Linq;
using System.Data;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using erp;


namespace erp.print
{
    //包材领料计划
    [Activity(Label = "包材领料计划")]
    public class GetPackPlanMainActivity : BaseActivity
    {
        ListView list_main; 
        EditText txt_sarch;
        ImageView iv_pwdClear;
        TitleBar menu;
        Spinner sp_store;

        ImageView btn_scan;
        /// <summary>
        /// Forwards straight to the detail screen; Finish removes this activity from the back
        /// stack.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            base.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.main_speedin_packplan_get);

            var intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("billtype", "P");
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(GetPackPlanDetailActivity));
            StartActivity(intent);
            OverridePendingTransition(Resource.Animation.AnimationRight, Resource.Animation.AnimationLeft);
            this.Finish();
        }

        //扫描
        private async void Ib_scan_Click(object o, EventArgs e)
        {
            // Shows a waiting message, awaits the ZXing camera scanner and hides the message when
            // it returns. A null result means the scan was cancelled, and only a non-empty text is
            // passed on to Search.
            menu.ShowMessage("正在调起扫描程序,请稍后...");
            ZXing.Mobile.MobileBarcodeScanner scanner = new ZXing.Mobile.MobileBarcodeScanner();
            var resultall = await scanner.Scan();

            var result = resultall;
            menu.HideMessage();
            if (result == null)
            {
                UIToast("取消了扫描");
                return;
            }
            if (!string.IsNullOrEmpty(result.Text))
            {
                Search(result.Text);
            }
        }
        /// <summary>
        /// Get-type flag set by the spinner: Y for the supplementary-bill entry, N for the
        /// requisition and return entries. Any other choice leaves the previous value.
        /// </summary>
        private string as_gettype = "";
        private void Sp_store_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            string ls_return = sp_store.SelectedItem?.ToString();
            if (ls_return == "录领料单")
            {
                as_gettype = "N";
                return;
            }
            if (ls_return == "录补料单")
            {
                as_gettype = "Y";
                return;
            }
            if (ls_return == "录退料单")
            {
                as_gettype = "N";
                return;
            }
        }

        //不需要点击搜索 直接扫码查询 2019-05-10
        private void Btn_sarch_Click(object sender, EventArgs e)
        {
            Tools.HideKeyboard(this);
            Search("");
        }

        //查询 包材领料计划
        public void Search(string scantext="")
        {
            // A scanned value replaces whatever was typed, so scanning and typing share the path
            // below.
            if (!string.IsNullOrEmpty(scantext))
            {
                txt_sarch.Text = scantext;
            }
 
            string ls_out_no = txt_sarch.Text.Trim();
            // The box is cleared before validation, so the next scan starts empty whether or not
            // this one is accepted.
            txt_sarch.Text = "";
            // Empty input returns without any message.
            if (ls_out_no == "")
            {
               
                return;
            }
            // Rejects input that contains &, =, :, ;, +, a comma or a space, or that is shorter
            // than 3 or longer than 20 characters. For example, AB fails on length and a text
            // containing = fails on that character.
            if (ls_out_no.IndexOf("&") != -1 || ls_out_no.IndexOf("=") != -1 || ls_out_no.IndexOf(":") != -1 || ls_out_no.IndexOf(";") != -1 || ls_out_no.IndexOf("+") != -1 || ls_out_no.IndexOf(",") != -1 || ls_out_no.IndexOf(" ") != -1
             || ls_out_no.Length < 3 || ls_out_no.Length > 20)
            {
                // The clear icon is hidden on the UI thread, then an error sound and an alert ask
                // the user to scan again.
                this.RunOnUiThread(() =>
                {
                    this.UIVisibility(iv_pwdClear, ViewStates.Gone);
                });

                Tools.HideKeyboard(this);
                txt_sarch.RequestFocus();
                this.MP3Sound(false);
                ShowAlter(this, "扫描的二维码格式不正确,未被识别为有效的包材领料计划单号,请重新扫描", "提示：");
                txt_sarch.RequestFocus();
                return;
            }

            // The login check, the remote request and the local writes run on a new thread; the
            // final screen change is posted back with RunOnUiThread.
            new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                if (!IsLogin(menu)) { return; }
                menu.ShowMessage("正在获取包材领料计划信息,请稍后...");

                DataTable ldt_detail = new DataTable();
                // The result is compared against the text OK to detect success; any other text is
                // shown as the error. The spinner's current text is sent along with the plan
                // number.
                string ls_err = ERPGet.GetPlanDetail(ls_out_no, sp_store.SelectedItem?.ToString(),out ldt_detail);

                menu.HideMessage();
              
                if (ls_err != "OK")
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("提示");
                    builder.SetMessage(ls_err);
                    builder.SetNegativeButton("确定", delegate
                    {
                        return;
                    });
                    UIBuilderShow(this, builder);
                    txt_sarch.RequestFocus();
                    return;
                }

                // A successful call with no rows offers a Query button that asks
                // BillUpdate.vf_GetHaveSave for the bill's status and shows it.
                if (ldt_detail == null || ldt_detail.Rows.Count == 0)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("提示");
                    builder.SetMessage("没有查询到相关记录,该单可能已出仓.\n点击查询按钮查询该单状态");
                    builder.SetNegativeButton("确定", delegate
                    {
                        return;
                    });
                    builder.SetNeutralButton("查询", delegate
                    {
                        string ls_status_msg = BillUpdate.vf_GetHaveSave(ls_out_no);
                        ShowAlter(this, ls_status_msg, "提示：");
                        txt_sarch.RequestFocus();
                        return;
                    });
                    UIBuilderShow(this, builder);
                    txt_sarch.RequestFocus();
                    return;
                }


                // Both local plan tables are emptied only after a non-empty result arrives, so a
                // failed or empty lookup leaves the previous local data in place. Only the detail
                // table is refilled below.
                baseclass.SqliteHelper.ExecuteNonQuery("delete from getpackplanmain");
                baseclass.SqliteHelper.ExecuteNonQuery("delete from getpackplandetail"); //删除全部

               

                menu.ShowMessage("正在保存" + "包材领料计划主表" + "...");
                menu.ShowMessage("正在保存" + "包材领料计划明细表" + "...");

                // One SqliteDbca is shared by every insert and committed once after the loop; each
                // row copies ten columns from the fetched result.
                baseclass.SqliteDbca ldb_ca = new baseclass.SqliteDbca();
                foreach (DataRow dr in ldt_detail.Rows)
                {
                    baseclass.Sqlite_create_sql ins_main = new baseclass.Sqlite_create_sql(ldb_ca, "getpackplandetail");
                    ins_main.of_AddCol("billno", dr["billno"]);
                    ins_main.of_AddCol("detailid", dr["detailid"]);
                    ins_main.of_AddCol("goo_code", dr["goo_code"]);
                    ins_main.of_AddCol("plangetnum", dr["plangetnum"]);
                    ins_main.of_AddCol("factgetnum", dr["factgetnum"]);
                    ins_main.of_AddCol("mainplanno", dr["mainplanno"]);
                    ins_main.of_AddCol("batchseq", dr["batchseq"]);
                    ins_main.of_AddCol("validdate", dr["validdate"]);
                    ins_main.of_AddCol("location", dr["location"]);
                    ins_main.of_AddCol("stocknum", dr["stocknum"]);
                    ins_main.of_execute();
                }

                ldb_ca.CommitAndClose();
               
                menu.HideMessage();  //隐藏窗口

                // On the UI thread a success sound plays, then the detail activity receives the
                // plan number, bill type P and the whole result table converted to bytes by
                // Gybyte.DataTableToGyImByte, and this activity finishes.
                this.RunOnUiThread(() =>
                {
                    MP3Sound(true);
                    var intent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("billno", ls_out_no);
                    bundle.PutString("billtype", "P");
                    bundle.PutByteArray("table", baseclass.Gybyte.DataTableToGyImByte(ldt_detail));
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(GetPackPlanDetailActivity));
                    this.StartActivity(intent);
                    OverridePendingTransition(Resource.Animation.AnimationRight, Resource.Animation.AnimationLeft);
                    this.Finish();
                    return;
                });
                return;
            })).Start();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString("name", "outone");

            base.OnSaveInstanceState(outState);
        }

        //退出
        public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e)
        {
            // Back opens MainActivity and finishes this activity, then still hands the event to
            // the base class.
            if (keyCode == Keycode.Back)              //捕捉返回键  
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back key-down is handled here, ahead of normal key dispatch, and returns true so the
            // event goes no further; key-up and other keys go to the base class.
            if (e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Down)              //捕捉返回键  
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
