/*
 * Binds each row of a goods DataTable to a list item showing name, number with conversion quantity
 * and unit, a note and an action button. A tap stores the row position in ai_position on the
 * hosting BackMaterActivity and then calls its ManualOutOne, so the adapter and the activity share
 * the row index through that field.
 */
using System;
using System.Data;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.OS;
using Android.App;

namespace erp.print
{
    public class BackMaterAdapter : BaseAdapter<DataTable>
    {
        DataTable Items;
        Activity context;

        /// <summary>
        /// Shared by all rows of this adapter; it starts at DateTime.MinValue, so the first tap
        /// always passes the 200 ms check.
        /// </summary>
        private DateTime clickDate;//点击时间

        public BackMaterAdapter(Activity context, DataTable items) : base()
        {
            Items = items;
            this.context = context;
        }

        public override int Count
        {
            get { return Items.Rows.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override DataTable this[int position]
        {
            get { return Items.Rows[position].Table; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.listitem_store, null);
                int mPosition = (int)view.Tag;

                holder = new ViewHolder();
                holder.gooname = view.FindViewById<TextView>(Resource.Id.list_main_allname);
                holder.goono = view.FindViewById<TextView>(Resource.Id.list_main_no);
                holder.content = view.FindViewById<TextView>(Resource.Id.list_main_content);
                holder.check = view.FindViewById<Button>(Resource.Id.list_main_btncheck);
                holder.pos = position;

                // Keeping the holder in Tag lets a recycled convertView skip the FindViewById
                // lookups.
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }

            string goo_code = Items.Rows[position]["goo_code"]?.ToString();
            string goo_no = Items.Rows[position]["goo_no"]?.ToString();//商品编号
            string goo_name = Items.Rows[position]["goo_name"]?.ToString();//商品名称
            string goo_unit = Items.Rows[position]["goo_unit"]?.ToString();//单位
            string specnum = Items.Rows[position]["specnum"]?.ToString();//换算
            string content = Items.Rows[position]["content"]?.ToString();//注释
            if (string.IsNullOrEmpty(specnum))
            {
                specnum = "0";
            }
            decimal num_specnum = 0;
            decimal.TryParse(specnum, out num_specnum);

            holder.gooname.Text = goo_name;
            // Example: goo_no A100, specnum "12.500" and unit box give "A100  12.5/box"; an empty
            // or unparsable specnum shows as 0.
            holder.goono.Text = $"{goo_no}  {num_specnum.ToString("0.##")}/{goo_unit}";
            holder.content.Text = content;
            holder.check.Tag = goo_code;
            holder.gooname.Tag = goo_code;
            holder.check.Text = "退料";
            holder.check.Click += delegate (object sender, EventArgs args)
            {
                // A recycled view keeps handlers from earlier binds; only the handler whose
                // captured code matches the code last written to the name view goes on.
                if (holder.gooname.Tag.ToString() == goo_code)
                {
                    double db = (DateTime.Now - clickDate).TotalMilliseconds;
                    // Taps under 200 ms after the last accepted one, on any row, are dropped, e.g.
                    // a second tap at 150 ms returns here.
                    if (Math.Abs(db) < 200)
                    {
                        return;
                    }
                    else
                    {
                        // The position is stored before ManualOutOne runs because that method
                        // reads its row from ai_position; the context must be a BackMaterActivity.
                        clickDate = DateTime.Now;
                    }
                    (context as BackMaterActivity).ai_position = position;
                    (context as BackMaterActivity).ManualOutOne();
                }
            };


            return view;
        }

        private class ViewHolder : Java.Lang.Object
        {
            public TextView gooname;
            public TextView content;
            public TextView goono;
            public int pos;
            public Button check;
        }

    }
}
