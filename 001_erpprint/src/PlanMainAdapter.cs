/*
 * Binds each row of a DataTable to a list item showing the row's planno, human, insdate, plannum
 * and specnum columns. Pressing the row's button opens PlanDetailActivity for that planno. GetView
 * caches the child views in a ViewHolder kept in the view's Tag, so a recycled view skips the
 * lookups and only has its texts and click handler set again. One click timestamp on the adapter
 * is shared by every row's button.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System;
using System.Data;

namespace erp.print
{
    public class PlanMainAdapter : BaseAdapter<DataTable>
    {
        DataTable Items;
        Activity context;
        /// <summary>
        /// Time of the last accepted button press. It starts at DateTime.MinValue, so the first
        /// press is far outside the 200 ms window.
        /// </summary>
        DateTime clickDate;
        public PlanMainAdapter(Activity context, DataTable items)
        {
            this.Items = items;
            this.context = context;
        }
        public override int Count
        {
            get
            {
                return Items.Rows.Count;
            }
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override DataTable this[int position]
        {
            // Returns the table that owns the row, which is Items itself for any valid position,
            // not the row.
            get { return Items.Rows[position].Table; }
        }
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView; // re-use an existing view, if one is available
            ViewHolder holder = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.OutPlanMainAdapter, null);
                int id3 = (int)view.Tag;
                holder = new ViewHolder();
                 {
                    holder.outno = view.FindViewById<TextView>(Resource.Id.o_plannum);
                    holder.cus = view.FindViewById<TextView>(Resource.Id.o_cusname);
                    holder.outdate = view.FindViewById<TextView>(Resource.Id.o_outdate);
                    holder.totalnum = view.FindViewById<TextView>(Resource.Id.o_totalnum);
                    holder.pdanum = view.FindViewById<TextView>(Resource.Id.o_pdanum);
                    holder.human = view.FindViewById<TextView>(Resource.Id.o_human);
                    holder.submit = view.FindViewById<Button>(Resource.Id.o_submit);
                    holder.pos = position;
                };
                // Storing the holder in Tag is what lets the else branch recover the child views
                // when this view comes back as convertView.
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }
            string ls_plannum = Items.Rows[position]["plannum"]?.ToString();
            string planno = Items.Rows[position]["planno"]?.ToString();
            string ls_specnum = Items.Rows[position]["specnum"]?.ToString();
            // A DBNull specnum turns into an empty string through ToString, so a null or DBNull
            // value is shown as 0.
            if (string.IsNullOrEmpty(ls_specnum))
            {
                ls_specnum = "0";
            }
            holder.outno.Text = planno;
            holder.cus.Text = "录入人:" + Items.Rows[position]["human"]?.ToString();
            holder.outdate.Text = Items.Rows[position]["insdate"]?.ToString();
            holder.totalnum.Text = ls_plannum;
            holder.pdanum.Text = ls_specnum;
            // A handler is added on every bind, so a recycled button also carries the handlers
            // added for the positions it showed before.
            holder.submit.Click += (sender, args) =>
            {
                // Only the handler whose captured planno matches the text now on the row acts;
                // handlers from earlier bindings of this view fall through.
                if (holder.outno.Text == planno)
                {
                    // Presses less than 200 ms after the last accepted one are ignored, on any
                    // row. For example, presses at 0 ms and 150 ms open the detail screen once.
                    if (System.Math.Abs((DateTime.Now - this.clickDate).TotalMilliseconds) < 200)
                    {
                        return;
                    }
                    this.clickDate = DateTime.Now;
                    Intent localIntent = new Intent();
                    Bundle bundle = new Bundle();
                    bundle.PutString("planno", holder.outno.Text);
                    localIntent.PutExtras(bundle);
                    localIntent.SetClass(this.context, typeof(PlanDetailActivity));
                    this.context.StartActivity(localIntent);
                    // The hosting activity is finished after starting the detail screen, so it
                    // leaves the back stack.
                    this.context.Finish();
                }
            };
            return view;
        }

        /// <summary>
        /// Extends Java.Lang.Object because View.Tag only holds Java objects.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView outno;
            public TextView cus;
            public TextView outdate;
            public TextView totalnum;
            public TextView pdanum;
            public TextView human;
            public Button submit;
            public int pos;
        }
    }
}
