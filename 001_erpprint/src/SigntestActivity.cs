/*
 * Test screen for a hand-drawing view. It enlarges the DrawView to 1500 by 1000, turns the current
 * drawing into a base64 data string on one button, and clears the drawing on another. The Back key
 * returns to MainActivity and closes this screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using ZXing.Mobile;
using static Android.Widget.TextView;
using Environment = Android.OS.Environment;
using Console = System.Console;
using baseclass;
using Android.Webkit;

namespace erp.print
{
    [Activity(Label = "测试手写板")]
    public class SigntestActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            

            base.OnCreate(savedInstanceState);
            // Has to run before SetContentView, as window features cannot be requested once
            // content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.signtest);

            LinearLayout layout = (LinearLayout)FindViewById(Resource.Id.view1);

            DrawView drawview = (DrawView)FindViewById(Resource.Id.dr);

            Button btn_read = (Button)FindViewById(Resource.Id.clear);
            Button btn_back = (Button)FindViewById(Resource.Id.back);
            Button btn_next = (Button)FindViewById(Resource.Id.btnNext);
            Button btn_html = (Button)FindViewById(Resource.Id.bthtml);

            layout.Visibility = ViewStates.Visible;
            // The new size only takes effect when the changed layout parameters are assigned back
            // to the view.
            Android.Views.ViewGroup.LayoutParams layoutParams = drawview.LayoutParameters;
            layoutParams.Width = 1500;
            layoutParams.Height = 1000;
            drawview.LayoutParameters = layoutParams;

            btn_read.Click += (o, e) =>
             {
                 Bitmap bm = drawview.SaveBitmap(); //保存绘画的图片为bitmap格式

                 System.IO.Stream strea = new MemoryStream();
                 // JPEG at quality 20 keeps the encoded string short; the MemoryStream bytes are
                 // taken as one array for Base64 encoding.
                 bm.Compress(Bitmap.CompressFormat.Jpeg, 20, strea);
                 var bytes = ((MemoryStream)strea).ToArray();
                 string v = Android.Util.Base64.EncodeToString(bytes, Base64Flags.Default);

                 v = "data:image/png;base64," + v;
                 v = v ?? "";
            };

            btn_back.Click += (o, e) =>
            {
                drawview.Clear();
            };
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Starts MainActivity on Back, then lets the base class handle the key as well.
            if (keyCode == Keycode.Back)
            {

                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
            }
            return base.OnKeyDown(keyCode, e);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Back is handled here for both its down and up events and never reaches the default
            // handling. Only the down event navigates, so one press starts MainActivity once.
            if (e.KeyCode == Keycode.Back)
            {
                if (e.Action != KeyEventActions.Down)
                    return true;
                this.StartActivity(new Intent(this, typeof(MainActivity)));
                Finish();
                return true;
            }
            return base.DispatchKeyEvent(e);
        }
    }
}
