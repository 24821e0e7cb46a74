// Stand-in for Mono.Android's device APIs: Bluetooth (paired devices from ANDROID_BT_PAIRED, unpaired ones in reach from ANDROID_BT_NEARBY, printers' GB18030 text written to files as UTF-8), sound, speech, phone, wifi, providers, webkit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;

namespace Android.Bluetooth
{
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        static readonly BluetoothAdapter adapter = new();
        static bool enabled = true;
        public static BluetoothAdapter DefaultAdapter => adapter;
        public bool IsEnabled => enabled;
        public bool IsDiscovering { get; private set; }
        public string Address => "02:00:00:00:00:00";
        /// <summary>
        /// Takes effect at once and returns true, where Android switches the radio on or off
        /// asynchronously.
        /// </summary>
        public bool Enable() { enabled = true; return true; }
        public bool Disable() { enabled = false; return true; }
        public ICollection<BluetoothDevice> BondedDevices => enabled ? Devices().Where(d => d.BondState == Bond.Bonded).ToList() : new List<BluetoothDevice>();
        static IEnumerable<BluetoothDevice> Devices() => Host.PairedDevices.Select(p => Device(p, Bond.Bonded)).Concat(Host.NearbyDevices.Select(p => Device(p, Bond.None))).ToList();
        static BluetoothDevice Device(string p, Bond bond) { var s = p.Split('@'); return new BluetoothDevice(s[0], s.Length > 1 ? s[1] : s[0], bond); }
        public bool StartDiscovery()
        {
            if (!enabled) return false;
            IsDiscovering = true;
            foreach (var d in Devices()) Host.Broadcast(new Intent(BluetoothDevice.ActionFound).PutExtra(BluetoothDevice.ExtraDevice, d));
            Host.Post(() => { IsDiscovering = false; Host.Broadcast(new Intent(ActionDiscoveryFinished)); });
            return true;
        }
        public bool CancelDiscovery() { IsDiscovering = false; return true; }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND", ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED", ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        internal BluetoothDevice(string name, string address, Bond bond) { Name = name; Address = address; BondState = bond; }
        public string Name { get; }
        public string Address { get; }
        public Bond BondState { get; private set; }
        /// <summary>
        /// Bonds at once, with no pairing step, no Bonding state and no ActionBondStateChanged
        /// broadcast; Android bonds asynchronously and announces each state change.
        /// </summary>
        public bool CreateBond()
        {
            if (BondState != Bond.None) return false;
            Host.NearbyDevices.Remove(Name + "@" + Address);
            Host.PairedDevices.Add(Name + "@" + Address);
            BondState = Bond.Bonded;
            return true;
        }
        /// <summary>
        /// The UUID is ignored here, while Android uses it to find the service on the remote
        /// device.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        internal BluetoothSocket(BluetoothDevice d) { device = d; }
        public bool IsConnected { get; private set; }
        public Stream OutputStream { get; private set; }
        public Stream InputStream { get; private set; }
        public void Connect()
        {
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled) throw new Java.IO.IOException("Bluetooth is off");
            Directory.CreateDirectory(Host.PrinterDir);
            // Connect reaches no device. Output goes to a file under PrinterDir named after the
            // address, and the call succeeds for any device while the adapter is on.
            OutputStream = new PrinterStream(Path.Combine(Host.PrinterDir, device.Address.Replace(':', '-') + ".prn"));
            InputStream = new SerialInput();
            IsConnected = true;
        }
        public void Close() { OutputStream?.Dispose(); InputStream?.Dispose(); IsConnected = false; }
    }

    class PrinterStream : Stream
    {
        readonly string path;
        readonly Decoder gb = Encoding.GetEncoding(54936).GetDecoder();
        public PrinterStream(string path) { this.path = path; }
        public override void Write(byte[] buffer, int offset, int count)
        {
            var chars = new char[gb.GetCharCount(buffer, offset, count)];
            gb.GetChars(buffer, offset, count, chars, 0);
            File.AppendAllText(path, new string(chars));
        }
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

namespace Android.Media
{
    public enum Stream { Music = 3 }
    public enum ThumnailExtractOptions { None = 0, RecycleInput = 2 }

    public class SoundPool : Java.Lang.Object
    {
        int loaded;
        public SoundPool(int maxStreams, Stream streamType, int srcQuality) { }
        public int Load(Context context, int resId, int priority) => ++loaded;
        /// <summary>
        /// Plays nothing. It returns the sound ID itself as the stream ID, or 0 for an unknown ID,
        /// where Android returns a separate stream ID.
        /// </summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate) => soundID > 0 && soundID <= loaded ? soundID : 0;
    }

    public static class ThumbnailUtils
    {
        public static Android.Graphics.Bitmap ExtractThumbnail(Android.Graphics.Bitmap source, int width, int height, ThumnailExtractOptions options)
        {
            if (source == null) return null;
            float scale = Math.Max((float)width / source.Width, (float)height / source.Height);
            var m = new Android.Graphics.Matrix(); m.PreScale(scale, scale);
            var scaled = Android.Graphics.Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, m, true);
            var m1 = new Android.Graphics.Matrix();
            return Android.Graphics.Bitmap.CreateBitmap(scaled, Math.Max(0, (scaled.Width - width) / 2), Math.Max(0, (scaled.Height - height) / 2), Math.Min(width, scaled.Width), Math.Min(height, scaled.Height), m1, true);
        }
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Success = 0, Error = -1 }
    public enum LanguageAvailableResult { Available = 0, CountryAvailable = 1, CountryVarAvailable = 2, MissingData = -1, NotSupported = -2 }
    public enum QueueMode { Flush = 0, Add = 1 }

    public class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener { void OnInit(OperationResult status); }
        /// <summary>
        /// Initialisation always reports Error and Speak never speaks, where Android reports
        /// Success once an engine loads.
        /// </summary>
        public TextToSpeech(Context context, IOnInitListener listener, string engine) { Host.Post(() => listener.OnInit(OperationResult.Error)); }
        public LanguageAvailableResult IsLanguageAvailable(Java.Util.Locale loc) => LanguageAvailableResult.NotSupported;
        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc) => LanguageAvailableResult.NotSupported;
        public OperationResult SetPitch(float pitch) => OperationResult.Success;
        public OperationResult SetSpeechRate(float speechRate) => OperationResult.Success;
        public OperationResult Speak(string text, QueueMode queueMode, Android.OS.Bundle @params, string utteranceId) => OperationResult.Error;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        public string Imei => Host.Imei;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly System.Uri u;
        Uri(string s) { u = new System.Uri(s, UriKind.RelativeOrAbsolute); }
        public static Uri Parse(string uriString) => new(uriString);
        public static Uri FromFile(Java.IO.File file) => new("file://" + file.Path);
        public string Scheme => u.IsAbsoluteUri ? u.Scheme : null;
        public string Authority => u.IsAbsoluteUri ? u.Authority : null;
        public string Path => u.IsAbsoluteUri ? System.Uri.UnescapeDataString(u.AbsolutePath) : u.OriginalString;
        public string LastPathSegment => Path.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        public override string ToString() => u.OriginalString;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo => new WifiInfo();
    }
    public class WifiInfo : Java.Lang.Object
    {
        public string MacAddress => "02:00:00:00:00:00";
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Only the Android ID is answered here; any other setting gives null, even one that
            /// Android defines.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Host.AndroidId : null;
        }
    }

    public static class MediaStore
    {
        public const string ExtraOutput = "output", ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public static class Images { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media"); } }
        public static class Video { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media"); } }
        public static class Audio { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media"); } }
    }

    public static class DocumentsContract
    {
        public static bool IsDocumentUri(Context context, Android.Net.Uri uri) => uri?.Scheme == "content" && uri.Path.StartsWith("/document/");
        public static string GetDocumentId(Android.Net.Uri uri) => uri.Path.Substring("/document/".Length);
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Views.View
    {
        static readonly System.Net.Http.HttpClient http = new();
        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        public string Content { get; private set; }
        public void LoadUrl(string url)
        {
            Url = url;
            // Only fetches the body as text into Content, without rendering or scripts. A failed
            // request stores the exception message, and a URL not starting with http loads
            // nothing.
            if (!url.StartsWith("http")) return;
            System.Threading.Tasks.Task.Run(async () =>
            {
                string s;
                try { s = await http.GetStringAsync(url); } catch (Exception e) { s = e.Message; }
                Host.Post(() => { if (Url == url) Content = s; });
            });
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}
