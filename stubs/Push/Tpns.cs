// Stand-in for the Tencent push SDK (TPNS) Com.Tencent.Android.Tpush: the base receiver that hands push broadcasts to the app's callbacks
using Android.Content;

namespace Com.Tencent.Android.Tpush
{
    public class XGPushTextMessage : Java.Lang.Object { }

    public class XGPushClickedResult : Java.Lang.Object
    {
        public string ActivityName { get; internal set; }
        public string Title { get; internal set; }
        public string Content { get; internal set; }
        public long MsgId { get; internal set; }
        public string CustomContent { get; internal set; }
    }

    public class XGPushShowedResult : Java.Lang.Object
    {
        public string Activity { get; internal set; }
        public string Title { get; internal set; }
        public string Content { get; internal set; }
        public long MsgId { get; internal set; }
        public string CustomContent { get; internal set; }
    }

    public class XGPushRegisterResult : Java.Lang.Object
    {
        public long AccessId { get; internal set; }
        public string FacilityIdentity { get; internal set; }
        public string Token { get; internal set; }
    }

    public abstract class XGPushBaseReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Only this action is handled, and it passes an empty message, so the other callbacks
            // are never called from here, unlike the SDK, which also delivers registration and
            // notification results through this receiver.
            if (intent.Action == "com.tencent.android.xg.vip.action.PUSH_MESSAGE") OnTextMessage(context, new XGPushTextMessage());
        }
        public abstract void OnDeleteAccountResult(Context p0, int p1, string p2);
        public abstract void OnDeleteAttributeResult(Context p0, int p1, string p2);
        public abstract void OnDeleteTagResult(Context p0, int p1, string p2);
        public abstract void OnNotificationClickedResult(Context p0, XGPushClickedResult p1);
        public abstract void OnNotificationShowedResult(Context p0, XGPushShowedResult p1);
        public abstract void OnRegisterResult(Context p0, int p1, XGPushRegisterResult p2);
        public abstract void OnSetAccountResult(Context p0, int p1, string p2);
        public abstract void OnSetAttributeResult(Context p0, int p1, string p2);
        public abstract void OnSetTagResult(Context p0, int p1, string p2);
        public abstract void OnTextMessage(Context p0, XGPushTextMessage p1);
        public abstract void OnUnregisterResult(Context p0, int p1);
    }
}
