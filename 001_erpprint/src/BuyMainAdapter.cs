/*
 * Binds rows of a DataTable to list items from the buy_item layout using the view-holder pattern.
 * GetView inflates a view and attaches a ViewHolder only when no recycled view is supplied, and
 * wires the text and button handlers only then; later reuse just rebinds the texts and updates
 * holder.pos, so the handlers act on whichever row the view currently shows. Edits to the arrival
 * quantity are written back into the table's "num" column. The shared clickDate acts as a 200 ms
 * debounce across all rows.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System;
using System.Data;

namespace erp.print
{
    public class BuyMainAdapter : BaseAdapter<DataTable>
    {
        /// <summary>
        /// Row source read directly by Count and GetView, so changes to the table appear once the
        /// list redraws.
        /// </summary>
        private DataTable Items { get; set; }
        private Activity context = null;

        /// <summary>
        /// Time of the last accepted edit or click, shared by every row in the list.
        /// </summary>
        private DateTime clickDate;

        private class ViewHolder : Java.Lang.Object
        {
            public TextView cusname;
            public TextView goono;
            public TextView gooname;
            /// <summary>
            /// 采购量
            /// </summary>
            public TextView buynum;
            /// <summary>
            /// 未交量
            /// </summary>
            public TextView unnum;
            /// <summary>
            /// 本次到货量
            /// </summary>
            public EditText num;
            /// <summary>
            /// 提交
            /// </summary>
            public Button submit;
            /// <summary>
            /// 补打标签
            /// </summary>
            public Button print;

            /// <summary>
            /// Index of the row this view currently shows; the handlers read it rather than the
            /// position captured at inflation.
            /// </summary>
            public int pos;
        }


        public BuyMainAdapter(Activity context, DataTable items) : base()
        {
            this.Items = items;
            this.context = context;
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override int Count
        {
            get { return Items.Rows.Count; }
        }
        /// <summary>
        /// Returns the table that owns the row, which is the Items table for any valid position.
        /// </summary>
        public override DataTable this[int position]
        {
            get { return Items.Rows[position].Table; }
        }
        public override Java.Lang.Object GetItem(int position)
        {
            // No Java object is exposed per item; row data is reached through Items.
            return null;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.buy_item, null);
                holder = new ViewHolder();
                holder.cusname = view.FindViewById<TextView>(Resource.Id.cusname);
                holder.goono = view.FindViewById<TextView>(Resource.Id.goono);
                holder.gooname = view.FindViewById<TextView>(Resource.Id.gooname);
                holder.buynum = view.FindViewById<TextView>(Resource.Id.buynum);
                holder.unnum = view.FindViewById<TextView>(Resource.Id.unnum);
                holder.num = view.FindViewById<EditText>(Resource.Id.num);
                holder.submit = view.FindViewById<Button>(Resource.Id.submit);
                holder.print = view.FindViewById<Button>(Resource.Id.print);
                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }
            // Reset on every bind, since a recycled view may last have shown a different row.
            holder.pos = position;

            // A DBNull cell gives an empty string through ToString.
            holder.cusname.Text = Items.Rows[position]["cusname"]?.ToString();
            holder.goono.Text = Items.Rows[position]["goono"]?.ToString();
            holder.gooname.Text = Items.Rows[position]["gooname"]?.ToString();
            holder.buynum.Text = Items.Rows[position]["buynum"]?.ToString();
            holder.unnum.Text = Items.Rows[position]["unnum"]?.ToString();
            holder.num.Text = Items.Rows[position]["num"]?.ToString();

            // Handlers are attached once per inflated view; attaching them on every bind would
            // stack duplicates on recycled views.
            if (convertView == null)
            {
            holder.num.AfterTextChanged += delegate (Object sender, Android.Text.AfterTextChangedEventArgs args)
            {
                // The handler acts only when the shown buynum matches the row at holder.pos.
                if (holder.buynum.Text == Items.Rows[holder.pos]["buynum"]?.ToString())
                {
                    // The edit is stored before the debounce check, so every change reaches the
                    // table; the timestamp update then blocks a submit or print tap within 200 ms.
                    Items.Rows[holder.pos]["num"] = args.Editable.ToString();
                    if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                    {//操作速度慢了
                        return;
                    }
                    clickDate = DateTime.Now;
                }
            };
            holder.submit.Click += delegate (Object sender, EventArgs args)
            {
                if (holder.buynum.Text == Items.Rows[holder.pos]["buynum"]?.ToString())
                {
                    // A tap less than 200 ms after the last accepted edit or click is ignored; for
                    // example, typing at 0 ms and tapping submit at 150 ms does nothing.
                    if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                    {//操作速度慢了
                        return;
                    }
                    clickDate = DateTime.Now;
                    // Shows the item name and the quantity text currently in the field.
                    Toast.MakeText(context, String.Format("{0}，到货数量:{1}", holder.gooname.Text, holder.num.Text), ToastLength.Long).Show();
                }
            };
            holder.print.Click += delegate (Object sender, EventArgs args)
            {
                if (holder.buynum.Text == Items.Rows[holder.pos]["buynum"]?.ToString())
                {
                    if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                    {//操作速度慢了
                        return;
                    }
                    clickDate = DateTime.Now;
                    // Same debounce and message as submit.
                    Toast.MakeText(context, String.Format("{0}，到货数量:{1}", holder.gooname.Text, holder.num.Text), ToastLength.Long).Show();
                }
            };
            }
            return view;
        }
    }
}
