/*
 * Tests the client transport against one in-process server. The server listens on free loopback
 * ports and uses a throwaway database file. A config file points the client's `china` entry at the
 * server's UDP port. The tests then drive real client calls through it: YW and ERP login, remote
 * procedure calls, find queries with paging, duplicate barcode uploads, the company list for
 * registered devices, and printer sharing. The server and its data are shared by all tests.
 * `Login` must run before calls that need `gnv_app.MyUser`.
 */
using System.Data;
using System.Net;
using System.Net.Sockets;
using baseclass;
using Xunit;

public sealed class TransportServer
{
    /// <summary>
    /// Static and readonly, so the server is built once, on first access, and reused by every test.
    /// </summary>
    public static readonly TransportServer Instance = new TransportServer();
    public readonly ErpServer.Server Server;
    public readonly int UdpPort;

    TransportServer()
    {
        // Binding to port 0 lets the OS pick a free UDP port, and disposing the socket releases it
        // so the server can bind it.
        using (var u = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
        {
            u.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            UdpPort = ((IPEndPoint)u.LocalEndPoint).Port;
        }
        // Same trick for the HTTP port: start a listener on port 0, read the assigned port, then
        // stop it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int http = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        // A GUID in the file name gives each run its own database, so runs never share rows.
        string db = Path.Combine(Path.GetTempPath(), "erpserver-" + Guid.NewGuid().ToString("N") + ".db");
        Server = new ErpServer.Server(db, UdpPort, http);
        Directory.CreateDirectory(Path.GetDirectoryName(INIfiles.ConfigFile));
        // The config is written before any client call so that the `china` entry resolves to this
        // server's UDP port.
        File.WriteAllText(INIfiles.ConfigFile, $"[server]\nchina=127.0.0.1:{UdpPort}\n");
        // Registers the demo company's device; the company-list test expects the registered device
        // to see `demo`.
        Server.Exec("insert into device(driverno,comname) values(@p0,'demo')", baseclass.IM.Im2018.DriverNO);
        // A static instance has no test-level dispose point, so the server and temp files are
        // removed at process exit.
        AppDomain.CurrentDomain.ProcessExit += (s, e) =>
        {
            Server.Dispose();
            File.Delete(db);
            File.Delete(INIfiles.ConfigFile);
        };
    }

    /// <summary>
    /// Logs in over YW, reads the ERP address from the first row of the returned app table, and
    /// logs in to ERP. The address is split at `:` into host and port, so it must be in `host:port`
    /// form; success fills `gnv_app.MyUser`.
    /// </summary>
    public static void Login()
    {
        Assert.Equal("OK", ERPcommClient.of_initYW(0));
        Assert.True(ERPcommClient.Login_YW("demo", "admin", "123456", "gardalin", "padbarcode", "1", out _, out DataTable app, out string err), err);
        string[] ip = app.Rows[0]["ip"].ToString().Split(':');
        Assert.True(ERPcommClient.Login_ERP(ip[0], ip[1], "demo", out string msg, out gnv_app.MyUser), msg);
    }
}

public class TransportTests
{
    readonly ErpServer.Server Server = TransportServer.Instance.Server;

    [Fact]
    public void LoginAndRunSrcDict_RoundTrip()
    {
        TransportServer.Login();
        Assert.Equal("admin", gnv_app.MyUser.Rows[0]["username"]);
        // Seeds bill OUT-T1 with two detail lines, seq 1 and 2, which the detail assertion expects
        // in that order.
        Server.Exec("insert into outone(out_no,out_date,cus_code,outtype,haveoutstock) values('OUT-T1','2024-05-01 08:00:00','C001','b','N')");
        Server.Exec("insert into outmany(out_no,goods_code,num,seq) values('OUT-T1','6001',24,1),('OUT-T1','6002',5,2)");
        var args = new SafeDictionary<string, DataTable>();
        args.Add("main", gydatatable.of_AddColumn(new DataTable(), "billno", "OUT-T1"));
        Assert.Equal("OK", ERPcommClient.RunSrc_DictDatatable("n_outone_pda", "Of_GetOutOne", args, "pda.获取出货单", out var ret));
        Assert.Equal("C001", ret["main"].Rows[0]["cus_code"]);
        Assert.Equal(new[] { "6001", "6002" }, ret["detail"].Rows.Cast<DataRow>().Select(r => r["goods_code"].ToString()));
        // Reusing `args` with an unknown bill number checks the not-found path; the call returns
        // an error text instead of OK.
        args["main"] = gydatatable.of_AddColumn(new DataTable(), "billno", "NO-SUCH");
        Assert.Contains("不存在", ERPcommClient.RunSrc_DictDatatable("n_outone_pda", "Of_GetOutOne", args, "pda.获取出货单", out _));
    }

    [Fact]
    public void LoginYW_WrongPassword_Refused()
    {
        Assert.Equal("OK", ERPcommClient.of_initYW(0));
        // A wrong password makes `Login_YW` return false and report its reason in `err`.
        Assert.False(ERPcommClient.Login_YW("demo", "admin", "wrong", "gardalin", "padbarcode", "1", out _, out _, out string err));
        Assert.Equal("密码错误", err);
    }

    [Fact]
    public void FindBy_Condition()
    {
        TransportServer.Login();
        var find = new n_findby_From();
        // The `stock` column is a correlated subquery that sums every stock row of the goods code.
        find.SetSQL("select goo_code,goo_name,stock=(select sum(stocknum) from stock where stock.goo_code=goodsno.goo_code) from goodsno where isnull(visible,'Y')='Y' and len(goo_code)<=4");
        find.of_SetCol("goo_code", "goo_code", "=", "6002");
        DataTable t = find.ExecuteDataTable();
        Assert.Equal("", find.ErrStr);
        Assert.Single(t.Rows);
        // The sum comes back as a 64-bit integer, so the expected value is written as `500L`.
        Assert.Equal(500L, t.Rows[0]["stock"]);
        Assert.Equal(1, find.RowCount);
    }

    [Fact]
    public void FindBy_Paging()
    {
        TransportServer.Login();
        // `insert or ignore` keeps a repeat run on the same database from failing on existing
        // keys.
        Server.Exec("insert or ignore into goodfunc values('P1','p1'),('P2','p2'),('P3','p3')");
        var find = new n_findby_From();
        find.SetSQL("select no,funname from goodfunc where no like 'P%' order by no");
        // Three rows match with a page size of 2, so page one holds P1 and P2, `RowCount` is 3 and
        // `pages` is ceil(3/2) = 2.
        find.PageSize = 2;
        int pages = 0;
        DataTable t = find.ExecuteDataTable(ref pages);
        Assert.Equal(new[] { "P1", "P2" }, t.Rows.Cast<DataRow>().Select(r => r["no"].ToString()));
        Assert.Equal(3, find.RowCount);
        Assert.Equal(2, pages);
    }

    [Fact]
    public void BarcodeOut_Y_ThenC()
    {
        TransportServer.Login();
        DataTable rows = new DataTable();
        foreach (string c in new[] { "id", "code", "num", "seq", "batchseq", "validdate" }) rows.Columns.Add(c);
        string id = Guid.NewGuid().ToString("N");
        rows.Rows.Add(id, "6001", "12", "1", "20240101", "2027-01-01 00:00:00");
        // The payload carries the uppercase MD5 of the rows' JSON beside the rows themselves,
        // stored as bytes in `barcodetable`.
        DataTable run = gydatatable.of_AddColumn(new DataTable(), "datamd5", DES.of_Md5(Json.DataTableToJson(rows)).ToUpper());
        run = gydatatable.of_AddColumn_byte(run, "barcodetable", rows);
        // The identical payload is sent twice: the first reply reports state Y, and the repeat
        // reports C.
        foreach (string state in new[] { "Y", "C" })
        {
            Assert.True(ERPcommClient.Client_ERP.SendTextAndWaitTable("C-barcodeout", run, out DataTable ret, out string msg), msg);
            DataTable rc = gydatatable.of_GetDataTable(ret, 0, "rcdata");
            Assert.Equal(id, rc.Rows[0]["id"]);
            Assert.Equal(state, rc.Rows[0]["state"]);
        }
        // Only one upload row, keyed by id plus seq (`id|1`), exists after both sends.
        Assert.Equal("1", Server.Scalar("select count(*) from pdaupload where func='C-barcodeout' and rowkey=@p0", id + "|1"));
        Assert.Equal("108", Server.Scalar("select stocknum from stock where stockcode='01' and goo_code='6001'"));
    }

    [Fact]
    public void CompanyList_OnlyForRegisteredDevice()
    {
        Assert.Equal("OK", ERPcommClient.of_initYW(0));
        // The unregistered number comes first and must be refused; the demo device then gets its
        // company.
        foreach (string driverno in new[] { "unregistered-pda", baseclass.IM.Im2018.DriverNO })
        {
            // `SendText` returns a key, and the result is fetched with that key on the next line.
            string key = ERPcommClient.Client_YW.SendText("1B-companylist", gydatatable.of_AddColumn(new DataTable(), "driverno", driverno), null, "", 0);
            string ret = ERPcommClient.Client_YW.GetSelectDataTableReturn(key, out DataTable t, true);
            if (driverno == "unregistered-pda") Assert.Contains("注册", ret);
            else Assert.Equal("demo", t.Rows[0]["comName"]);
        }
    }

    [Fact]
    public void YwRunSrc_ReturnDatatable()
    {
        TransportServer.Login();
        Server.Exec("insert or ignore into printer values('P-T1','仓库')");
        // `Contains` is used because other printers may already be in the table.
        Assert.Equal("OK", YWcommClient.RunSrc_ReturnDatatable("n_printTask", "GetPrintShare", new SafeDictionary<string, string>(), "共享打印机", out DataTable t));
        Assert.Contains("P-T1", t.Rows.Cast<DataRow>().Select(r => r["printname"].ToString()));
    }
}
