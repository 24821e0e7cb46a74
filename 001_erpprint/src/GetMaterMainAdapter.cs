/*
 * Shows each row of a requisition DataTable as one list item with its bill number, customer and
 * store, date, total and scanned quantities, and a status text derived from the two quantities.
 * GetView inflates or reuses a row view, caches its child views in a ViewHolder kept in the view's
 * Tag, fills them from the row at that position, and attaches a click handler to the row's button.
 * That button opens GetMaterDetailActivity for the bill and closes the hosting activity. The
 * clickDate field is shared by all rows so rapid repeat clicks are dropped.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Data;
using System;

namespace erp.print
{
    public class GetMaterMainAdapter : BaseAdapter<DataTable>
    {
        private DataTable Items;
        private Activity context;
        /// <summary>
        /// Time of the last accepted button click, shared by every row; it starts at DateTime's
        /// default value, so the first click is always far more than 200 ms later and passes the
        /// check.
        /// </summary>
        private DateTime clickDate;
        public GetMaterMainAdapter(Activity context, DataTable items)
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
            // Returns the table that owns the row, which is the whole table rather than a single
            // row.
            get { return Items.Rows[position].Table; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }
        private class ViewHolder : Java.Lang.Object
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
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            // A null convertView means a fresh view, so it is inflated and its children are cached
            // in a ViewHolder in Tag; a recycled view skips the FindViewById lookups.
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.list_getmatermain_item, null);
                int t=(int)view.Tag;
                holder = new ViewHolder();
                holder.outno = view.FindViewById<TextView>(Resource.Id.getoutout_main_item_no);
                holder.cus = view.FindViewById<TextView>(Resource.Id.getoutout_main_item_name);
                holder.outdate = view.FindViewById<TextView>(Resource.Id.getoutout_main_item_date);
                holder.totalnum = view.FindViewById<TextView>(Resource.Id.getoutout_main_item_billnum);
                holder.pdanum = view.FindViewById<TextView>(Resource.Id.getoutout_main_item_unnum);
                holder.human = view.FindViewById<TextView>(Resource.Id.getoutout_main_item_human);
                holder.submit = view.FindViewById<Button>(Resource.Id.getoutout_main_item_submit);
                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }
            string ls_totalnum = this.Items.Rows[position]["totalnum"]?.ToString();
            string ls_pdanum = this.Items.Rows[position]["pdanum"]?.ToString();
            string ls_gm_no = this.Items.Rows[position]["gm_no"]?.ToString();
            string ls_cus_name = this.Items.Rows[position]["cus_name"]?.ToString();
            string ls_pc_num = this.Items.Rows[position]["gm_date"]?.ToString();
            string ls_sto_name = this.Items.Rows[position]["sto_name"]?.ToString();
            // A missing or empty scanned count is shown and parsed as 0.
            if (string.IsNullOrEmpty(ls_pdanum))
            {
                ls_pdanum = "0";
            }
            holder.outno.Text = ls_gm_no;//领料单号
            holder.cus.Text = ls_cus_name + " " + ls_sto_name;//客户
            holder.outdate.Text = ls_pc_num;
            holder.totalnum.Text = ls_totalnum;
            holder.pdanum.Text = ls_pdanum;
            decimal ld_pdanum;
            decimal ld_totalnum;
            // TryParse leaves 0 when the text does not parse, so an unparseable total also counts
            // as 0.
            decimal.TryParse(ls_pdanum, out ld_pdanum);
            decimal.TryParse(ls_totalnum, out ld_totalnum);
            // The three checks run in order and a later match overwrites an earlier one: pdanum 3
            // with total 10 gives 未扫完, 10 with 10 gives 已扫完, and 0 with total 0 matches both the
            // first and third checks, ending as 已扫完.
            if (ld_pdanum <= 0)
            {
                holder.human.Text = "未处理";
            }
            if (ld_pdanum > 0 && ld_pdanum < ld_totalnum)
            {
                holder.human.Text = "未扫完";
            }
            if (ld_pdanum >= ld_totalnum)
            {
                holder.human.Text = "已扫完";
            }
            // A handler is added on every GetView call, so a recycled view carries handlers from
            // rows it showed before; each captured its own ls_gm_no and returns unless the view
            // still shows that bill, leaving only the current row's handler to act.
            holder.submit.Click += (sender, args) =>
            {

                if (holder.outno.Text != ls_gm_no) return;
                double ld_double = Math.Abs((DateTime.Now - clickDate).TotalMilliseconds);
                // Clicks within 200 ms of the last accepted one, from any row, are ignored;
                // Math.Abs also measures a clickDate later than now by its distance.
                if (ld_double < 200) return;
                this.clickDate = DateTime.Now;
                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("gm_no", holder.outno.Text);
                intent.PutExtras(bundle);
                // The bill number reaches GetMaterDetailActivity under the key gm_no; Finish then
                // removes this list from the back stack.
                intent.SetClass(context, typeof(GetMaterDetailActivity));
                context.StartActivity(intent);
                context.OverridePendingTransition(Resource.Animation.pop_in, Resource.Animation.pop_out);
                context.Finish();
            };
            return view;
        }
    }
}
