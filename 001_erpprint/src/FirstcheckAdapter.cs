/*
 * Binds each row of a goods DataTable to a list item that shows the name, the goods number with
 * pack spec and unit, the content, and a check button. GetView reuses recycled item views through
 * a ViewHolder kept in the view's Tag and fills the text from the row at that position. It wires
 * the button to pass the row position to the hosting FirstcheckActivity, which then runs
 * ManualOutOne. One clickDate field, shared by all rows, drops button presses that come too soon
 * after an accepted press.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using baseclass;
using System;
using System.Data;

namespace erp.print
{
    public class FirstcheckAdapter : BaseAdapter<DataTable>
    {
        /// <summary>
        /// Backing table; Count is its row count, and list positions index its rows directly.
        /// </summary>
        private DataTable Items;
        private Activity context;
        /// <summary>
        /// Time of the last accepted check-button press; it is DateTime.MinValue until the first
        /// press.
        /// </summary>
        private DateTime clickDate;
        public FirstcheckAdapter(Activity context, DataTable items)
        {
            this.Items = items;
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
            // A new view gets a holder whose child controls are looked up once; a recycled view
            // reuses the holder already stored in its Tag, so FindViewById is not repeated.
            ViewHolder holder = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.FirstcheckItem, null);
                int itemType = (int)view.Tag;
                holder = new ViewHolder();
                holder.gooname = view.FindViewById<TextView>(Resource.Id.firstcheckitem_gooname);
                holder.goono = view.FindViewById<TextView>(Resource.Id.firstcheckitem_gooname0);
                holder.content = view.FindViewById<TextView>(Resource.Id.firstcheckitem_content);
                holder.check = view.FindViewById<Button>(Resource.Id.firstcheckitem_check);
                holder.pos = position;
                view.Tag = holder;
            }
            else 
            {
                holder = (ViewHolder) view.Tag;
            }

          

            string goo_code = Items.Rows[position]["goo_code"].ToString();
 
            string goo_no = Items.Rows[position]["goo_no"].ToString();
            string goo_name = Items.Rows[position]["goo_name"].ToString();
            string goo_unit = Items.Rows[position]["goo_unit"].ToString();
            string specnum = Items.Rows[position]["specnum"].ToString();
            string content = Items.Rows[position]["content"].ToString(); 

            // An empty specnum becomes "0", and a value that still fails to parse leaves
            // dec_specnum at 0. Example: goo_no "A1", specnum "12.50" and unit "box" give "A1
            // 12.5/box".
            if (string.IsNullOrEmpty(specnum)) { specnum = "0"; }
            decimal dec_specnum;
            decimal.TryParse(specnum, out dec_specnum);
            holder.gooname.Text = goo_name;
            holder.goono.Text = goo_no+"  "+ dec_specnum.ToString("0.##") + "/" + goo_unit;
            holder.content.Text = content;
 
            // The button and the name view both get this row's goo_code; the click handler
            // compares against the name view's tag.
            holder.check.Tag = goo_code;
            holder.gooname.Tag = goo_code;
            // A handler is added on every bind, so a recycled button can carry handlers from
            // earlier rows; only a handler whose captured goo_code matches the name view's current
            // tag acts.
            holder.check.Click += delegate
            {
                if (holder.gooname.Tag.ToString() == goo_code)
                {
                    // Presses within 200 ms of the last accepted one are ignored: accepted at 0
                    // ms, dropped at 150 ms, accepted at 250 ms. Math.Abs also covers a clock set
                    // backwards. The cast below requires the host activity to be a
                    // FirstcheckActivity.
                    if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200)
                    {
                        return;
                    }
                    clickDate = DateTime.Now;
                    ((FirstcheckActivity)context).ai_position = position;
                    ((FirstcheckActivity)context).ManualOutOne(); 
                }

            };

            return view;
        }
        private class ViewHolder : Java.Lang.Object
        { 
            public TextView gooname;
            public TextView goono;
            public TextView content;
            public Button check;
            public int pos;             
        }
 
    }
}
