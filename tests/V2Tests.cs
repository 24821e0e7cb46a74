/*
 * UI-level tests that drive the Android app through a test host and check results on the server,
 * in system settings, in the weigh object and in log files. Bluetooth tests register a paired
 * scale device with the host and remove it, plus a printer-directory file named after its address,
 * in finally blocks so that later tests start clean. The collection attribute makes these tests
 * share one app fixture.
 */
using Android.App;
using baseclass;
using erp.print;
using Xunit;

[Collection("app")]
public class V2Tests
{
    /// <summary>
    /// Paired joins a device name and the scale address with '@', the form in which the host lists
    /// paired devices.
    /// </summary>
    const string Scale = "00:11:22:33:44:55", Paired = "电子秤@" + Scale;
    static readonly ErpServer.Server Server = App.Server;
    /// <summary>
    /// The address colons become dashes in the file name, so the file is 00-11-22-33-44-55.prn.
    /// </summary>
    static readonly string Prn = Path.Combine(Host.PrinterDir, Scale.Replace(':', '-') + ".prn");

    [Fact]
    public void BluetoothWeigh_FromMenu_ScaleLinesReadInGrams()
    {
        // The menu row is added so that the main grid offers the Bluetooth weigh screen, and it is
        // deleted again in the finally block.
        Server.Exec("insert into menu values('pda',21,'0','21','蓝牙电子秤','蓝牙电子秤','bluetooth_96px','Y','BluetoothWeighActivity')");
        Host.PairedDevices.Add(Paired);
        try
        {
            App.ToMenu("v2w");
            App.Do("pick gridview_ActivMain 蓝牙电子秤");
            App.On("BluetoothWeighActivity");
            App.Do("pick view_bondDevices 电子秤");
            App.Wait("当前选择设备：电子秤");
            // Checking this box stores iskg as "Y", which the settings assertion below confirms.
            App.Do("click ccb_iskg");
            App.Do("type txt_split =");
            App.Do("click btn_testPrint");
            App.Wait("停止读数");
            // With kilograms on and "=" as separator, each reading 0.125 is shown as 125 grams.
            App.Do("scale =0.125=0.125=0.125");
            App.Wait("当前读数为: 125克");
            App.Do("click btn_testPrint");
            App.Wait("测试读数");
            var set = MysysSet.of_GetMySysSetItem("bluetoothweigh");
            Assert.Equal(new[] { "电子秤", Scale, "Y", "N", "=" }, new[] { "name", "address", "iskg", "reverse", "split" }.Select(k => set[k]));
        }
        finally
        {
            Server.Exec("delete from menu where netwinname='BluetoothWeighActivity'");
            Host.PairedDevices.Remove(Paired);
            File.Delete(Prn);
        }
    }

    [Fact]
    public void MergeWeigh_ReversedScale_ContinueReadKeepsLastWeigh()
    {
        // The connection must be set before the parameter table is created.
        MysysSet.dbConn = BaseSql.baseDBConnect;
        MysysSet.CreateSysParamTable();
        Host.PairedDevices.Add(Paired);
        try
        {
            WeighInfo.DefaulBluetoothAddress = Scale;
            WeighInfo.DefaulWeighReverse = "Y";
            WeighInfo.DefaulWeighIsKG = "N";
            WeighInfo.DefaulWeighSplit = "=";
            var weigh = new MergeWeigh(Scale);
            // ContinueRead fails before Connect and succeeds after it.
            Assert.False(weigh.ContinueRead());
            Assert.True(weigh.Connect(), weigh.ErrMsg);
            Assert.True(weigh.ContinueRead());
            // Reverse is "Y", so each frame "05.21" is read backwards as "12.50", which gives
            // 12.5.
            Host.Scale("=05.21=05.21=05.21");
            Assert.True(SpinWait.SpinUntil(() => weigh.LastWeigh == 12.5m, 5000), weigh.LastWeigh.ToString());
            weigh.Disconnect();
            // After Disconnect, LastWeigh is reset to -1.
            Assert.Equal(-1, weigh.LastWeigh);
        }
        finally
        {
            Host.PairedDevices.Remove(Paired);
            File.Delete(Prn);
        }
    }

    [Fact]
    public void RegisterMobile_ChecksMobile_ServerStoresRegistration()
    {
        Server.Exec("insert into appuser(mobile,username) values('13900000000','李四')");
        App.Company("v2r");
        App.Start();
        App.On("LoginActivity");
        Host.Start(typeof(RegisterMobileActivity));
        App.On("RegisterMobileActivity");
        // This number has only ten digits, so it is rejected.
        App.Do("type et_phone 1380013800");
        App.Do("type et_username 张三");
        App.Do("type et_password abc+&12345");
        App.Do("type et_passwordagain abc+&12345");
        App.Do("click button1");
        App.Wait("手机号不正确");
        App.Do("button 确定");
        App.Do("type et_phone 13900000000");
        App.Do("click button1");
        App.Wait("手机号已注册:13900000000");
        App.Do("button 确定");
        App.Do("type et_phone 13800138000");
        App.Do("click button1");
        App.Wait("注册成功,即将跳转至登录页!");
        var row = Server.Query("select username,password,comname,driverno from appuser where mobile='13800138000'");
        // The stored row keeps the password as typed and uses the device id as driverno.
        Assert.Equal(new[] { "张三", "abc+&12345", "test2022", App.DeviceId }, row.Rows[0].ItemArray.Select(x => x.ToString()));
        App.On("LoginActivity");
    }

    [Fact]
    public void MyApplication_UiThreadException_LoggedAndToasted()
    {
        App.Company("v2a");
        App.Start();
        App.On("LoginActivity");
        Assert.Equal("MyApplication", Host.App.GetType().Name);
        Host.Post(() => throw new InvalidOperationException("秤读数异常"));
        App.Wait("toast: 很抱歉,程序出现异常,即将退出.秤读数异常");
        // The exception is handled by the app, not reported to the host, and it is written to the
        // dated global log.
        Assert.DoesNotContain(Host.Errors, e => e.Message == "秤读数异常");
        Assert.Contains("秤读数异常", File.ReadAllText($"{App.Stor}log/{DateTime.Now:yyyy-MM-dd}/global.txt"));
    }
}
