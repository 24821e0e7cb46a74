// Stand-in for Huawei AGConnect's Huawei.Agconnect.Config: the app's configuration overlay, read from the LazyInputStream the app gives
using System.IO;
using System.Text.Json;
using Android.Content;

namespace Huawei.Agconnect.Config
{
    public abstract class LazyInputStream : Java.Lang.Object
    {
        internal readonly Context context;
        protected LazyInputStream(Context context) { this.context = context; }
        public abstract Stream Get(Context context);
    }

    public class AGConnectServicesConfig : Java.Lang.Object
    {
        static readonly AGConnectServicesConfig instance = new();
        JsonDocument overlay;
        public static AGConnectServicesConfig FromContext(Context context) => instance;
        public void OverlayWith(LazyInputStream input)
        {
            using var s = input.Get(input.context);
            if (s != null) overlay = JsonDocument.Parse(s);
        }
    }
}
