// Stands in for Android's launcher: starts the app's process (application class, providers), its MAIN activity, and hands the screen to the device console
using System.Reflection;
using System.Xml.Linq;
using Android.App;

public static class Launcher
{
    static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

    public static void Main()
    {
        Start();
        DeviceConsole.Run(Console.In, Console.Out);
        Environment.Exit(0);
    }

    public static void Start()
    {
        Assembly.Load("erp.print");
        Host.StartProcess();
        var app = Host.Manifest.Element("application");
        var main = app.Elements("activity").First(x => x.Descendants("action").Any(y => (string)y.Attribute(A + "name") == "android.intent.action.MAIN"));
        Host.Start(Find((string)main.Attribute(A + "name")));
    }

    static Type Find(string name) => name == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
}
