// Stand-in for Mono.Android's Android.Graphics, drawn with Skia as Android itself does: bitmaps, canvas, paint, colors
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public partial struct Color
    {
        internal SKColor c;
        Color(SKColor c) { this.c = c; }
        public static Color Black => new(SKColors.Black);
        public static Color White => new(SKColors.White);
        public static Color Gray => new(SKColors.Gray);
        public static Color Red => new(SKColors.Red);
        public static Color Rgb(int red, int green, int blue) => new(new SKColor((byte)red, (byte)green, (byte)blue));
        public static Color ParseColor(string colorString) => new(SKColor.Parse(colorString));
    }

    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap b;
        internal Bitmap(SKBitmap b) { this.b = b; }
        public int Width => b.Width;
        public int Height => b.Height;
        public bool IsRecycled { get; private set; }
        /// <summary>
        /// Only sets the flag, so the pixels stay usable; Android frees them, and drawing a
        /// recycled bitmap throws.
        /// </summary>
        public void Recycle() => IsRecycled = true;
        public enum CompressFormat { Jpeg, Png }
        public enum Config { Argb8888 }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var data = b.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            if (data == null) return false;
            data.SaveTo(stream);
            return true;
        }
        public static Bitmap CreateBitmap(int width, int height, Config config) => new(new SKBitmap(width, height));
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new(src.b.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKSamplingOptions.Default : new SKSamplingOptions(SKFilterMode.Nearest)));
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var part = new SKBitmap(width, height);
            source.b.ExtractSubset(part, SKRectI.Create(x, y, width, height));
            var r = m.m.MapRect(SKRect.Create(width, height));
            return CreateScaledBitmap(new Bitmap(part), (int)r.Width, (int)r.Height, filter);
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; } = 1;
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName)) return null;
            using var s = File.OpenRead(pathName);
            return Decode(s, opts);
        }
        public static Bitmap DecodeStream(Stream s) => Decode(s, null);
        static Bitmap Decode(Stream s, Options opts)
        {
            using var codec = SKCodec.Create(s);
            if (codec == null) return null;
            if (opts != null) { opts.OutWidth = codec.Info.Width; opts.OutHeight = codec.Info.Height; }
            if (opts?.InJustDecodeBounds == true) return null;
            var b = SKBitmap.Decode(codec);
            // Any InSampleSize divides the size exactly as given, where Android rounds it down to
            // a power of two.
            int n = System.Math.Max(1, opts?.InSampleSize ?? 1);
            return n == 1 ? new Bitmap(b) : Bitmap.CreateScaledBitmap(new Bitmap(b), b.Width / n, b.Height / n, true);
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix m = SKMatrix.Identity;
        public bool PreScale(float sx, float sy) { m = m.PreConcat(SKMatrix.CreateScale(sx, sy)); return true; }
        public bool PostScale(float sx, float sy) { m = m.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;
        public float TextSize { get; set; } = 12;
        public float StrokeWidth { get; set; }
        public void SetStyle(Style style) { }
        public class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new();
        }
        internal SKPaint Sk() => new() { Color = Color.c, StrokeWidth = StrokeWidth, IsAntialias = true };
        internal SKFont Font() => new(SKTypeface.Default, TextSize);
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            using var f = Font();
            f.MeasureText(text.Substring(start, end - start), out var r);
            bounds.Left = (int)r.Left; bounds.Top = (int)r.Top; bounds.Right = (int)System.Math.Ceiling(r.Right); bounds.Bottom = (int)System.Math.Ceiling(r.Bottom);
        }
        public float MeasureText(string text) { using var f = Font(); return f.MeasureText(text); }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas c;
        public Canvas(Bitmap bitmap) { c = new SKCanvas(bitmap.b); }
        /// <summary>
        /// Clear replaces the pixels, so a translucent colour is not blended over what is already
        /// drawn, as Android's DrawColor does.
        /// </summary>
        public void DrawColor(Color color) { c.Clear(color.c); c.Flush(); }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { using var p = paint.Sk(); c.DrawLine(startX, startY, stopX, stopY, p); c.Flush(); }
        public void DrawText(string text, float x, float y, Paint paint) { using var p = paint.Sk(); using var f = paint.Font(); c.DrawText(text, x, y, SKTextAlign.Left, f, p); c.Flush(); }
    }

    public class Typeface : Java.Lang.Object
    {
        /// <summary>
        /// Always throws, so every font asset counts as missing.
        /// </summary>
        public static Typeface CreateFromAsset(Android.Content.AssetManager mgr, string path) => throw new Java.Lang.Exception("Font asset not found: " + path);
    }
}
