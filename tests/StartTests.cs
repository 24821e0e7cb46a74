/*
 * Covers start-up and the main screen end to end: device registration, login with remembered
 * passwords and several accounts, and the login menu actions (data reset behind an arithmetic
 * question, server number, exit, manual update check). It also covers the forced base-data
 * download, the server-driven menu, update downloads over HTTP and FTP, exception reporting and
 * scanner input. Each test builds a company through App.Company or App.ToMenu, then checks
 * MysysSet settings, local SQLite data or server tables. Package publishes one byte array both as
 * an httpfile row and under the FTP root, and Installed checks the install intent, the downloaded
 * bytes and a full progress bar. The update tests call NoUpdates in finally so leftover appver
 * rows cannot raise update prompts in later tests.
 */
using System.Data;
using System.Text.RegularExpressions;
using Android.App;
using baseclass;
using Xunit;

[Collection("app")]
public class StartTests
{
    static readonly ErpServer.Server Server = App.Server;

    /// <summary>
    /// Reads one column of every row as strings, in row order.
    /// </summary>
    static string[] Col(DataTable t, string col) => t.Rows.Cast<DataRow>().Select(r => r[col].ToString()).ToArray();

    /// <summary>
    /// Opens the title bar menu, then clicks the named entry.
    /// </summary>
    static void Menu(string item) { App.Do("click titlebar_right_btn"); App.Do("click " + item); }

    static byte[] Package(string file)
    {
        // 5000 bytes counting up; the byte cast wraps, so 256 becomes 0 again.
        var bytes = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
        // The same bytes go to the httpfile table and to the FTP directory, so any download route
        // must yield identical content.
        Server.Exec("insert into httpfile values(@p0,@p1)", "/apk/" + file, bytes);
        Directory.CreateDirectory(Path.Combine(App.FtpRoot, "apk"));
        File.WriteAllBytes(Path.Combine(App.FtpRoot, "apk", file), bytes);
        return bytes;
    }

    static void Installed(string file, byte[] bytes)
    {
        App.On("DownloadActivity");
        // Waits up to 30 seconds for an intent that hands an Android package to the installer.
        Assert.True(Host.WaitFor(() => Host.Outside.Any(o => o.Intent.Type == "application/vnd.android.package-archive"), 30000), DeviceConsole.Screen());
        Assert.EndsWith("/sdcard/erp/stor/down/" + file, Host.Run(() => Host.Outside.Last().Intent.Data.ToString()));
        // The downloaded file must match the published bytes exactly.
        Assert.Equal(bytes, File.ReadAllBytes(App.Stor + "down/" + file));
        Assert.Equal(100, ((Android.Widget.ProgressBar)Host.Find("ProgressBarLoading")).Progress);
    }

    /// <summary>
    /// Clears update versions, download servers and published files together.
    /// </summary>
    static void NoUpdates() => Server.Exec("delete from appver; delete from downserver; delete from httpfile");

    [Fact]
    public void StartPage_RegisteredDevice_FillsLocalGroupsAndUsers()
    {
        App.Company("st1");
        App.Start();
        App.Wait("设备ID:" + App.DeviceId);
        App.On("LoginActivity");
        Assert.Equal(App.DeviceId, MysysSet.of_GetMySysSet("app", "id"));
        Assert.Equal(new[] { "st1" }, MysysSet.of_GetMySysSetItem("comnamelist").Values);
        Assert.Equal(new[] { "仓库组", "财务组" }, Col(BaseSql.ExecuteDataTable("select groupname from mygroup where comname=@comname order by gid", "@comname=st1"), "groupname"));
        // Each user is listed with its group id, ordered by uid.
        Assert.Equal(new[] { "admin:1", "cashier:2" }, Col(BaseSql.ExecuteDataTable("select username||':'||gid as u from myuser where comname=@comname order by uid", "@comname=st1"), "u"));
    }

    [Fact]
    public void Register_UnregisteredDevice_ChecksMobileThenStoresRequest()
    {
        App.Company("st2", registered: false);
        App.Start();
        App.On("RegisterActivity");
        App.Do("type et_comname st2");
        App.Do("type et_company A&B测试公司");
        App.Do("type et_username 张三");
        // A 7-digit mobile is rejected; the 11-digit one below is accepted.
        App.Do("type et_phone 1380013");
        App.Do("click btn_refresh");
        App.Wait("手机号不正确");
        App.Do("button 确定");
        App.Do("type et_phone 13800138000");
        App.Do("click btn_refresh");
        App.Wait("注册成功,请等待管理员审核");
        var req = Server.Query("select comname,myname,mobile,company,state from devicereq where driverno=@p0", App.DeviceId);
        // The request is stored with "(pda)" appended to the name and state N.
        Assert.Equal(new[] { "st2", "张三(pda)", "13800138000", "A&B测试公司", "N" }, req.Rows[0].ItemArray.Select(x => x.ToString()));
    }

    [Fact]
    public void Login_OneAccount_StraightToMain_RememberedPasswordAutoLogins()
    {
        App.Company("st3");
        App.Login(remember: true);
        App.On("MainActivity");
        Assert.Equal("123456", MysysSet.of_GetMySysSet("default", "password"));
        // The ERP account is the company name with 1 appended.
        Assert.Equal("st31", MysysSet.of_GetMySysSet("default", "DbAccount"));
        App.Start(fresh: false);
        App.On("MainActivity");
        // Restarting without a fresh state logs in again on its own, giving two erp sessions for
        // the account.
        Assert.Equal(2, Server.Query("select * from session where kind='erp' and account='st31'").Rows.Count);
    }

    [Fact]
    public void Login_WrongPassword_ShowsServerMessage()
    {
        App.Company("st4");
        App.Login(pass: "999999");
        App.Wait("登陆失败:密码错误");
        App.On("LoginActivity");
    }

    [Fact]
    public void Login_MenuResetData_AsksArithmeticThenClears()
    {
        App.Company("st5");
        App.Login(remember: true);
        App.On("MainActivity");
        App.Do("click titlebar_left_btn");
        App.Alert("确认退出登录吗");
        App.On("LoginActivity");
        Directory.CreateDirectory(App.Stor + "down");
        File.WriteAllText(App.Stor + "down/old.apk", "x");
        // First round answers 0 and must be told the result is wrong; second round adds the two
        // numbers parsed from the dialog message.
        for (int i = 0; i < 2; i++)
        {
            Menu("初始化数据");
            App.Do("button 确定");
            App.Wait("请输入表达式计算结果");
            var m = Regex.Match(((AlertDialog)Host.Dialog).Message, @"(\d+) \+ (\d+) = \?");
            Host.Type(((AlertDialog)Host.Dialog).View, i == 0 ? "0" : (int.Parse(m.Groups[1].Value) + int.Parse(m.Groups[2].Value)).ToString());
            App.Do("button 确定");
            if (i == 0) { App.Wait("计算结果错误"); App.Do("button 确定"); }
        }
        App.Wait("已重置,正在重启应用");
        App.On("StartPageActivity");
        App.On("LoginActivity");
        // The reset also deletes the downloaded package and blanks the remembered password, so
        // login is manual.
        Assert.False(File.Exists(App.Stor + "down/old.apk"));
        Assert.Equal("", ((Android.Widget.EditText)Host.Find("et_passWord")).Text);
        App.Wait("仓库组");
        App.Do("pick sp_Group 仓库组");
        App.Do("pick sp_userName admin");
        App.Do("type et_passWord 123456");
        App.Do("click cb_RememberPassword");
        App.Do("click btn_login");
        App.On("MainActivity");
        // After remembering the password again, a restart goes straight to the main screen.
        App.Start(fresh: false);
        App.On("MainActivity");
    }

    [Fact]
    public void Login_MenuSetServerNumber_ThenExit()
    {
        App.Company("st6");
        App.Start();
        App.On("LoginActivity");
        Menu("设置登陆服务器");
        Host.Type(((AlertDialog)Host.Dialog).View, "0");
        App.Do("button 确定");
        App.Wait("设置成功:0");
        // The number is stored under default/serverno.
        Assert.Equal("0", MysysSet.of_GetMySysSet("default", "serverno"));
        Menu("退出");
        // Exit kills the host process, closes every activity and sends a HOME intent.
        Assert.True(Host.WaitFor(() => Host.Killed && Host.Activities.Count == 0));
        Assert.Contains(Host.Outside, o => o.Intent.Categories.Contains("android.intent.category.HOME"));
    }

    [Fact]
    public void Login_ManualUpdateCheck_DownloadsOverHttpServerList()
    {
        App.Company("st7");
        var apk = Package("erp-2.apk");
        Server.Exec("insert into appver(appid,ver,filename,filesize,downfilename,memo,ismust) values('padbarcode',2,'erp-2.apk',5000,'/apk/erp-2.apk','修正','N')");
        // A download server row with a null address; the package comes from the httpfile table.
        Server.Exec("insert into downserver values(null,'Y','N','u','p')");
        try
        {
            App.Start();
            App.On("LoginActivity");
            Menu("手动检查更新");
            App.Wait("有新的更新包");
            App.Do("button 确定");
            Installed("erp-2.apk", apk);
        }
        finally { NoUpdates(); }
    }

    [Fact]
    public void Accounts_SeveralAccounts_PickOneAndLoginErp()
    {
        App.Company("st8", accounts: 2);
        App.Login();
        App.On("AccountsActivity");
        // With two accounts the user picks one on AccountsActivity.
        App.Do("pick sp_Account st82 erpst82");
        App.Do("click btn_login");
        App.On("MainActivity");
        Assert.Equal("st82", MysysSet.of_GetMySysSet("default", "DbAccount"));
        // Exactly one erp session is opened for the chosen account.
        Assert.Single(Server.Query("select * from session where kind='erp' and account='st82'").Rows);
    }

    [Fact]
    public void Main_EmptyGoodsno_ForcesBaseDataDownload()
    {
        App.ToMenu("st9");
        // Local goodsno must hold every server goods row that is visible or has a null flag.
        Assert.Equal(int.Parse(Server.Scalar("select count(*) from goodsno where ifnull(visible,'Y')='Y'")), SqliteHelper.ExecuteScalarNum("select count(*) from goodsno"));
        // No dialog may be left open after the forced download.
        Assert.True(Host.Dialog == null, DeviceConsole.Screen());
    }

    [Fact]
    public void Main_MenuFromServer_RowOpensItsClass()
    {
        App.ToMenu("st10");
        var menu = Col(Server.Query("select MenuText from menu where appname='pda' and visible='Y' order by disporder"), "MenuText");
        // The grid fills asynchronously, so its child count is polled until it matches the
        // server's visible menu rows.
        Assert.True(Host.WaitFor(() => ((Android.Widget.GridView)Host.Find("gridview_ActivMain")).ChildCount == menu.Length));
        App.Do("pick gridview_ActivMain 库存查询");
        App.On("BatchStockNumActivity");
    }

    [Fact]
    public void Main_UpdateCheck_DownloadsOverHttp()
    {
        App.Company("st11");
        var apk = Package("erp-3.apk");
        Server.Exec("insert into appver(appid,ver,filename,filesize,downloadurl,memo,ismust) values('padbarcode',3,'erp-3.apk',5000,'http://update.example/apk/erp-3.apk','新版','Y')");
        try
        {
            App.Login();
            App.On("MainActivity");
            // The first dialog leads to BillDownActivity; only after returning does the mandatory
            // update prompt (ismust Y) appear.
            App.Do("button 确定");
            App.On("BillDownActivity");
            App.Do("click titlebar_left_btn");
            App.On("MainActivity");
            App.Wait("必须安装更新才能继续使用此软件");
            App.Do("button 确定");
            Installed("erp-3.apk", apk);
        }
        finally { NoUpdates(); }
    }

    [Fact]
    public void Main_ThreeHourlyCheck_DownloadsOverFtp()
    {
        App.Company("st12");
        App.Login();
        App.On("MainActivity");
        App.Do("button 确定");
        App.On("BillDownActivity");
        var apk = Package("erp-4.apk");
        Server.Exec("insert into appver(appid,ver,filename,filesize,downfilename,memo,ismust) values('padbarcode',4,'erp-4.apk',5000,'/apk/erp-4.apk','','N')");
        Server.Exec("insert into downserver values('127.0.0.1','N','Y','<ftp-user>','<ftp-password>')");
        // Pushing Tools.LoginDate four hours back through reflection makes the periodic check run
        // when the main screen returns.
        typeof(erp.print.MainActivity).Assembly.GetType("erp.print.Tools").GetField("LoginDate").SetValue(null, DateTime.Now.AddHours(-4));
        try
        {
            App.Do("click titlebar_left_btn");
            App.On("MainActivity");
            App.Wait("有新的更新包");
            App.Do("button 确定");
            Installed("erp-4.apk", apk);
        }
        finally { NoUpdates(); }
    }

    [Fact]
    public void Main_ReportException_UploadsDbAndLogsByFtp()
    {
        App.ToMenu("st13");
        string day = DateTime.Now.ToString("yyyy-MM-dd"), remote = Path.Combine(App.FtpRoot, "pdaexception", day, "st13", App.DeviceId);
        // Starts with no sqlite log folder and no app log folder, so the first report must succeed
        // with nothing to copy.
        if (Directory.Exists("/sdcard/gardalin")) Directory.Delete("/sdcard/gardalin", true);
        Assert.False(Directory.Exists(App.Stor + "log"));
        Menu("上报异常");
        App.Do("button 确定");
        App.Alert("异常信息已上报!");
        // Creates the log folders and the remote folders before writing logs, then reports again.
        foreach (var d in new[] { "/sdcard/gardalin/" + day, App.Stor + "log/" + day, remote + "/sqlitelog", remote + "/log" }) Directory.CreateDirectory(d);
        File.WriteAllText("/sdcard/gardalin/" + day + "/sql.txt", "sql log");
        File.WriteAllText(App.Stor + "log/" + day + "/app.txt", "app log");
        Menu("上报异常");
        App.Do("button 确定");
        App.Wait("异常信息已上报!");
        // The upload puts both databases under the remote sqlite folder and copies each day's
        // logs.
        Assert.True(File.Exists(remote + "/sqlite/base.db") && File.Exists(remote + "/sqlite/admin.db"));
        Assert.Equal("sql log", File.ReadAllText(remote + "/sqlitelog/" + day + "/sql.txt"));
        Assert.Equal("app log", File.ReadAllText(remote + "/log/" + day + "/app.txt"));
    }

    [Fact]
    public void Main_BackToLogin_NoAutoLogin()
    {
        App.ToMenu("st14", remember: true);
        App.Do("click titlebar_left_btn");
        App.Wait("确认退出登录吗");
        App.Do("button 确定");
        App.On("LoginActivity");
        // Logging out pushes logindate back more than 29 days, so the saved login no longer signs
        // in on its own.
        Assert.True(DateTime.Parse(MysysSet.of_GetMySysSet("default", "logindate")) < DateTime.Now.AddDays(-29));
        // Waits a second to show the app stays on the login screen.
        Thread.Sleep(1000);
        App.On("LoginActivity");
    }

    [Fact]
    public void DeCodeReceiver_PdaScan_ReachesScreen()
    {
        App.ToMenu("st15");
        App.Do("pick gridview_ActivMain 快递单扫描");
        App.On("QRSendActivity");
        App.Do("scan SF1234567890");
        App.Wait("已确认");
        // The scanned waybill is saved on the server with the current user.
        Assert.Equal("admin", Server.Scalar("select username from haveout where billno='SF1234567890'"));
    }
}
