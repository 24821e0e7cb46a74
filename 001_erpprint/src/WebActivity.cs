/*
 * Opens a web page inside the app. A background thread resolves the start URL, preferring the
 * server setting for the current user's gid, then the server-wide url setting, then the locally
 * stored value. It saves the result locally and loads it into the WebView on the UI thread.
 */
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
            new System.Threading.Thread(() =>
            {
                string gid = baseclass.BaseSql.ExecuteScalar("select gid from myuser where comname=@comname and username=@username",
                    new string[] { "@comname=" + ErpEntity.ComName, "@username=" + ErpEntity.UserName });
                // Quotes in gid are doubled because the value is spliced into SQL text. A null gid
                // leaves the item name as "gid." with nothing after it.
                string gs_weburl = Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='app.url' and itemname='gid." + gid?.Replace("'", "''") + "'");
                string gs_website = string.IsNullOrEmpty(gs_weburl) ? Tools.ExecServerSqlStr("select itemvalue from mysysset where itemtype='app.url' and itemname='url'") : gs_weburl;
                if (string.IsNullOrEmpty(gs_website))
                {
                    gs_website = baseclass.MysysSet.of_GetMySysSet("app", "app.url", "");
                }
                baseclass.MysysSet.of_SetMySysSet("app", "app.url", gs_website, "");
                RunOnUiThread(() => webView.LoadUrl(gs_website));
            }).Start();
        }
    }
}
