/*
 * Drives the stocktaking, requisition, plan, return and emulsify screens end to end through App.Do
 * commands. Each test seeds the server database first, then checks both the device's SQLite tables
 * and the server tables. Helpers seed goods and stock rows and build QR payloads in the
 * id/code/num/seq/s/b/v form fed to the scanner. Printer registers a fake paired Bluetooth printer
 * whose output lands in a .prn file under Host.PrinterDir and records its address, and Dispose
 * walks that list to undo the device, the file and the default address. The "app" collection makes
 * xUnit run these tests one at a time against the shared app host.
 */
using System.Data;
using Android.App;
using baseclass;
using Xunit;

[Collection("app")]
public class CountTests : IDisposable
{
    static readonly ErpServer.Server Server = App.Server;
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so this list holds
    /// only the current test's printer addresses.
    /// </summary>
    readonly List<string> printers = new();

    public void Dispose()
    {
        foreach (string p in printers)
        {
            // The same "prn@" prefix and colon-to-dash file name that Printer used, so these keys
            // undo exactly what it added.
            Host.PairedDevices.Remove("prn@" + p);
            File.Delete(Path.Combine(Host.PrinterDir, p.Replace(':', '-') + ".prn"));
            // Clearing the default address stops a later test from printing to a removed device;
            // with an empty list the loop body never runs and nothing is reset.
            DefaultPrinter("");
        }
    }

    /// <summary>
    /// Looks up erp.print.ErpPrint by name in the assembly that holds MainActivity and sets its
    /// static address property with a null target; an empty string clears it.
    /// </summary>
    static void DefaultPrinter(string address) => typeof(erp.print.MainActivity).Assembly.GetType("erp.print.ErpPrint").GetProperty("DefaulBluetoothAddress").SetValue(null, address);

    /// <summary>
    /// Seeds a goods row with spec units per box and, only when batch is given, a stock row in
    /// store 02 at location A-01 holding stock units of that batch.
    /// </summary>
    static void Goods(string code, int spec, string batch = null, string valid = "2027-01-01 00:00:00", int stock = 0)
    {
        // The second column gets 'C-' plus the code, which is the text the count screens type into
        // their search boxes (C-9601, C-9610).
        Server.Exec("insert into goodsno values(@p0,'C-'||@p0,'测试品'||@p0,'瓶',@p1,'','每箱'||@p1,'2','','02','2024-01-01 00:00:00','Y','N','')", code, spec);
        if (batch != null) Server.Exec("insert into stock values('02','A-01',@p0,@p1,@p2,@p3)", code, batch, valid, stock);
    }

    /// <summary>
    /// num is an object so fractional amounts such as 12.5 pass through unchanged; the expiry field
    /// is fixed, so every label checked later shows the same v value.
    /// </summary>
    static string Qr(string id, string code, object num, int seq, int spec, string batch) => $"id={id};code={code};num={num};seq={seq};s={spec};b={batch};v=20270101;";

    string Printer(string address)
    {
        printers.Add(address);
        Directory.CreateDirectory(Host.PrinterDir);
        Host.PairedDevices.Add("prn@" + address);
        DefaultPrinter(address);
        string file = Path.Combine(Host.PrinterDir, address.Replace(':', '-') + ".prn");
        // Deleting any earlier file means Printed sees only output from this test.
        File.Delete(file);
        return file;
    }

    /// <summary>
    /// Polls for up to 30 seconds until the file holds text, then returns the whole file so callers
    /// can check other labels from the same job; a failure message carries the screen dump.
    /// </summary>
    static string Printed(string file, string text)
    {
        Assert.True(Host.WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains(text), 30000), text + "\n" + DeviceConsole.Screen());
        return File.ReadAllText(file);
    }

    static void Scan(string view, string code)
    {
        App.Do($"type {view} {code}");
        App.Do("key enter");
    }

    /// <summary>
    /// Picks a list-dialog entry by its text; Array.IndexOf returns -1 for missing text and that
    /// index is sent unchanged.
    /// </summary>
    static void Item(string text) => App.Do("item " + Array.IndexOf(((AlertDialog)Host.Dialog).Items, text));

    /// <summary>
    /// Joins each row's values with '|' so whole rows compare as single strings.
    /// </summary>
    static string[] Rows(DataTable t) => t.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();

    [Fact]
    public void Firstcheck_CountsPrintsUploadsThenSendsToSharedPrinter()
    {
        // 9601 starts with 5 units in stock; 9610 has a stock row holding 0.
        Goods("9601", 10, "96010101", "2027-03-01 00:00:00", 5);
        Goods("9610", 10, "96100101", "2027-03-01 00:00:00", 0);
        Server.Exec("insert into printer values('共享打印机9','仓库')");
        // Ids taken by this count's printdetail rows are checked relative to this maximum; ifnull
        // makes it 0 on an empty table.
        int before = int.Parse(Server.Scalar("select ifnull(max(detailid),0) from printdetail"));
        App.Open("cnt1", "期初盘点", "FirstcheckActivity");
        string prn = Printer("00:11:22:33:96:01");
        App.Do("pick firstcheck_spinner_store01 原料仓");
        App.Do("type firstcheck_edit_location A-01");
        App.Do("type firstcheck_txt_search C-9601");
        App.Do("click firstcheckitem_check");
        App.Do("type firstcheck_hint_txt_totalnum 25");
        App.Do("click firstcheck_hint_btn_submit");
        App.Wait("本次是否打印");
        App.Do("button 现在打印");
        // Polled because the firstcheck row can appear after the print button returns.
        Assert.True(Host.WaitFor(() => SqliteHelper.ExecuteScalarNum("select count(*) from firstcheck") == 1, 30000));
        string id = SqliteHelper.ExecuteScalar("select id from firstcheck");
        // Counting 25 at 10 per box makes three labels (5 + 10 + 10), so three printdetail ids
        // follow before and the firstcheck id is the last of them.
        Assert.Equal(before + 3, int.Parse(id));
        Assert.Equal("96010101|2027-03-01 00:00:00|25|10|02|A-01|N", Rows(SqliteHelper.ExecuteDataTable("select batchseq,validdate,num,specnum,store,location,isup from firstcheck"))[0]);
        // The 5-unit remainder label carries seq 0 and the id two below; the full boxes carry seq
        // 1 and 2.
        string labels = Printed(prn, $"id={int.Parse(id) - 2};code=9601;num=5;seq=0;s=10;b=96010101;v=20270301;");
        Assert.Contains($"id={id};code=9601;num=10;seq=1;s=10;b=96010101;v=20270301;", labels);
        App.Do("type firstcheck_txt_search C-9610");
        App.Do("click firstcheckitem_check");
        App.Do("type firstcheck_hint_txt_totalnum 10");
        App.Do("click firstcheck_hint_btn_submit");
        App.Wait("本次是否打印");
        // Reprint-later saves the count without printing, as the saved alert confirms.
        App.Do("button 稍后重新打印");
        App.Alert("保存成功");
        // Pre-inserting the 9610 row's upload key (goods|batch|location) makes the server see it
        // as already uploaded, so the upload reports one duplicate and one synced record.
        Server.Exec("insert into pdaupload(func,rowkey) values('n_barcode_profile.profilemain',@p0)", SqliteHelper.ExecuteScalar("select goo_code||'|'||batchseq||'|'||location from firstcheck where goo_code='9610'"));
        App.Do("click firstcheck_btn_submit");
        App.Wait("其中1条记录重复上传");
        App.Wait("其中成功同步1条记录");
        App.Do("button 确定");
        Assert.Equal("Y", SqliteHelper.ExecuteScalar("select isup from firstcheck"));
        // 5 already in stock plus the 25 counted gives 30.
        Assert.Equal("30", Server.Scalar("select stocknum from stock where goo_code='9601'"));
        // Cleared so the reprint check cannot match labels from the first print.
        File.Delete(prn);
        App.Do("type firstcheck_txt_search C-9601");
        App.Do("click firstcheckitem_check");
        App.Do("button 重新打印");
        App.Do("type firstcheck_print_begin 2");
        App.Do("click firstcheck_print_btn_submit");
        // Reprinting from 2 prints the seq 2 box, which sits on id-1, and must leave out seq 1.
        Assert.DoesNotContain("seq=1;", Printed(prn, $"id={int.Parse(id) - 1};code=9601;num=10;seq=2;"));
        App.Do("type firstcheck_txt_search C-9601");
        App.Do("click firstcheckitem_check");
        App.Do("button 交给共享打印机打印");
        App.Do("type firstcheck_print_begin 2");
        App.Do("click firstcheck_print_btn_submit");
        App.Wait("选择打印机");
        Item("共享打印机9");
        App.Wait("已将打印任务提交给:共享打印机9");
        // The shared printer only gets a queued printtask row: param is the firstcheck id and
        // range runs from the start number 2 to the last of the three labels.
        Assert.Equal($"{id}|PDA盘点单|2-3|admin", Rows(Server.Query("select param,printtype,range,username from printtask where printname='共享打印机9'"))[0]);
    }

    [Fact]
    public void CheckGoods_PicksStocktakeScansLocationQrAndBulkThenUploads()
    {
        // No batch, so 9602 gets no stock row.
        Goods("9602", 12);
        Server.Exec("insert into store values('C9','盘点仓九',9,'Y','Y','','Y')");
        // Profile CG9 for store C9 shows on the picker as the store name followed by its time.
        Server.Exec("insert into checkprofile values('CG9','C9','2025-01-01 00:00:00','N')");
        App.Open("cnt2", "盘点", "CheckGoodsActivity");
        App.Wait("盘点仓九 时间:2025/01/01");
        Item("盘点仓九 时间:2025/01/01");
        App.Do("type outone_edit_location C9-01");
        App.Do("click btn_scan");
        App.Do("camera " + Qr("7001", "9602", 12, 1, 12, "96020101"));
        App.Wait("规格:1*12");
        App.Do("click btn_save");
        // With bulk checked, the next box (seq 2) is saved as a loose amount of 5.
        App.Do("click ccb_bulk");
        App.Do("click btn_scan");
        App.Do("camera " + Qr("7001", "9602", 12, 2, 12, "96020101"));
        App.Do("type ext_num 5");
        App.Do("click btn_save");
        App.Do("click btn_scan");
        App.Do("camera " + Qr("7001", "9602", 12, 3, 12, "96020101"));
        // Two pieces of a 12-per-box item record 24.
        App.Do("type ext_piece 2");
        App.Do("click btn_save");
        // Bulk entries are stored with seq -1 instead of their box number, so seq desc gives 24
        // (seq 3), 12 (seq 1), 5 (seq -1).
        Assert.Equal(new[] { "7001|9602|24|3|C9-01|N", "7001|9602|12|1|C9-01|N", "7001|9602|5|-1|C9-01|N" },
            Rows(SqliteHelper.ExecuteDataTable("select id,code,num,seq,location,isup from checkgoods where no='CG9' order by seq desc")));
        // A server row for key 7001|1 makes that box a duplicate, leaving 2 synced.
        Server.Exec("insert into pdaupload(func,rowkey) values('n_barcode_profile_comm.profilemain','7001|1')");
        App.Do("click btn_queue");
        App.Wait("其中1条记录重复上传");
        App.Wait("其中成功同步2条记录");
        Assert.Equal(new[] { "7001|-1", "7001|1", "7001|3" }, Rows(Server.Query("select rowkey from pdaupload where func='n_barcode_profile_comm.profilemain' and rowkey like '7001|%' order by rowkey")));
        // Duplicates are marked uploaded locally too, so no row keeps isup N.
        Assert.Equal(0, SqliteHelper.ExecuteScalarNum("select count(*) from checkgoods where isup='N'"));
    }

    [Fact]
    public void CheckOne_ScansQrAddsItemWithoutQrUploadsAndPrintsItsLabel()
    {
        Goods("9603", 10, "96030101", "2027-02-01 00:00:00", 20);
        App.Open("cnt3", "复盘", "CheckOneActivity");
        string prn = Printer("00:11:22:33:96:03");
        App.Do("pick sp_store 原料仓");
        // A QR scanned before any location code is refused.
        App.Do("scan " + Qr("7101", "9603", 10, 1, 10, "96030102"));
        App.Alert("请先扫描库位码");
        App.Do("scan A-01");
        App.Do("scan " + Qr("7101", "9603", 10, 1, 10, "96030102"));
        // Counted 10 is shown against 20 on the books.
        App.Wait("已盘:10");
        App.Wait("账面库存:20");
        App.Do("click outone_add");
        // The add button's dialog takes the amount as typed text.
        Host.Type(((AlertDialog)Host.Dialog).View, "4");
        App.Do("button 确定");
        App.Wait("录入成功!");
        App.Do("button 确定");
        App.Do("click btn_submit");
        App.Do("button 上传");
        // Uploading prints a label for the manual amount with seq -1 and the batch of the scanned
        // box.
        Printed(prn, "id=7101;code=9603;num=4;seq=-1;s=10;b=96030102;v=20270101;");
        // Both the scanned box (seq 1) and the manual entry (seq -1) reach the server, and the
        // local checkone table is then emptied.
        Assert.Equal(new[] { "7101|-1", "7101|1" }, Rows(Server.Query("select rowkey from pdaupload where func='n_barcode_profile_comm.profilemain' and rowkey like '7101|%' order by rowkey")));
        Assert.True(Host.WaitFor(() => SqliteHelper.ExecuteScalarNum("select count(*) from checkone") == 0));
    }

    [Fact]
    public void GetMater_DownloadsRequisitionsAndRepairsScansThenUploads()
    {
        Goods("9604", 10);
        string today = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        Server.Exec("insert into getmatermain values('GM9604',@p0,'','领料','02','C001','张三','','n','n')", DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd"));
        // GM9604 asks for 20 of 9604; RP9604 links to its detail 96040 and asks for 5, while
        // RP9614's detail has no gm_detailid.
        Server.Exec("insert into getmaterdetail(gm_detailid,gm_no,goo_code,quanty,otherno,seq,batchseq,validdate,location) values(96040,'GM9604','9604',20,'',1,'','','')");
        Server.Exec("insert into repairmain values('RP9604',@p0,'','补料','02','S1','李四','','n')", today);
        Server.Exec("insert into repairdetail(gm_detailid,repairno,goo_code,num,otherno,batchseq,validdate,location) values(96040,'RP9604','9604',5,'','','','')");
        Server.Exec("insert into repairmain values('RP9614',@p0,'','补料','02','S1','李四','','n')", today);
        Server.Exec("insert into repairdetail(repairno,goo_code,num,otherno,batchseq,validdate,location) values('RP9614','9604',5,'','','','')");
        App.Open("cnt4", "领料", "GetMaterMainActivity");
        App.Wait("必须先下载领料单");
        App.Do("item 0");
        App.Wait("RP9604");
        // Waits until the loading text is gone before using the title bar menu.
        Assert.True(Host.WaitFor(() => !DeviceConsole.Screen().Contains("正在加载")));
        App.Do("click titlebar_right_btn");
        App.Do("click 下载领料单");
        App.Do("item 2");
        App.Wait("GM9604");
        // While checkBoxoutall is checked the GM9604 scan is refused as possibly already out;
        // unchecking it lets the same scan open the bill.
        App.Do("click checkBoxoutall");
        Scan("txt_msg", "GM9604");
        App.Alert("该单可能已出仓");
        App.Do("click checkBoxoutall");
        // downtype Y marks the downloaded requisition and U the repair; totalnum holds 20 and 5.
        Assert.Equal(new[] { "GM9604|Y|20", "RP9604|U|5" }, Rows(SqliteHelper.ExecuteDataTable("select gm_no,downtype,totalnum from getmatermain where gm_no like '%9604' order by gm_no")));
        Scan("txt_msg", "GM9604");
        App.On("GetMaterDetailActivity");
        Scan("getmane_sarch", Qr("7201", "9604", 10, 1, 10, "96040101"));
        Scan("getmane_sarch", Qr("7201", "9604", 10, 2, 10, "96040101"));
        // Two boxes of 10 fill the 20 requested.
        Assert.True(Host.WaitFor(() => SqliteHelper.ExecuteScalarNum("select sum(num) from pdagetmaterdetail where gm_no='GM9604'") == 20));
        App.Do("click getmane_check");
        App.Wait("其中成功同步2条记录");
        // Uploading sets haveout y on the server and isup and pda_upload Y locally.
        Assert.Equal("y", Server.Scalar("select haveout from getmatermain where gm_no='GM9604'"));
        Assert.Equal("Y|Y", SqliteHelper.ExecuteScalar("select group_concat(isup,'|') from pdagetmaterdetail where gm_no='GM9604'"));
        Assert.Equal("Y", SqliteHelper.ExecuteScalar("select pda_upload from pdagetmatermain where gm_no='GM9604'"));
        App.Do("button 确定");
        App.Do("click titlebar_left_btn");
        App.On("GetMaterMainActivity");
        Scan("txt_msg", "RP9604");
        App.On("GetMaterDetailActivity");
        App.Wait("未处理");
        // The repair needs 5: a box of 4 leaves 1, so the next box of 10 prompts that 1 is still
        // short and confirming records only 1, giving 4|1.
        Scan("getmane_sarch", Qr("7202", "9604", 4, 1, 10, "96040101"));
        App.Wait("taper_totalpda \"4\"");
        Scan("getmane_sarch", Qr("7202", "9604", 10, 2, 10, "96040101"));
        App.Wait("当前数量还差1");
        App.Do("click outmany_hint_btncomfirm");
        App.Do("click getmane_check");
        App.Wait("其中成功同步2条记录");
        Assert.Equal("4|1", SqliteHelper.ExecuteScalar("select group_concat(num,'|') from pdagetmaterdetail where gm_no='RP9604'"));
        Assert.Equal("y", Server.Scalar("select haveout from repairmain where repairno='RP9604'"));
        App.Do("button 确定");
        App.Do("click titlebar_left_btn");
        App.On("GetMaterMainActivity");
        // With the checkbox checked again, GM9604 is found now that it is out.
        App.Do("click checkBoxoutall");
        Scan("txt_msg", "GM9604");
        App.Wait("单号:GM9604");
    }

    [Fact]
    public void GetPackPlan_ScansPlanThenQrsUploadsWhenComplete()
    {
        Goods("9605", 10, "96050101", "2027-01-01 00:00:00", 100);
        Server.Exec("insert into materplan(billno,billtype,mainplanno,goo_code,plangetnum,factgetnum,isbarcode,stockcode) values('PP9605','P','MP1','9605',20,0,'Y','02')");
        App.Open("cnt5", "包材领料计划", "GetPackPlanDetailActivity");
        App.Do("pick sp_store 原料仓");
        Scan("txt_sarch", "PP9605");
        App.Wait("计划单号:PP9605");
        // Scanning the plan number downloads its line with 20 planned.
        Assert.Equal("PP9605|20", Rows(SqliteHelper.ExecuteDataTable("select billno,plangetnum from getpackplandetail"))[0]);
        Scan("txt_sarch", Qr("7301", "9605", 10, 1, 10, "96050101"));
        Assert.True(Host.WaitFor(() => SqliteHelper.ExecuteScalarNum("select count(*) from pdagetpackplandetail") == 1));
        // The second box completes the 20; a further lookup finds no record, both scans are
        // uploaded and factgetnum reaches 20.
        Scan("txt_sarch", Qr("7301", "9605", 10, 2, 10, "96050101"));
        App.Wait("没有查询到相关记录,该单可能已出仓");
        Assert.Equal("Y|Y", SqliteHelper.ExecuteScalar("select group_concat(isup,'|') from pdagetpackplandetail where billno='PP9605'"));
        Assert.Equal("20", Server.Scalar("select factgetnum from materplan where billno='PP9605'"));
    }

    [Fact]
    public void GetMaterPlan_ScansPlanSendsEachQrAndPrintsKgLabel()
    {
        Goods("9606", 25);
        // 96062 is the half-finished goods named on the label.
        Goods("96061", 1);
        Goods("96062", 1);
        // 9606 has 100 planned and none taken; 96061 is already complete at 5 of 5.
        Server.Exec(@"insert into materplan(billno,billtype,mainplanno,goo_code,plangetnum,factgetnum,isbarcode,stockcode,facilityno,shop,halfcode)
            values('MP9606','M','MP2','9606',100,0,'Y','02','EQ9606','S1','96062'),('MP9606','M','MP2','96061',5,5,'Y','02','EQ9606','S1','96062')");
        // The label carries this materplan detail id.
        string detailid = Server.Scalar("select detailid from materplan where billno='MP9606' and goo_code='9606'");
        App.Open("cnt6", "原料领料计划", "GetMaterPlanDetailActivity");
        string prn = Printer("00:11:22:33:96:06");
        App.Do("pick getmatermaindetail_sp_store 原料仓");
        Scan("getoutountdetail_saoma", "MP9606");
        App.Wait("计划领用:100 实际领用:0");
        // Taking 12.5 (half of a 25-unit box) prints a KG label and adds 12.5 to factgetnum.
        Scan("getoutountdetail_saoma", Qr("7401", "9606", 12.5, 1, 25, "96060101"));
        string label = Printed(prn, $"no=MP9606;code=9606;s=25;id={detailid};num=12.5;");
        Assert.Contains("\"KG\"", label);
        // The label lowercases the equipment code and shows the shop name.
        Assert.Contains("生产设备:eq9606  生产车间:一车间", label);
        Assert.Contains("半成品:测试品96062", label);
        Assert.Equal("12.5", Server.Scalar("select factgetnum from materplan where billno='MP9606' and goo_code='9606'"));
        App.Wait("计划领用:100 实际领用:12.5");
        // Filtering on the finished state leaves only the 96061 line, so the 100-planned line
        // disappears.
        App.Do("pick getmatermaindetail_sp_jindu 已领完");
        App.Wait("计划领用:5 实际领用:5 | 0 | 已领完");
        Assert.DoesNotContain("计划领用:100", DeviceConsole.Screen());
    }

    [Fact]
    public void BackMater_SearchesProductGetsBatchUploadsAndPrintsLabels()
    {
        Goods("9607", 10, "96070101", "2027-05-01 00:00:00", 50);
        App.Open("cnt7", "退料", "BackMaterActivity");
        string prn = Printer("00:11:22:33:96:07");
        App.Do("pick backmater_spinner_store 原料仓");
        App.Do("pick backmater_spinner_shop 一车间");
        App.Do("pick backmater_spinner_backtype 质量退料");
        App.Do("type ck_edit_location A-01");
        App.Do("type ck_edit_search C-9607");
        App.Do("click list_main_btncheck");
        // Returning 15 at 10 per box gives a 5-unit remainder label and one full box.
        App.Do("type firstcheck_hint_totalnum 15");
        App.Do("click firstcheck_hint_btn_submit");
        App.Wait("是否需要打印");
        App.Do("button 打印");
        // The highest id is the full-box label, so the remainder label has the id one below.
        string id = Server.Scalar("select max(detailid) from printdetail where kind='backmater' and goo_code='9607'");
        Printed(prn, $"id={int.Parse(id) - 1};code=9607;num=5;seq=0;s=10;b=96070101;v=20270501;");
        // 50 in stock plus 15 returned is 65.
        Assert.Equal("65", Server.Scalar("select stocknum from stock where goo_code='9607'"));
        // The chosen return type is sent as backtype 2 in the upload JSON, keyed by printdetail
        // id|code|batch.
        Assert.Contains("\"backtype\":\"2\"", Server.Scalar("select maindata from pdaupload where func='n_barcode_backmater.backmatermain' and rowkey=@p0", id + "|9607|96070101"));
    }

    [Fact]
    public void EmulsifyCheck_EquipmentThenMaterialIsSent()
    {
        Server.Exec("insert into facility values('EQ9608','乳化锅九')");
        App.Open("cnt8", "乳化投料", "EmulsifyCheckActivity");
        App.Do("type edit_location EQ9608");
        // With the equipment typed first, the material QR is accepted and saved against it with
        // the current user.
        Scan("editText1", Qr("7501", "9608", 10, 1, 10, "96080101"));
        App.Wait("已确认");
        Assert.Equal("admin", Server.Scalar("select username from emulsify where facilityno='EQ9608' and qrcode=@p0", Qr("7501", "9608", 10, 1, 10, "96080101")));
    }

    [Fact]
    public void EmulsifyCheck_MaterialBeforeEquipment_Refused()
    {
        App.Open("cnt9", "乳化投料", "EmulsifyCheckActivity");
        Scan("editText1", Qr("7502", "9609", 10, 1, 10, "96090101"));
        App.Wait("请先扫描乳化锅编码");
        // Without an equipment code the scan is refused and no emulsify row is written.
        Assert.Equal("0", Server.Scalar("select count(*) from emulsify where qrcode like 'id=7502;%'"));
    }
}
