/*
 * Binds each row of a DataTable to a three-line list item, reading its columns by name to show the
 * item number, piece count, quantity, current location, batch and validity date. The list length
 * is the table's row count, and a position serves as both row index and item id. Views are
 * recycled through a ViewHolder kept in the view's Tag, so inflation and FindViewById run only for
 * newly created views.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Java.Util;
using System.Data;


using erp;
using baseclass;
using Android.Text;
using Android.Graphics;
using Java.IO;
using Android.Media;
using Android.Net;
using AlertDialog = Android.App.AlertDialog;

namespace erp.print
{
    /// <summary>
    /// The indexer returns the whole table for any position rather than one row, so callers reach a
    /// row through Rows[position].
    /// </summary>
    public class MoveLocationAdapter : BaseAdapter<DataTable>
    {
        private DataTable tables;
        private Activity context;

        public MoveLocationAdapter(Activity context, DataTable tables)
        {         
            this.tables = tables;
            this.context = context;
        }


        //重写Count属性
        public override int Count
        {
            get { return tables.Rows.Count; }
        }
        //重写GetItemId方法
        public override long GetItemId(int position)
        {
            return position;
        }      

        public override DataTable this[int position]
        {
            get { return tables; }
        }
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }
        //重写GetView方法
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            //复用convertView提高性能          
            View view = convertView; 
            ViewHolder holder = null;
            //当convertView为空的时候重新加载新样式布局
            if (convertView == null)
            {
                //使用布局填充器取得样式布局
                view = context.LayoutInflater.Inflate(Resource.Layout.listview_movelocations, null);


                //初始化Holder参数
                holder = new ViewHolder();
                holder.name = view.FindViewById<TextView>(Resource.Id.listview_movelocations_text1);
                holder.detail = view.FindViewById<TextView>(Resource.Id.listview_movelocations_text2);
                holder.memo = view.FindViewById<TextView>(Resource.Id.listview_movelocations_text3);
                // pos is stored only when the view is first built, so a recycled view keeps its
                // original position; the row shown is always taken from GetView's position
                // argument.
                holder.pos = position;
                //取得对应的值存储到holder，并设置Tag，这样就把样式和值绑定在一起
                view.Tag = holder;
            }
            else
            {
                //调用Tag取值
                holder = (ViewHolder)view.Tag;
            }
            // Columns are read with ?.ToString(), so a DBNull value becomes an empty string, while
            // a column name missing from the table throws ArgumentException.
            string id = tables.Rows[position]["id"]?.ToString();
            string ls_code = tables.Rows[position]["code"]?.ToString();
            string ls_num = tables.Rows[position]["num"]?.ToString();
            string ls_piece = tables.Rows[position]["piece"]?.ToString();
            string ls_store = tables.Rows[position]["store"]?.ToString();
            string ls_location = tables.Rows[position]["location"]?.ToString();
            string ls_batchseq = tables.Rows[position]["batchseq"]?.ToString();
            string ls_validdate = tables.Rows[position]["validdate"]?.ToString();
            string ls_gooNo = tables.Rows[position]["goo_no"]?.ToString();
            string ls_gooName = tables.Rows[position]["goo_name"]?.ToString();
            string ls_isup = tables.Rows[position]["isup"]?.ToString();

            Decimal num = 0;
            Decimal piececount = 0;
            // TryParse leaves 0 when the text is empty or not numeric, so a missing value shows as
            // 0. The piece count is formatted with "0.##" (12.50 shows as 12.5), but the quantity
            // uses plain ToString and keeps its scale (12.50 stays 12.50).
            Decimal.TryParse(ls_num, out num);
            Decimal.TryParse(ls_piece, out piececount);

            holder.name.Text = string.Format("品种编码:{0}", ls_gooNo);
            holder.detail.Text = string.Format("件数:{0}  数量:{1}  当前:{2}", piececount.ToString("0.##"), num.ToString(), ls_location);
            holder.memo.Text = string.Format("批次:{0}  有效期:{1}", ls_batchseq, ls_validdate);
            return view;
        }
        class ViewHolder : Java.Lang.Object
        {
            public TextView name;
            public TextView detail;
            public TextView memo;
            public int pos;
        }

        
    }
}
