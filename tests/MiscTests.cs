/*
 * End-to-end checks of several app screens against the in-process ErpServer. Each test seeds
 * server rows, opens its screen from the main menu grid, and drives it with text commands such as
 * type, click, pick and item. It then compares screen text, local SQLite rows, server rows and
 * files under the FTP root or app storage. The "app" collection keeps these tests from running in
 * parallel with the others that share the same server, menu table and storage.
 */
using Android.App;
using Android.Widget;
using baseclass;
using SkiaSharp;
using Xunit;

[Collection("app")]
public class MiscTests
{
    static readonly ErpServer.Server Server = App.Server;

    /// <summary>
    /// Adds a menu row for the class only when none names it yet, so repeated runs do not duplicate
    /// the grid entry. It then switches to company com, picks the entry by its text and waits until
    /// the class is the current activity.
    /// </summary>
    static void Open(string com, string cls, string text)
    {
        Server.Exec("insert into menu select 'pda',100,'0',@p0,@p1,@p1,'picture_96px','Y',@p0 where not exists(select 1 from menu where netwinname=@p0)", cls, text);
        App.ToMenu(com);
        App.Do("pick gridview_ActivMain " + text);
        App.On(cls);
    }

    /// <summary>
    /// Returns the encoded bytes of a 40x30 bitmap in one colour at quality 90. Tests compare these
    /// exact bytes with the files the app writes.
    /// </summary>
    static byte[] Image(SKColor color, SKEncodedImageFormat format = SKEncodedImageFormat.Jpeg)
    {
        using var b = new SKBitmap(40, 30);
        b.Erase(color);
        return b.Encode(format, 90).ToArray();
    }

    static string FtpGoods(string com, string code)
    {
        // For com mi1 and code 6001 this is base/mi1/erpmi11/goodsno/6001 under the FTP root. Only
        // the parent is created, so the code folder itself exists only if the test makes it.
        string dir = Path.Combine(App.FtpRoot, "base", com, "erp" + com + "1", "goodsno", code);
        Directory.CreateDirectory(Path.GetDirectoryName(dir));
        Server.Exec("delete from ftpuser; insert into ftpuser values('goodsno','127.0.0.1','21','<ftp-user>','<ftp-password>','/')");
        return dir;
    }

    [Fact]
    public void GoodsNo_SearchThenPhotos_DownloadsExistingByFtp()
    {
        var img = Image(SKColors.Orange);
        string dir = FtpGoods("mi1", "6001");
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(dir + "/front.jpg", img);
        Server.Exec("insert into goodsimg values('mi1-1','6001','front.jpg','正面',datetime('now'))");
        Open("mi1", "GoodsNoActivity", "产品图片信息");
        App.Do("type txt_speedout_goodsno_sarch 演示产品");
        App.Wait("P-001");
        App.Do("click speedout_goodno_check");
        App.On("GoodsPhotoActivity");
        App.Wait("图片已全部下载!");
        // The downloaded file must match the served bytes exactly, and its memo must have been
        // copied into the local goodsimg table.
        Assert.Equal(img, File.ReadAllBytes(App.Stor + "img/goodsno/6001/front.jpg"));
        Assert.Equal("正面", SqliteHelper.ExecuteScalar("select memo from goodsimg where goo_code='6001' and filename='front.jpg'"));
        App.Wait("正面");
    }

    [Fact]
    public void GoodsPhoto_CameraPhoto_UploadedAndRegistered()
    {
        string dir = FtpGoods("mi2", "6002");
        Open("mi2", "GoodsNoActivity", "产品图片信息");
        App.Do("type txt_speedout_goodsno_sarch R-001");
        App.Wait("演示原料");
        App.Do("click speedout_goodno_check");
        App.On("GoodsPhotoActivity");
        App.Wait("该产品未上传图片");
        var photos = new List<string>();
        try
        {
            foreach (var color in new[] { SKColors.Teal, SKColors.Red })
            {
                App.Do("click lly_photo");
                // The camera request surfaces as an outside intent. The test writes a PNG to the
                // requested output path itself and answers Ok.
                var req = Host.Run(() => Host.Outside.Last());
                Assert.Equal("android.media.action.IMAGE_CAPTURE", req.Intent.Action);
                photos.Add(((Android.Net.Uri)req.Intent.Extras.Get("output")).Path);
                File.WriteAllBytes(photos[^1], Image(color, SKEncodedImageFormat.Png));
                Host.Answer(req, Result.Ok, null);
                App.Wait("请选择图片备注");
                // Item 1 of the memo list is chosen for each photo. The asserts below expect that
                // memo for the first photo on both the server and the device.
                App.Do("item 1");
            }
            App.Do("click chk_check@0");
            App.Do("click chk_check@1");
            App.Do("click lly_up");
            App.Wait("选择的照片上传成功!");
            foreach (var p in photos) Assert.Equal(File.ReadAllBytes(p), File.ReadAllBytes(Path.Combine(dir, Path.GetFileName(p))));
            string name = Path.GetFileName(photos[0]);
            Assert.Equal("背面", Server.Scalar("select memo from goodsimg where goo_code='6002' and filename=@p0", name));
            Assert.Equal("背面", SqliteHelper.ExecuteScalar("select memo from goodsimg where goo_code='6002' and localname=@p0", "@p0=" + name));
        }
        finally { photos.ForEach(File.Delete); }
    }

    [Fact]
    public void PlanMain_Download_DetailOpensPhotoBrowse()
    {
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        Server.Exec("delete from getproducemain; delete from getproduceplan");
        Server.Exec("insert into getproducemain(planno,human,insdate,ischeck) values('PL-1','张三',@p0,'Y'),('PL-2','李四',@p1,'N')", now, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
        Server.Exec("insert into getproduceplan(planno,plannum,goo_code) values('PL-1',30,'6001'),('PL-2',10,'6002')");
        var img = Image(SKColors.Navy);
        Directory.CreateDirectory(App.FtpRoot + "/2019-07-03/testuser");
        File.WriteAllBytes(App.FtpRoot + "/2019-07-03/testuser/20180502.png", img);
        Open("mi3", "PlanMainActivity", "生产单");
        App.Wait("必须先下载生产单");
        App.Do("item 0");
        App.Wait("录入人:李四");
        App.Wait("| 30 | 2.5 |");
        Assert.Equal(2, SqliteHelper.ExecuteScalarNum("select count(*) from getproducemain"));
        Assert.Equal(2, SqliteHelper.ExecuteScalarNum("select count(*) from getproduceplan"));
        Assert.Equal("P-001", SqliteHelper.ExecuteScalar("select goo_no from goodsno where goo_code='6001'"));
        // With the server table emptied, a second download must report no records and leave both
        // local rows in place.
        Server.Exec("delete from getproducemain");
        App.Do("click titlebar_right_btn");
        App.Do("click 下载生产单");
        App.Do("item 0");
        App.Alert("没有查询到生产单记录");
        Assert.Equal(2, SqliteHelper.ExecuteScalarNum("select count(*) from getproducemain"));
        App.Do("click o_submit");
        App.On("PlanDetailActivity");
        App.Wait("演示产品");
        App.Wait("| 2.5件 | 30 |");
        App.Do("click btn_photoactivity");
        App.On("PhotoBrowseActivity");
        App.Wait("演示产品");
        App.Do("click btn_getphotos");
        App.Wait("照片下载成功!");
        Assert.Equal(img, File.ReadAllBytes(App.Stor + "20180502.png"));
    }

    [Fact]
    public void BuyMain_ListRowSubmitsTypedQuantity()
    {
        Open("mi4", "BuyMainActivity", "采购到货");
        Assert.True(Host.WaitFor(() => ((ListView)Host.Find("listview")).ChildCount == 20));
        App.Do("type num@1 7");
        App.Do("click submit@1");
        App.Wait("商品名称：测试商品1，到货数量:7");
    }

    [Fact]
    public void Signtest_DrawView_SavesStrokesAndClears()
    {
        Open("mi5", "SigntestActivity", "手写板");
        App.Do("touch dr 100 100 400 300 700 200");
        App.Do("click clear");
        // Counts pixels in the saved signature whose red channel is below 100. The three-point
        // stroke must leave over 500 of them, and after back and clear none may remain.
        static int Dark() { using var b = SKBitmap.Decode(App.Stor + "sign.png"); return b.Pixels.Count(p => p.Red < 100); }
        Assert.True(Dark() > 500);
        App.Do("click back");
        App.Do("click clear");
        Assert.Equal(0, Dark());
    }

    [Fact]
    public void Web_ErpRow_ShowsPageFetchedFromUrl()
    {
        // The gid.1 setting points at mi6.htm and the general url setting at mi6-all.htm. Both
        // pages are served from the httpfile table.
        Server.Exec("delete from httpfile where path like '/apperp/mi6%'; insert into httpfile values('/apperp/mi6.htm',@p0),('/apperp/mi6-all.htm',@p1)", System.Text.Encoding.UTF8.GetBytes("<html>ERP首页</html>"), System.Text.Encoding.UTF8.GetBytes("<html>全员首页</html>"));
        Server.Exec("delete from mysysset where itemtype='app.url'; insert into mysysset values('app.url','url','http://app1.example/apperp/mi6-all.htm'),('app.url','gid.1','http://app1.example/apperp/mi6.htm')");
        Open("mi6", "WebActivity", "ERP");
        App.Wait("WebView webView \"<html>ERP首页</html>\"");
        Assert.Equal("http://app1.example/apperp/mi6.htm", MysysSet.of_GetMySysSet("app", "app.url"));
        // Restarting without fresh state and logging in as a user from another group must make the
        // same menu entry load the general page.
        App.Start(fresh: false);
        App.Wait("财务组");
        App.Do("pick sp_Group 财务组");
        App.Do("pick sp_userName cashier");
        App.Do("type et_passWord 654321");
        App.Do("click btn_login");
        App.On("MainActivity");
        App.Do("pick gridview_ActivMain ERP");
        App.Wait("WebView webView \"<html>全员首页</html>\"");
    }
}
