/*
 * Lets the user pick, pair and test a Bluetooth label printer, keeping the chosen address, name
 * and printer type in static fields on ErpPrint. OnCreate restores the type radio buttons and the
 * saved device, fills the paired list through AddDate, and wires the button and menu handlers.
 * Every print path builds a MergePrint on the saved address, then calls Connect, drawInit, the
 * draw calls, drawPrint and Disconnect. A search registers a MainReceiver, and a background thread
 * calls ReceiveBluetooth every half second to redraw both lists from the receiver's lists. The
 * receiver is unregistered when the ten seconds end or in OnDestroy, whichever comes first.
 */
using System;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.IO;
using Newtonsoft.Json;
using Android.Runtime;
using System.Collections.Generic;

namespace erp.print
{
    [Activity(Label = "蓝牙设置")]
    public class BluetoothActivity : BaseActivity
    {
        /// <summary>
        /// Paired devices copied from the adapter when Bluetooth is found on or switched on;
        /// AddDate reads this when it is called with no list.
        /// </summary>
        public List<BluetoothDevice> bondedDevices;
        /// <summary>
        /// Set to the paired device whose address equals the saved default address.
        /// </summary>
        public BluetoothDevice checkDevices;
        RadioButton cb_jb;
        RadioButton cb_zp;
        RadioButton cb_tsc;
        /// <summary>
        /// A new receiver is made for each search; receiverRegistered ensures the end of the search
        /// thread and OnDestroy together unregister it at most once.
        /// </summary>
        private MainReceiver receiver;
        private bool receiverRegistered;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Create your application here
            this.RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.bluetooth);

            Button btn_openBluetooth = (Button)this.FindViewById(Resource.Id.btn_openBluetooth);
            Button btn_sound = (Button)this.FindViewById(Resource.Id.btn_sound);
            Button btn_openPrint = (Button)this.FindViewById(Resource.Id.btn_openPrint);
            Button btn_searchDevices = (Button)this.FindViewById(Resource.Id.btn_searchDevices);
            ListView view_unbondDevices = (ListView)this.FindViewById(Resource.Id.view_unbondDevices);
            ListView view_bondDevices = (ListView)this.FindViewById(Resource.Id.view_bondDevices);
            TextView txt_status = (TextView)this.FindViewById(Resource.Id.txt_status);

            cb_jb = (RadioButton)this.FindViewById(Resource.Id.cb_jb);
            cb_zp = (RadioButton)this.FindViewById(Resource.Id.cb_zp);
            cb_tsc = (RadioButton)this.FindViewById(Resource.Id.cb_tsc);

            // An empty saved type falls back to "jb" and is stored back; any other unrecognized
            // value leaves the radio buttons in their layout state.
            if (string.IsNullOrEmpty(ErpPrint.DefaulBluetoothType) || ErpPrint.DefaulBluetoothType == "jb")
            {
                ErpPrint.DefaulBluetoothType = "jb";
                cb_jb.Checked = true;
                cb_zp.Checked = false;
                cb_tsc.Checked = false;
            }
            else if (ErpPrint.DefaulBluetoothType == "zp")
            {
                cb_jb.Checked = false;
                cb_zp.Checked = true;
                cb_tsc.Checked = false;
            }
            else if (ErpPrint.DefaulBluetoothType == "tsc")
            {
                cb_jb.Checked = false;
                cb_zp.Checked = false;
                cb_tsc.Checked = true;
            }

            // Each handler writes its code only when its button becomes checked, so the uncheck
            // event from the previous choice cannot overwrite the new one.
            cb_jb.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs e)
            {
                if (e.IsChecked == true)
                { ErpPrint.DefaulBluetoothType = "jb"; }
            };

            cb_zp.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs e)
            {
                if (e.IsChecked == true)
                { ErpPrint.DefaulBluetoothType = "zp"; }
            };

            cb_tsc.CheckedChange += delegate (object o, CompoundButton.CheckedChangeEventArgs e)
            {
                if (e.IsChecked == true)
                { ErpPrint.DefaulBluetoothType = "tsc"; }
            };


            // Menu 3 and the back arrow both open the main screen and finish this one; menus 1 and
            // 2 print a typed barcode or QR code.
            TitleBar menu = new TitleBar(this, "蓝牙打印机设置", new string[] { "打印条码", "打印二维码", "返回首页" });
            menu.Menu3_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };
            menu.Back_Click += delegate
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            };

            // Asks for text in a dialog and prints it as a barcode with the same text underneath,
            // on a connection opened and closed for this one label.
            menu.Menu1_Click += delegate
            {
                string barcode = "";

                Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                LayoutInflater inflater = LayoutInflater.From(this);

                EditText layout = new EditText(this);
                dialog.SetView(layout);
                dialog.SetTitle("提示：");
                dialog.SetMessage("请输入条码信息");

                // The confirm action sits in the dialog's negative-button slot, so this handler
                // does the printing; empty input only shows an alert.
                dialog.SetNegativeButton("确定",(System.EventHandler<DialogClickEventArgs>)((b, evt) => {

                    barcode = layout.Text;
                    if (barcode == "")
                    {
                        BaseActivity.ShowAlter(this, "条码不能为空", "提示：");
                        return;
                    }

                    // A failed Connect shows MergePrint's ErrMsg and returns before anything is
                    // drawn.
                    MergePrint mergeprint = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);

                    if (!mergeprint.Connect())
                    {
                        BaseActivity.ShowAlter(this, mergeprint.ErrMsg, "提示：");
                        return;
                    }

                    // Uses the same drawInit arguments and saved printer type as every other print
                    // on this screen.
                    mergeprint.drawInit(75, 50, ErpPrint.DefaulBluetoothType);

                    mergeprint.drawBarcode(barcode, 10, 30, 70);
                    mergeprint.drawText(barcode, 10, 110, 1, "FONT001");

                    mergeprint.drawPrint(1);

                    mergeprint.Disconnect();



                }));
                dialog.SetPositiveButton("取消", (System.EventHandler<DialogClickEventArgs>)((b, evt) => {
                    return;
                }));
                BaseActivity.UIBuilderShow(this, dialog);
            };


            // Same flow as the barcode menu, but draws the text above a QR code instead of a
            // barcode.
            menu.Menu2_Click += delegate
            {
                string barcode = "";

                Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(this);
                LayoutInflater inflater = LayoutInflater.From(this);

                EditText layout = new EditText(this);
                dialog.SetView(layout);
                dialog.SetTitle("提示：");
                dialog.SetMessage("请输入二维码码信息");

                dialog.SetNegativeButton("确定",(System.EventHandler<DialogClickEventArgs>)((b, evt) => {
                    barcode = layout.Text;
                    if (barcode == "")
                    {
                        BaseActivity.ShowAlter(this, "二维码不能为空", "提示：");
                        return;
                    }

                    MergePrint mergeprint = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                    if (!mergeprint.Connect())
                    {
                        BaseActivity.ShowAlter(this, mergeprint.ErrMsg, "提示：");
                        return;
                    }


                    mergeprint.drawInit(75, 50, ErpPrint.DefaulBluetoothType);

                    mergeprint.drawText(barcode, 20, 20, 1, "FONT001");

                    mergeprint.drawQRcode(barcode, 20, 50, 7);

                    mergeprint.drawPrint(1);

                    mergeprint.Disconnect();
                }));

                dialog.SetPositiveButton("取消", (System.EventHandler<DialogClickEventArgs>)((b, evt) => {
                    return;
                }));
                BaseActivity.UIBuilderShow(this, dialog);

                
            };


            view_bondDevices.ItemClick += ListView_bondDevices_ItemClick;
            view_unbondDevices.ItemClick += ListView_unbondDevices_ItemClick;


            // Returning here skips every handler wiring below, which is what lets those handlers
            // use localAdapter without a null check.
            ErpPrint.localAdapter = BluetoothAdapter.DefaultAdapter; //初始化本机蓝牙功能
            if (ErpPrint.localAdapter == null)
            {//提示设备不支持蓝牙
                menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                return;
            }
            else
            {
                //查看蓝牙开关
                if (ErpPrint.localAdapter.IsEnabled)
                {
                    txt_status.Text = "蓝牙已打开";
                    btn_openBluetooth.Text = "关闭蓝牙";
                    // Only when the adapter is already on is the paired list read and shown;
                    // otherwise the lists stay empty until Bluetooth is switched on.
                    bondedDevices = new List<BluetoothDevice>(ErpPrint.localAdapter.BondedDevices);

                    int bondedCount = bondedDevices.Count;
                    if (bondedCount > 0)
                    {
                        // Restores the saved default only if it is still among the paired devices;
                        // with no match, the name and address in ErpPrint stay as they were.
                        string add = ErpPrint.DefaulBluetoothAddress;

                       if (!string.IsNullOrEmpty(add))
                        {
                            foreach (BluetoothDevice item in bondedDevices)
                            {
                                if (item.Address == add)
                                {
                                    ErpPrint.DefaultBluetoothName = item.Name;
                                    ErpPrint.DefaulBluetoothAddress = item.Address;

                                    this.checkDevices = item;
                                    txt_status.Text = txt_status.Text + "当前选择设备：" + ErpPrint.DefaultBluetoothName;
                                    break;
                                }
                            }
                        }
                    }

                    AddDate();
                }

                    // Runs whether or not the adapter is on and replaces whatever status text the
                    // branch above set.
                    txt_status.Text = ErpPrint.Status;

            }



            //单击打开或关闭蓝牙  
            btn_openBluetooth.Click += (o, e) =>
            {
                //查看蓝牙开关
                if (ErpPrint.localAdapter.IsEnabled == false)
                {
                    // If Enable reports failure, the handler returns and the button text and lists
                    // are left unchanged.
                    if (ErpPrint.localAdapter.Enable() == false) //打开蓝牙失败时  
                        return;
                    this.UIToast("蓝牙已打开");
                    txt_status.Text = "蓝牙已打开";

                    bondedDevices = new List<BluetoothDevice>(ErpPrint.localAdapter.BondedDevices);
                    int bondedCount = bondedDevices.Count;
                    if (bondedCount > 0)
                    {
                        foreach (BluetoothDevice item in bondedDevices)
                        {
                            if (item.Address == ErpPrint.DefaulBluetoothAddress )
                            {
                                ErpPrint.DefaultBluetoothName = item.Name;
                                ErpPrint.DefaulBluetoothAddress = item.Address;

                                this.checkDevices = item;
                                txt_status.Text = txt_status.Text + "当前选择设备：" + ErpPrint.DefaultBluetoothName;
                                break;
                            }
                        }
 
                        // AddDate is reached only when at least one device is paired, so with none
                        // the paired list keeps its previous contents.
                        AddDate();
                    }

                    btn_openBluetooth.Text = "关闭蓝牙";
                }
                else
                {
                    if (ErpPrint.localAdapter.Disable() == false)
                        return;
                    // Switching Bluetooth off clears the saved printer, so any print before a new
                    // selection uses a null address.
                    ErpPrint.DefaulBluetoothAddress = null;
                    ErpPrint.DefaultBluetoothName = null;

                    btn_openPrint.Text = "连接设备";
                    btn_openBluetooth.Text = "打开蓝牙";
                }
            };

            // Connection test: connects and disconnects at once, then saves the checked printer
            // type and confirms with a sound and an alert.
            btn_openPrint.Click += (o, e) =>
            {
                MergePrint mergeprint = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);

                if (!mergeprint.Connect())
                {
                    BaseActivity.ShowAlter(this, mergeprint.ErrMsg, "提示：");
                    return;
                }

                mergeprint.Disconnect();
                txt_status.Text = string.Format("已连接{0}", ErpPrint.DefaultBluetoothName);

                // Re-reads the radio buttons, so the stored type matches the screen even if the
                // change handlers were missed.
                if (cb_jb.Checked == true)
                { ErpPrint.DefaulBluetoothType = "jb"; }

                if (cb_zp.Checked == true)
                { ErpPrint.DefaulBluetoothType = "zp"; }

                if (cb_tsc.Checked == true)
                { ErpPrint.DefaulBluetoothType = "tsc"; }

                MP3Sound(true);
                BaseActivity.ShowAlter(this, string.Format("成功连接打印机{0}\r\n在其他需打印页面将自动连接此打印机",ErpPrint.DefaultBluetoothName), "提示：");

            };


            // Prints two test labels in one connection, each started by its own drawInit and sent
            // by its own drawPrint.
            btn_sound.Click += (o, e) =>
            {
                MergePrint mergeprint = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                if (!mergeprint.Connect())
                {
                    BaseActivity.ShowAlter(this, mergeprint.ErrMsg,"提示：");
                    return;
                }

                mergeprint.drawInit(75, 50, ErpPrint.DefaulBluetoothType);

                mergeprint.drawText("(English).,?!*$#@abcdefgABCDEFG1234567890", 25, 10, 1, "FONT001");
                mergeprint.drawText("汉字。？！￥、+=\\/%~^【这是测试打印页】", 25, 42, 1, "FONT001");
                mergeprint.drawLine(20, 75, 500, 75, 3);

                mergeprint.drawText("中 慧", 210, 85, 2, "FONT001");
                mergeprint.drawText("国 及", 210, 135, 2, "FONT001");
                mergeprint.drawText("智 全", 210, 185, 2, "FONT001");
                mergeprint.drawText("造 球", 210, 235, 2, "FONT001");

                mergeprint.drawText("第1张(共2张)", 400, 320, 0, "FONT001");
                
                mergeprint.drawQRcode("http://www.baidu.com", 20, 90, 7);
                mergeprint.drawQRcode("http://www.baidu.com", 345, 90, 7);

                mergeprint.drawBarcode("1234567890ABCDEFG", 20, 290, 70);
                mergeprint.drawPrint(1);

                mergeprint.drawInit(75, 50, ErpPrint.DefaulBluetoothType);
                mergeprint.drawText("请确认打印效果正确无误。", 25, 10, 1, "FONT001");
                mergeprint.drawText("第一页打印内容为：", 25, 42, 1, "FONT001");
                mergeprint.drawText("第1 2行、中英文数字符号的显示。", 25, 74, 1, "FONT001");
                mergeprint.drawText("第3行、线条的显示", 25, 106, 1, "FONT001");
                mergeprint.drawText("第4行、二维码的显示，字体放大的效果。", 25, 138, 1, "FONT001");
                mergeprint.drawText("第5行、条形码的显示", 25, 170, 1, "FONT001");
                mergeprint.drawText("*请检查二维码与条形码是否能正常扫描", 25, 222, 1, "FONT001");
                mergeprint.drawText("打印结束", 225, 254, 1, "FONT001");
                mergeprint.drawLine(25, 265, 200, 265, 3);
                mergeprint.drawLine(350, 265, 500, 265, 3);
                mergeprint.drawText("第2张(共2张)", 400, 320, 0, "FONT001");

                mergeprint.drawPrint(1);
                mergeprint.Disconnect();

                MP3Sound(true);

            };

            // Scans for ten seconds while the search button and both lists are disabled, which
            // stops a second search from registering another receiver.
            btn_searchDevices.Click += (o, e) =>
            {
                if (ErpPrint.localAdapter.IsEnabled == false)
                {
                    txt_status.Text = "请先打开蓝牙";
                    this.UIToast("请先打开蓝牙");
                    return;
                }

                // Only ActionFound broadcasts are delivered, so the receiver's other cases are not
                // triggered by this registration.
                IntentFilter intent = new IntentFilter();
                intent.AddAction(BluetoothDevice.ActionFound);

                // Fresh lists for every search, so devices found earlier are dropped.
                receiver = new MainReceiver();
                receiver.BluetoothItems = new System.Collections.Generic.List<BluetoothDevice>(); 
                receiver.UnBluetoothItems = new System.Collections.Generic.List<BluetoothDevice>(); 
                this.RegisterReceiver(receiver, intent);
                receiverRegistered = true;

                try
                {
                    // A running scan is cancelled and restarted so the full scan window falls
                    // within this search; any exception is ignored and the countdown still runs.
                    if (ErpPrint.localAdapter.IsDiscovering == true)
                    { ErpPrint.localAdapter.CancelDiscovery(); }//取消扫描

                    ErpPrint.localAdapter.StartDiscovery();
                }
                catch { }

                //显示进度框
                txt_status.Text = "正在搜索蓝牙设备,请稍后";

                menu.ShowMessage(txt_status.Text);

                btn_searchDevices.Enabled = false;
                view_unbondDevices.Enabled = false;
                view_bondDevices.Enabled = false;

                // Twenty half-second ticks give ten seconds; the label shows (20 - i) / 2 with
                // integer division, e.g. i = 0 shows 10, i = 3 shows 8 and i = 19 shows 0.
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                {
                    for (int i = 0; i < 20; i++)
                    {
                        RunOnUiThread(() =>
                        {
                            txt_status.Text = string.Format("正在搜索蓝牙设备,剩余{0}s", (20 - i) / 2);
                            menu.ShowMessage(txt_status.Text);

                            // Runs on the UI thread because it replaces the ListView adapters.
                            ReceiveBluetooth();
                        });

                        System.Threading.Thread.Sleep(500);
                    }

                    RunOnUiThread(() =>
                    {
                        menu.HideMessage();
                        txt_status.Text = "蓝牙设备搜索完毕";

                        btn_searchDevices.Enabled = true;
                        view_unbondDevices.Enabled = true;
                        view_bondDevices.Enabled = true;

                        // Discovery is not cancelled here; only the receiver is removed, so later
                        // results are no longer collected.
                        if (receiverRegistered)
                        {
                            receiverRegistered = false;
                            this.UnregisterReceiver(receiver);
                        }
                    });
                })).Start();

            };

        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Unregisters the receiver if the screen closes while a search is still running.
        /// </summary>
        protected override void OnDestroy()
        {
            if (receiverRegistered)
            {
                receiverRegistered = false;
                this.UnregisterReceiver(receiver);
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Back the two lists; item click positions index into these, so each must be replaced
        /// together with its ListView adapter.
        /// </summary>
        private List<BluetoothInfo> BluetoothItem = new List<BluetoothInfo>();
        private List<BluetoothInfo> UnBluetoothItem = new List<BluetoothInfo>();

        /// <summary>
        /// Copies the receiver's current devices into name/address pairs and rebuilds both lists
        /// each tick. After a search the paired list therefore shows only devices discovery
        /// reported as bonded or bonding, not the adapter's full paired set.
        /// </summary>
        void ReceiveBluetooth()
        {

            List<BluetoothInfo> bondBluetoothItem = new List<BluetoothInfo>();
            List<BluetoothInfo> unBondBluetoothItem = new List<BluetoothInfo>();


            foreach (var item in receiver.BluetoothItems)
            {
                bondBluetoothItem.Add(new BluetoothInfo { name = item.Name, addr = item.Address });
            }

            foreach (var item in receiver.UnBluetoothItems)
            {
                unBondBluetoothItem.Add(new BluetoothInfo { name = item.Name, addr = item.Address });
            }

            AddDate(bondBluetoothItem);
            AddDate(unBondBluetoothItem, true);
        }


        //所有已配对的蓝牙
        void ListView_bondDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // With no list entries, a click can still re-confirm the saved default device; with
            // neither, the user is asked to choose first.
            if (BluetoothItem.Count == 0 && string.IsNullOrEmpty(ErpPrint.DefaulBluetoothAddress))
            {
                BaseActivity.ShowAlter(this, "请先选择设备", "提示：");
                return;
            }

            BluetoothInfo ItemSelect = null;
            if (BluetoothItem.Count > 0)
            {
                ItemSelect = BluetoothItem[e.Position];
            }
            else
            {
                ItemSelect = new BluetoothInfo()
                {
                    name = ErpPrint.DefaultBluetoothName,
                    addr = ErpPrint.DefaulBluetoothAddress
                };
            }


            // The chosen name and address become the defaults every print on this screen connects
            // to.
            ErpPrint.DefaultBluetoothName = ItemSelect.name;
            ErpPrint.DefaulBluetoothAddress = ItemSelect.addr;

            this.UIToast(string.Format("你选择了设备{0},{1}", ItemSelect.name, ItemSelect.addr));

            TextView txt_status = (TextView)this.FindViewById(Resource.Id.txt_status);
            txt_status.Text = "当前选择设备：" + ErpPrint.DefaultBluetoothName;
        }

        //未配对的蓝牙
        void ListView_unbondDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Looks up the clicked entry by address among the receiver's unbonded devices and
            // requests pairing only if it is still unpaired; any scan is stopped first, and errors
            // are ignored.
            BluetoothInfo item2 = UnBluetoothItem[e.Position];
            List<BluetoothDevice> tItems = receiver.UnBluetoothItems;
            foreach (BluetoothDevice item in tItems)
            {
                if (item.Address == item2.addr && item.BondState == Bond.None)
                {
                    try
                    {
                        if (ErpPrint.localAdapter.IsDiscovering == true)
                        { ErpPrint.localAdapter.CancelDiscovery(); }//取消扫描

                        item.CreateBond();
                    }
                    catch { }
                    return;
                }
            }
            // Reached when no unpaired device with that address is found, e.g. it was paired
            // elsewhere since the scan; the message asks the user to pair it in system settings
            // and search again.
            BaseActivity.ShowAlter(this,
                string.Format("自动匹配失败:{0},{1}\n请在设置选择蓝牙，并配对该设备(密码通常为0000)\n然后重新在此页面搜索", item2.name, item2.addr),
                "提示：");

        }

        /// <summary>
        /// With no list, rebuilds the paired ListView from bondedDevices and does nothing if that
        /// is null or empty. With a list, it goes to the paired view, or to the unpaired view when
        /// unBluetooth is true, and replaces that view's backing field.
        /// </summary>
        public void AddDate(List<BluetoothInfo> Bluetooths = null, bool unBluetooth = false)
        {
            if (Bluetooths == null)
            {
                if (bondedDevices == null || bondedDevices.Count == 0)
                { return; }

                Bluetooths = new List<BluetoothInfo>();
                foreach (BluetoothDevice item in bondedDevices)
                {
                    Bluetooths.Add(new BluetoothInfo
                    {
                        name = item.Name,
                        addr = item.Address,
                    });
                }

                ListView view_bondDevices = (ListView)this.FindViewById(Resource.Id.view_bondDevices);
                StuAdapter adapter = new StuAdapter(this, Bluetooths);
                view_bondDevices.Adapter = adapter;
                BluetoothItem = Bluetooths;

            }
            else
            {
                if (unBluetooth == false)
                {
                    BluetoothItem = Bluetooths;

                    ListView listv = (ListView)this.FindViewById(Resource.Id.view_bondDevices);
                    StuAdapter adapter = new StuAdapter(this, BluetoothItem);
                    listv.Adapter = adapter;
                }
                else
                {
                    UnBluetoothItem = Bluetooths;

                    ListView listv = (ListView)this.FindViewById(Resource.Id.view_unbondDevices);
                    StuAdapter adapter = new StuAdapter(this, UnBluetoothItem);
                    listv.Adapter = adapter;
                }
            }
        }



        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Back key-down is handled here by opening the main screen and finishing; returning true
        /// stops the event from being passed on.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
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
