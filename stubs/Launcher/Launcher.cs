// Stands in for Android's launcher: creates the manifest's application class, starts its MAIN activity and hands the screen to the device console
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
    }

    public static void Start()
    {
        Assembly.Load("erp.print");
        var app = Host.Manifest.Element("application");
        var appType = Find((string)app?.Attribute(A + "name"));
        if (appType != null) Host.Run(() =>
        {
            var ctor = appType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).First();
            Host.App = (Application)ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            appType.GetMethod("OnCreate", Type.EmptyTypes)?.Invoke(Host.App, null);
        });
        var main = app.Elements("activity").First(x => x.Descendants("action").Any(y => (string)y.Attribute(A + "name") == "android.intent.action.MAIN"));
        Host.Start(Find((string)main.Attribute(A + "name")));
    }

    static Type Find(string name) => name == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
}
