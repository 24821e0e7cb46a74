/*
 * Shipping-screen tests that seed sales orders on the ErpServer, open a shipping screen, and scan
 * or type codes. They then check on-screen totals, rows in the device's SQLite tables, and the
 * rows and flags the final upload leaves on the server. Order writes one outone header with
 * numbered outmany lines. Open makes sure three demo products exist and, when asked, a menu row,
 * then calls App.Open to switch company and show the screen. Local reads a scalar from the device
 * database, and Text reads a view's text on the UI thread.
 */
using Android.App;
using Android.Widget;
using baseclass;
using Xunit;

[Collection("app")]
public class ShipTests
{
    static ErpServer.Server Server => App.Server;
    static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    static string Local(string sql) => SqliteHelper.ExecuteScalar(sql);
    static string Text(string id) => Host.Run(() => ((TextView)Host.Find(id)).Text);

    /// <summary>
    /// Lines get seq 1, 2, … in argument order, which the queries below rely on when they sort by
    /// seq.
    /// </summary>
    static void Order(string no, string totalno, params (string code, int num)[] lines)
    {
        Server.Exec("insert into outone(out_no,out_date,cus_code,human,salecusname,stockcode,modifydate,outtype,haveoutstock,totalno) values(@p0,@p1,'C001','张三','演示客户','01',@p1,'b','N',@p2)", no, Now, totalno);
        for (int i = 0; i < lines.Length; i++) Server.Exec("insert into outmany(out_no,goods_code,num,seq) values(@p0,@p1,@p2,@p3)", no, lines[i].code, lines[i].num, i + 1);
    }

    static void Open(string com, string item, string activity, string menuClass = null)
    {
        // Because of insert or ignore, repeated calls leave any existing product rows as they are.
        // The specnum values are 12, 1 and 6.
        Server.Exec(@"insert or ignore into goodsno(goo_code,goo_no,goo_name,goo_unit,specnum,modifydate,visible,goo_type) values
            ('7001','P-7001','发货产品甲','瓶',12,'2024-01-01 00:00:00','Y','7'),('7002','P-7002','发货产品乙','箱',1,'2024-01-01 00:00:00','Y','7'),('7003','P-7003','发货产品丙','瓶',6,'2024-01-01 00:00:00','Y','7')");
        // A menu row is added only when menuClass is given, and only once per class name.
        if (menuClass != null) Server.Exec("insert into menu select 'pda',30,'0',@p1,@p0,@p0,'storehouse_96px','Y',@p1 where not exists(select 1 from menu where netwinname=@p1)", item, menuClass);
        App.Open(com, item, activity);
    }

    [Fact]
    public void OutOne_ScanOrder_ReplacesLocalOrderAndOpensOutMany()
    {
        Order("SO-1", "", ("7001", 24), ("7002", 5));
        Open("sh1", "仓库发货", "OutOneActivity");
        // A stale local order is planted so the scan can show that the local outone table is
        // replaced, not appended to: afterwards it holds only SO-1.
        SqliteHelper.ExecuteNonQuery("insert into outone(out_no) values('OLD-1')");
        App.Do("click barcode");
        App.Do("camera SO-1");
        App.On("OutManyActivity");
        App.Wait("单号:SO-1");
        Assert.Equal("SO-1", Local("select group_concat(out_no) from outone"));
        Assert.Equal("7001 24,7002 5", Local("select group_concat(goods_code||' '||num) from (select * from outmany order by seq)"));
        // The total is the sum of line quantities: 24 + 5 = 29.
        Assert.Equal("29", Text("outonemain_totalnum"));
    }

    [Fact]
    public void OutMany_ScanEnterQuantitiesAndEnd_SendsOnlyOnceAllShipped()
    {
        Order("SO-2", "", ("7002", 5), ("7001", 24));
        Open("sh2", "仓库发货", "OutOneActivity");
        App.Do("type txt_search SO-2");
        App.Do("key enter");
        App.On("OutManyActivity");
        App.Wait("发货产品甲");
        // Scanned labels are key=value pairs. Product 7003 is not a line of SO-2, so the scan is
        // refused and the alert names that product.
        App.Do("type tleditText1 id=9;code=7003;num=6;seq=1;s=6;b=B1;v=20270101;");
        App.Do("click tlbtn1");
        App.Alert("不在当前的发货明细内,扫描的产品为:\\n发货产品丙");
        // Two 12-unit scans of 7001 with seq 1 and 2 fill its 24. They are stored with barcodes
        // 5-1 and 5-2, which are id and seq joined.
        foreach (string seq in new[] { "1", "2" })
        {
            App.Do($"type tleditText1 id=5;code=7001;num=12;seq={seq};s=12;b=B1;v=20270101;");
            App.Do("click tlbtn1");
        }
        // Ending is refused while 7002's 5 units are still open.
        App.Do("click tlbtn_end");
        App.Alert("该单明细未发完,无法出仓");
        App.Do("click outmany_list_item_submit");
        App.Do("type outmany_hint_num 6");
        App.Do("click outmany_hint_submit");
        // Six exceeds the 5 ordered for 7002, so this entry is rejected.
        App.Alert("出货数量超出");
        App.Do("click outmany_list_item_submit");
        // Marking 2 as lacking and then confirming the prefilled remaining 3 closes 7002's line: 2
        // + 3 = 5. The screen total becomes 24 + 2 + 3 = 29.
        App.Do("click radio_lack");
        App.Do("type outmany_hint_num 2");
        App.Do("click outmany_hint_submit");
        App.Do("click outmany_list_item_submit");
        App.Wait("\"3\"");
        App.Do("click outmany_hint_submit");
        Assert.Equal("29", Text("outonemain_totalpda"));
        // Manual entries have type Y, with barcode -1 for the lacking part and 0 for the shipped
        // part. Scanned rows have type B.
        Assert.Equal("5-1 12 B,5-2 12 B,-1 2 Y,0 3 Y", Local("select group_concat(barcode||' '||num||' '||type) from pda_outmany"));
        App.Do("click tlbtn_end");
        // All four local rows are uploaded. The server order is then marked shipped, and the local
        // rows and header are flagged as uploaded.
        App.Wait("共上传4条明细记录\\n其中成功同步4条记录");
        Assert.Equal("4", Server.Scalar("select count(*) from pdaupload where func='C-barcodeoutone' and rowdata like '%SO-2%'"));
        Assert.Equal("Y", Server.Scalar("select haveoutstock from outone where out_no='SO-2'"));
        Assert.Equal("Y Y", Local("select group_concat(distinct pda_upload)||' '||(select pda_upload from pda_outone where out_no='SO-2') from pda_outmany"));
    }

    [Fact]
    public void OutManyExpress_SavesExpressNoAndUploadsCameraAndGalleryPhotos()
    {
        Order("SO-3", "", ("7001", 12));
        Open("sh3", "仓库发货", "OutOneActivity");
        App.Do("type txt_search SO-3");
        App.Do("key enter");
        App.On("OutManyActivity");
        App.Do("click tlbtn_express");
        App.On("OutManyExpressActivity");
        App.Do("type txt_expressno SF300");
        App.Do("click btn_express");
        Assert.Equal("SF300", Local("select expressno from pda_outone where out_no='SO-3'"));
        // Plain text files serve as the camera and gallery images; only their contents are
        // compared after upload.
        string camera = App.Stor + "camera-ship.jpg", gallery = App.Stor + "gallery-ship.jpg";
        File.WriteAllText(camera, "camera photo");
        File.WriteAllText(gallery, "gallery photo");
        App.Do("click btn_camera");
        App.Do("photo " + camera);
        App.Do("click btn_picture");
        App.Do("photo " + gallery);
        App.Do("click btn_upload");
        App.Wait("选择的照片上传成功!");
        // The camera image receives an app-chosen name starting with myPhoto_, which is found
        // through the local table. Its local copy is removed before the uploaded copy is checked.
        string shot = Local("select fullfilename from pda_expressno where filename like 'myPhoto_%'");
        File.Delete(shot);
        // Uploaded photos land in a folder named after today's date and the company code under the
        // FTP root.
        string dir = Path.Combine(App.FtpRoot, DateTime.Now.ToString("yyyy-MM-dd"), "sh3");
        Assert.Equal("camera photo", File.ReadAllText(Path.Combine(dir, Path.GetFileName(shot))));
        Assert.Equal("gallery photo", File.ReadAllText(Path.Combine(dir, "gallery-ship.jpg")));
        Assert.Equal(Path.GetFileName(shot) + ",gallery-ship.jpg", Local("select group_concat(filename) from (select * from pda_expressno where out_no='SO-3' order by insdate)"));
        App.Do("click titlebar_left_btn");
        App.On("OutManyActivity");
        App.Do("type tleditText1 id=31;code=7001;num=12;seq=1;s=12;b=B1;v=20270101;");
        App.Do("click tlbtn1");
        App.Do("click tlbtn_end");
        App.Wait("共上传1条明细记录");
        // After the final upload, the server order carries the express number and both photo
        // names, ordered by insert time.
        Assert.Equal("SF300 " + Path.GetFileName(shot) + ",gallery-ship.jpg", Server.Scalar("select expressno||' '||(select group_concat(filename) from (select * from outoneimg where out_no='SO-3' order by insdate,filename)) from outone where out_no='SO-3'"));
    }

    [Fact]
    public void OutOneTotal_ScanTotalNo_ShipsItsOrdersInOutMany()
    {
        Order("SO-4A", "TT-4", ("7001", 12));
        Order("SO-4B", "TT-4", ("7003", 6), ("7001", 5));
        Open("sh4", "汇总发货", "OutOneTotalActivity");
        App.Do("type txt_sarch TT-4");
        App.Do("key enter");
        App.On("OutManyActivity");
        App.Wait("单号:TT-4");
        // Lines from both orders under TT-4 are merged by product: 7001 becomes 12 + 5 = 17, so
        // the total is 17 + 6 = 23.
        Assert.Equal("23", Text("outonemain_totalnum"));
        Assert.Equal("7001 17,7003 6", Local("select group_concat(goods_code||' '||num) from (select * from outmany order by seq)"));
        // Each scan covers one original order line. After upload, both member orders must be
        // marked shipped.
        foreach (string qr in new[] { "41;code=7001;num=12;seq=1;s=12", "42;code=7003;num=6;seq=1;s=6", "43;code=7001;num=5;seq=1;s=5" })
        {
            App.Do($"type tleditText1 id={qr};b=B1;v=20270101;");
            App.Do("click tlbtn1");
        }
        App.Do("click tlbtn_end");
        App.Wait("共上传3条明细记录\\n其中成功同步3条记录");
        Assert.Equal("SO-4A Y,SO-4B Y", Server.Scalar("select group_concat(out_no||' '||haveoutstock) from (select * from outone where totalno='TT-4' order by out_no)"));
    }

    [Fact]
    public void OutManyFw_UrlCodesAddedAndSent_OtherCodeRefused()
    {
        Order("SO-5", "", ("7001", 24), ("7002", 2));
        Open("sh5", "防窜出货", "OutOneFwActivity", "OutOneFwActivity");
        App.Do("type txt_sarch SO-5");
        App.Do("key enter");
        App.On("OutManyFwActivity");
        App.Wait("发货产品甲");
        App.Do("pick list_main 0");
        // These codes arrive as URLs. The first asks for a pack count and is answered with 12,
        // while the later URL scan counts 1. A bare code without the URL form is refused.
        App.Do("type txt_sarch http://fw.cn/?c=A1_9001");
        App.Do("key enter");
        App.Wait("请输入防伪码规格数");
        Host.Type(((AlertDialog)Host.Dialog).View, "12");
        App.Do("button 确定");
        App.Do("key enter");
        App.Do("type txt_sarch http://fw.cn/?c=A1_1002");
        App.Do("key enter");
        App.Do("type txt_sarch A1_9003");
        App.Do("key enter");
        App.Alert("扫描的二维码不是防窜码");
        // Scanned so far: 12 + 1 = 13.
        Assert.Equal("13", Text("txt_totalpda"));
        App.Do("click submit@1");
        App.Do("click outmany_hint_cancel");
        App.Do("type txt_sarch http://fw.cn/?c=A1_2001");
        App.Do("key enter");
        // A manual row for 7002 is written straight into the local table, so that line reports
        // itself complete when its submit is pressed.
        SqliteHelper.ExecuteNonQuery("insert into pda_outmany(outmanyid,out_no,goo_code,barcode,num,pda_upload,type) select outmanyid,out_no,goods_code,'0',1,'N','Y' from outmany where goods_code='7002'");
        App.Do("click submit@1");
        App.Wait("该明细已录完");
        App.Do("click outmany_hint_cancel");
        // Submitting the whole order saves 7001's remaining 11 units (24 − 12 − 1) as a type Y row
        // with barcode 0.
        App.Do("click submit");
        App.Wait("请填出货数量或缺货数量");
        App.Do("click outmany_hint_submit");
        Assert.Equal("25", Text("txt_totalpda"));
        Assert.Equal("http://fw.cn/?c=A1_9001 7001 12 F,http://fw.cn/?c=A1_1002 7001 1 F,http://fw.cn/?c=A1_2001 7002 1 F,0 7002 1 Y,0 7001 11 Y", Local("select group_concat(barcode||' '||goo_code||' '||num||' '||type) from pda_outmany"));
        App.Do("click btn_express");
        App.On("OutManyExpressActivity");
        App.Do("type txt_expressno SF500");
        App.Do("click btn_express");
        App.Do("click titlebar_left_btn");
        App.On("OutManyFwActivity");
        App.Do("click btn_end");
        App.Wait("共上传5条明细记录\\n其中成功同步5条记录");
        // The rowkey pattern ending in |F matches only the three URL-code rows. The express number
        // entered on the express screen must also reach the server order.
        Assert.Equal("3 SF500", Server.Scalar("select count(*)||' '||(select expressno from outone where out_no='SO-5') from pdaupload where func='C-barcodeoutone' and rowkey like '%|http://fw.cn/?c=A1_%|F'"));
        Assert.Equal("Y", Local("select group_concat(distinct pda_upload) from pda_outmany"));
        // An order for 7099, a code not seeded in this file, is added after the upload. The list
        // must still show its quantity of 5.
        Order("SO-9", "", ("7099", 5));
        App.Do("button 确定");
        App.Do("key back");
        App.On("OutOneFwActivity");
        App.Do("type txt_sarch SO-9");
        App.Do("key enter");
        App.On("OutManyFwActivity");
        App.Wait("5件");
    }

    [Fact]
    public void QRSend_TooLongOrRepeatedSlip_Refused()
    {
        Server.Exec("insert into haveout(billno,username,insdate) values('SF-6','other',@p0)", Now);
        Open("sh6", "快递单扫描", "QRSendActivity");
        // A 201-character code is refused as malformed, and no billno longer than 200 characters
        // may reach the server.
        App.Do("type txt_account " + new string('9', 201));
        App.Do("key enter");
        App.Alert("扫描的码不正确,请重新扫描");
        App.Do("type txt_account SF-6");
        App.Do("key enter");
        // SF-6 is already recorded under another user, so it is refused and that row keeps its
        // original username.
        App.Alert("该单已提交:SF-6");
        Assert.Equal("0 other", Server.Scalar("select (select count(*) from haveout where length(billno)>200)||' '||username from haveout where billno='SF-6'"));
    }

    [Fact]
    public void Outsourcing_DownloadsOpenLines_SearchOpensOutMany()
    {
        Server.Exec("insert into goodtype select '7','成品' where not exists(select 1 from goodtype where typeno='7')");
        string day = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss");
        Server.Exec("insert into buymain values('BUY-7A',@p0,'C001','N','n'),('BUY-7B',@p0,'C001','N','n')", day);
        // Only lines with open quantity are expected locally. BUY-7A's 7002 line has 10 of 10
        // received, so each bill keeps a single line, tagged with company sh7.
        Server.Exec("insert into buydetail(buyno,goo_code,quanty,haveget,comedate) values('BUY-7A','7001',100,40,@p0),('BUY-7A','7002',10,10,@p0),('BUY-7B','7002',30,0,@p0)", day);
        Open("sh7", "外购单进仓", "OutsourcingActivity", "OutsourcingActivity");
        App.Wait("必须先下载外购单");
        App.Do("item 0");
        App.Wait("发货产品甲");
        Assert.Equal("BUY-7A P-7001 sh7,BUY-7B P-7002 sh7", Local("select group_concat(buyno||' '||goo_no||' '||comname) from (select * from buydetail where buyno like 'BUY-7%' order by buyno)"));
        App.Do("type txt_sarch BUY-7B");
        App.Do("click btn_sarch");
        App.On("OutManyActivity");
        App.Wait("单号:BUY-7B");
        // BUY-7B's only open line is 30 units, and that is the total shown.
        Assert.Equal("30", Host.Run(() => ((TextView)Host.Find("outonemain_totalnum")).Text));
    }
}
