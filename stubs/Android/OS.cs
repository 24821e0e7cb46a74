// Stand-in for Mono.Android's Android.OS: bundles, storage paths, build version, process, vibrator, power and strict mode
using System.Collections.Generic;
using Android.App;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new();
        public static Bundle Empty => new Bundle();
        internal void Put(string key, object value) => map[key] = value;
        public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
        public ICollection<string> KeySet() => map.Keys;
        public void PutString(string key, string value) => map[key] = value;
        public void PutByteArray(string key, byte[] value) => map[key] = value;
        public string GetString(string key) => Get(key) as string;
    }

    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File("/sdcard");
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    public enum BuildVersionCodes { Kitkat = 19, N = 24, O = 26 }

    public static class Build
    {
        /// <summary>
        /// Always reports API level 26, whatever the host.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => (BuildVersionCodes)26; }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        public static void KillProcess(int pid) { if (pid == MyPid()) Host.Kill(); }
    }

    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub, unlike Android, which runs the vibration motor for the given
        /// time.
        /// </summary>
        public void Vibrate(long milliseconds) { }
        public void Cancel() { }
    }

    public enum WakeLockFlags { ScreenDim = 6 }

    public class PowerManager : Java.Lang.Object
    {
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();
        public class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }
            public void Acquire() => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }

    public static class StrictMode
    {
        public static void SetVmPolicy(VmPolicy policy) { }
        public class VmPolicy : Java.Lang.Object
        {
            public class Builder : Java.Lang.Object
            {
                public VmPolicy Build() => new VmPolicy();
                public Builder DetectFileUriExposure() => this;
            }
        }
    }
}
