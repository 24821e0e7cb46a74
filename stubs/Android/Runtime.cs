// Stand-in for Mono.Android's Android.Runtime (GeneratedEnum), Android.Util, Android.Resource, Android.Manifest, Android.Support.V4 (permissions from the manifest, FileProvider) and ZXing.Mobile's camera scanner (answers the code the console gives)
using System;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android
{
    public static class Resource
    {
        public static class Layout { public const int SimpleSpinnerItem = 0x01090008, SimpleSpinnerDropDownItem = 0x01090009; }
        public static class Id { public const int Text1 = 0x01020014; }
        public static class Drawable { public const int IcDialogAlert = 0x01080027; }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE", ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE",
                ReadPhoneState = "android.permission.READ_PHONE_STATE", Camera = "android.permission.CAMERA",
                AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION", AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
    public enum DisplayMetricsDensity { Default = 160 }
    [Flags]
    public enum Base64Flags { Default = 0 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; } = 720;
        public int HeightPixels { get; } = 1280;
        public float Density { get; } = 2;
        public DisplayMetricsDensity DensityDpi { get; } = (DisplayMetricsDensity)320;
    }

    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            var s = Convert.ToBase64String(input);
            // The flags argument is ignored, so output is always wrapped at 76 characters with a
            // trailing newline, unlike Android, where flags such as NO_WRAP change it.
            return string.Concat(Enumerable.Range(0, (s.Length + 75) / 76).Select(i => s.Substring(i * 76, Math.Min(76, s.Length - i * 76)) + "\n"));
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
        {
            XNamespace a = "http://schemas.android.com/apk/res/android";
            // Granted whenever the manifest declares the permission, unlike Android 6 and later,
            // where dangerous permissions also need a runtime grant from the user.
            return Host.Manifest.Elements("uses-permission").Any(e => (string)e.Attribute(a + "name") == permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Builds the URI from the absolute path with no check against configured paths, unlike
        /// FileProvider, which throws IllegalArgumentException for files outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.Parse($"content://{authority}/root{file.Path}");
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
        /// <summary>
        /// Does nothing and never calls back with results, unlike Android, which asks the user and
        /// then calls OnRequestPermissionsResult.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public static void Initialize(Application app) { }
        public System.Threading.Tasks.Task<ZXing.Result> Scan()
        {
            Host.PendingScan = new System.Threading.Tasks.TaskCompletionSource<ZXing.Result>();
            return Host.PendingScan.Task;
        }
    }
}
