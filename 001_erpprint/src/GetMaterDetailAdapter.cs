/*
 * Binds the rows of a material-requisition detail DataTable to list items and lets each item pass
 * its row to the hosting GetMaterDetailActivity. GetView inflates or reuses an item view and
 * caches its child widgets in a ViewHolder kept in the view's Tag. It then fills them from the row
 * at that position: item name, code, unit, batch, barcode, piece count, and the required and
 * scanned quantities. The scanned quantity (pdanum) compared with the required quantity (quanty)
 * picks the status text and whether the item's button is enabled. Clicking the button writes the
 * position, item name and detail id into the activity's fields and then calls its ManualOutOne.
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
    public class GetMaterDetailAdapter : BaseAdapter<DataTable>
    {

        /// <summary>
        /// Source rows for the list; Count and each GetView read from this table, so the number of
        /// items shown follows its row count.
        /// </summary>
        private DataTable tables;
        /// <summary>
        /// At click time this must be a GetMaterDetailActivity, because the button handler casts it
        /// to that type.
        /// </summary>
        private Activity context;
        /// <summary>
        /// Time of the last accepted button click. It is one field for the whole adapter, so a
        /// single 200 ms debounce window covers every item in the list.
        /// </summary>
        private DateTime clickDate;

        public GetMaterDetailAdapter(Activity context, DataTable tables)
        {
            this.tables = tables;
            this.context = context;
        }


        public override int Count => tables.Rows.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Returns the whole table whatever the position is; callers index Rows themselves.
        /// </summary>
        public override DataTable this[int position]
        {
            get { return tables; }
        }

        /// <summary>
        /// 实现父类的方法
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// 系统自动调用返回指定行的view,方法的参数是系统自动传进去的,相当于该类的回调方法
        /// convertView用来记载复用view,销毁view,parent表示的是父view
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A non-null convertView is a recycled item whose Tag already holds its ViewHolder, so
            // only the data binding below is redone.
            View view = convertView;
            ViewHolder holder = null;
            if (convertView == null)
            {

                //返回一个指定xml布局文件的view, 可以用来实例化在另外一个layout里的新的layout.
                view = context.LayoutInflater.Inflate(Resource.Layout.listview_getmaterdetail, null);
                int tag =(int)view.Tag;
                holder = new ViewHolder();
                holder.outno = view.FindViewById<TextView>(Resource.Id.tv_content);
              
                holder.cus = view.FindViewById<TextView>(Resource.Id.tv_cus);
                holder.outdate = view.FindViewById<TextView>(Resource.Id.tv_date);

                holder.totalpiece = view.FindViewById<TextView>(Resource.Id.tv_bian);
                holder.totalnum = view.FindViewById<TextView>(Resource.Id.tv_quanty);
                holder.pdanum = view.FindViewById<TextView>(Resource.Id.tv_realnum);
                holder.type = view.FindViewById<TextView>(Resource.Id.tv_total);
                holder.barcode = view.FindViewById<TextView>(Resource.Id.tv_barcode);
                holder.submit = view.FindViewById<Button>(Resource.Id.btn_submit);
                holder.pos = position;
                    
                view.Tag = holder;
            }

            else
            {
                //复用已有的view，减少times.的创建。优化效率。
                holder = (ViewHolder)convertView.Tag;
            }
            // Columns are read as strings. A DBNull value becomes an empty string through
            // ToString, while ?. only guards against a null object, so the empty checks below
            // catch missing database values.
            string ls_gm_no= this.tables.Rows[position]["gm_no"]?.ToString();
            string ls_gm_detailid = this.tables.Rows[position]["gm_detailid"]?.ToString();
            string ls_quanty = this.tables.Rows[position]["quanty"]?.ToString();//数量
            string ls_specnum = this.tables.Rows[position]["specnum"]?.ToString();//规格
            string ls_barcode = this.tables.Rows[position]["barcode"]?.ToString();//条码
            

            string ls_goo_code = this.tables.Rows[position]["goo_code"]?.ToString();//品种编码
            string ls_goo_name = this.tables.Rows[position]["goo_name"]?.ToString();//品种名称
            string ls_goo_no = this.tables.Rows[position]["goo_no"]?.ToString();//品种款号
            string ls_goo_content = this.tables.Rows[position]["content"]?.ToString();//品种品名
            string ls_goo_unit = this.tables.Rows[position]["goo_unit"]?.ToString();//品种单位
            string ls_batchseq = this.tables.Rows[position]["batchseq"]?.ToString();//品种批次
            // When the barcode column is null or empty, the style number (goo_no) is shown in its
            // place.
            if (string.IsNullOrEmpty(ls_barcode))
            {
                ls_barcode = this.tables.Rows[position]["goo_no"]?.ToString();//若条码为空则条码取款号
            }
            // decimal.TryParse sets its out value to 0 when it fails, so these starting values of
            // 1 do not survive. An unparsable quanty reads as 0. An unparsable or zero specnum is
            // reset to 1 below, so the piece division never divides by zero.
            decimal ldc_quanty = 1;
            decimal ldc_num = 1;
            decimal.TryParse(ls_quanty, out ldc_quanty);
            decimal.TryParse(ls_specnum, out ldc_num);
            if (ldc_num == 0)
            {
                ldc_num = 1;
            }
            holder.outno.Text = ls_goo_name;
           
            holder.type.Tag = ls_gm_detailid;
            holder.cus.Text = ls_goo_no + "-" + ls_goo_content+"/"+ ls_goo_unit;
            holder.outdate.Text = "批次:" + ls_batchseq;
            holder.barcode.Text = "条码:" + ls_barcode;
            // Pieces are the quantity divided by the per-piece spec count, shown with up to three
            // decimals: quanty 24 and specnum 6 give "4件", and quanty 25 with specnum 6 gives
            // "4.167件".
            holder.totalpiece.Text = (ldc_quanty / ldc_num).ToString("0.###") + "件";
            holder.totalnum.Text = ldc_quanty.ToString("0.###");
            string ls_pdanum = this.tables.Rows[position]["pdanum"]?.ToString();
            decimal ldc_pdanum = 0;
            decimal.TryParse(ls_pdanum, out ldc_pdanum);
            holder.pdanum.Text = ldc_pdanum.ToString("0.###");
            // The three blocks below are separate ifs, not else-ifs. With quanty 10, pdanum 0
            // gives 未处理, 3 gives 未扫完 and 10 gives 已扫完 with the button greyed out and disabled.
            // With quanty 0 and pdanum 0, both the first and last blocks run, and the last leaves
            // the row as 已扫完.
            if(holder.type.Tag?.ToString() == ls_gm_detailid)
            {
                if (ldc_pdanum <= 0)
                {
                    holder.type.Text = "未处理";
                    holder.submit.Text = "录尾数";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Android.Graphics.Color.White);
                    holder.submit.SetBackgroundResource(Resource.Drawable.btn);
                }
                if (ldc_pdanum > 0 && ldc_pdanum< ldc_quanty )
                {
                    holder.type.Text = "未扫完";
                    holder.submit.Text = "录尾数";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Android.Graphics.Color.White);
                    holder.submit.SetBackgroundResource(Resource.Drawable.btn);
                }
                if (ldc_pdanum >= ldc_quanty)
                {
                    holder.type.Text = "已扫完";
                    holder.submit.Text = "已扫完";
                    holder.submit.Enabled = false;
                    holder.submit.SetTextColor(Android.Graphics.Color.Gray);
                    holder.submit.SetBackgroundResource(Resource.Drawable.test);
                }
            }
            

            // The handler captures this call's position, detail id and holder. A click within 200
            // ms of the previously accepted click (clickDate) is ignored. Otherwise clickDate is
            // reset, and the activity receives the row's position, name and detail id before
            // ManualOutOne processes that row.
            holder.submit.Click += (object sender, EventArgs args) => {
                if (holder.type.Tag?.ToString() == ls_gm_detailid)
                {
                    double mm = Math.Abs((DateTime.Now - clickDate).TotalMilliseconds);
                    if (mm < 200)
                    {
                        return;
                    }
                    clickDate = DateTime.Now;
                    ((GetMaterDetailActivity)context).position = position;
                    ((GetMaterDetailActivity)context).gooname = holder.outno.Text;
                    ((GetMaterDetailActivity)context).gm_detailid= holder.type.Tag?.ToString();
                    // Shows the chosen item's name in the activity's own tv_msg text view.
                    TextView textView = context.FindViewById<TextView>(Resource.Id.tv_msg);
                    textView.Text = holder.outno.Text;
                    AdapterView.ItemClickEventArgs item = new AdapterView.ItemClickEventArgs(null, view, position, 0);
                    (context as GetMaterDetailActivity).ManualOutOne(position);
                }
            };

            return view;
        }


        /// <summary>
        /// Holds the child widgets of one inflated item so that reuse skips the FindViewById
        /// lookups. It derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {

            public Android.Widget.TextView outno;
            public TextView cus;
            public TextView outdate;
            public TextView totalpiece;
            public TextView totalnum;
            public TextView type;
            public TextView pdanum;
            public TextView barcode;
            public Button submit;
            public int pos;
        }
    }
}
