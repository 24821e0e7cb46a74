/*
 * Setup screen for a Bluetooth scale. It switches the local adapter on and off, lists paired and
 * newly discovered devices, stores the chosen device, and test-reads weights from it. The chosen
 * address, name and reading options are kept in WeighInfo static fields, and MergeWeigh is created
 * from the stored address. Discovery registers a MainReceiver and polls its device lists every 500
 * ms for 10 s, rebuilding both ListViews through AddDate. Item clicks look up rows by position in
 * BluetoothItem and UnBluetoothItem, so AddDate assigns those fields the same lists it gives each
 * adapter. The test-read button text doubles as the start/stop state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace erp.print
{
    [Activity(Label = "蓝牙电子称设置")]
    public class BluetoothWeighActivity : BaseActivity
    {
        /// <summary>
        /// Snapshot of bonded devices, taken whenever the adapter is found enabled; AddDate() with
        /// no arguments displays it.
        /// </summary>
        public List<BluetoothDevice> bondedDevices;
        /// <summary>
        /// Set to the bonded device whose address matches the saved WeighInfo address.
        /// </summary>
        public BluetoothDevice checkDevices;
        /// <summary>
        /// The most recent scale connection. OnPause disconnects it, and the test-read loop runs
        /// while it stays connected.
        /// </summary>
        private MergeWeigh weigh;
        /// <summary>
        /// Replaced on each search; the search thread and OnDestroy both try to unregister it.
        /// </summary>
        private MainReceiver receiver;

        /// <summary>
        /// Rows of the bonded list in display order, so ItemClick's e.Position indexes it directly.
        /// </summary>
        List<BluetoothInfo> BluetoothItem = new List<BluetoothInfo>();
        /// <summary>
        /// Rows of the discovered-devices list in display order, indexed by e.Position in
        /// ListView_unbondDevices_ItemClick.
        /// </summary>
        List<BluetoothInfo> UnBluetoothItem = new List<BluetoothInfo>();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.BluetoothWeigh);

            Button btn_openBluetooth = FindViewById<Button>(Resource.Id.btn_openBluetooth);
            Button btn_testPrint = FindViewById<Button>(Resource.Id.btn_testPrint);
            var btn_openPrint = FindViewById<Button>(Resource.Id.btn_openPrint);
            Button btn_searchDevices = FindViewById<Button>(Resource.Id.btn_searchDevices);
            ListView view_unbondDevices = FindViewById<ListView>(Resource.Id.view_unbondDevices);
            ListView view_bondDevices = FindViewById<ListView>(Resource.Id.view_bondDevices);
            TextView txt_status = FindViewById<TextView>(Resource.Id.txt_status);
            CheckBox ccb_reverse = FindViewById<CheckBox>(Resource.Id.ccb_reverse);
            CheckBox ccb_iskg = FindViewById<CheckBox>(Resource.Id.ccb_iskg);
            EditText txt_split = FindViewById<EditText>(Resource.Id.txt_split);

            TitleBar menu = new TitleBar(this, "蓝牙电子称设置", new string[] { "返回首页" });
            menu.Menu1_Click += (object o, EventArgs e) =>
            {
                this.Finish();
            };
            menu.Back_Click += (object o, EventArgs e) =>
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            };
            view_bondDevices.ItemClick += ListView_bondDevices_ItemClick;
            view_unbondDevices.ItemClick += ListView_unbondDevices_ItemClick;


            // Stored in WeighInfo so the handlers share one adapter. If it is null, the return
            // skips every button handler below, so the buttons do nothing.
            WeighInfo.localAdapter = BluetoothAdapter.DefaultAdapter;
            // 如果本地蓝牙适配器为空，则手机不支持蓝牙
            if (WeighInfo.localAdapter == null)
            {
                menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                return;
            }
            // When Bluetooth is already on, the saved device is reselected if it is still among
            // the bonded devices.
            if (WeighInfo.localAdapter.IsEnabled)
            {
                txt_status.Text = "蓝牙已打开";
                btn_openBluetooth.Text = "关闭蓝牙";
                //已打开获取已配对设置
                bondedDevices = new List<BluetoothDevice>(WeighInfo.localAdapter.BondedDevices);
                int count = bondedDevices.Count;
                if (count > 0)
                {
                    string show = WeighInfo.DefaulBluetoothAddress;
                    if (!string.IsNullOrEmpty(show))
                    {
                        foreach (BluetoothDevice dev in bondedDevices)
                        {
                            if (dev.Address == show)
                            {

                                WeighInfo.DefaultBluetoothName = dev.Name;
                                WeighInfo.DefaulBluetoothAddress = dev.Address;
                                checkDevices = dev;
                                txt_status.Text += "当前选择设备：" + WeighInfo.DefaultBluetoothName;
                                break;
                            }
                        }

                    }

                }
                this.AddDate();
            }
            // Setup ends by showing WeighInfo.Status in the status line.
            txt_status.Text = WeighInfo.Status;
            btn_openBluetooth.Click += (object o, EventArgs e) =>
            {
                // If Enable returns false, the handler returns with nothing changed.
                if (!WeighInfo.localAdapter.IsEnabled)
                {
                    bool res = WeighInfo.localAdapter.Enable();
                    if (!res)
                    {
                        return;
                    }
                    this.UIToast("蓝牙已打开");
                    txt_status.Text = "蓝牙已打开";
                    //已打开获取已配对设置
                    bondedDevices = new List<BluetoothDevice>(WeighInfo.localAdapter.BondedDevices);
                    int count = bondedDevices.Count;
                    if (count > 0)
                    {
                        foreach (BluetoothDevice dev in bondedDevices)
                        {
                            if (dev.Address == WeighInfo.DefaulBluetoothAddress)
                            {

                                WeighInfo.DefaultBluetoothName = dev.Name;
                                WeighInfo.DefaulBluetoothAddress = dev.Address;
                                checkDevices = dev;
                                txt_status.Text += "当前选择设备：" + WeighInfo.DefaultBluetoothName;
                                break;
                            }
                        }
                        // The bonded list is refreshed only when at least one bonded device
                        // exists.
                        this.AddDate();
                    }
                    btn_openBluetooth.Text = "关闭蓝牙";
                    return;
                }
                else
                {
                    // Turning Bluetooth off clears the chosen device from WeighInfo and resets
                    // both button labels.
                    var resu = WeighInfo.localAdapter.Disable();
                    if (!resu) { return; }
                    WeighInfo.DefaulBluetoothAddress = null;
                    WeighInfo.DefaultBluetoothName = null;
                    btn_openPrint.Text = "连接设备";
                    btn_openBluetooth.Text = "打开蓝牙";
                }
            };

            // Connects only to check that the scale answers, then disconnects at once; success is
            // confirmed with a sound and an alert.
            btn_openPrint.Click += (object o, EventArgs e) =>
            {
                weigh = new MergeWeigh(WeighInfo.DefaulBluetoothAddress);
                if (!weigh.Connect())
                {
                    ShowAlter(this, weigh.ErrMsg, "提示：");
                    return;
                }
                weigh.Disconnect();
                txt_status.Text = $"已连接{WeighInfo.DefaultBluetoothName}";
                this.MP3Sound(true);
                ShowAlter(this, $"成功连接打印机{WeighInfo.DefaultBluetoothName}\r\n在其他需打印页面将自动连接此打印机", "提示：");
            };

            btn_testPrint.Click += (object o, EventArgs e) =>
            {
                // The button label is the state: "测试读数" means idle, and "停止读数" means a read loop
                // is running.
                if (btn_testPrint.Text == "测试读数")
                {
                    // An empty split string is refused. The options are saved to WeighInfo before
                    // the connection is created.
                    if (txt_split.Text == "") { ShowAlter(this, "分割字符串不能为空", "提示："); return; }
                    WeighInfo.DefaulWeighReverse = ccb_reverse.Checked ? "Y" : "N";
                    WeighInfo.DefaulWeighIsKG = ccb_iskg.Checked ? "Y" : "N";
                    WeighInfo.DefaulWeighSplit = txt_split.Text;
                    weigh = new MergeWeigh(WeighInfo.DefaulBluetoothAddress);
                    if (!weigh.Connect())
                    {
                        ShowAlter(this, weigh.ErrMsg, "提示：");
                        return;
                    }
                    btn_testPrint.Text = "停止读数";

                    // Polls every 100 ms until weigh.Connected turns false, for example after the
                    // stop branch calls Disconnect. The GetWeigh result is not checked, and
                    // weighnum is shown with "0.##", so 12.5 shows as "12.5" and 3 as "3".
                    Thread thread = new Thread(new ThreadStart(delegate ()
                    {
                        while (weigh.Connected)
                        {
                            Thread.Sleep(100);
                            string weight = weigh.ReadLine();
                            decimal weighnum;
                            bool res = weigh.GetWeigh(weight, out weighnum);
                            this.UIText(txt_status,"当前读数为: "+weighnum.ToString("0.##") + "克");
                        }
                    }));
                    thread.Start();

                }
                else
                {
                    weigh.Disconnect();
                    btn_testPrint.Text = "测试读数";
                    this.UIText(txt_status, "已断开");
                }
            };

            // Discovery needs Bluetooth on; otherwise the user is only told to turn it on.
            btn_searchDevices.Click += (object o, EventArgs e) =>
            {
                if (!WeighInfo.localAdapter.IsEnabled)
                {
                    txt_status.Text = "请先打开蓝牙";
                    this.UIToast("请先打开蓝牙");
                    return;
                }
                //注册监听，用于监听搜索到的蓝牙设备。
                IntentFilter filter = new IntentFilter();
                // 声明BluetoothDevice.ACTION_FOUND用于筛选 Intent
                filter.AddAction(BluetoothDevice.ActionFound);
                // Each search gets a new receiver with empty device lists, registered only for
                // ActionFound.
                receiver = new MainReceiver();
                receiver.BluetoothItems = new List<BluetoothDevice>();
                receiver.UnBluetoothItems = new List<BluetoothDevice>();
                //注册 BluetoothDevice.ACTION_FOUND 广播
                RegisterReceiver(receiver, filter);
                // 判断是否在搜索如果是则取消
                try
                {
                    // Any discovery already running is cancelled before restarting; exceptions
                    // from either call are ignored.
                    if (WeighInfo.localAdapter.IsDiscovering)
                    {
                        WeighInfo.localAdapter.CancelDiscovery();
                    }
                    WeighInfo.localAdapter.StartDiscovery();//启动搜索
                }
                catch
                {
                }
                txt_status.Text = "正在搜索蓝牙设备,请稍后";
                menu.ShowMessage(txt_status.Text);
                // The search button and both lists are disabled while the rows are being replaced
                // every 500 ms.
                btn_searchDevices.Enabled = false;
                view_unbondDevices.Enabled = false;
                view_bondDevices.Enabled = false;
                Thread thread = new Thread(new ThreadStart(delegate ()
                {
                    // 20 steps of 500 ms make 10 s. The countdown (20 - i) / 2 uses integer
                    // division: i = 0 shows 10, i = 1 shows 9, and i = 19 shows 0.
                    for (int i = 0; i < 20; i++)
                    {
                        RunOnUiThread(() =>
                        {
                            txt_status.Text = $"正在搜索蓝牙设备,剩余{(20 - i) / 2}s";
                            menu.ShowMessage(txt_status.Text);
                            this.ReceiveBluetooth();
                        });
                        Thread.Sleep(500);
                    }
                    RunOnUiThread(() =>
                    {
                        menu.HideMessage();
                        txt_status.Text = $"蓝牙设备搜索完毕";
                        btn_searchDevices.Enabled = true;
                        view_unbondDevices.Enabled = true;
                        view_bondDevices.Enabled = true;
                    });

                    // Unregistering a second time, after OnDestroy, throws; the catch ignores
                    // that.
                    try
                    {
                        this.UnregisterReceiver(receiver);
                    }
                    catch
                    {
                    }

                }));
                thread.Start();
            };

        }
        /// <summary>
        /// The receiver may already have been unregistered by the search thread; the catch absorbs
        /// the resulting exception.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                if (receiver != null)
                {
                    UnregisterReceiver(receiver);
                }
            }
            catch
            {
            }
            base.OnDestroy();
        }
        /// <summary>
        /// weigh is null until a connect or test has run; the catch absorbs that case as well as
        /// disconnect errors.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                weigh.Disconnect();
            }
            catch
            {
            }
            base.OnPause();
        }
        /// <summary>
        /// Copies the receiver's bonded and unbonded device lists into BluetoothInfo rows and
        /// rebuilds both ListViews. It runs on the UI thread on each 500 ms search tick.
        /// </summary>
        private void ReceiveBluetooth()
        {
            List<BluetoothInfo> Bluetooths = new List<BluetoothInfo>();
            List<BluetoothInfo> unBluetooths = new List<BluetoothInfo>();
            foreach (var item in receiver.BluetoothItems)
            {
                Bluetooths.Add(new BluetoothInfo { name = item.Name, addr = item.Address });
            }
            foreach (var item in receiver.UnBluetoothItems)
            {
                unBluetooths.Add(new BluetoothInfo { name = item.Name, addr = item.Address });
            }
            AddDate(Bluetooths);
            AddDate(unBluetooths, true);
        }

        private void ListView_bondDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // With no listed rows and no saved address there is nothing to select.
            if (BluetoothItem.Count == 0 && string.IsNullOrEmpty(WeighInfo.DefaulBluetoothAddress))
            {
                ShowAlter(this, "请先选择设备", "提示：");
                return;
            }
            BluetoothInfo bluetoothInfo = null;

            // Uses the clicked row when the bonded list has rows; otherwise it falls back to the
            // saved device. Only WeighInfo is updated here, and no connection is opened.
            if (BluetoothItem.Count > 0)
            {
                bluetoothInfo = BluetoothItem[e.Position];
            }
            else
            {
                bluetoothInfo = new BluetoothInfo { name = WeighInfo.DefaultBluetoothName, addr = WeighInfo.DefaulBluetoothAddress };
            }
            WeighInfo.DefaultBluetoothName = bluetoothInfo.name;
            WeighInfo.DefaulBluetoothAddress = bluetoothInfo.addr;
            this.UIToast($"你选择了设备{bluetoothInfo.name},{bluetoothInfo.addr}");
            TextView txt_status = FindViewById<TextView>(Resource.Id.txt_status);
            txt_status.Text = "当前选择设备：" + WeighInfo.DefaultBluetoothName;
        }


        /// <summary>
        /// Looks up the clicked row's address among the discovered devices and starts pairing only
        /// if that device is still unbonded (Bond.None).
        /// </summary>
        private void ListView_unbondDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            BluetoothInfo bluetoothInfo = UnBluetoothItem[e.Position];
            List<BluetoothDevice> Bluetooths = receiver.UnBluetoothItems;
            foreach (var bf in Bluetooths)
            {
                if (bf.Address == bluetoothInfo.addr && bf.BondState == Bond.None)
                {
                    try
                    {
                        // Pairing errors are swallowed and the handler returns, so the
                        // manual-pairing alert appears only when no unbonded device matched.
                        try
                        {
                            if (WeighInfo.localAdapter.IsDiscovering)
                            {
                                WeighInfo.localAdapter.CancelDiscovery();
                            }
                            // The CreateBond result is not checked; pairing finishes outside this
                            // handler.
                            var res = bf.CreateBond();
                        }
                        catch
                        {
                        }
                        return;
                    }
                    catch
                    {
                        return;
                    }

                }
            }
            ShowAlter(this, $"自动匹配失败:{bluetoothInfo.name},{bluetoothInfo.addr}\n请在设置选择蓝牙，并配对该设备(密码通常为0000)\n然后重新在此页面搜索", "提示：");
        }

        /// <summary>
        /// With no list, it shows bondedDevices in the bonded view, returning early if there are
        /// none. With a list, it shows it in the bonded view, or the discovered view when
        /// unBluetooth is true. Each call builds a new StuAdapter and stores the same list in
        /// BluetoothItem or UnBluetoothItem so click positions match the rows.
        /// </summary>
        public void AddDate(List<BluetoothInfo> Bluetooths = null, bool unBluetooth = false)
        {
            if (Bluetooths == null)
            {
                if (bondedDevices == null || bondedDevices.Count == 0)
                {
                    return;
                }
                Bluetooths = new List<BluetoothInfo>();
                foreach (var item in bondedDevices)
                {
                    Bluetooths.Add(new BluetoothInfo { name = item.Name, addr = item.Address });
                }
                ListView view = FindViewById<ListView>(Resource.Id.view_bondDevices);
                StuAdapter adapter = new StuAdapter(this, Bluetooths);
                view.Adapter = adapter;
                BluetoothItem = Bluetooths;
                return;
            }
            if (!unBluetooth)
            {
                BluetoothItem = Bluetooths;
                ListView view = FindViewById<ListView>(Resource.Id.view_bondDevices);
                StuAdapter adapter = new StuAdapter(this, BluetoothItem);
                view.Adapter = adapter;
            }
            else
            {
                UnBluetoothItem = Bluetooths;
                ListView view = FindViewById<ListView>(Resource.Id.view_unbondDevices);
                StuAdapter adapter = new StuAdapter(this, UnBluetoothItem);
                view.Adapter = adapter;
            }

        }

        /// <summary>
        /// Back closes this screen before the base handler runs.
        /// </summary>
        public override bool OnKeyDown(Android.Views.Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                this.Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Finishes on every Back event, key-down and key-up alike, and still passes the event on
        /// to the base dispatch.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                this.Finish();
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
