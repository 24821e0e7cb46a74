// Stand-in for Mono.Android's Android.Widget: text, buttons, images, layouts, adapter views with their adapters, toasts
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The duration is dropped and Show only hands the text to Host, whereas Android keeps the
        /// toast up for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Host.Toast(text);
    }

    public partial class TextView : View
    {
        string text = "";
        int maxLength = int.MaxValue;
        readonly List<ITextWatcher> watchers = new();
        public TextView(Context context) : base(context) { }
        public enum BufferType { Normal }

        public string Text
        {
            get => text;
            set
            {
                var old = text;
                text = value ?? "";
                if (text.Length > maxLength) text = text.Substring(0, maxLength);
                var s = new Editable(text);
                // Watchers never get BeforeTextChanged in this stub, whereas Android calls it
                // before the text is replaced.
                foreach (var w in watchers.ToList()) w.OnTextChanged(s, 0, old.Length, text.Length);
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
                foreach (var w in watchers.ToList()) w.AfterTextChanged(s);
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(s));
            }
        }
        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetText(string text, BufferType type) => Text = text;
        public void SetTextColor(Android.Graphics.Color color) { }
        /// <summary>
        /// The unit is ignored, so TextSize keeps the raw number, whereas Android converts it by
        /// the unit and reports pixels.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
        public void SetRawInputType(InputTypes type) => InputType = type;
        public void SetFilters(IInputFilter[] filters) => maxLength = filters.OfType<InputFilterLengthFilter>().Select(f => f.Max).DefaultIfEmpty(int.MaxValue).Min();
        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        internal override void Apply(XElement x)
        {
            base.Apply(x);
            text = Host.Attr(x, "text") ?? "";
            Hint = Host.Attr(x, "hint");
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = FocusableInTouchMode = true; }
        public int SelectionStart { get; private set; }
        /// <summary>
        /// Any index is stored here, whereas Android throws when it lies outside the text.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index;
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class CompoundButton : Button
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value && this is RadioButton && Parent is RadioGroup g)
                    foreach (var r in g.Descendants().OfType<RadioButton>().Where(r => r != this)) r.Checked = false;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public bool IsChecked => Checked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal override void Apply(XElement x) { base.Apply(x); isChecked = Host.Attr(x, "checked") == "true"; }
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }
    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { Click += (s, e) => Checked = !Checked; }
    }
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { Click += (s, e) => Checked = true; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Android.Graphics.Bitmap Bitmap { get; private set; }
        public Android.Net.Uri Uri { get; private set; }
        public void SetImageBitmap(Android.Graphics.Bitmap bm) => Bitmap = bm;
        public void SetImageURI(Android.Net.Uri uri) => Uri = uri;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        /// <summary>
        /// Progress is not clamped in this stub, whereas Android keeps it between 0 and Max.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }
    }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context context) : base(context) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class RadioGroup : LinearLayout { public RadioGroup(Context context) : base(context) { } }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly List<T> objects;
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context; resource = textViewResourceId; this.objects = objects.ToList();
        }
        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(objects[position]?.ToString());
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            ((TextView)(v.FindViewById(Android.Resource.Id.Text1) ?? v)).Text = objects[position]?.ToString();
            return v;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        bool layoutPending;
        protected readonly List<View> rows = new();
        protected int selected = -1;
        public AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                AdapterChanged();
                RequestLayout();
            }
        }
        public int Count => adapter?.Count ?? 0;
        public int SelectedItemPosition => selected;
        public Java.Lang.Object SelectedItem => selected >= 0 && selected < Count ? adapter.GetItem(selected) : null;
        public Java.Lang.Object GetItemAtPosition(int position) => adapter?.GetItem(position);
        public virtual void SetSelection(int position) { selected = position; RequestLayout(); }
        public override int ChildCount => rows.Count;
        public override View GetChildAt(int index) => index >= 0 && index < rows.Count ? rows[index] : null;
        internal override IEnumerable<View> Children() => children.Concat(rows);

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }
        public bool PerformItemLongClick(int position)
        {
            if (ItemLongClick == null) return false;
            var e = new ItemLongClickEventArgs(true, this, GetChildAt(position), position, adapter.GetItemId(position));
            ItemLongClick(this, e);
            return e.Handled;
        }
        protected void FireSelected(int position) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, position < 0 ? -1 : adapter.GetItemId(position)));

        protected virtual void AdapterChanged() { }
        void RequestLayout()
        {
            if (layoutPending) return;
            layoutPending = true;
            Host.Post(() => { layoutPending = false; Layout(); });
        }
        protected virtual void Layout()
        {
            rows.Clear();
            for (int i = 0; i < Count; i++) AddRow(adapter.GetView(i, null, this));
        }
        protected void AddRow(View v) { rows.Add(v); v.Parent = this; }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public class ListView : AdapterView { public ListView(Context context) : base(context) { } }
    public class GridView : AdapterView { public GridView(Context context) : base(context) { } }

    public class Spinner : AdapterView
    {
        int notified = -1;
        public Spinner(Context context) : base(context) { Focusable = true; }
        protected override void AdapterChanged() { notified = -1; selected = Count > 0 ? 0 : -1; }
        protected override void Layout()
        {
            rows.Clear();
            if (selected >= 0 && selected < Count) AddRow(Adapter.GetView(selected, null, this));
            if (selected == notified) return;
            notified = selected;
            if (selected >= 0) FireSelected(selected);
        }
        public IEnumerable<View> DropDownRows() => Enumerable.Range(0, Count).Select(i => Adapter.GetDropDownView(i, null, this));
    }
}

namespace Android.Text
{
    public class ClipboardManager : Java.Lang.Object
    {
        public string Text { get; set; }
    }
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2 }
    public interface IEditable : Java.Lang.ICharSequence { }
    internal class Editable : Java.Lang.String, IEditable { public Editable(string s) : base(s) { } }
    public interface IInputFilter { }
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
    }
    public interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }
}
