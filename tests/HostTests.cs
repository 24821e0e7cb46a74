/*
 * Launches the start page activity under the test host, checks its title, texts, hidden countdown
 * and background image, then waits up to a minute for the startup check to reach an end message.
 * Storage folders missing beforehand, the driver number and the database connection are captured
 * first and restored or removed in the finally block.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using erp.print;
using Xunit;

namespace tests
{
    public class HostTests
    {
        [Fact]
        public void StartPage_AsLaunched_ShowsSplashLayout()
        {
            // Only folders absent right now are listed, so cleanup deletes just what the start
            // page creates and never folders that already existed.
            var ls_made = new[] { "/sdcard", "/sdcard/erp", "/sdcard/erp/stor", "/sdcard/erp/stor/db", "/sdcard/erp/stor/splashscreen" }.Where(d => !Directory.Exists(d)).ToList();
            var ls_driverno = baseclass.IM.Im2018.DriverNO;
            var ls_conn = baseclass.MysysSet.dbConn;
            Process.Start("ip", "addr replace 8.8.8.8/32 dev lo").WaitForExit();
            try
            {
                Host.Start(typeof(StartPageActivity));
                Host.Run(() =>
                {
                    var a = Host.Current;
                    Assert.IsType<StartPageActivity>(a);
                    Assert.Equal("条码仓储系统", a.Title);
                    Assert.Equal("欢迎使用 条码仓储系统", a.FindViewById<TextView>(Resource.Id.txt_welcome).Text);
                    Assert.Equal($"国宇软件\napp1.example\nVersion: 1.0 设备ID:{baseclass.MysysSet.of_GetMySysSet("app", "id")}", a.FindViewById<TextView>(Resource.Id.txt_version).Text);
                    Assert.Equal(ViewStates.Gone, a.FindViewById(Resource.Id.txt_countdown).Visibility);
                    Assert.IsType<ImageView>(a.FindViewById(Resource.Id.img_background));
                });
                // Succeeds once the start page is no longer current, or once its welcome text
                // contains any of the three end messages.
                Assert.True(Host.WaitFor(() => Host.Current is not StartPageActivity s || new[] { "设备无法连接互联网", "检查完毕", "失败" }
                    .Any(s.FindViewById<TextView>(Resource.Id.txt_welcome).Text.Contains), 60000));
            }
            finally
            {
                Host.Run(() => Host.Activities.ToList().ForEach(a => a.Finish()));
                baseclass.GyERP.DriverNo = ls_driverno;
                baseclass.MysysSet.dbConn = ls_conn;
                // Pooled SQLite connections are cleared before the folders are deleted, so no
                // pooled handle still refers to a file inside them.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                foreach (var ls_dir in ls_made.Where(Directory.Exists)) Directory.Delete(ls_dir, true);
            }
        }
    }
}
