// Stand-in for Mono.Android's process start: the manifest's [Application] and [ContentProvider] classes created as Android creates them, AndroidEnvironment's unhandled-exception raiser, Looper
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public partial class Application
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(null) { }
        public virtual void OnCreate() { }
    }

    public static partial class Host
    {
        static Type AppType(string name) => name == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

        public static void StartProcess() => Run(() =>
        {
            var app = Manifest.Element("application");
            var type = AppType((string)app?.Attribute(A + "name"));
            App.Dispose();
            if (type != null) App = (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
            foreach (var p in app?.Elements("provider").OrderByDescending(p => (int?)p.Attribute(A + "initOrder") ?? 0) ?? Enumerable.Empty<System.Xml.Linq.XElement>())
                if (AppType((string)p.Attribute(A + "name")) is Type t && t.IsSubclassOf(typeof(ContentProvider)))
                {
                    var provider = (ContentProvider)Activator.CreateInstance(t, true);
                    provider.Context = App;
                    provider.OnCreate();
                }
            App.OnCreate();
        });
    }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
        public string[] Authorities { get; }
        public int InitOrder { get; set; }
    }

    /// <summary>
    /// Stores nothing in this stub, whereas Android's ContentValues holds key-value pairs.
    /// </summary>
    public class ContentValues : Java.Lang.Object { }

    public abstract class ContentProvider : Java.Lang.Object
    {
        public Context Context { get; internal set; }
        public abstract bool OnCreate();
        public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);
        public abstract string GetType(Android.Net.Uri uri);
        public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);
        public abstract Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
        public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }
}

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic] static bool prepared;
        public static void Prepare()
        {
            if (prepared) throw new Java.Lang.Exception("Only one Looper may be created per thread");
            prepared = true;
        }
        public static void Loop()
        {
            if (!prepared) throw new Java.Lang.Exception("No Looper; Looper.prepare() wasn't called on this thread.");
            // Blocks the thread forever and dispatches nothing in this stub, whereas Android's
            // Looper.loop runs the thread's message queue until it quits.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
