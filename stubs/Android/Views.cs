// Stand-in for Mono.Android's Android.Views (+ .Animations, .InputMethods): views with state and events, inflater, keys, window
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags]
    public enum GravityFlags { Center = 17 }
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }
    public enum Keycode { Back = 4, Enter = 66 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        /// <summary>
        /// RepeatCount is always 0 in this stub, whereas Android counts the auto-repeated events of
        /// a held key.
        /// </summary>
        public int RepeatCount => 0;
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
        public MotionEventActions Action { get; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper(Context @base) : base(@base) { }
    }

    public partial class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
        public Context Context { get; }
        public int Id { get; set; }
        /// <summary>
        /// Width and Height are always 0 in this stub, whereas Android returns the view's laid-out
        /// size in pixels.
        /// </summary>
        public int Width => 0;
        public int Height => 0;
        public ViewGroup Parent { get; internal set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-1, -2);
        public Java.Lang.Object WindowToken => Owner;
        public bool IsFocused => Owner?.CurrentFocus == this;
        public bool HasFocus => IsFocused;
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        internal Activity Owner => Context as Activity;
        internal IOnTouchListener touchListener;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }
        public bool PerformLongClick()
        {
            if (LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }
        public bool DispatchTouchEvent(MotionEvent e) => Enabled && touchListener != null && touchListener.OnTouch(this, e) || OnTouchEvent(e);
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }
        /// <summary>
        /// Invalidate does nothing here, whereas Android schedules a redraw that calls OnDraw.
        /// </summary>
        public void Invalidate() { }
        internal virtual bool DispatchKey(KeyEvent e)
        {
            if (!Enabled || KeyPress == null) return false;
            var args = new KeyEventArgs(true, e.KeyCode, e);
            KeyPress(this, args);
            return args.Handled;
        }
        public bool RequestFocus()
        {
            var a = Owner;
            View root = this;
            while (root.Parent != null) root = root.Parent;
            if (a == null || root != a.Content || !(Focusable || FocusableInTouchMode) || !IsShown || !Enabled) return false;
            var old = a.CurrentFocus;
            if (old == this) return true;
            a.CurrentFocus = this;
            old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
            FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            return true;
        }
        public bool PostDelayed(Action action, long delayMillis) { Host.PostDelayed(action, delayMillis); return true; }
        public void BringToFront() { }
        /// <summary>
        /// StartAnimation ignores the animation in this stub, whereas Android runs it on the view.
        /// </summary>
        public void StartAnimation(Animations.Animation animation) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetBackgroundResource(int resid) { }
        public void SetBackgroundColor(Android.Graphics.Color color) { }
        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        public View FindViewById(int id) => Descendants().FirstOrDefault(v => v.Id == id && id != 0);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        internal virtual IEnumerable<View> Descendants() { yield return this; }

        internal virtual void Apply(XElement x)
        {
            var id = (string)x.Attribute(XName.Get("id", "http://schemas.android.com/apk/res/android"));
            if (id != null) Id = Host.ResId("id", id.StartsWith("@android:") ? "android:" + Host.Ref(id).ToLowerInvariant() : Host.Ref(id));
            var vis = Host.Attr(x, "visibility");
            if (vis != null) Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (Host.Attr(x, "enabled") == "false") Enabled = false;
            if (Host.Attr(x, "focusable") != null) Focusable = Host.Attr(x, "focusable") == "true";
            if (Host.Attr(x, "focusableInTouchMode") != null) FocusableInTouchMode = Host.Attr(x, "focusableInTouchMode") == "true";
        }

        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }
        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        protected readonly List<View> children = new();
        public ViewGroup(Context context) : base(context) { }
        public virtual int ChildCount => children.Count;
        public virtual View GetChildAt(int index) => index >= 0 && index < ChildCount ? children[index] : null;
        public void AddView(View child) { children.Add(child); child.Parent = this; }
        public void RemoveAllViews() { children.Clear(); }
        internal override IEnumerable<View> Descendants() => base.Descendants().Concat(Children().SelectMany(c => c.Descendants()));
        internal virtual IEnumerable<View> Children() => children;

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        internal LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var holder = new ViewGroup(context);
            Host.Inflate(context, resource, holder);
            var v = holder.GetChildAt(0);
            if (root == null || !attachToRoot) return v;
            root.AddView(v);
            return root;
        }
    }

    public class Window : Java.Lang.Object
    {
        readonly Activity activity;
        internal Window(Activity a) { activity = a; }
        public View DecorView => activity.Content ?? new View(activity);
    }

    public interface IWindowManager { Display DefaultDisplay { get; } }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// GetMetrics leaves outMetrics unchanged here, whereas Android fills it with the display's
        /// size and density.
        /// </summary>
        public void GetMetrics(Android.Util.DisplayMetrics outMetrics) { }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
        public void Start() { }
        public void Cancel() { }
    }
    public class AlphaAnimation : Animation { public AlphaAnimation(float fromAlpha, float toAlpha) { } }
    public class TranslateAnimation : Animation { public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta) { } }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Java.Lang.Object windowToken, HideSoftInputFlags flags) => true;
    }
}
