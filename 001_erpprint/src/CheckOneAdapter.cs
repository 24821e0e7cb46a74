/*
 * Binds each row of a DataTable of stock records to a three-line list item. The lines show the
 * location with its counted quantity, the book and actual stock, and the batch with its expiry
 * date. GetView reuses recycled rows through a ViewHolder kept in the view's Tag. It reads each
 * field of the row by column name, so the table must carry those columns for the text to be
 * filled.
 */
using System;
using System.Data;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using baseclass;

namespace erp.print
{
    public class CheckOneAdapter : BaseAdapter<DataTable>
    {
        /// <summary>
        /// The bound table; there is one list entry per row, and every position passed in is a row
        /// index into it.
        /// </summary>
        private DataTable Items;
        private Activity context;
        public CheckOneAdapter(Activity context, DataTable items)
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

        /// <summary>
        /// Returns the table that owns the row, so every position yields the same DataTable rather
        /// than a single row.
        /// </summary>
        public override DataTable this[int position]
        {
            get { return Items.Rows[position].Table; }
        }

        /// <summary>
        /// Returns null for every position; row data is reached through the indexer or the table
        /// itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            CheckOneAdapter.ViewHolder viewHolder = null;
            // A new view is inflated only when no recycled view is offered; otherwise its holder
            // is taken back from the Tag set below.
            if (convertView == null)
            {

                // use the desired view to inflate the dropdown list item
                view = context.LayoutInflater.Inflate(Resource.Layout.list_item_checkone, null);
                var tag = (int)view.Tag;
                viewHolder = new CheckOneAdapter.ViewHolder();
                viewHolder.name = view.FindViewById<TextView>(Resource.Id.txt_name);
                viewHolder.detail = view.FindViewById<TextView>(Resource.Id.txt_detail);
                viewHolder.memo = view.FindViewById<TextView>(Resource.Id.txt_memo);
                // pos is written only when the view is first created, so a recycled view keeps the
                // position it was built for.
                viewHolder.pos = position;
                // Storing the holder in Tag lets later calls skip the FindViewById lookups.
                view.Tag = viewHolder;
            }
            else
            {
                viewHolder = (CheckOneAdapter.ViewHolder)convertView.Tag;
            }
            // Each value is fetched by column name with "" as the fallback; numeric and date
            // columns then go through GyConvert.
            string goo_code = gydatatable.of_GetData(Items, position, "goo_code", "");
            string goo_no = gydatatable.of_GetData(Items, position, "goo_no", "");
            string goo_name = gydatatable.of_GetData(Items, position, "goo_name", "");
            string spec = gydatatable.of_GetData(Items, position, "spec", "");
            string content = gydatatable.of_GetData(Items, position, "content", "");
            decimal specnum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "specnum", ""));
            string stoname = gydatatable.of_GetData(Items, position, "stoname", "");
            string batchseq = gydatatable.of_GetData(Items, position, "batchseq", "");
            DateTime validdate = GyConvert.of_ToDatetime(gydatatable.of_GetData(Items, position, "validdate", ""));
            string location = gydatatable.of_GetData(Items, position, "location", "");
            DateTime billdate = GyConvert.of_ToDatetime(gydatatable.of_GetData(Items, position, "billdate", ""));
            decimal notinnum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "notinnum", ""));
            decimal stocknum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "stocknum", ""));
            decimal notconfirmnum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "notconfirmnum", ""));
            string pdanum = gydatatable.of_GetData(Items, position, "pdanum", "");
            // The location is padded to 20 characters so the counted figure lines up across rows;
            // for example "A01" becomes "A01" plus 17 spaces, then "已盘:3" is appended.
            location = location.PadRight(20, ' ');
            location = location + "已盘:" + pdanum;

            viewHolder.name.Text = string.Format("库位:{0}", location);
            // Quantities print with at most two decimals and are padded to 7 characters, so 12.50
            // shows as "12.5" followed by three spaces.
            viewHolder.detail.Text = string.Format("账面库存:{0}  实际库存:{1}",
                  stocknum.ToString("0.##").PadRight(7, ' '), notconfirmnum.ToString("0.##").PadRight(7, ' '));
            viewHolder.memo.Text = string.Format("批次:{0}  有效期:{1}",
                  batchseq, validdate.ToString("yyyyMMdd"));


            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag only holds Java objects.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView name;
            public TextView detail;
            public TextView memo;
            public int pos;
        }
    }
}
