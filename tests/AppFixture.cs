/*
 * Shared test fixture and helpers that drive the emulated app against the stub ERP server. xUnit
 * builds one App for the "app" collection: its constructor sends HTTP through the stub server,
 * maps a host name and an outside address to loopback, and starts a Python FTP server. Dispose
 * undoes each of those changes and restores the state captured in the static fields. The static
 * helpers seed a company into the server, restart the app, and walk it through login and the
 * product download to the main menu. Wait and On are the polling assertions the other helpers and
 * the tests build on.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Android.App;
using baseclass;
using Microsoft.Data.Sqlite;
using Xunit;

/// <summary>
/// Test classes marked [Collection("app")] share the single App instance below, and xUnit does not
/// run them in parallel with each other.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<App> { }

public sealed class App : IDisposable
{
    public const string Imei = "860000000000001", DeviceId = "pda-" + Imei, Stor = "/sdcard/erp/stor/";
    /// <summary>
    /// The same server instance the transport layer talks to, so tests can seed and inspect its
    /// SQLite tables directly.
    /// </summary>
    public static ErpServer.Server Server => TransportServer.Instance.Server;
    public static readonly string FtpRoot = Directory.CreateTempSubdirectory("erp-ftp").FullName;
    /// <summary>
    /// Read at type initialization, before the constructor appends to the file, so Dispose can
    /// write back the original content.
    /// </summary>
    static readonly string hosts = File.ReadAllText("/etc/hosts");
    /// <summary>
    /// Only directories missing before the tests ran are listed, so Dispose deletes just what the
    /// app created, plus Stor.
    /// </summary>
    static readonly string[] made = new[] { "/sdcard", "/sdcard/erp", "/sdcard/gardalin" }.Where(d => !Directory.Exists(d)).ToArray();
    /// <summary>
    /// Captured before any test runs and written back to GyERP.DriverNo in Dispose.
    /// </summary>
    static readonly string driverNo = baseclass.IM.Im2018.DriverNO;
    /// <summary>
    /// The Application object present at load time; Dispose disposes whatever Host.App is by then
    /// and puts this one back.
    /// </summary>
    static readonly Application app = Host.App;
    /// <summary>
    /// A listener on that outside address and port, bound after the constructor aliases the address
    /// onto the loopback device, so a TCP connection to it is accepted locally.
    /// </summary>
    static readonly TcpListener probe = new TcpListener(IPAddress.Parse("8.8.8.8"), 53);
    readonly Process ftp;

    public void Dispose()
    {
        File.WriteAllText("/etc/hosts", hosts);
        Process.Start("ip", "addr del 8.8.8.8/32 dev lo").WaitForExit();
        ftp.Kill();
        probe.Stop();
        Directory.Delete(FtpRoot, true);
        SqliteConnection.ClearAllPools();
        foreach (var d in made.Append(Stor)) if (Directory.Exists(d)) Directory.Delete(d, true);
        GyERP.DriverNo = driverNo;
        Host.App.Dispose();
        Host.App = app;
        Thread.Sleep(2500);
    }

    public App()
    {
        // The stub's HTTP handler picks its endpoint by path suffix alone, so requests routed
        // through this proxy reach it whatever host they name.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.HttpPort);
        Host.Imei = Imei;
        // Appended once only; the original file content comes back in Dispose.
        if (!hosts.Contains("files.example")) File.AppendAllText("/etc/hosts", "127.0.0.1 files.example\n");
        // "replace" rather than "add" so rerunning after an aborted run does not fail on an
        // address already present.
        Process.Start("ip", "addr replace 8.8.8.8/32 dev lo").WaitForExit();
        probe.Start();
        var psi = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardError = true };
        // The script path climbs from the test build output to the repository's stubs folder; the
        // remaining arguments give the port, the served root and the credential values.
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "../../../../stubs/ftpd.py"), "21", FtpRoot, "<ftp-user>", "<ftp-password>", "FTP_USER", "FTP_PASSWORD", "<FTP_USER>", "<FTP_PASSWORD>" }) psi.ArgumentList.Add(a);
        ftp = Process.Start(psi);
        // Reads the redirected stderr asynchronously so the child cannot block on a full pipe.
        ftp.BeginErrorReadLine();
        // Polls for up to 10 seconds until port 21 accepts a connection, disposing each probe
        // client.
        Assert.True(SpinWait.SpinUntil(() => { try { new TcpClient("127.0.0.1", 21).Dispose(); return true; } catch { return false; } }, 10000), "ftp server");
    }

    /// <summary>
    /// Each call inserts new rows, so the count tests each use their own company code. Accounts are
    /// named after the company plus an index: for "cnt1" with one account, the row is "cnt1",
    /// "cnt11", "erpcnt11".
    /// </summary>
    public static void Company(string com, int accounts = 1, bool registered = true)
    {
        Server.Exec("insert into company values(@p0,@p0||'公司')", com);
        Server.Exec("insert into mygroup values(@p0,'1','仓库组'),(@p0,'2','财务组')", com);
        Server.Exec("insert into myuser values(@p0,'1','1','admin','123456'),(@p0,'2','2','cashier','654321')", com);
        Server.Exec("insert into erpserver(comname,pcname,host) values(@p0,'本机','127.0.0.1')", com);
        for (int i = 1; i <= accounts; i++) Server.Exec("insert into erpaccount values(@p0,@p0||@p1,'erp'||@p0||@p1)", com, i);
        // The device is first removed from any company, so after this call it belongs only to the
        // latest company, or to none when registered is false.
        Server.Exec("delete from device where driverno=@p0", DeviceId);
        if (registered) Server.Exec("insert into device values(@p0,@p1,'')", DeviceId, com);
    }

    public static void Start(bool fresh = true)
    {
        // Runs on the host's UI thread; ToList copies the list so activities can finish while it
        // is walked.
        Host.Run(() => { foreach (var a in Host.Activities.ToList()) a.Finish(); });
        Host.Run(() => { Host.Dialogs.Clear(); Host.Outside.Clear(); });
        lock (Host.Toasts) Host.Toasts.Clear();
        Host.Killed = false;
        if (fresh)
        {
            // Pooled connections are dropped before the app's storage folder is deleted, and
            // UserDB is reset so the next start picks its database again.
            SqliteConnection.ClearAllPools();
            if (Directory.Exists(Stor)) Directory.Delete(Stor, true);
            SqliteHelper.UserDB = "";
        }
        // Starts the app process and its MAIN activity again, as the launcher does.
        Launcher.Start();
    }

    public static void Login(string user = "admin", string pass = "123456", string group = "仓库组", bool remember = false)
    {
        // Always a fresh start, so any earlier local data is gone before logging in.
        Start();
        On("LoginActivity");
        // Each value is awaited on screen before it is picked, so the pick only runs once the
        // spinner shows it.
        Wait(group);
        Do("pick sp_Group " + group);
        Wait(user);
        Do("pick sp_userName " + user);
        Do("type et_passWord " + pass);
        if (remember) Do("click cb_RememberPassword");
        Do("click btn_login");
    }

    public static void ToMenu(string com, bool remember = false)
    {
        Company(com);
        Login(remember: remember);
        On("MainActivity");
        // A new login lands on the prompt that products must be downloaded first; dismissing it
        // leads to the download screen.
        Wait("使用前必须先下载产品资料");
        Do("button 确定");
        On("BillDownActivity");
        Do("click Btn_goodsno");
        Do("button 确定");
        // The product table download gets up to 60 seconds instead of the default 30.
        Wait("产品资料表下载完成", 60000);
        Do("button 返回首页");
        On("MainActivity");
    }

    public static void Open(string com, string item, string activity)
    {
        ToMenu(com);
        // Picks the main grid entry by its text and then requires the named activity to be on top.
        Do("pick gridview_ActivMain " + item);
        On(activity);
    }

    public static void Alert(string text)
    {
        Wait(text);
        Do("button 确定");
    }

    public static string Do(string command) => DeviceConsole.Do(command);

    /// <summary>
    /// Polls the rendered screen until the text appears or ms elapses; the failure message includes
    /// the screen dump.
    /// </summary>
    public static void Wait(string text, int ms = 30000) =>
        Assert.True(Host.WaitFor(() => DeviceConsole.Screen().Contains(text), ms), "not on screen: " + text + "\n" + DeviceConsole.Screen());

    public static Android.App.Activity On(string activity, int ms = 30000)
    {
        // Requires both the type name and a current activity that is not finishing, so an activity
        // that is being closed does not count.
        Assert.True(Host.WaitFor(() => Host.Current?.GetType().Name == activity && Host.Current.IsFinishing == false, ms), "not on " + activity + "\n" + DeviceConsole.Screen());
        return Host.Current;
    }
}
