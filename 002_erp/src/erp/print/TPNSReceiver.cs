using Android.App;
using Android.Content;
using Android.Runtime;
using Com.Tencent.Android.Tpush;
namespace erp.print
{
    //推送消息接收
    [BroadcastReceiver(Enabled = true, Exported = false)]
	[IntentFilter(new[] { "com.tencent.android.xg.vip.action.PUSH_MESSAGE", "com.tencent.android.xg.vip.action.FEEDBACK", "android.intent.action.ACTION_BOOT_COMPLETED", "android.intent.category.LAUNCHER" }, Categories = new[] { "com.erp.webapp.TPNSReceiver" })]
	class TPNSReceiver : XGPushBaseReceiver
	{
        public override void OnDeleteAccountResult(Context p0, int p1, string p2)
        {
        }

        public override void OnDeleteAttributeResult(Context p0, int p1, string p2)
        {
        }

        public override void OnDeleteTagResult(Context p0, int p1, string p2)
        {
        }

        public override void OnNotificationClickedResult(Context p0, XGPushClickedResult p1)
        {
            //获取Xg传入本地的数据
            var activityName = p1.ActivityName;
            var title = p1.Title;
            var content = p1.Content;
            var msgId = p1.MsgId;
            var customContent = p1.CustomContent;
        }

        public override void OnNotificationShowedResult(Context p0, XGPushShowedResult p1)
        {
            var activity = p1.Activity;
            var title = p1.Title;
            var content = p1.Content;
            var msgId = p1.MsgId;
            var customContent = p1.CustomContent;
        }

        public override void OnRegisterResult(Context p0, int p1, XGPushRegisterResult p2)
        {
            var accessId = p2.AccessId;
            var facilityIdentity = p2.FacilityIdentity;
            var token = p2.Token;
        }

        public override void OnSetAccountResult(Context p0, int p1, string p2)
        {
        }

        public override void OnSetAttributeResult(Context p0, int p1, string p2)
        {
            
        }

        public override void OnSetTagResult(Context p0, int p1, string p2)
        {
        }

        public override void OnTextMessage(Context p0, XGPushTextMessage p1)
        {
        }

        public override void OnUnregisterResult(Context p0, int p1)
        {
        }
    }
}
