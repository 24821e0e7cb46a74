// Stand-in for the Android system side: the UI thread, the activity stack, resources, broadcasts and what the screen shows
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class OutsideRequest
    {
        public Intent Intent; public Activity Caller; public int RequestCode;
    }

    public static partial class Host
    {
        static readonly BlockingCollection<Action> queue = new();
        public static readonly Thread UiThread;
        public static readonly List<Activity> Activities = new();
        public static readonly List<Dialog> Dialogs = new();
        public static readonly List<string> Toasts = new();
        public static readonly List<OutsideRequest> Outside = new();
        public static readonly List<Exception> Errors = new();
        internal static readonly List<(BroadcastReceiver r, IntentFilter f, Context c)> Receivers = new();
        public static Application App = new Application();
        public static bool Killed;
        public static readonly Android.Text.ClipboardManager Clipboard = new();
        public static TaskCompletionSource<ZXing.Result> PendingScan;
        public static string ResDir = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string ManifestPath = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
        public static List<string> PairedDevices = Setting("ANDROID_BT_PAIRED", "").Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
        public static List<string> NearbyDevices = Setting("ANDROID_BT_NEARBY", "").Split(';', StringSplitOptions.RemoveEmptyEntries).ToList();
        public static string PrinterDir = Setting("ANDROID_BT_OUT", Path.Combine(Path.GetTempPath(), "android-bluetooth"));
        public static string AndroidId = Setting("ANDROID_ID", Environment.MachineName);
        public static string Imei = Setting("ANDROID_IMEI", "");

        static Host()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            UiThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                // An exception that AndroidEnvironment.Raise does not handle is stored in Errors
                // and the loop goes on, where Android would end the app.
                foreach (var a in queue.GetConsumingEnumerable())
                    try { a(); } catch (Exception e) { if (!Android.Runtime.AndroidEnvironment.Raise(e)) { lock (Errors) Errors.Add(e); Console.Error.WriteLine(e); } }
            }) { IsBackground = true, Name = "main" };
            UiThread.Start();
        }

        static string Setting(string name, string def) => Environment.GetEnvironmentVariable(name) ?? def;

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
        }

        public static bool OnUiThread => Thread.CurrentThread == UiThread;
        public static void Post(Action a) => queue.Add(a);
        public static void PostDelayed(Action a, long ms) => Task.Delay((int)ms).ContinueWith(_ => Post(a));

        public static T Run<T>(Func<T> f)
        {
            if (OnUiThread) return f();
            T r = default; Exception err = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { r = f(); } catch (Exception e) { err = e; } finally { done.Set(); } });
            done.Wait();
            if (err != null) ExceptionDispatchInfo.Throw(err);
            return r;
        }
        public static void Run(Action a) => Run(() => { a(); return 0; });

        public static bool WaitFor(Func<bool> cond, int timeoutMs = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!Run(cond)) { if (DateTime.Now > end) return false; Thread.Sleep(50); }
            return true;
        }

        public static Activity Current => Run(() => Activities.LastOrDefault(a => !a.IsFinishing) ?? Activities.LastOrDefault());
        public static Dialog Dialog => Run(() => Dialogs.LastOrDefault());

        public static void Start(Type activity) => Start(new Intent(App, activity), null, -1);

        internal static void Start(Intent intent, Activity caller, int requestCode) => Post(() =>
        {
            var prev = Activities.LastOrDefault();
            // An implicit intent is never resolved to an activity. It is only recorded in Outside
            // while the caller pauses and stops.
            if (intent.Component == null)
            {
                Outside.Add(new OutsideRequest { Intent = intent, Caller = caller, RequestCode = requestCode });
                prev?.Pause(); prev?.Stop();
                return;
            }
            var a = (Activity)Activator.CreateInstance(intent.Component);
            a.Intent = intent; a.caller = caller; a.requestCode = requestCode;
            prev?.Pause();
            Activities.Add(a);
            // OnCreate never gets a saved state, and the Bundle passed to OnSaveInstanceState
            // below is not kept.
            a.OnCreate(null);
            if (a.IsFinishing) { Activities.Remove(a); a.Destroy(); prev?.Resume(); return; }
            a.OnStart(); a.Resume();
            a.FocusFirst();
            if (prev == null) return;
            if (!prev.IsFinishing && prev.NoHistory) prev.IsFinishing = true;
            if (!prev.IsFinishing) prev.OnSaveInstanceState(new Android.OS.Bundle());
            prev.Stop();
            if (prev.IsFinishing) { Activities.Remove(prev); prev.Destroy(); }
        });

        internal static void Finish(Activity a) => Post(() =>
        {
            if (!Activities.Contains(a)) return;
            bool top = Activities.Last() == a;
            Activities.Remove(a);
            a.Pause();
            if (top)
            {
                // The caller is always given Canceled with no data.
                if (a.caller != null && a.requestCode >= 0 && Activities.Contains(a.caller)) a.caller.OnActivityResult(a.requestCode, Result.Canceled, null);
                var below = Activities.LastOrDefault();
                // OnStart runs without OnRestart, which Android calls first for a restarted
                // activity.
                if (below != null) { below.OnStart(); below.Resume(); }
            }
            a.Stop(); a.Destroy();
        });

        public static void Answer(OutsideRequest req, Result result, Intent data) => Post(() =>
        {
            Outside.Remove(req);
            var c = req.Caller;
            if (c == null || !Activities.Contains(c)) return;
            if (req.RequestCode >= 0) c.OnActivityResult(req.RequestCode, result, data);
            if (Activities.Last() == c) { c.OnStart(); c.Resume(); }
        });

        public static void Kill() { Killed = true; Post(() => { Activities.Clear(); Dialogs.Clear(); }); }

        public static void Broadcast(Intent intent) => Post(() =>
        {
            foreach (var (r, f, c) in Receivers.ToList())
                if (f.Matches(intent)) r.OnReceive(c, intent);
        });

        public static void AnswerScan(string code) => PendingScan?.TrySetResult(code == null ? null : new ZXing.Result(code, null, null, ZXing.BarcodeFormat.QR_CODE));

        public static View Find(string idName) => Run(() =>
        {
            var id = ResId("id", idName);
            var d = Dialogs.LastOrDefault();
            return d?.view?.FindViewById(id) ?? Current?.FindViewById(id);
        });

        public static void Toast(string text) { lock (Toasts) Toasts.Add(text); }

        static bool Usable(View v) => v.Enabled && v.IsShown;
        public static bool Click(View v) => Run(() => Usable(v) && v.PerformClick());
        public static bool LongClick(View v) => Run(() => Usable(v) && v.PerformLongClick());
        public static bool Type(View v, string text) => Run(() =>
        {
            if (!Usable(v)) return false;
            v.RequestFocus();
            ((TextView)v).Text = text;
            return true;
        });
        public static bool Pick(AdapterView v, int position) => Run(() =>
        {
            if (!Usable(v) || position < 0 || position >= v.Count) return false;
            if (v is Spinner) v.SetSelection(position);
            else v.PerformItemClick(v.GetChildAt(position), position, v.Adapter.GetItemId(position));
            return true;
        });
        public static bool LongPick(AdapterView v, int position) => Run(() => Usable(v) && position >= 0 && position < v.Count && v.PerformItemLongClick(position));
        public static bool Touch(View v, params float[] xy)
        {
            if (!Run(() => Usable(v))) return false;
            if (xy.Length < 2) xy = new float[] { 0, 0 };
            for (int i = 0; i < xy.Length / 2; i++)
            {
                var action = i == 0 ? MotionEventActions.Down : MotionEventActions.Move;
                Run(() => v.DispatchTouchEvent(new MotionEvent(action, xy[2 * i], xy[2 * i + 1])));
            }
            return Run(() => v.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, xy[^2], xy[^1])));
        }
        public static void Key(Keycode k)
        {
            foreach (var action in new[] { KeyEventActions.Down, KeyEventActions.Up })
                Run(() =>
                {
                    // While a dialog is shown, only a Back key-up reaches it, and it dismisses the
                    // dialog through Dismiss rather than Cancel. Android passes every key to the
                    // dialog.
                    var d = Dialogs.LastOrDefault();
                    if (d == null) Current?.DispatchKeyEvent(new KeyEvent(action, k));
                    else if (k == Keycode.Back && action == KeyEventActions.Up && d.Cancelable) d.Dismiss();
                });
        }
        public static void ScanPda(string code) => Broadcast(new Intent("android.intent.ACTION_DECODE_DATA").PutExtra("barcode_string", code));

        static Dictionary<(string, string), int> ids;
        static Dictionary<int, (string kind, string name)> names;
        static void LoadIds()
        {
            if (ids != null) return;
            ids = new(); names = new();
            var types = AppDomain.CurrentDomain.GetAssemblies().Where(x => x == typeof(Host).Assembly || x.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")).SelectMany(x => x.GetTypes()).Where(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var t in types)
                foreach (var nested in t.GetNestedTypes())
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        string kind = nested.Name.ToLowerInvariant(), name = t == typeof(Android.Resource) ? "android:" + f.Name.ToLowerInvariant() : f.Name;
                        int v = (int)f.GetValue(null);
                        ids[(kind, name)] = v;
                        names.TryAdd(v, (kind, name));
                    }
        }
        public static int ResId(string kind, string name) { LoadIds(); return ids.TryGetValue((kind, name), out var v) ? v : 0; }
        public static string ResName(int id) { LoadIds(); return names.TryGetValue(id, out var n) ? n.name : null; }

        static XElement ResFile(string folder, string name)
        {
            var dir = Path.Combine(ResDir, folder);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            if (file == null) throw new Android.Content.Res.Resources.NotFoundException($"{folder}/{name}");
            return XElement.Load(file);
        }

        /// <summary>
        /// Only the plain values folder is searched; qualified folders, such as one for a locale,
        /// are not.
        /// </summary>
        public static string GetString(int id)
        {
            var name = ResName(id);
            foreach (var f in Directory.GetFiles(Path.Combine(ResDir, "values"), "*.xml"))
            {
                var s = XElement.Load(f).Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (s != null) return s.Value;
            }
            throw new Android.Content.Res.Resources.NotFoundException("string/" + name);
        }

        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        public static XElement Manifest => File.Exists(ManifestPath) ? XElement.Load(ManifestPath) : new XElement("manifest");
        public static string ManifestValue(string attr) => (string)Manifest.Attribute(A + attr) ?? (string)Manifest.Attribute(attr);

        internal static View Inflate(Context context, int layout, ViewGroup root)
        {
            var name = ResName(layout) ?? throw new Android.Content.Res.Resources.NotFoundException("layout " + layout);
            // Every built-in android layout becomes a single TextView with the Text1 id.
            if (name.StartsWith("android:")) { var tv = new TextView(context) { Id = Android.Resource.Id.Text1 }; root?.AddView(tv); return (View)root ?? tv; }
            var x = ResFile("layout", name);
            // A merge layout with no root returns null, where Android's inflater throws.
            if (x.Name.LocalName == "merge") { foreach (var c in x.Elements()) Build(context, c, root); return root; }
            return Build(context, x, root);
        }

        static View Build(Context context, XElement x, ViewGroup parent)
        {
            if (x.Name.LocalName == "include")
            {
                var inc = Inflate(context, ResId("layout", Ref(x.Attribute("layout")?.Value)), null);
                // Of the include's own attributes only the id is applied, unlike Android, which
                // also applies its layout_ attributes.
                if (x.Attribute(A + "id") != null) inc.Id = ResId("id", Ref(x.Attribute(A + "id").Value));
                parent?.AddView(inc);
                return inc;
            }
            var tag = x.Name.LocalName;
            var type = tag.Contains('.') ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag)).FirstOrDefault(t => t != null)
                : typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == tag && t.IsSubclassOf(typeof(View)) || t == typeof(View) && tag == "View");
            // An unknown tag falls back to LinearLayout or View instead of failing as it would on
            // Android.
            type ??= x.HasElements ? typeof(LinearLayout) : typeof(View);
            var v = (View)(type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }) != null
                ? Activator.CreateInstance(type, context, new AttributeSet()) : Activator.CreateInstance(type, context));
            v.Apply(x);
            parent?.AddView(v);
            if (v is ViewGroup g) foreach (var c in x.Elements()) Build(context, c, g);
            return v;
        }

        internal static string Ref(string value) => value?.Substring(value.IndexOf('/') + 1);

        internal static string Attr(XElement x, string name) => Value((string)x.Attribute(A + name));
        internal static string Value(string v) => v != null && v.StartsWith("@string/") ? GetString(ResId("string", Ref(v))) : v;

        class AttributeSet : Android.Util.IAttributeSet { }
    }
}
