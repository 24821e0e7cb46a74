// Stand-in for Mono.Android's focus listeners, view backgrounds (GradientDrawable), text shadow and ARGB colours
using SkiaSharp;

namespace Android.Views
{
    public partial class View
    {
        public interface IOnFocusChangeListener { void OnFocusChange(View v, bool hasFocus); }
        IOnFocusChangeListener focusListener;
        public IOnFocusChangeListener OnFocusChangeListener
        {
            get => focusListener;
            set
            {
                if (focusListener == null) FocusChange += (s, e) => focusListener?.OnFocusChange(this, e.HasFocus);
                focusListener = value;
            }
        }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
    }
}

namespace Android.Widget
{
    public partial class TextView
    {
        /// <summary>
        /// Ignored here, while Android draws the text shadow.
        /// </summary>
        public void SetShadowLayer(float radius, float dx, float dy, Android.Graphics.Color color) { }
    }
}

namespace Android.Graphics
{
    public partial struct Color
    {
        public static Color Blue => new(SKColors.Blue);
        public static Color Argb(int alpha, int red, int green, int blue) => new(new SKColor((byte)red, (byte)green, (byte)blue, (byte)alpha));
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class GradientDrawable : Drawable
    {
        /// <summary>
        /// Both are ignored here, unlike Android's rounded corners and stroke.
        /// </summary>
        public void SetCornerRadius(float radius) { }
        public void SetStroke(int width, Color color) { }
    }
}
