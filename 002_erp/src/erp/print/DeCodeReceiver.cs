/*
 * Receives scanner broadcasts and hands the decoded barcode text to whatever handler is set in
 * QrCodeResult. Two broadcast actions are recognised, each with its own extra key, and any other
 * action is ignored.
 */
using Android.Content;

namespace erp.print
{
    [BroadcastReceiver(Enabled = true)]
    public class DeCodeReceiver : BroadcastReceiver
    {
        public delegate void QrCodeDelegate(string result);

        /// <summary>
        /// While this is null, matching broadcasts are still received, but their barcode is
        /// dropped.
        /// </summary>
        public QrCodeDelegate QrCodeResult;
        public override void OnReceive(Context context, Intent intent)
        {
            string action = intent.Action;
            //bar码扫描，
            if ("android.intent.ACTION_DECODE_DATA".Equals(action))
            {
                // GetStringExtra gives null when the broadcast lacks this extra, and the handler
                // receives that null as is.
                string barcode_str = intent.GetStringExtra("barcode_string");
                if (QrCodeResult != null)
                {
                    QrCodeResult(barcode_str);
                }
            }
            //康帕斯广播
            if ("com.android.decodewedge.decode_action".Equals(action))
            {
                string barcode_str = intent.GetStringExtra("com.android.decode.intentwedge.barcode_string");
                string s = intent.GetStringExtra("com.android.decode.intentwedge.barcode_type");

                if (QrCodeResult != null)
                {
                    QrCodeResult(barcode_str);
                }
            }

        }
    }
}
