using Android.App;
using Android.Widget;
using baseclass;
using erp.print;
using Microsoft.Data.Sqlite;
using Xunit;

namespace tests
{
    public class V2Tests : IDisposable
    {
        const string Scale = "00:11:22:33:44:55";
        readonly List<string> made = new[] { "/sdcard", "/sdcard/erp", "/sdcard/erp/stor", "/sdcard/erp/stor/db", "/sdcard/erp/stor/log" }.Where(d => !Directory.Exists(d)).ToList();
        readonly string conn = MysysSet.dbConn;

        public V2Tests()
        {
            MysysSet.dbConn = BaseSql.baseDBConnect;
            MysysSet.CreateSysParamTable();
            Host.PairedDevices.Add("电子秤@" + Scale);
        }

        public void Dispose()
        {
            Host.Run(() => { foreach (var a in Host.Activities.ToList()) a.Finish(); });
            Host.Run(() => Host.Dialogs.Clear());
            Host.PairedDevices.Remove("电子秤@" + Scale);
            MysysSet.of_DelMySysSet("bluetoothweigh");
            MysysSet.dbConn = conn;
            SqliteConnection.ClearAllPools();
            foreach (var d in made.Where(Directory.Exists)) Directory.Delete(d, true);
        }

        static string Text(string id) => Host.Run(() => ((TextView)Host.Find(id)).Text);

        [Fact]
        public void BluetoothWeigh_ScaleLines_ReadInGrams()
        {
            Host.Start(typeof(BluetoothWeighActivity));
            Assert.True(Host.WaitFor(() => Host.Current is BluetoothWeighActivity && ((ListView)Host.Find("view_bondDevices")).ChildCount == 1));
            Host.Pick((ListView)Host.Find("view_bondDevices"), 0);
            Assert.Equal("当前选择设备：电子秤", Text("txt_status"));
            Host.Click(Host.Find("ccb_iskg"));
            Host.Type(Host.Find("txt_split"), "=");
            Host.Click(Host.Find("btn_testPrint"));
            Assert.Equal("停止读数", Text("btn_testPrint"));
            Host.Scale("=0.125=0.125=0.125");
            Assert.True(Host.WaitFor(() => Text("txt_status") == "当前读数为: 125克"), Text("txt_status"));
            Host.Click(Host.Find("btn_testPrint"));
            Assert.Equal("测试读数", Text("btn_testPrint"));
            var set = MysysSet.of_GetMySysSetItem("bluetoothweigh");
            Assert.Equal(new[] { "电子秤", Scale, "Y", "N", "=" }, new[] { "name", "address", "iskg", "reverse", "split" }.Select(k => set[k]));
        }

        [Fact]
        public void MergeWeigh_ReversedScale_ContinueReadKeepsLastWeigh()
        {
            WeighInfo.DefaulBluetoothAddress = Scale;
            WeighInfo.DefaulWeighReverse = "Y";
            WeighInfo.DefaulWeighIsKG = "N";
            WeighInfo.DefaulWeighSplit = "=";
            var weigh = new MergeWeigh(Scale);
            Assert.False(weigh.ContinueRead());
            Assert.True(weigh.Connect(), weigh.ErrMsg);
            Assert.True(weigh.ContinueRead());
            Host.Scale("=05.21=05.21=05.21");
            Assert.True(SpinWait.SpinUntil(() => weigh.LastWeigh == 12.5m, 5000), weigh.LastWeigh.ToString());
            weigh.Disconnect();
            Assert.Equal(-1, weigh.LastWeigh);
        }

        [Fact]
        public void RegisterMobile_BadMobile_Refused()
        {
            Host.Start(typeof(RegisterMobileActivity));
            Assert.True(Host.WaitFor(() => Host.Current is RegisterMobileActivity));
            foreach (var (id, text) in new[] { ("et_phone", "1380013800"), ("et_username", "张三"), ("et_password", "abc12345"), ("et_passwordagain", "abc12345") }) Host.Type(Host.Find(id), text);
            Host.Click(Host.Find("button1"));
            Assert.True(Host.WaitFor(() => (Host.Dialog as AlertDialog)?.Message == "手机号不正确"));
            Assert.Equal("0", TransportServer.Instance.Server.Scalar("select count(*) from appuser where mobile='1380013800'"));
        }

        [Fact]
        public void MyApplication_UiThreadException_LoggedAndToasted()
        {
            var app = Host.App;
            try
            {
                System.Reflection.Assembly.Load("erp.print");
                Host.StartProcess();
                Assert.Equal("MyApplication", Host.App.GetType().Name);
                Host.Post(() => throw new InvalidOperationException("秤读数异常"));
                Assert.True(Host.WaitFor(() => { lock (Host.Toasts) return Host.Toasts.Any(t => t.StartsWith("很抱歉,程序出现异常,即将退出.秤读数异常")); }));
                Assert.DoesNotContain(Host.Errors, e => e.Message == "秤读数异常");
                Assert.Contains("秤读数异常", File.ReadAllText($"/sdcard/erp/stor/log/{DateTime.Now:yyyy-MM-dd}/global.txt"));
            }
            finally
            {
                Host.App.Dispose();
                Host.App = app;
            }
        }
    }
}
