using Android.App;
using Android.OS;
using Android.Webkit;

namespace erp.print
{
    [Activity(Label = "ERP")]
    public class WebActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.web);
            WebView webView = FindViewById<WebView>(Resource.Id.webView);
            webView.LoadUrl(baseclass.MysysSet.of_GetMySysSet("app", "app.url", ""));
        }
    }
}
