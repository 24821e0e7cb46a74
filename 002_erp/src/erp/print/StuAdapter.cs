/*
 * Shows BluetoothInfo name and address pairs in a ListView. The screen builds a new StuAdapter
 * around a list on every refresh, and row positions index straight into that list. Rows are
 * recycled through a ViewHolder stored in the view's Tag, and an edited address is written back
 * into the item.
 */
using System;
using System.Collections.Generic;


using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Content;


namespace erp.print
{
    /// <summary>
    /// Derives from Java.Lang.Object so GetItem can hand an item to Android directly.
    /// </summary>
    public class BluetoothInfo : Java.Lang.Object
    {
        public string name { get; set; }
        public string addr { get; set; }
    }


    public class StuAdapter : BaseAdapter<BluetoothInfo>
    {
        private List<BluetoothInfo> StuItems;
        Activity context;

        public StuAdapter(Activity context, List<BluetoothInfo> items)
        {
            // Keeps the caller's list rather than a copy, so address edits made through the rows
            // change the caller's items.
            this.StuItems = items;
            this.context = context;

        }

        public override int Count
        {
            get { return StuItems.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override BluetoothInfo this[int position]
        {
            get { return StuItems[position]; }
        }

        public override Java.Lang.Object GetItem(int position)
        {

            return StuItems[position];
        }

        /// <summary>
        /// A new row is inflated only when no recycled view is given; otherwise the holder in Tag
        /// is reused and only the text is rebound.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            ViewHolder holder = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.bluetooth_unbonded_item, null);
                var Tag = (int)view.Tag;

                holder = new ViewHolder();

                holder.name = view.FindViewById<TextView>(Resource.Id.text_name);
                holder.addr = view.FindViewById<TextView>(Resource.Id.text_addr);

                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }

            string name = StuItems[position].name;
            // Devices that report no name are shown as "(null)".
            if (string.IsNullOrEmpty(name))
            { name = "(null)"; }

            // Reset on every bind because a recycled row can move to another position, and the
            // edit handler reads pos to find its item.
            holder.pos = position;
            holder.name.Text = name;
            holder.addr.Text = StuItems[position].addr;

            if (convertView == null)
            {
                // Attached only when the row is first inflated, so recycling does not add more
                // handlers to the same view.
                holder.addr.AfterTextChanged += (object sender, Android.Text.AfterTextChangedEventArgs args) =>
                {
                    if (holder.name.Text == StuItems[holder.pos].name) //这里一定要加上来区分这个地址属于哪个学生，否则会出矿乱象
                    {
                        StuItems[holder.pos].addr = args.Editable.ToString();
                    }
                };
            }


            return view;
        }

        class ViewHolder : Java.Lang.Object
        {
            public TextView name;
            public TextView addr;
            public int pos;
        }
    }
}
