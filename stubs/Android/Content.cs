// Stand-in for Mono.Android's Android.Content (+ .PM, .Res): contexts, intents, broadcasts, package info and resources
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method", TelephonyService = "phone", WifiService = "wifi",
            VibratorService = "vibrator", PowerService = "power", ClipboardService = "clipboard";
        public Application Application => Host.App;
        public Context ApplicationContext => Application;
        public Context BaseContext => this;
        public PackageManager PackageManager => new PackageManager();
        public string PackageName => Host.ManifestValue("package");
        public Resources Resources => new Resources();
        public ContentResolver ContentResolver => new ContentResolver();
        public ApplicationInfo ApplicationInfo => new ApplicationInfo();
        public AssetManager Assets => new AssetManager();

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            TelephonyService => new Android.Telephony.TelephonyManager(),
            WifiService => new Android.Net.Wifi.WifiManager(),
            VibratorService => new Android.OS.Vibrator(),
            PowerService => new Android.OS.PowerManager(),
            ClipboardService => Host.Clipboard,
            PrintService => new Android.Print.PrintManager(),
            _ => null
        };

        public virtual void StartActivity(Intent intent) => Host.Start(intent, null, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public void SendBroadcast(Intent intent) => Host.Broadcast(intent);
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Host.Run(() => Host.Receivers.Add((receiver, filter, this)));
            // Always returns null in this stub, whereas Android returns the current sticky
            // broadcast matching the filter, if there is one.
            return null;
        }
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (Host.Run(() => Host.Receivers.RemoveAll(x => x.r == receiver)) == 0) throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// The base context is dropped in this stub, whereas Android's ContextWrapper forwards its
        /// calls to it.
        /// </summary>
        public ContextWrapper(Context @base) { }
    }

    public class AssetManager : Java.Lang.Object
    {
        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, GrantReadUriPermission = 1, GrantWriteUriPermission = 2 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionGetContent = "android.intent.action.GET_CONTENT";
        public Type Component { get; private set; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public readonly List<string> Categories = new();
        public Android.OS.Bundle Extras { get; } = new();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public Intent SetClass(Context context, Type type) { Component = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent PutExtras(Android.OS.Bundle extras) { foreach (var k in extras.KeySet()) Extras.Put(k, extras.Get(k)); return this; }
        public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { Extras.Put(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new(), categories = new();
        public IntentFilter() { }
        public IntentFilter(string action) { actions.Add(action); }
        public void AddAction(string action) => actions.Add(action);
        public void AddCategory(string category) => categories.Add(category);
        internal bool Matches(Intent i) => actions.Contains(i.Action) && i.Categories.All(categories.Contains);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Always returns null in this stub, whatever the arguments, whereas Android queries the
        /// provider for the URI.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri + "/" + id);
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, KeyboardHidden = 0x20, ScreenSize = 0x400 }
    [Flags]
    public enum PackageInfoFlags { }
    public enum Permission { Granted = 0, Denied = -1 }
    [Flags]
    public enum ApplicationInfoFlags { Debuggable = 2 }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // A wrong package name throws a plain Java.Lang.Exception in this stub, whereas
            // Android throws PackageManager.NameNotFoundException, so catch clauses for that type
            // do not match it.
            if (packageName != Host.ManifestValue("package")) throw new Java.Lang.Exception("NameNotFoundException: " + packageName);
            return new PackageInfo { VersionName = Host.ManifestValue("versionName"), VersionCode = int.TryParse(Host.ManifestValue("versionCode"), out var c) ? c : 0 };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public ApplicationInfoFlags Flags
        {
            get
            {
                XNamespace a = "http://schemas.android.com/apk/res/android";
                return (string)Host.Manifest.Element("application")?.Attribute(a + "debuggable") == "true" ? ApplicationInfoFlags.Debuggable : 0;
            }
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public string GetText(int id) => Host.GetString(id);
        public string GetString(int id) => Host.GetString(id);
        public int GetIdentifier(string name, string defType, string defPackage) => Host.ResId(defType, name);
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();

        public class NotFoundException : Java.Lang.Exception { public NotFoundException(string m) : base(m) { } }
    }
}
