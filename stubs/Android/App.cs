// Stand-in for Mono.Android's Android.App: activities with their lifecycle, the application, dialogs and their attributes
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public partial class Application : ContextWrapper
    {
        public Application() : base(null) { }
    }

    public class Activity : ContextThemeWrapper
    {
        internal Activity caller;
        internal int requestCode = -1;
        bool resumed, stopped, backTracking;
        public Activity() : base(null) { }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public string Title => Host.Value(GetType().GetCustomAttribute<ActivityAttribute>()?.Label) ?? GetType().Name;
        internal bool NoHistory => GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;
        /// <summary>
        /// Gives a new Window on every read in this stub, whereas Android's Activity returns the
        /// same window each time.
        /// </summary>
        public Window Window => new Window(this);
        public IWindowManager WindowManager => new WindowManagerImpl();
        class WindowManagerImpl : IWindowManager { public Display DefaultDisplay => new Display(); }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public View CurrentFocus { get; internal set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected internal virtual void OnSaveInstanceState(Bundle outState) { }
        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void Resume() { if (!resumed) { resumed = true; stopped = false; OnResume(); } }
        internal void Pause() { if (resumed) { resumed = false; OnPause(); } }
        internal void Stop() { if (!stopped) { stopped = true; OnStop(); } }
        internal void Destroy()
        {
            Host.Dialogs.RemoveAll(d => d.Context == this);
            OnDestroy();
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            var target = CurrentFocus;
            if (target != null && target.DispatchKey(e)) return true;
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            backTracking = true;
            return true;
        }
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back || !backTracking) return false;
            backTracking = false;
            OnBackPressed();
            return true;
        }
        public virtual void OnBackPressed() => Finish();

        public void Finish() { IsFinishing = true; Host.Finish(this); }
        public override void StartActivity(Intent intent) => Host.Start(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.Start(intent, this, requestCode);
        /// <summary>
        /// Ignores both animations in this stub, whereas Android applies them to the next activity
        /// transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        /// <summary>
        /// Always returns true and changes nothing in this stub, whereas Android applies the
        /// feature and throws if it is requested after content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void RunOnUiThread(Action action) { if (Host.OnUiThread) action(); else Host.Post(action); }

        public void SetContentView(int layoutResID)
        {
            Content = new FrameLayout(this);
            Host.Inflate(this, layoutResID, Content);
            CurrentFocus = null;
        }
        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public ViewGroup Content { get; private set; }

        internal void FocusFirst() => Host.Post(() =>
        {
            if (CurrentFocus == null) Content?.Descendants().FirstOrDefault(v => v.FocusableInTouchMode && v.IsShown)?.RequestFocus();
        });
    }

    public class Dialog : Java.Lang.Object
    {
        public Context Context { get; }
        internal View view;
        internal bool cancelable = true;
        public Dialog(Context context) { Context = context; }
        public bool IsShowing => Host.Dialogs.Contains(this);
        public void Show() => Host.Run(() => { if (!IsShowing) Host.Dialogs.Add(this); });
        public void Dismiss() => Host.Run(() => Host.Dialogs.Remove(this));
        public bool Cancelable => cancelable;
    }

    public class AlertDialog : Dialog
    {
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string[] Items { get; internal set; }
        internal EventHandler<DialogClickEventArgs> itemHandler;
        public readonly List<(string text, DialogButtonType which, EventHandler<DialogClickEventArgs> handler)> Buttons = new();
        public View View => view;
        AlertDialog(Context context) : base(context) { }

        public void Press(DialogButtonType which)
        {
            var b = Buttons.First(x => x.which == which);
            b.handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
        }
        public void Pick(int item)
        {
            itemHandler?.Invoke(this, new DialogClickEventArgs(item));
            Dismiss();
        }

        public class Builder
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            /// <summary>
            /// The icon is ignored in this stub, whereas Android shows it beside the title.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetCancelable(bool cancelable) { d.cancelable = cancelable; return this; }
            public Builder SetView(View view) { d.view = view; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { d.Items = items; d.itemHandler = handler; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, DialogButtonType.Positive, handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, DialogButtonType.Negative, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, DialogButtonType.Neutral, handler);
            Builder Button(string text, DialogButtonType which, EventHandler<DialogClickEventArgs> handler)
            {
                d.Buttons.RemoveAll(b => b.which == which);
                d.Buttons.Add((text, which, handler));
                return this;
            }
            /// <summary>
            /// Returns the same dialog on every call, so builder calls made later change a dialog
            /// that was already created; Android's Builder creates a new dialog each time.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public class DatePickerDialog : Dialog
    {
        readonly EventHandler<DateSetEventArgs> callBack;
        public DateTime Date { get; }
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            this.callBack = callBack;
            Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }
        public void Set(DateTime date) { callBack?.Invoke(this, new DateSetEventArgs(date)); Dismiss(); }
        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date) { Date = date; }
            public DateTime Date { get; }
        }
    }
}
