/*
 * Runs the Bluetooth printer settings screen. It lists paired devices, scans for nearby ones and
 * pairs a tapped unpaired device. It stores the chosen address, name and printer type in static
 * ErpPrint fields that every print action here reads. A search registers a MainReceiver whose two
 * lists collect found devices by bond state; a background thread copies those lists into both
 * ListViews every half second for about ten seconds, through ReceiveBluetooth and AddDate.
 * StuAdapter renders BluetoothInfo rows for both lists, and the test actions open a MergePrint
 * connection, issue draw calls, print and disconnect.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;
using Java.IO;
using Android.Text;
using Newtonsoft.Json;
using System.Drawing.Imaging;

namespace erp.print
{
    /// <summary>
    /// The two radio buttons choose between the "jb" and "zp" values that each MergePrint.drawInit
    /// call here receives as its third argument.
    /// </summary>
    [Activity(Label = "蓝牙设置")]
    public class BluetoothActivity : BaseActivity
    {
        /// <summary>
        /// A snapshot of the adapter's bonded devices, taken when the screen opens with Bluetooth
        /// on or when the open button enables it. AddDate with no argument binds it to the paired
        /// list.
        /// </summary>
        public List<BluetoothDevice> bondedDevices = null;
        /// <summary>
        /// Set to the bonded device whose address equals the stored
        /// ErpPrint.DefaulBluetoothAddress; it stays null when no bonded device matches.
        /// </summary>
        public Android.Bluetooth.BluetoothDevice checkDevices = null;
        private RadioButton cb_jb = null;
        private RadioButton cb_zp = null;
        /// <summary>
        /// Replaced on every search. ReceiveBluetooth and the unpaired-list click read its lists,
        /// so both rely on a search having been started first.
        /// </summary>
        private MainReceiver receiver;
        /// <summary>
        /// Wires every control. The list clicks are attached before the adapter check, but all
        /// button handlers come after it, so on a device with no adapter none of the buttons
        /// respond.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.bluetooth);
            Button btn_openBluetooth = FindViewById<Button>(Resource.Id.btn_openBluetooth);
            Button btn_debug = FindViewById<Button>(Resource.Id.btn_debug);
            Button btn_openPrint = FindViewById<Button>(Resource.Id.btn_openPrint);
            Button btn_searchDevices = FindViewById<Button>(Resource.Id.btn_searchDevices);
            ListView view_unbondDevices = FindViewById<ListView>(Resource.Id.view_unbondDevices);
            ListView view_bondDevices = FindViewById<ListView>(Resource.Id.listView1);
            TextView txt_status = FindViewById<TextView>(Resource.Id.txt_status);
            cb_jb = FindViewById<RadioButton>(Resource.Id.cb_jb);
            cb_zp = FindViewById<RadioButton>(Resource.Id.cb_zp);

            // An empty stored type is set to "jb" here. Any stored value other than "jb" checks
            // the "zp" button instead.
            if (string.IsNullOrEmpty(ErpPrint.DefaulBluetoothType) || ErpPrint.DefaulBluetoothType == "jb")
            {
                ErpPrint.DefaulBluetoothType = "jb";
                cb_jb.Checked = true;
                cb_zp.Checked = false;
            }
            else
            {
                cb_jb.Checked = false;
                cb_zp.Checked = true;
            }

            // Each handler acts only when its button becomes checked. The event for the button
            // being unchecked is ignored, so one switch writes the type once.
            cb_jb.CheckedChange += (object o, CompoundButton.CheckedChangeEventArgs e) =>
            {
                if (e.IsChecked)
                {
                    ErpPrint.DefaulBluetoothType = "jb";
                }
            };
            cb_zp.CheckedChange += (object o, CompoundButton.CheckedChangeEventArgs e) =>
            {
                if (e.IsChecked)
                {
                    ErpPrint.DefaulBluetoothType = "zp";
                }

            };
            // Menu1 and Menu2 print a test label from typed text. Menu3 and back start
            // MainActivity and call Finish, so this screen does not stay beneath it.
            TitleBar menu = new TitleBar(this, "蓝牙打印机设置", new string[] { "打印条码", "打印二维码", "返回首页" });
            menu.Menu3_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();

            };
            menu.Back_Click += (o, e) =>
            {
                StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();

            };

            menu.Menu1_Click += (o, e) =>
            {
                // The dialog's confirm callback does the whole job: it reads the text, connects,
                // draws, prints and disconnects. An empty entry or a failed Connect shows a
                // message and prints nothing.
                string barcode = "";
                Android.App.AlertDialog.Builder builer = new Android.App.AlertDialog.Builder(this);
                LayoutInflater layoutInflater = LayoutInflater.From(this);
                EditText edt = new EditText(this);
                builer .SetView(edt);
                builer.SetTitle("提示：");
                builer.SetMessage("请输入条码信息");
                builer.SetNegativeButton("确定", (a, b) =>
          {
              barcode = edt.Text;
              if (barcode == "")
              {
                  ShowAlter(this, "条码不能为空", "提示：");
                  return;
              }
              // A new connection is opened for each print job against whatever address is stored
              // at that moment. With no device chosen, Connect fails and ErrMsg is shown.
              MergePrint print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
              if (!print.Connect())
              {
                  ShowAlter(this, print.ErrMsg, "提示：");
                  return;
              }
              // drawInit comes before any draw call and drawPrint after all of them, followed by
              // Disconnect. Every print path in this screen keeps that order.
              print.drawInit(75, 50, ErpPrint.DefaulBluetoothType);
              print.drawBarcode(barcode, 10, 30, 70);
              print.drawText(barcode, 10, 110, 1);
              print.drawPrint();
              print.Disconnect();

          });
                builer.SetPositiveButton("取消", (a, b) =>
                {

                });
                UIBuilderShow(this, builer);

            };
            menu.Menu2_Click += (o, e) =>
            {
                string barcode = "";
                Android.App.AlertDialog.Builder builer = new Android.App.AlertDialog.Builder(this);
                LayoutInflater layoutInflater = LayoutInflater.From(this);
                EditText edt = new EditText(this);
                builer.SetView(edt);
                builer.SetTitle("提示：");
                builer.SetMessage("请输入二维码码信息");
                builer.SetNegativeButton("确定", (a, b) =>
                {
                    barcode = edt.Text;
                    if (barcode == "")
                    {
                        ShowAlter(this, "二维码不能为空", "提示：");
                        return;
                    }
                    MergePrint print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                    if (!print.Connect())
                    {
                        ShowAlter(this, print.ErrMsg, "提示：");
                        return;
                    }
                    // The entered text is drawn at y 20 and the QR code for the same text at y 50,
                    // so the caption sits above the code.
                    print.drawInit(75, 50, ErpPrint.DefaulBluetoothType);
                    print.drawText(barcode, 20, 20, 1);
                    print.drawQRcode(barcode, 20, 50, 7);
                    print.drawPrint();
                    print.Disconnect();

                });
                builer.SetPositiveButton("取消", (a, b) =>
                {

                });
                UIBuilderShow(this, builer);

            };
            view_bondDevices.ItemClick += ListView_bondDevices_ItemClick;
            view_unbondDevices.ItemClick += ListView_unbondDevices_ItemClick;
            // The adapter is kept in a static field that the button handlers below read. When it
            // is null, the method returns right after the message.
            ErpPrint.localAdapter = BluetoothAdapter.DefaultAdapter;
            if (ErpPrint.localAdapter == null)
            {
                menu.ShowMessage("无法识别蓝牙信息,请确认设备是否支持蓝牙");
                return;
            }
            //已打开
            if (ErpPrint.localAdapter.IsEnabled)
            {
                txt_status.Text = "蓝牙已打开";
                btn_openBluetooth.Text = "关闭蓝牙";
                // Copies the bonded set into a list so that AddDate can build rows in a fixed
                // order that matches list positions.
                bondedDevices = new List<BluetoothDevice>(BluetoothAdapter.DefaultAdapter.BondedDevices);
                var device = bondedDevices.Count;
                if (device > 0)//存在已配对蓝牙设备
                {
                    // With no stored address, or no bonded device matching it, nothing is
                    // selected. A match reloads the name from the device, so a renamed printer
                    // shows its current name.
                    var addr = ErpPrint.DefaulBluetoothAddress;
                    if (!string.IsNullOrEmpty(addr))
                    {
                        foreach (var obj in bondedDevices)
                        {
                            if (obj.Address == addr)
                            {
                                ErpPrint.DefaultBluetoothName = obj.Name;
                                ErpPrint.DefaulBluetoothAddress = obj.Address;
                                checkDevices = obj;
                                txt_status.Text += "当前选择设备：" + ErpPrint.DefaultBluetoothName;
                                break;
                            }
                        }
                    }
                }
                // Binds the paired list even when the stored address matched nothing. With zero
                // bonded devices, AddDate returns without binding.
                AddDate();
            }
            // Runs whether or not Bluetooth is on and replaces any status text set above with
            // ErpPrint.Status.
            txt_status.Text = ErpPrint.Status;
            btn_openBluetooth.Click += (o, e) =>
            {


                //打开蓝牙
                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    // Enable returns false when the adapter does not accept the request. The
                    // handler then returns with the labels and lists unchanged.
                    var curr = ErpPrint.localAdapter.Enable();
                    if (!curr)
                        return;
                    UIToast("蓝牙已打开");
                    txt_status.Text = "蓝牙已打开";
                    bondedDevices = new List<BluetoothDevice>(BluetoothAdapter.DefaultAdapter.BondedDevices);
                    var device = bondedDevices.Count;
                    if (device > 0)//存在已配对蓝牙设备
                    {
                        foreach (var obj in bondedDevices)
                        {
                            if (obj.Address == ErpPrint.DefaulBluetoothAddress)
                            {
                                ErpPrint.DefaultBluetoothName = obj.Name;
                                ErpPrint.DefaulBluetoothAddress = obj.Address;
                                checkDevices = obj;
                                txt_status.Text += "当前选择设备：" + ErpPrint.DefaultBluetoothName;
                                break;
                            }
                        }
                        // Here AddDate runs only when at least one device is bonded; otherwise the
                        // paired list keeps whatever adapter it had.
                        AddDate();
                    }
                    btn_openBluetooth.Text = "关闭蓝牙";
                    return;
                }
                //关闭蓝牙
                else
                {
                    // After a successful disable, the stored address and name are cleared. Every
                    // MergePrint built afterwards gets a null address until a row is picked again.
                    var curr = ErpPrint.localAdapter.Disable();
                    if (!curr)
                        return;
                    ErpPrint.DefaulBluetoothAddress = null;
                    ErpPrint.DefaultBluetoothName = null;
                    btn_openPrint.Text = "连接设备";
                    btn_openBluetooth.Text = "打开蓝牙";
                    return;
                }
            };


            btn_openPrint.Click += (o, e) =>
            {

                // Connects only to check the stored address, then disconnects at once. On success
                // it copies the checked radio button into the type, although the CheckedChange
                // handlers normally set it already.
                MergePrint print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                if (!print.Connect())
                {
                    ShowAlter(this, print.ErrMsg, "提示：");
                    return;
                }
                print.Disconnect();
                txt_status.Text = string.Format("已连接{0}", ErpPrint.DefaultBluetoothName);
                if (cb_jb.Checked)
                    ErpPrint.DefaulBluetoothType = "jb";
                if (cb_zp.Checked)
                    ErpPrint.DefaulBluetoothType = "zp";
                MP3Sound(true);
                ShowAlter(this, string.Format("成功连接打印机{0}\r\n在其他需打印页面将自动连接此打印机", ErpPrint.DefaultBluetoothName), "提示：");

            };
              

            // Prints two test pages over one connection. drawInit starts the second page after the
            // first drawPrint, and the single Disconnect comes after both.
            btn_debug.Click += (o, e) =>
            {


                MergePrint print = new MergePrint(ErpPrint.DefaulBluetoothAddress, PaperType.LabelPaper);
                if (!print.Connect())
                {
                    ShowAlter(this, print.ErrMsg, "提示：");
                    return;
                }
                print.drawInit(75, 50, ErpPrint.DefaulBluetoothType);
                print.drawText("(English).,?!*$#@abcdefgABCDEFG1234567890", 25, 10, 1);
                print.drawText("汉字。？！￥、+=\\/%~^【这是测试打印页】", 25, 42, 1);
                print.drawLine(20, 75, 500, 75, 3);
                print.drawText("中 慧", 210, 85, 2);
                print.drawText("国 及", 210, 135, 2);
                print.drawText("智 全", 210, 185, 2);
                print.drawText("造 球", 210, 235, 2);
                print.drawText("第1张(共2张)", 400, 320, 0);
                print.drawQRcode("http://www.baidu.com", 20, 90, 7);
                print.drawQRcode("http://www.baidu.com", 345, 90, 7);
                print.drawBarcode("1234567890ABCDEFG", 20, 290, 70);
                print.drawPrint();
                print.drawInit(75, 50, ErpPrint.DefaulBluetoothType);
                print.drawText("请确认打印效果正确无误。", 25, 10, 1);
                print.drawText("第一页打印内容为：", 25, 42, 1);
                print.drawText("第1 2行、中英文数字符号的显示。", 25, 74, 1);
                print.drawText("第3行、线条的显示", 25, 106, 1);
                print.drawText("第4行、二维码的显示，字体放大的效果。", 25, 138, 1);
                print.drawText("第5行、条形码的显示", 25, 170, 1);
                print.drawText("*请检查二维码与条形码是否能正常扫描", 25, 222, 1);
                print.drawText("打印结束", 225, 254, 1);
                print.drawLine(25, 265, 200, 265, 3);
                print.drawLine(350, 265, 500, 265, 3);
                print.drawText("第2张(共2张)", 400, 320, 0);
                print.drawPrint();
                print.Disconnect();
                MP3Sound(true);
            };

            // A search needs Bluetooth on; otherwise the handler only reports it and returns
            // before registering a receiver.
            btn_searchDevices.Click += (o, e) =>
            {

                if (!ErpPrint.localAdapter.IsEnabled)
                {
                    txt_status.Text = "请先打开蓝牙";
                    this.UIToast("请先打开蓝牙");
                    return;
                }
                // The filter subscribes to ActionFound alone, and OnReceive fills the receiver's
                // lists from those broadcasts.
                var filter = new IntentFilter();
                filter.AddAction(BluetoothDevice.ActionFound);
                // A fresh receiver with empty lists is made for each search, so devices found in
                // an earlier search are not kept.
                receiver = new MainReceiver();
                receiver.BluetoothItems = new List<BluetoothDevice>();
                receiver.UnBluetoothItems = new List<BluetoothDevice>();
                this.RegisterReceiver(receiver, filter);
                // Cancelling a discovery that is already running makes StartDiscovery begin a new
                // scan.
                if (ErpPrint.localAdapter.IsDiscovering)
                {
                    ErpPrint.localAdapter.CancelDiscovery();
                }
                ErpPrint.localAdapter.StartDiscovery();
                txt_status.Text = "正在搜索蓝牙设备,请稍后";
                menu.ShowMessage(txt_status.Text);

                // The button and both lists stay disabled until the thread finishes. No row click
                // can then index a list that is being rebound, and a second search cannot start
                // mid-scan.
                btn_searchDevices.Enabled = false;
                view_unbondDevices.Enabled = false;
                view_bondDevices.Enabled = false;
                new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    // Twenty ticks of 500 ms give about ten seconds. Each tick posts to the UI
                    // thread to show the countdown and rebind both lists from the receiver. The
                    // countdown uses integer division; for i equal to 3, (20 - 3) / 2 shows 8.
                    for (var i = 0; i < 20; i++)
                    {
                        RunOnUiThread(() =>
                        {
                            txt_status.Text = string.Format("正在搜索蓝牙设备,剩余{0}s", (20 - i) / 2);
                            menu.ShowMessage(txt_status.Text);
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
                    });
                    // UnregisterReceiver throws IllegalArgumentException when the receiver is not
                    // registered. That exception is swallowed so the thread ends quietly.
                    try
                    {
                        this.UnregisterReceiver(receiver);
                    }
                    catch (Java.Lang.IllegalArgumentException)
                    {
                    }
                })).Start();

            };

        }
        protected override void OnPause()
        {
            base.OnPause();
        }
        /// <summary>
        /// The row sources of the two ListViews. The click handlers index them by row position, so
        /// each must always be the same list its adapter renders, which AddDate keeps in step.
        /// </summary>
        private List<BluetoothInfo> BluetoothItem = new List<BluetoothInfo>();
        private List<BluetoothInfo> UnBluetoothItem = new List<BluetoothInfo>();
        /// <summary>
        /// Turns the receiver's device lists into BluetoothInfo rows and rebinds both lists. During
        /// a scan the paired list therefore shows only the bonded or bonding devices found so far,
        /// and an empty result clears it.
        /// </summary>
        private void ReceiveBluetooth()
        {
            List<BluetoothInfo> obj = new List<BluetoothInfo>();
            List<BluetoothInfo> obj2 = new List<BluetoothInfo>();
            foreach (var o in receiver.BluetoothItems)
            {
                obj.Add(new BluetoothInfo()
                {
                    name = o.Name,
                    addr = o.Address,
                });
            }
            foreach (var o in receiver.UnBluetoothItems)
            {
                obj2.Add(new BluetoothInfo()
                {
                    name = o.Name,
                    addr = o.Address,
                });
            }
            AddDate(obj);
            AddDate(obj2, true);
        }
        private void ListView_bondDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {


            // With no paired rows there is nothing to index. The click falls back to the stored
            // device, or asks the user to choose one when none is stored.
            if (BluetoothItem.Count == 0 && string.IsNullOrEmpty(ErpPrint.DefaulBluetoothAddress))
            {
                ShowAlter(this, "请先选择设备", "提示：");
                return;
            }
            BluetoothInfo datas = null;
            if (BluetoothItem.Count > 0)
            {
                // e.Position is the tapped row, and BluetoothItem is the list that AddDate bound
                // to this ListView, so the indices match.
                datas = BluetoothItem[e.Position];
            }
            else
            {
                datas = new BluetoothInfo()
                {
                    name = ErpPrint.DefaultBluetoothName,
                    addr = ErpPrint.DefaulBluetoothAddress
                };
            }


            // Storing the address is what makes the connect, test and print actions use this
            // device from now on.
            ErpPrint.DefaultBluetoothName = datas.name;
            ErpPrint.DefaulBluetoothAddress = datas.addr;
            this.UIToast(string.Format("你选择了设备{0},{1}", datas.name, datas.addr));
            TextView txt_status = FindViewById<TextView>(Resource.Id.txt_status);
            txt_status.Text = "当前选择设备：" + ErpPrint.DefaultBluetoothName;
        }
        private void ListView_unbondDevices_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Finds the tapped row's device in the receiver's list by address and pairs it only
            // while it is still unbonded, cancelling discovery first. If the device is no longer
            // unbonded, or is missing, a message asks for manual pairing in the system settings.
            var datas = UnBluetoothItem[e.Position];
            var BluetoothItems = receiver.UnBluetoothItems;
            foreach (var obj in BluetoothItems)
            {
                if (obj.Address == datas.addr && obj.BondState == Bond.None)
                {
                    if (ErpPrint.localAdapter.IsDiscovering)
                    {
                        ErpPrint.localAdapter.CancelDiscovery();
                    }
                    obj.CreateBond();
                    return;
                }
            }
            ShowAlter(this, string.Format("自动匹配失败:{0},{1}\n请在设置选择蓝牙，并配对该设备(密码通常为0000)\n然后重新在此页面搜索", datas.name, datas.addr), "提示：");
        }
        /// <param name="Bluetooths">如果为空则通过已配对的蓝牙进行数据绑定</param>
        /// <param name="unBluetooth">Bluetooths是否为未配对的蓝牙</param>
        public void AddDate(List<BluetoothInfo> Bluetooths = null, bool unBluetooth = false)
        {
            // A null list means rebuild the paired list from bondedDevices. A null or empty
            // bondedDevices returns without binding, so a screen opened with no paired devices
            // keeps an empty list.
            if (Bluetooths == null)
            {
                if (bondedDevices == null || bondedDevices.Count == 0)
                {
                    return;
                }
                else
                {
                    Bluetooths = new List<BluetoothInfo>();
                    foreach (var o in bondedDevices)
                    {
                        Bluetooths.Add(new BluetoothInfo()
                        {
                            name = o.Name,
                            addr = o.Address,
                        });
                    }
                    var listView = FindViewById<ListView>(Resource.Id.listView1);
                    var adapter = new StuAdapter(this, Bluetooths);
                    listView.Adapter = adapter;
                    this.BluetoothItem = Bluetooths;

                }

            }
            else
            {
                // With a list given, unBluetooth picks the target: true binds the unpaired list
                // and false the paired one. An empty list still replaces the adapter and clears
                // the rows.
                if (unBluetooth)
                {
                    this.UnBluetoothItem = Bluetooths;
                    var listView = FindViewById<ListView>(Resource.Id.view_unbondDevices);
                    var adapter = new StuAdapter(this, UnBluetoothItem);
                    listView.Adapter = adapter;
                }
                else
                {
                    this.BluetoothItem = Bluetooths;
                    var listView = FindViewById<ListView>(Resource.Id.listView1);
                    var adapter = new StuAdapter(this, BluetoothItem);
                    listView.Adapter = adapter;
                }
            }

        }

        /// <summary>
        /// Back starts MainActivity and finishes this screen. The IsFinishing check stops a second
        /// start when DispatchKeyEvent has already handled the same press.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && !this.IsFinishing)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            }
            return base.OnKeyDown(keyCode, e);

        }

        /// <summary>
        /// Sees both the key-down and key-up events of one press before OnKeyDown does. After the
        /// first Finish, IsFinishing is true, so later events of that press do not start
        /// MainActivity again.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back && !this.IsFinishing)
            {
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                this.Finish();
            }
            return base.DispatchKeyEvent(e);
        }

    }
    /// <summary>
    /// 绑定类
    /// </summary>
    public class BluetoothInfo : Java.Lang.Object
    {
        /// <summary>
        /// Deriving from Java.Lang.Object lets GetItem return a row directly. name may be null for
        /// unnamed devices, and the adapter then shows "(null)".
        /// </summary>
        public string name { get; set; }
        public string addr { get; set; }
    }
    /// <summary>
    /// 适配器
    /// </summary>
    public class StuAdapter : BaseAdapter<BluetoothInfo>
    {
        /// <summary>
        /// Holds the caller's list, not a copy, so the activity's row list and the adapter share
        /// the same row objects, and the write-back in GetView changes that list.
        /// </summary>
        List<BluetoothInfo> StuItems;
        Activity context;

        public StuAdapter(Activity context, List<BluetoothInfo> items) : base()
        {

            StuItems = items;
            this.context = context;

        }

        public override int Count
        {
            get { return StuItems.Count; }
        }

        /// <summary>
        /// The position serves as the id, so an id refers to a row only until the list is replaced.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override BluetoothInfo this[int position]  // indexer declaration  
        {
            get { return StuItems[position]; }
        }


        public override Java.Lang.Object GetItem(int position)
        {
            return StuItems[position];
        }

        /// <summary>
        /// Reuses convertView when one is given. A new view gets a ViewHolder stored in its Tag,
        /// while a recycled view reads its holder back. pos is refreshed on every call so the
        /// handler bound to a recycled view acts on the row it now shows.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.bluetooth_item, null);
                var tag = view.Tag;
                holder = new ViewHolder();
                holder.name = view.FindViewById<TextView>(Resource.Id.item_txt_name);
                holder.addr = view.FindViewById<TextView>(Resource.Id.item_txt_addr);
                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }
            //取名字的值
            string nameStr = StuItems[position].name;
            //判断是否为空
            if (string.IsNullOrEmpty(nameStr))
            {
                // Unnamed devices show "(null)"; the address is shown as stored.
                nameStr = "(null)";
            }
            holder.pos = position;
            holder.name.Text = nameStr;
            holder.addr.Text = StuItems[position].addr;

            if (convertView == null)
            {
                // Attached once per inflated view, and it also fires when the line above sets the
                // text. It writes back only when the shown name equals the row's stored name.
                // Example: a row whose name is null shows "(null)", the two differ, and addr is
                // left unchanged.
                holder.addr.AfterTextChanged += (sender, args) =>
                {
                    //如果名称和数据位置所对应则从新赋值
                    if (holder.name.Text == StuItems[holder.pos].name)
                    {
                        StuItems[holder.pos].addr = args.Editable.ToString();
                    }
                };
            }
            return view;
        }

        /// <summary>
        /// Kept in the view's Tag, which takes Java objects, hence the Java.Lang.Object base.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView name;
            public TextView addr;
            public int pos;
        }
    }
    /// <summary>
    /// 蓝牙广播
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    public class MainReceiver : BroadcastReceiver
    {
        /// <summary>
        /// The activity sets both lists before registering, and OnReceive adds to them without a
        /// null check. BluetoothItems takes bonded or bonding devices and UnBluetoothItems takes
        /// unbonded ones.
        /// </summary>
        public List<BluetoothDevice> BluetoothItems;
        public List<BluetoothDevice> UnBluetoothItems;
        public override void OnReceive(Context context, Intent intent)
        {

            string action = intent.Action;
            var bundle = intent.Extras;
            var keys = bundle.KeySet();
            for (int i = 0; i < keys.Count; i++)
            {
            }
            /*
                android.bluetooth.device.extra.DEVICE
                android.bluetooth.device.extra.NAME
                android.bluetooth.device.extra.CLASS
                android.bluetooth.device.extra.RSSI
             */
            if (BluetoothAdapter.ActionDiscoveryFinished.Equals(action))
            {
            }
            else if (BluetoothDevice.ActionFound.Equals(action))
            {
                // A device already in either list by address is skipped, so repeated found
                // broadcasts for one device during a scan add it only once.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                foreach (var obj in BluetoothItems)
                {
                    if (obj.Address == device.Address)
                        return;
                }
                foreach (var obj in UnBluetoothItems)
                {
                    if (obj.Address == device.Address)
                        return;
                }
                // Bonded and Bonding both go to the paired list, None goes to the unpaired list,
                // and any other state is dropped.
                switch (device.BondState)
                {
                    case Bond.None:
                        UnBluetoothItems.Add(device);
                        break;
                    case Bond.Bonded:
                        BluetoothItems.Add(device);
                        break;
                    case Bond.Bonding:
                        BluetoothItems.Add(device);
                        break;
                    default:

                        break;
                }

            }
            else if (BluetoothDevice.ActionBondStateChanged.Equals(action))
            {
                // Files the device by its new bond state with the same mapping as the found
                // branch, but without the address check made there.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                switch (device.BondState)
                {
                    case Bond.None:
                        UnBluetoothItems.Add(device);
                        break;
                    case Bond.Bonded:
                        BluetoothItems.Add(device);
                        break;
                    case Bond.Bonding:
                        BluetoothItems.Add(device);
                        break;
                    default:

                        break;
                }
            }

        }


    }


}
