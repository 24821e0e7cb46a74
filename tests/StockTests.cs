/*
 * Tests the Bluetooth settings screen, base-data download and the stock screens (temporary and
 * formal receiving, issuing, location moves, stock lookup and label reprint) against seeded server
 * rows. Printer points the static ErpPrint settings at one fake paired printer whose output lands
 * in PrnFile. Unplug, run in finally, removes that device and file and nulls every non-public
 * static field of ErpPrint, so no printer state reaches another test. Notice seeds an inspection
 * notice and returns its id, which Qr puts into the QR payload, so each scan is tied to that
 * notice's supplier and quality flag. Uploads are checked through the summary alerts and the
 * pdaupload, stock and local tables.
 */
using Android.App;
using Android.Bluetooth;
using Android.Views;
using System.Reflection;
using baseclass;
using Xunit;

[Collection("app")]
public class StockTests
{
    static readonly ErpServer.Server Server = App.Server;
    /// <summary>
    /// Paired-device entry as name@address.
    /// </summary>
    const string Prn = "StockPrn@00:11:22:33:44:66";
    /// <summary>
    /// Output file named after the address with colons replaced by dashes.
    /// </summary>
    static readonly string PrnFile = Path.Combine(Host.PrinterDir, "00-11-22-33-44-66.prn");

    static void Menu(string item) { App.Do("click titlebar_right_btn"); App.Do("click " + item); }

    static void Scan(string view, string code) { App.Do($"type {view} {code}"); App.Do("key enter"); }

    /// <summary>
    /// Seeds goods with 12 units per box in store 02.
    /// </summary>
    static void Goods(string code) => Server.Exec("insert into goodsno values(@p0,'P'||@p0,'库存测试'||@p0,'瓶',12,'500ml','500ml*12','1','',@p1,'2024-01-01 00:00:00','Y','N','')", code, "02");

    /// <summary>
    /// Spec is fixed at 12; b defaults to batch b1, matching Notice's batch.
    /// </summary>
    static string Qr(long id, string code, int num, int seq, string b = "b1") => $"id={id};code={code};num={num};seq={seq};s=12;b={b};v=20270101;";

    /// <summary>
    /// Seeds a notice of 24 units of batch b1 with quality flag quality and supplier cus.
    /// </summary>
    static long Notice(string code, string quality, string cus = "C001")
    {
        Server.Exec("insert into checknotice(goo_code,cus_code,batchseq,validdate,isquality,noticenum,stockcode) values(@p0,@p2,'b1','2027-01-01',@p1,24,'02')", code, quality, cus);
        // The newest detailid is taken as the row just inserted.
        return long.Parse(Server.Scalar("select max(detailid) from checknotice"));
    }

    static int Local(string sql) => SqliteHelper.ExecuteScalarNum(sql);

    /// <summary>
    /// Empty string when nothing has been printed yet.
    /// </summary>
    static string Printed() => File.Exists(PrnFile) ? File.ReadAllText(PrnFile) : "";

    static readonly Type ErpPrint = typeof(erp.print.MainActivity).Assembly.GetType("erp.print.ErpPrint");

    static void Printer()
    {
        // Name, address and type jb are set on ErpPrint's static properties so printing goes to
        // the fake printer without using the settings screen.
        foreach (var (name, value) in new[] { ("DefaultBluetoothName", "StockPrn"), ("DefaulBluetoothAddress", "00:11:22:33:44:66"), ("DefaulBluetoothType", "jb") })
            ErpPrint.GetProperty(name).SetValue(null, value);
    }

    static void Unplug()
    {
        Host.PairedDevices.Remove(Prn);
        File.Delete(PrnFile);
        // Nulls ErpPrint's non-public static fields so no cached printer setting survives.
        foreach (var f in ErpPrint.GetFields(BindingFlags.NonPublic | BindingFlags.Static)) f.SetValue(null, null);
    }

    static void PrintTest(string menu, string text)
    {
        Menu(menu);
        // The input goes straight into the dialog's text view.
        Host.Type(((AlertDialog)Host.Dialog).View, text);
        App.Do("button 确定");
    }

    [Fact]
    public void Bluetooth_OnOffDevicesAndDefaultPrinter()
    {
        Host.PairedDevices.Add(Prn);
        Host.NearbyDevices.Add("扫描枪@66:77:88:99:AA:BB");
        try
        {
            App.Open("sk1", "蓝牙设置", "BluetoothActivity");
            App.Wait("StockPrn");
            // The adapter starts enabled, so the first click turns it off and the second turns it
            // on.
            App.Do("click btn_openBluetooth");
            Assert.False(BluetoothAdapter.DefaultAdapter.IsEnabled);
            App.Wait("打开蓝牙");
            App.Do("click btn_openBluetooth");
            App.Wait("蓝牙已打开");
            Assert.True(BluetoothAdapter.DefaultAdapter.IsEnabled);
            App.Do("click btn_searchDevices");
            App.Wait("蓝牙设备搜索完毕", 20000);
            // Picking the nearby scanner pairs it.
            App.Do("pick view_unbondDevices 扫描枪");
            Assert.Contains("扫描枪@66:77:88:99:AA:BB", Host.PairedDevices);
            App.Do("pick listView1 StockPrn");
            App.Wait("当前选择设备：StockPrn");
            App.Do("click cb_zp");
            App.Do("click btn_openPrint");
            App.Alert("成功连接打印机StockPrn");
            // Address, name and the chosen zp type are saved under the bluetooth settings.
            Assert.Equal(new[] { "00:11:22:33:44:66", "StockPrn", "zp" }, new[] { "address", "name", "type" }.Select(k => MysysSet.of_GetMySysSet("bluetooth", k)));
        }
        finally
        {
            BluetoothAdapter.DefaultAdapter.Enable();
            Unplug();
            Host.PairedDevices.Remove("扫描枪@66:77:88:99:AA:BB");
            Host.NearbyDevices.Clear();
        }
    }

    [Fact]
    public void Bluetooth_TestPrintBarcodeAndQrInEachDialect()
    {
        Host.PairedDevices.Add(Prn);
        try
        {
            App.Open("sk2", "蓝牙设置", "BluetoothActivity");
            App.Do("pick listView1 StockPrn");
            foreach (var type in new[] { "jb", "zp", "tsc" })
            {
                // tsc is set through reflection; jb and zp are chosen with their check boxes.
                if (type == "tsc") ErpPrint.GetProperty("DefaulBluetoothType").SetValue(null, "tsc");
                else App.Do("click cb_" + type);
                PrintTest("打印条码", "ST-123");
                PrintTest("打印二维码", "二维码Q1");
            }
            // jb and tsc send TSPL headers (tsc adds DIRECTION 1 and uses FONT001) while zp sends
            // CPCL, so the six jobs build up in this order.
            string tspl = "SIZE 75 mm,50 mm\r\nGAP 2 mm,2 mm\r\n", cpcl = "! 0 200 200 400 1\r\nCONTRAST 2\r\nGAP-SENSE\r\n", tsc = tspl + "DIRECTION 1\r\nDENSITY 10\r\nREFERENCE 0,0\r\nCLS\r\n";
            tspl += "DENSITY 10\r\nREFERENCE 0,0\r\nCLS\r\n";
            Assert.Equal(
                tspl + "BARCODE 10,30,\"128\",70,0,0,2,2,\"ST-123\"\r\nTEXT 10,110,\"TSS24.BF2\",0,1,1,\"ST-123\"\r\nPRINT 1\r\n"
                + tspl + "TEXT 20,20,\"TSS24.BF2\",0,1,1,\"二维码Q1\"\r\nQRCODE 20,50,L,7,A,0,\"二维码Q1\"\r\nPRINT 1\r\n"
                + cpcl + "BARCODE 128 1 1 70 10 30 ST-123\r\nTEXT 16 0 10 110 ST-123\r\nFORM\r\nPRINT\r\n"
                + cpcl + "TEXT 16 0 20 20 二维码Q1\r\nBARCODE QR 20 50 M 2 U 7\r\nLNoneMA, 二维码Q1\r\nENDQR\r\nFORM\r\nPRINT\r\n"
                + tsc + "BARCODE 10,30,\"128\",70,0,0,2,2,\"ST-123\"\r\nTEXT 10,110,\"FONT001\",0,1,1,\"ST-123\"\r\nPRINT 1\r\n"
                + tsc + "TEXT 20,20,\"FONT001\",0,1,1,\"二维码Q1\"\r\nQRCODE 20,50,L,7,A,0,\"二维码Q1\"\r\nPRINT 1\r\n", Printed());
        }
        finally { Unplug(); }
    }

    [Fact]
    public void BillDown_GoodsnoInPagesOf1000AndOtherTables()
    {
        // 1100 goods, more than one page of 1000, so BD1100 can only arrive on the second page.
        Server.Exec("with recursive n(i) as (select 1 union all select i+1 from n where i<1100) insert into goodsno(goo_code,goo_no,goo_name,visible) select 'BD'||i,'BD'||i,'分页'||i,'Y' from n");
        Server.Exec("insert into goodfunc values('9','测试分类'); insert into shop values('S9','测试车间','','','','Y')");
        // One second back so a download time saved in whole seconds still compares >= start.
        var start = DateTime.Now.AddSeconds(-1);
        try
        {
            App.ToMenu("sk3");
            Assert.Equal(int.Parse(Server.Scalar("select count(*) from goodsno where ifnull(visible,'Y')='Y'")), Local("select count(*) from goodsno"));
            Assert.Equal(1, Local("select count(*) from goodsno where goo_code='BD1100' and goo_name='分页1100'"));
            App.Do("pick gridview_ActivMain 下载资料");
            App.On("BillDownActivity");
            // The store is added after login, so only the other-tables download can bring it in.
            Server.Exec("insert into store values('08','新仓',9,'N','N','C','Y')");
            App.Do("click Btn_other");
            App.Do("button 确定");
            App.Wait("产品资料表下载完成");
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "goodfunc where no='9'", "store where sto_code='08' and sto_name='新仓'", "shop where sho_code='S9'" }.Select(w => Local("select count(*) from " + w)));
            // Every table's download time is saved after start.
            Assert.All(new[] { "goodsno", "goodfunc", "store", "shop" }, k => Assert.True(DateTime.Parse(MysysSet.of_GetMySysSet("download", k)) >= start));
        }
        finally { Server.Exec("delete from goodsno where goo_code like 'BD%'; delete from goodfunc where no='9'; delete from shop where sho_code='S9'; delete from store where sto_code='08'"); }
    }

    [Fact]
    public void InStorTmp_ScanLeftoverLabelUploadEndAndReceivingNote()
    {
        Goods("82001");
        // Two notices for the same goods: one from supplier C001, one from C002.
        long id = Notice("82001", "N"), other = Notice("82001", "N", "C002");
        Host.PairedDevices.Add(Prn);
        try
        {
            App.Open("sk4", "待检入库", "InStorTmpActivity");
            Printer();
            App.Do("pick tempsto 原料仓");
            App.Do("type outone_edit_location A-01");
            App.Wait("\"A-01\"");
            // With the end box checked, scanning box seq 2 asks for a remainder amount; 5 prints a
            // seq 0 label for it.
            App.Do("click checkbox_end");
            Scan("edit", Qr(id, "82001", 12, 2));
            Assert.True(Host.WaitFor(() => Host.Find("outmany_hint_num").IsShown), DeviceConsole.Screen());
            App.Do("type outmany_hint_num 5");
            App.Do("click outmany_hint_submit");
            App.Do("button 打印");
            Assert.True(Host.WaitFor(() => Printed().Contains($"QRCODE 350,180,L,5,A,0,\"id={id};code=82001;num=5;seq=0;s=12;b=b1;v=20270101;\"")), Printed());
            Scan("edit", Qr(other, "82001", 12, 1));
            // A QR from another supplier's notice is refused with that supplier's code.
            App.Alert("当前扫描的供应商:C002");
            Scan("edit", Qr(id, "82001", 12, 1));
            Assert.True(Host.WaitFor(() => Local("select count(*) from instortmp where seq=1 and location='A-01' and store='02'") == 1), DeviceConsole.Screen());
            // 12 + 5 = 17 units; 17 / 12 = 1.42 boxes, shown as 1.4.
            App.Wait("num_1 \"1.4\"");
            App.Wait("num_2 \"17\"");
            Menu("查看明细");
            App.On("BillDetailActivity");
            App.Wait("库存测试82001");
            App.Do("click titlebar_left_btn");
            App.On("InStorTmpActivity");
            App.Do("click submit");
            App.Alert("其中成功同步2条记录");
            Assert.Equal(2, Local("select count(*) from instortmp where isup='Y'"));
            Assert.Equal("2", Server.Scalar("select count(*) from pdaupload where func='n_barcode_inputone.inputone' and rowkey like @p0", id + "|%"));
            Menu("打印入库单");
            App.Wait("选择需要打印的单");
            App.Do("item 0");
            // The receiving note ends with this text, so waiting for it waits for the whole note.
            Assert.True(Host.WaitFor(() => Printed().EndsWith("\".\"\r\nPRINT 1\r\n")), Printed());
            Assert.Contains($"包材进仓单:IN{id}-", Printed());
            Assert.Contains("sk4公司\"", Printed());
            Assert.Contains("TEXT 2,350,\"TSS24.BF2\",0,1,1,\"500ml*12500ml   1.42  17     b1\"", Printed());
            App.Do("click end");
            App.Alert("已完成");
            // Ending the receipt books the 17 units and adds them to stock at A-01.
            Assert.Equal("17", Server.Scalar("select inm_quanty from inputgoods g join inputone o on o.inp_no=g.inp_no where o.detailid=@p0", id));
            Assert.Equal("17", Server.Scalar("select stocknum from stock where stockcode='02' and location='A-01' and goo_code='82001'"));
            App.Do("type outone_edit_location A-01");
            // Box seq 1 is already uploaded and seq 3 is new, so one duplicate and one synced.
            Scan("edit", Qr(id, "82001", 12, 1));
            Scan("edit", Qr(id, "82001", 12, 3));
            App.Do("click submit");
            App.Wait("其中1条记录重复上传");
            App.Alert("其中成功同步1条记录");
        }
        finally { Unplug(); }
    }

    [Fact]
    public void InStor_RefusesFailedAndUninspectedBatches_UploadsInspectedOne()
    {
        Goods("83001");
        // Quality flags X, N and Y; only Y notices may be received.
        long bad = Notice("83001", "X"), raw = Notice("83001", "N"), ok = Notice("83001", "Y"), ok2 = Notice("83001", "Y");
        App.Open("sk5", "正式入库", "InStorActivity");
        App.Do("pick sp_store 原料仓");
        App.Do("type outone_edit_location A-02");
        Scan("txt_sarch", Qr(bad, "83001", 12, 1));
        App.Alert("此二维码质检不合格，不允许进仓");
        Scan("txt_sarch", Qr(raw, "83001", 12, 1));
        App.Alert("此二维码未质检，不允许进仓");
        Scan("txt_sarch", Qr(ok, "83001", 12, 1));
        // One scan shows the notice's 24.
        App.Wait("txt_num \"24\"");
        // The second remainder entry of 7 is refused because this product already has one, so only
        // the 5 counts.
        foreach (var n in new[] { 5, 7 })
        {
            App.Do("click cb_end");
            Scan("txt_sarch", Qr(ok, "83001", 12, 2));
            Assert.True(Host.WaitFor(() => Host.Find("outmany_hint_num").IsShown), DeviceConsole.Screen());
            App.Do("type outmany_hint_num " + n);
            App.Do("click outmany_hint_submit");
        }
        App.Alert("当前产品已录过尾数");
        App.Wait("txt_piece \"2.4\"");
        // 24 + 5 = 29; 29 / 12 = 2.42 boxes, shown as 2.4.
        App.Wait("txt_num \"29\"");
        Menu("查看明细");
        App.Wait("库存测试83001");
        App.Do("click titlebar_left_btn");
        App.On("InStorActivity");
        App.Do("click btn_submit");
        App.Alert("其中成功同步2条记录");
        Assert.Equal(2, Local("select count(*) from instor where isup='Y' and location='A-02'"));
        Assert.Equal("29", Server.Scalar("select stocknum from stock where stockcode='02' and location='A-02' and goo_code='83001'"));
        // Deleting uploaded rows clears the screen before scanning again.
        Menu("删除已上传记录");
        App.Do("button 确定");
        App.Alert("删除成功");
        App.Do("type outone_edit_location A-02");
        // Notice ok was already uploaded, so only ok2's 24 lands: 29 + 24 = 53.
        Scan("txt_sarch", Qr(ok, "83001", 12, 3));
        App.Wait("txt_num \"24\"");
        Scan("txt_sarch", Qr(ok2, "83001", 12, 1));
        App.Wait("txt_num \"48\"");
        App.Do("click btn_submit");
        App.Wait("其中1条记录重复上传");
        App.Alert("其中成功同步1条记录");
        Assert.Equal("53", Server.Scalar("select stocknum from stock where stockcode='02' and location='A-02' and goo_code='83001'"));
    }

    [Fact]
    public void OutStor_RefusesRepeatedBoxUnlessBulk_UploadsBatchThroughBarcodeOut()
    {
        Goods("84001");
        // 100 units of batch b4 in store 01 at C-01.
        Server.Exec("insert into stock values('01','C-01','84001','b4','2027-01-01 00:00:00',100)");
        App.Open("sk6", "出库", "OutStorActivity");
        Scan("txt_sarch", Qr(84001901, "84001", 12, 1, "b4"));
        App.Wait("规格:1*12 库存测试84001");
        App.Do("click btn_save");
        Scan("txt_sarch", Qr(84001901, "84001", 12, 1, "b4"));
        // A box already taken out cannot be scanned again.
        App.Alert("此二维码已经出库,不能重复扫描");
        Scan("txt_sarch", Qr(84001901, "84001", 12, 2, "b4"));
        App.Do("click ccb_bulk");
        // With bulk checked, box seq 1 may be taken again.
        Scan("txt_sarch", Qr(84001901, "84001", 12, 1, "b4"));
        App.Do("click btn_save");
        Scan("txt_sarch", Qr(84001901, "84001", 12, 3, "b4"));
        // Two pieces make 24.
        App.Do("type ext_piece 2");
        App.Do("click btn_save");
        App.Do("click btn_submit");
        App.Alert("其中成功同步3条记录");
        Assert.Equal(2, Local("select count(*) from outstor where isup='Y' and num=12 and batchseq='b4' and validdate='20270101'"));
        Assert.Equal(1, Local("select count(*) from outstor where isup='Y' and num=24 and piece=2"));
        // The bulk entry is keyed with seq -1 alongside box seq 1.
        Assert.Equal("2", Server.Scalar("select count(*) from pdaupload where func='C-barcodeout' and rowkey in ('84001901|1','84001901|-1')"));
        // 100 - 12 - 12 - 24 = 52.
        Assert.Equal("52", Server.Scalar("select group_concat(stocknum) from stock where goo_code='84001'"));
    }

    [Fact]
    public void MoveLocation_MovesBoxesToTargetLocation()
    {
        Goods("85001");
        // The stock sits in store 01 with no location.
        Server.Exec("insert into stock values('01','','85001','b5','2027-01-01 00:00:00',100)");
        App.Open("sk7", "库位调拨", "MoveLocationActivity");
        App.Do("pick sp_store 原料仓");
        App.Do("pick sp_store_out 成品仓");
        Scan("txt_sarch", Qr(85001901, "85001", 12, 1, "b5"));
        // The target store manages locations, so a scan with no location is refused.
        App.Alert("当前仓库需要管理库位");
        App.Do("type edit_locationno A-02");
        Scan("txt_sarch", Qr(85001901, "85001", 12, 1, "b5"));
        App.Wait("库存测试85001");
        App.Do("click btn_submit");
        App.Alert("其中成功同步1条记录");
        Assert.Equal(0, Local("select count(*) from movelocation"));
        // One box of 12 moves from store 01 (100 to 88) to store 02 at A-02.
        Assert.Equal(new[] { "88", "12" }, new[] { "01", "02" }.Select(s => Server.Scalar("select sum(stocknum) from stock where goo_code='85001' and stockcode=@p0 and ifnull(location,'')=@p1", s, s == "02" ? "A-02" : "")));
        App.Do("type edit_locationno A-02");
        Scan("txt_sarch", Qr(85001901, "85001", 12, 1, "b5"));
        // Box seq 1 is a duplicate; seq 2 moves another 12, leaving 76 in store 01 and 24 at A-02.
        Scan("txt_sarch", Qr(85001901, "85001", 12, 2, "b5"));
        App.Do("click btn_submit");
        App.Wait("其中1条记录重复上传");
        App.Alert("其中成功同步1条记录");
        // Within store 02 the box moves from A-02 to B-01: A-02 drops to 12, B-01 gets 12 and the
        // 50 at A-09 stays.
        Server.Exec("insert into stock values('02','A-09','85001','b5','2027-01-01 00:00:00',50)");
        App.Do("pick sp_store_out 原料仓");
        App.Do("type edit_locationno B-01");
        Scan("txt_sarch", Qr(85001901, "85001", 12, 1, "b5"));
        App.Do("click btn_submit");
        App.Alert("其中成功同步1条记录");
        Assert.Equal("01:76 02A-02:12 02A-09:50 02B-01:12", Server.Scalar("select group_concat(stockcode||ifnull(location,'')||':'||stocknum,' ') from (select * from stock where goo_code='85001' order by stockcode,location)"));
    }

    [Fact]
    public void BatchStockNum_QrShowsBatches_TypedNameShowsStockChanges()
    {
        Goods("86001");
        Server.Exec("insert into stock values('02','A-01','86001','b6','2027-03-01 00:00:00',40),('01','','86001','b7','2027-05-01 00:00:00',8)");
        Server.Exec("insert into stockchange(stockcode,location,goo_code,batchseq,validdate,billtype,billno,innum,outnum,chdate) values('01','','86001','b7','2027-05-01','入库','IN-86',8,0,datetime('now','localtime'))");
        App.Open("sk8", "库存查询", "BatchStockNumActivity");
        // A QR lists every stock batch of the goods: b6 and b7.
        Scan("bs_edit_search", Qr(1, "86001", 12, 1));
        App.Wait("(2条批次记录)");
        App.Wait("库位:A-01 | 账面库存:40");
        App.Do("click firstcheck_hint_submit");
        // The other mode, searched by typed name in the picked store, lists stock changes; the
        // single entry in ends with a balance of 8.
        App.Do("click rb_0");
        App.Do("pick sp_outone_store 成品仓");
        App.Do("type bs_edit_search 库存测试86001");
        App.Do("click list_main_btncheck");
        App.Wait("(1条流水记录)");
        App.Wait("业务:入库");
        App.Wait("结余:8");
    }

    [Fact]
    public void RePrint_LooksUpGoodsAndReprintsLabel()
    {
        Host.PairedDevices.Add(Prn);
        try
        {
            App.Open("sk9", "补打二维码", "RePrintActivity");
            Printer();
            // The goods is seeded after the screen opens, so the scan must fetch it from the
            // server.
            Goods("8700A");
            App.Do("scan " + Qr(87001901, "8700A", 12, 1, "B8"));
            App.Wait("请输入需要打印的序号");
            // The dialog's children 1 and 3 take the sequence number and the amount.
            var fields = (ViewGroup)((AlertDialog)Host.Dialog).View;
            Host.Type(fields.GetChildAt(1), "3");
            Host.Type(fields.GetChildAt(3), "7");
            App.Do("button 确定");
            Assert.True(Host.WaitFor(() => Printed().Contains("PRINT 1")), Printed());
            // Sequence 3 and amount 7 go into the reprinted QR.
            Assert.Contains("QRCODE 15,170,L,5,A,0,\"id=87001901;code=8700A;num=7;seq=3;s=12;b=B8;v=20270101;\"", Printed());
            Assert.Contains("TEXT 15,15,\"TSS24.BF2\",0,2,2,\"P8700A 库存测试8700A\"", Printed());
            // The lookup stores the goods in the local table.
            Assert.Equal(1, Local("select count(*) from goodsno where goo_code='8700A'"));
        }
        finally { Unplug(); }
    }
}
