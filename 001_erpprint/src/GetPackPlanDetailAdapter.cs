/*
 * Binds each row of a packaging-material plan detail DataTable to a list item. Each item shows the
 * item name, code, content and unit, batch, barcode, the quantity still to take and the quantity
 * counted on the handheld. GetView computes the remaining quantity as planned minus already taken,
 * converts it to pieces using the spec number, and picks a status label by comparing the handheld
 * count with it. The row's upload button hands the row's position, name and detail id to the
 * hosting GetPackPlanDetailActivity and calls its ManualOutOne, so the adapter must be hosted by
 * that activity. One click timestamp per adapter debounces taps across its rows.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Data;
using System.Security.Cryptography;
using Android.Graphics;

namespace erp.print
{
    //包材领料计划明细
    public class GetPackPlanDetailAdapter : BaseAdapter<DataTable>
    {
        /// <summary>
        /// The bound table; GetView indexes its rows directly by list position, so the list order
        /// is the table's row order.
        /// </summary>
        DataTable tables;
        Activity context;

        /// <summary>
        /// Time of the last accepted button tap, shared by all rows; a tap within 200 ms of it is
        /// ignored. It starts at DateTime.MinValue, so the first tap always passes.
        /// </summary>
        DateTime clickDate;
        public GetPackPlanDetailAdapter(Activity context, DataTable tables)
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

        /// <summary>
        /// Returns the whole table for every position rather than a single row.
        /// </summary>
        public override DataTable this[int position]
        {
            get { return tables; }
        }

        /// <summary>
        /// Always null, so callers must read rows through the indexer or the table itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;

            // A new row view is inflated and its child views are looked up once; a recycled view
            // reuses the holder stored in its Tag.
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.list_getpackplanoutone, null);

                var listItemTag = (int)view.Tag;

                holder = new ViewHolder();
                
                holder.outno = view.FindViewById<TextView>(Resource.Id.textView_pack_plan_outno);
                holder.cus = view.FindViewById<TextView>(Resource.Id.textView_get_plan_cus);
                holder.outdate = view.FindViewById<TextView>(Resource.Id.textView_get_plan_out_outdate);
                holder.totalpiece = view.FindViewById<TextView>(Resource.Id.textView_get_plan_totalpiece);
                holder.totalnum = view.FindViewById<TextView>(Resource.Id.textView_get_plan_total_num);
                holder.pdanum = view.FindViewById<TextView>(Resource.Id.textView_get_plan_out_pdanum);
                holder.type = view.FindViewById<TextView>(Resource.Id.textView_get_plan_out_type);
                holder.barcode = view.FindViewById<TextView>(Resource.Id.textView_get_plan_out_barcode);
                holder.submit = view.FindViewById<Button>(Resource.Id.list_speedin_no_submit);

                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }  //end convertView==null


            // Each field is read as text with a null-conditional ToString, so a DBNull value
            // becomes an empty string instead of throwing; the numeric fields are parsed further
            // below.
            string ls_billno = tables.Rows[position]["billno"]?.ToString();
            string ls_detailid = tables.Rows[position]["detailid"]?.ToString();
            string ls_plangetnum = tables.Rows[position]["plangetnum"]?.ToString();
            string ls_factgetnum = tables.Rows[position]["factgetnum"]?.ToString();
            string ls_spec = tables.Rows[position]["specnum"]?.ToString();
            string ls_barcode = tables.Rows[position]["barcode"]?.ToString();
            string ls_goocode = tables.Rows[position]["goo_code"]?.ToString();
            string ls_gooname = tables.Rows[position]["goo_name"]?.ToString();
            string ls_gooNo = tables.Rows[position]["goo_no"]?.ToString();
            string ls_content = tables.Rows[position]["content"]?.ToString();
            string ls_gooUnit = tables.Rows[position]["goo_unit"]?.ToString();
            string ls_batchseq = tables.Rows[position]["batchseq"]?.ToString();
            string ls_isup = tables.Rows[position]["isup"]?.ToString();
            string ls_isbarcode = tables.Rows[position]["isbarcode"]?.ToString();

            // Items without a barcode show their goo_no in its place.
            if (string.IsNullOrEmpty(ls_barcode))
            {
                ls_barcode = tables.Rows[position]["goo_no"]?.ToString();
            }

            decimal ld_plan = 0, ld_num = 0, ld_dealnum = 0, ld_spec = 1;

            // decimal.TryParse writes zero to its output when the text does not parse, so
            // unparsable plan or taken quantities count as 0 and the starting value of ld_spec is
            // overwritten.
            decimal.TryParse(ls_plangetnum, out ld_plan);
            decimal.TryParse(ls_factgetnum, out ld_num);
            decimal.TryParse(ls_spec, out ld_spec);
            // This also covers a spec that failed to parse or was negative, so the piece division
            // below never divides by zero.
            if (ld_spec < 1) { ld_spec = 1; } //规格为零 强制为1

            // Quantity still to take; for example, planned 100 and already taken 40 gives 60.
            ld_dealnum = ld_plan - ld_num;

            holder.outno.Text = ls_gooname;

            // Storing the detail id on the status view lets the click handler check that the row
            // still shows this detail.
            holder.type.Tag = ls_detailid;

            holder.cus.Text = ls_gooNo + "-" + ls_content + "/" + ls_gooUnit;
            holder.outdate.Text = "批次:" + ls_batchseq;
            holder.barcode.Text = "编码:" + ls_barcode;
            // Pieces are the remaining quantity divided by the spec, with at most three decimals:
            // 60 with spec 12 shows 5, and 60 with spec 25 shows 2.4.
            holder.totalpiece.Text = (ld_dealnum / ld_spec).ToString("0.###") + "件";
            holder.totalnum.Text = ld_dealnum.ToString("0.###");
            string ls_pdanum = tables.Rows[position]["pdanum"]?.ToString();
            decimal ld_pdanum = 0;
            decimal.TryParse(ls_pdanum, out ld_pdanum);
            holder.pdanum.Text = ld_pdanum.ToString("0.###");

            // The status comes from one of three ranges of the handheld count against the
            // remaining quantity: zero or less, between zero and the remaining amount, or at least
            // the remaining amount. Every branch enables the upload button with the same colours;
            // only the labels differ, and items flagged isbarcode N get the no-barcode labels
            // instead.
            if (holder.type.Tag?.ToString() == ls_detailid)
            { 
                if (ld_pdanum <= 0)
                {
                    holder.type.Text = "未处理";
              
                    holder.submit.Text = "上传";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Android.Graphics.Color.White);
                    holder.submit.SetBackgroundResource(Resource.Color.ok);
                    if (ls_isbarcode == "N")
                    {
                        holder.submit.Text = "无条码上传";
                        holder.type.Text = "无条码";
                    }
                }
                else if (ld_pdanum > 0 && ld_pdanum < ld_dealnum)
                {
                    holder.type.Text = "未扫完";
                    holder.submit.Text = "上传";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Android.Graphics.Color.White);
                    holder.submit.SetBackgroundResource(Resource.Color.ok);
                    if (ls_isbarcode == "N")
                    {
                        holder.submit.Text = "无条码上传";
                        holder.type.Text = "无条码";
                    }
                }
                else if (ld_pdanum >= ld_dealnum)
                {
                    holder.type.Text = "未上传";

                    holder.submit.Text = "上传";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Android.Graphics.Color.White);
                    holder.submit.SetBackgroundResource(Resource.Color.ok);
                    if (ls_isbarcode == "N")
                    {
                        holder.submit.Text = "无条码上传";
                        holder.type.Text = "无条码";
                    }
                }
            }

            // The handler captures this call's position and detail id. It tells the hosting
            // activity which row was chosen, copies the item name into that activity's
            // inout_totalnum view, then calls ManualOutOne with the position and true.
            holder.submit.Click += (object sender, EventArgs args) =>
            {
                if (holder.type.Tag?.ToString() == ls_detailid)
                {
                    // Because of Abs, a tap is also ignored when the clock has moved back by less
                    // than 200 ms since the last accepted tap.
                    var time = DateTime.Now - clickDate;
                    if (System.Math.Abs(time.TotalMilliseconds) < 200)
                    {
                        return;
                    }
                    clickDate = DateTime.Now;

                    ((GetPackPlanDetailActivity)context).position = position;
                    ((GetPackPlanDetailActivity)context).gooname = holder.outno.Text;
                    ((GetPackPlanDetailActivity)context).detailid = holder.type.Tag?.ToString();

                    var textView1 = context.FindViewById<TextView>(Resource.Id.inout_totalnum);
                    textView1.Text = holder.outno.Text;

                    AdapterView.ItemClickEventArgs e = new AdapterView.ItemClickEventArgs(null, view, position, 0);
                    ((GetPackPlanDetailActivity)context).ManualOutOne(position, true);
                }//end if ls_detailid
            };

            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in a View's Tag.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            public TextView outno;
            public TextView cus;
            public TextView outdate;
            public TextView totalpiece;
            public TextView totalnum;
            public TextView type;
            public TextView pdanum;
            public TextView barcode;
            public Button submit;
            /// <summary>
            /// Set only when the view is first inflated.
            /// </summary>
            public int pos;
        }   
    }
}
