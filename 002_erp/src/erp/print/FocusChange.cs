/*
 * Gives views a visible focus cue. Focused buttons get red text with an offset shadow, and other
 * views get a blue rounded outline. Losing focus switches buttons to translucent grey text with a
 * white shadow, and other views to a white outline. One instance is attached as a view's focus
 * listener.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using static Android.Views.View;

using Android.Widget;
using Java.Lang;

namespace erp.print
{
    class FocusChange : Java.Lang.Object, IOnFocusChangeListener
    {
        private Activity activity;

        public FocusChange(Activity activity)
        {
            this.activity = activity;
        }
        public void OnFocusChange(View v, bool hasFocus)
        {
            if (hasFocus)
            {
                // CheckBox is a Button subclass in Android, so it is excluded explicitly and gets
                // the outline treatment instead.
                if (v is Button && !(v is CheckBox))
                {
                    ((Button)v).SetTextColor(Color.Argb(255, 255, 0, 0));
                    ((Button)v).SetShadowLayer(10, 2, 2, Color.Red);
                }
                else
                {
                    // A new drawable replaces the view's whole background on each change, so any
                    // earlier background is lost after the first focus change.
                    GradientDrawable drawable = new GradientDrawable();
                    drawable.SetCornerRadius(10);
                    drawable.SetStroke(2, Color.Blue);
                    v.Background = drawable;
                }
            }
            else
            {
                if (v is Button && !(v is CheckBox))
                {
                    ((Button)v).SetTextColor(Color.Argb(200, 200, 200, 200));
                    ((Button)v).SetShadowLayer(10, 0, 0, Color.White);
                }
                else
                {
                    GradientDrawable drawable = new GradientDrawable();
                    drawable.SetCornerRadius(10);
                    drawable.SetStroke(2, Color.White);
                    v.Background = drawable;
                }

            }
        }
    }
}
