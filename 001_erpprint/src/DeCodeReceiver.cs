/*
 * Listens for barcode-scanner broadcast intents and passes the decoded text to the handler
 * assigned to QrCodeResult. It recognises two intent actions, and each one carries the barcode in
 * a different string extra. Intents with any other action are ignored.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace erp.print
{
    [BroadcastReceiver(Enabled = true)]
    public class DeCodeReceiver : BroadcastReceiver
    {
        public delegate void QrCodeDelegate(string result);
        public QrCodeDelegate QrCodeResult;

        public override void OnReceive(Context context, Intent intent)
        {
            string _ActionName = intent.Action;
            // 在这里处理扫描海量返回的广播消息
            if ("android.intent.ACTION_DECODE_DATA".Equals(_ActionName))
            {
                string result_string = intent.GetStringExtra("barcode_string");
                // If no handler is attached, the scan is dropped. If the extra is absent,
                // GetStringExtra yields null, and that null is passed to the handler.
                if (!(QrCodeResult is null)) QrCodeResult(result_string);
            }

            // 在这里处理扫描触摸点扫描返回的广播消息
            if ("com.android.decodewedge.decode_action".Equals(_ActionName))
            {
                // 条码内容
                String result_string = intent.GetStringExtra("com.android.decode.intentwedge.barcode_string");

                // 条码格式
                String barcodeType = intent.GetStringExtra("com.android.decode.intentwedge.barcode_type");
                if (!(QrCodeResult is null)) QrCodeResult(result_string);
            }

        }

    }
}
