/*
 * Signature pad view. Touch events collect finger positions into strokes, and OnDraw joins
 * consecutive points with lines on a white background, optionally printing one line of text over
 * them. SaveBitmap renders the same drawing into a bitmap and writes it as a PNG file.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace erp.print
{
    public class DrawView : View
    {
        /// <summary>
        /// Each inner list is one stroke, and each point is an {x, y} pair.
        /// </summary>
        private readonly List<List<float[]>> strokes = new List<List<float[]>>();
        private string text = "";
        private Hashtable hashtable = new Hashtable();

        public DrawView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // A touch-down starts a new stroke. The empty check also covers a move that arrives
            // with no stroke open yet.
            if (e.Action == MotionEventActions.Down || strokes.Count == 0)
            {
                strokes.Add(new List<float[]>());
            }
            strokes[strokes.Count - 1].Add(new[] { e.GetX(), e.GetY() });
            Invalidate();
            return true;
        }

        public void Clear()
        {
            strokes.Clear();
            text = "";
            Invalidate();
        }

        public void DrawText(string text, Hashtable hashtable)
        {
            this.text = text ?? "";
            this.hashtable = hashtable;
            Invalidate();
        }

        public Bitmap SaveBitmap()
        {
            // Size comes from the layout parameters, clamped to at least 1 pixel. Match and wrap
            // values are negative, and CreateBitmap rejects sizes below 1.
            Bitmap bitmap = Bitmap.CreateBitmap(System.Math.Max(1, LayoutParameters.Width), System.Math.Max(1, LayoutParameters.Height), Bitmap.Config.Argb8888);
            OnDraw(new Canvas(bitmap));
            Directory.CreateDirectory(Tools.appFolder);
            // FileMode.Create overwrites any previous sign.png.
            using (FileStream fs = new FileStream(Tools.appFolder + "sign.png", FileMode.Create))
            {
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
            }
            return bitmap;
        }

        protected override void OnDraw(Canvas canvas)
        {
            canvas.DrawColor(Color.White);
            Paint paint = new Paint { Color = Color.Black, StrokeWidth = 5 };
            foreach (var stroke in strokes)
            {
                // Starting at 1 draws the segment from point i-1 to point i, so a stroke with a
                // single point draws nothing.
                for (int i = 1; i < stroke.Count; i++)
                {
                    canvas.DrawLine(stroke[i - 1][0], stroke[i - 1][1], stroke[i][0], stroke[i][1], paint);
                }
            }
            if (text == "") return;
            // A missing or non-numeric zoom parses to 0 and is clamped to 1. A zoom of 2 gives a
            // text size of 100.
            int.TryParse(hashtable["zoom"]?.ToString(), out int zoom);
            paint.TextSize = 50 * System.Math.Max(1, zoom);
            float width = paint.MeasureText(text);
            string align = hashtable["align"]?.ToString();
            // Example: view width 400 and text 100 wide put the text at x 150 when centered, 290
            // when right-aligned, and 10 otherwise.
            float x = align == "center" ? (LayoutParameters.Width - width) / 2 : align == "right" ? LayoutParameters.Width - width - 10 : 10;
            // The baseline sits at half of height plus text size, e.g. height 200 and size 50 give
            // 125, which roughly centers the text vertically.
            canvas.DrawText(text, x, (LayoutParameters.Height + paint.TextSize) / 2, paint);
        }
    }
}
