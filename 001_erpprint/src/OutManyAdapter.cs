/*
 * Renders each order line from the DataTable built by OutManyActivity.GetData as a list item with
 * name, code/spec/unit, batch, barcode, piece count, total quantity and recorded quantity, plus a
 * status label and a manual-ship button. The status comes from comparing the recorded sum pdanum
 * with the line quantity num: nothing recorded, partly recorded, or complete, and complete
 * disables the button. The button handler writes the row's position, name and line id into the
 * owning OutManyActivity and calls its ManualOutOne, so the context must be that activity. Views
 * are recycled through a ViewHolder kept in each view's Tag.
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
    public class OutManyAdapter : BaseAdapter<DataTable>
    {
        private DataTable tables;
        private Activity context;

        /// <summary>
        /// Time of the last accepted button click, shared by every row; a click within 200 ms of it
        /// is ignored.
        /// </summary>
        private DateTime clickDate;

        public OutManyAdapter(Activity context, DataTable tables)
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
                view = context.LayoutInflater.Inflate(Resource.Layout.outmany_item, null);
                //初始化Holder参数
                holder = new ViewHolder();
                holder.outno = view.FindViewById<TextView>(Resource.Id.outmany_list_item_outno);
                holder.cus = view.FindViewById<TextView>(Resource.Id.outmany_list_item_cus);
                holder.outdate =view.FindViewById<TextView>(Resource.Id.outmany_list_item_date);
                holder.totalpiece = view.FindViewById<TextView>(Resource.Id.outmany_list_item2_1);
                holder.totalnum = view.FindViewById<TextView>(Resource.Id.outmany_list_item2_2);
                holder.pdanum = view.FindViewById<TextView>(Resource.Id.outmany_list_item2_3);
                holder.type = view.FindViewById<TextView>(Resource.Id.outmany_list_item2_4);
                holder.barcode = view.FindViewById<TextView>(Resource.Id.outmany_list_item_barcode);
                holder.submit = view.FindViewById<Button>(Resource.Id.outmany_list_item_submit);
                holder.pos = position;
                //取得对应的值存储到holder，并设置Tag，这样就把样式和值绑定在一起
                view.Tag = holder;
            }
            else
            {
                //调用Tag取值
                holder = (ViewHolder)view.Tag;
            }
            string ls_outno = tables.Rows[position]["out_no"]?.ToString();
            string ls_outmanyid = tables.Rows[position]["outmanyid"]?.ToString();
            string ls_num = tables.Rows[position]["num"]?.ToString();
            string ls_specnum = tables.Rows[position]["specnum"]?.ToString();
            string ls_barcode = tables.Rows[position]["barcode"]?.ToString();
            string ls_gooscode = tables.Rows[position]["goo_code"]?.ToString();
            string ls_gooname = tables.Rows[position]["goo_name"]?.ToString();
            string ls_gooNo = tables.Rows[position]["goo_no"]?.ToString();
            string ls_memo = tables.Rows[position]["manymemo"]?.ToString();
            string ls_spec = tables.Rows[position]["content"]?.ToString();
            string ls_unit = tables.Rows[position]["goo_unit"]?.ToString();
            string ls_batchseq = tables.Rows[position]["batchseq"]?.ToString();
            // When the goods has no barcode, the item number is shown in its place.
            if (string.IsNullOrEmpty(ls_barcode))
            {
                ls_barcode = tables.Rows[position]["goo_no"]?.ToString();
            }

            // TryParse overwrites the initial 1 with 0 on failure, so a blank specnum becomes 0
            // and the next check resets it to 1. For example, num 48 with specnum 12 shows 4
            // pieces, and with a blank specnum it shows 48.
            Decimal num = 1;
            Decimal specNum = 1;
            Decimal.TryParse(ls_num, out num);
            Decimal.TryParse(ls_specnum, out specNum);
            if (specNum == 0) specNum = 1;
            holder.outno.Text = ls_gooname + " " + ls_memo;
            // The line id is kept in the status label's Tag; the button handler reads it back as
            // the outmanyid it passes to the activity.
            holder.type.Tag = ls_outmanyid;
            holder.cus.Text= ls_gooNo + "-"+ls_spec + "/" + ls_unit;
            holder.outdate.Text = "批次:" + ls_batchseq;
            holder.barcode.Text = "条码:" + ls_barcode;
            holder.totalpiece.Text = (num / specNum).ToString("0.###") + "件";
            holder.totalnum.Text = num.ToString("0.###");


            //获取当前PDA刷入的当前明细行的数量
            string ls_pdanum = tables.Rows[position]["pdanum"]?.ToString();

            Decimal pdanum;
            Decimal.TryParse(ls_pdanum, out pdanum);

            holder.pdanum.Text = pdanum.ToString("0.###");

            if(holder.type.Tag?.ToString() == ls_outmanyid)//刷新后再判断该行是否被扫过并修改行状态
            {
                // Three ranges set the state: pdanum at or below 0, then between 0 and num, then
                // at or above num. A line with num 0 and nothing recorded matches both the first
                // and third checks, and the third, applied last, marks it complete with a disabled
                // grey button.
                if (pdanum <= 0)//初始默认状态 
                {
                    holder.type.Text = "未处理";
                    holder.submit.Text = "手动发货";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Android.Graphics.Color.White);
                    holder.submit.SetBackgroundResource(Resource.Drawable.roundbutton_blue);
                }

                if (pdanum > 0 && pdanum < num)//被扫描过且未满足出货数量的状态 
                {
                    holder.type.Text = "未扫完";
                    holder.submit.Text = "手动发货";
                    holder.submit.Enabled = true;
                    holder.submit.SetTextColor(Android.Graphics.Color.White);
                    holder.submit.SetBackgroundResource(Resource.Drawable.roundbutton_blue);
                }

                if (pdanum >= num)//被扫描过且满足出货数量的状态 
                {
                    holder.type.Text = "已扫完";
                    holder.submit.Text = "已扫完";
                    holder.submit.Enabled = false;
                    holder.submit.SetTextColor(Android.Graphics.Color.Gray);
                    holder.submit.SetBackgroundResource(Resource.Drawable.roundbutton_white);

                }
            }

            // The activity's position field is set before ManualOutOne runs, because the overlay's
            // submit later reads that field to find the row.
            holder.submit.Click += delegate (object sender, EventArgs args)
            {
                //防止快速、双击事件
                if (holder.type.Tag?.ToString() == ls_outmanyid)
                {
                    // clickDate starts at DateTime's default value, so the first click always
                    // passes this check.
                    if (Math.Abs((DateTime.Now - clickDate).TotalMilliseconds) < 200) return;
                    clickDate = DateTime.Now;

                    
                    ((OutManyActivity)context).position = position;
                    ((OutManyActivity)context).gooname = holder.outno.Text;
                    ((OutManyActivity)context).outmanyid = holder.type.Tag?.ToString();
                    TextView txt_pname= context.FindViewById<TextView>(Resource.Id.outonemain_checkgoodname);
                    txt_pname.Text = holder.outno.Text;
                    ((OutManyActivity)context).ManualOutOne(position);
                }
            };


            return view;
        }

        class ViewHolder : Java.Lang.Object
        {
            public TextView outno;//品名及备注
            public TextView cus;//编码、规格及单位
            public TextView outdate;//批次
            public TextView totalpiece;//总件数
            public TextView totalnum;//总数量
            public TextView type;
            public TextView pdanum;//扫描总数
            public TextView barcode;
            public Button submit;//提交
            public int pos;//行标
        }
    }
}
