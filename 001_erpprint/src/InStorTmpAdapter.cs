/*
 * Shows each row of a DataTable as one list item with three text lines: goods number and upload
 * flag, piece count with quantity and location, then batch and expiry date. Count comes from the
 * table's row count, and GetView reads the row at the given position by column name. Row views are
 * reused through a ViewHolder kept in the view's Tag.
 */
using System;
using System.Data;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace erp.print
{
    public class InStorTmpAdapter : BaseAdapter<System.Data.DataTable>
    {
        /// <summary>
        /// Backing table where each row is one list item, so Count and GetView both index it by
        /// position.
        /// </summary>
        System.Data.DataTable tables;
        Activity context;

        public InStorTmpAdapter(Activity context, System.Data.DataTable tables)
        {
            this.tables = tables;
            this.context = context;
        }
        public override int Count
        {
            get { return tables.Rows.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override DataTable this[int position]
        {
            get { return tables; }
        }

        public override global::Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag only stores Java objects; it caches the
        /// three TextViews so recycled rows skip FindViewById.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView name;
            public TextView detail;
            public TextView memo;
            public int pos;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;

            // Inflates only when Android passes no recycled view; otherwise the holder saved in
            // Tag gives the same TextViews back.
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.intor_tmp_itmes, null);
                holder = new ViewHolder();
                holder.name = view.FindViewById<TextView>(Resource.Id.item_tit1);
                holder.detail = view.FindViewById<TextView>(Resource.Id.item_name1);
                holder.memo = view.FindViewById<TextView>(Resource.Id.item_sc_date);
                holder.pos = position;
                view.Tag = holder;

            }
            else
            {
                holder = (ViewHolder)convertView.Tag;

            }

            // A DataRow indexer returns DBNull for database nulls, and DBNull.ToString() is an
            // empty string, so empty columns show as blanks.
            string id = tables.Rows[position]["id"]?.ToString();
            string code = tables.Rows[position]["code"]?.ToString();
            string num = tables.Rows[position]["num"]?.ToString();
            string piece = tables.Rows[position]["piece"]?.ToString();
            string store = tables.Rows[position]["store"]?.ToString();
            string location = tables.Rows[position]["location"]?.ToString();
            string batchseq = tables.Rows[position]["batchseq"]?.ToString();
            string validdate = tables.Rows[position]["validdate"]?.ToString();
            string goo_no = tables.Rows[position]["goo_no"]?.ToString();
            string goo_name = tables.Rows[position]["goo_name"]?.ToString();
            string isup = tables.Rows[position]["isup"]?.ToString();
            decimal decNum = 0;
            decimal decPiece = 0;
            // TryParse sets its output to 0 on failure, so a missing or non-numeric num or piece
            // shows 0.
            decimal.TryParse(num, out decNum);
            decimal.TryParse(piece, out decPiece);
            holder.name.Text = string.Format("品种编码:{0}  上传:{1}",  goo_no,isup);
            // Piece count uses "0.##", so 2.500 shows as 2.5 and 3.000 as 3, while num prints in
            // default decimal form.
            holder.detail.Text = string.Format("件数:{0}  数量:{1}  库位:{2}", decPiece.ToString("0.##"), decNum, location);
            holder.memo.Text = string.Format("批次:{0}  有效期:{1}",  batchseq, validdate);
            return view;
        }
    }
}
