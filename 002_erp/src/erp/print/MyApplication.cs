/*
 * Sets up process-wide startup work: it hooks a handler for unhandled managed exceptions raised on
 * the Android side and loads the AGConnect services configuration, overlaid with data from
 * HmsLazyInputStream. The handler logs each exception, shows it in a toast and marks it handled.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Huawei.Agconnect.Config;
using System;
using System.Threading.Tasks;
namespace erp.print
{
	[Application(Label = "国宇ERP")]
	class MyApplication : Application
	{
		public MyApplication(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{

		}
		public override void OnCreate()
		{
			base.OnCreate();
			// Subscribed once on each process start; Dispose removes the same handler.
			AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
			Huawei.Agconnect.Config.AGConnectServicesConfig xx = AGConnectServicesConfig.FromContext(this);
			xx.OverlayWith(new HmsLazyInputStream(this));
		}
		protected override void Dispose(bool disposing)
		{
			AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironment_UnhandledExceptionRaiser;
			base.Dispose(disposing);
		}
		private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
		{
			UnhandledExceptionHandler(e.Exception, e);
		}
		private void UnhandledExceptionHandler(Exception ex, RaiseThrowableEventArgs e)
		{
			Log.Write("全局异常:", $"{ex.Message}\r\n{ex.Source}\r\n{ex.TargetSite?.ToString()}\r\n{ex.StackTrace}", "global");
			// The toast is shown from a pool thread that prepares its own Looper. The two-second
			// sleep below gives it time to appear before the handler returns and the throwable is
			// marked handled.
			Task.Run(() =>
			{
				Android.OS.Looper.Prepare(); // 调用Looper.prepare()方法
				Toast.MakeText(this, $"很抱歉,程序出现异常,即将退出.{ex.Message}\r\n{ex.Source}\r\n{ex.TargetSite?.ToString()}\r\n{ex.StackTrace}", ToastLength.Long).Show(); // 弹出土司
				Android.OS.Looper.Loop(); // 写上这个方法，即使土司显示完毕也不会让程序停止运行
			});
			System.Threading.Thread.Sleep(2000);
			e.Handled = true;
		}
	}
}
