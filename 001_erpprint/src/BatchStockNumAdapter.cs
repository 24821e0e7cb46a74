/*
 * Holds three list adapters over DataTables for the batch stock screen. BatchStockNumAdapter lists
 * keyword search results from goodsno, each with a button that sets ai_position on the hosting
 * BatchStockNumActivity and calls its ManualOutOne. BatchStockItemAdapter shows one batch-stock
 * record per item and BatchStockChangeItemAdapter one stock movement per item, both inside the
 * overlay list, and neither handles taps. All three read cells by position through
 * gydatatable.of_GetData with an empty-string default and reuse inflated views through a
 * ViewHolder kept in the view's Tag.
 */
using System;
using System.Data;

using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.OS;
using Android.App;
using baseclass;

namespace erp.print
{
    public class BatchStockNumAdapter : BaseAdapter<DataTable>
    {
        DataTable Items;
        Activity context;

        /// <summary>
        /// Time of the last accepted tap, shared by every row; its initial DateTime.MinValue lets
        /// the first tap pass the 200 ms check.
        /// </summary>
        private DateTime clickDate;//点击时间

        public BatchStockNumAdapter(Activity context, DataTable items) : base()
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
            // Any position yields the whole table; GetView reads the row by position instead.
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
                view = context.LayoutInflater.Inflate(Resource.Layout.print_list_batchstockin, null);
                int mPosition = (int)view.Tag;

                holder = new ViewHolder();
                holder.gooname = view.FindViewById<TextView>(Resource.Id.list_main_allname);
                holder.goono = view.FindViewById<TextView>(Resource.Id.list_main_no);
                holder.content = view.FindViewById<TextView>(Resource.Id.list_main_content);
                holder.check = view.FindViewById<Button>(Resource.Id.list_main_btncheck);
                holder.pos = position;

                // Keeping the holder in Tag lets recycled views skip the FindViewById lookups.
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }

            string goo_code = gydatatable.of_GetData(Items,position, "goo_code", "");
            string goo_no = gydatatable.of_GetData(Items, position, "goo_no", "");//商品编号
            string goo_name = gydatatable.of_GetData(Items, position, "goo_name", "");//商品名称
            string goo_unit = gydatatable.of_GetData(Items, position, "goo_unit", "");//单位
            string specnum = gydatatable.of_GetData(Items, position, "specnum", "");//换算
            string content = gydatatable.of_GetData(Items, position, "content", "");//注释
            // An empty conversion value becomes 0, and unparsable text also leaves num_specnum at
            // 0; e.g. "24.00" formats as 24 under 0.##, giving "B200  24/carton".
            if (string.IsNullOrEmpty(specnum))
            {
                specnum = "0";
            }
            decimal num_specnum = 0;
            decimal.TryParse(specnum, out num_specnum);

            holder.gooname.Text = goo_name;
            holder.goono.Text = $"{goo_no}  {num_specnum.ToString("0.##")}/{goo_unit}";
            holder.content.Text = content;
            holder.check.Tag = goo_code;
            // The goods code is rewritten on each bind so the tap handler can check whether the
            // view still shows its row.
            holder.gooname.Tag = goo_code;
            holder.check.Click += delegate (object sender, EventArgs args)
            {
                // A recycled view keeps handlers from earlier binds; only the one whose captured
                // code matches the current row continues.
                if (holder.gooname.Tag.ToString() == goo_code)
                {
                    double db = (DateTime.Now - clickDate).TotalMilliseconds;
                    // Taps within 200 ms of the last accepted tap, on any row, are dropped;
                    // Math.Abs also drops a tap when the clock stepped back by less than 200 ms.
                    if (Math.Abs(db) < 200)
                    {
                        return;
                    }
                    else
                    {
                        // The accepted tap restarts the window, then the position is handed to the
                        // activity before ManualOutOne, which reads its row from ai_position; the
                        // context must be a BatchStockNumActivity.
                        clickDate = DateTime.Now;
                    }
                    (context as BatchStockNumActivity).ai_position = position;
                    (context as BatchStockNumActivity).ManualOutOne();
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


    /* 库存结果列表*/

    public class BatchStockItemAdapter : BaseAdapter<DataTable>
    {
        DataTable Items;
        Activity context;

        /// <summary>
        /// Shows the batch-stock rows from ERPGet.GetBatchStockNum; LoadStore creates it after
        /// checking the table has rows.
        /// </summary>
        public BatchStockItemAdapter(Activity context, DataTable items) : base()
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
                view = context.LayoutInflater.Inflate(Resource.Layout.listitem_goods, null);
                int mPosition = (int)view.Tag;

                holder = new ViewHolder();
                holder.name = view.FindViewById<TextView>(Resource.Id.odli_name);
                holder.detail = view.FindViewById<TextView>(Resource.Id.odli_spec);
                holder.memo = view.FindViewById<TextView>(Resource.Id.odli_memo);
                holder.pos = position;

                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }


            string goo_code = gydatatable.of_GetData(Items, position, "goo_code", "");
            string goo_no = gydatatable.of_GetData(Items, position, "goo_no", "");//商品编号
            string goo_name = gydatatable.of_GetData(Items, position, "goo_name", "");//商品名称
            string spec = gydatatable.of_GetData(Items, position, "spec", "");//单位
            string content = gydatatable.of_GetData(Items, position, "content", "");//注释
            // Numeric and date cells are converted through GyConvert before formatting.
            decimal specnum= GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "specnum", ""));
            string stoname = gydatatable.of_GetData(Items, position, "stoname", "");
            string batchseq = gydatatable.of_GetData(Items, position, "batchseq", "");
            DateTime validdate = GyConvert.of_ToDatetime(gydatatable.of_GetData(Items, position, "validdate", ""));
            string location = gydatatable.of_GetData(Items, position, "location", "");
            DateTime billdate = GyConvert.of_ToDatetime(gydatatable.of_GetData(Items, position, "billdate", ""));
            decimal notinnum= GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "notinnum", ""));
            decimal stocknum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "stocknum", ""));
            decimal confirmnum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "notconfirmnum", ""));

            // Each item has three lines: location; book stock and actual stock; batch and expiry
            // date.
            holder.name.Text = $"库位:{location}";
            // Actual stock comes from the notconfirmnum column. Both numbers are padded to 7
            // characters so the labels line up, e.g. 12.5 becomes "12.5" followed by three spaces.
            holder.detail.Text = $"账面库存:{stocknum.ToString("0.##").PadRight(7, ' ')}  实际库存:{confirmnum.ToString("0.##").PadRight(7, ' ')}";
            // The expiry date prints as eight digits, year then month then day.
            holder.memo.Text = $"批次:{batchseq}  有效期:{validdate.ToString("yyyyMMdd")}";

            return view;
        }

        private class ViewHolder : Java.Lang.Object
        {
            public TextView name;
            public TextView detail;
            public TextView memo;
            public int pos;
        }


    }

    /* 出库记录列表*/
    public class BatchStockChangeItemAdapter : BaseAdapter<DataTable>
    {
        DataTable Items;
        Activity context;

        /// <summary>
        /// Shows the stock movements from ERPGet.GetBatchStockChange; LoadStoreFlow adds the goo_no
        /// and goo_name columns before creating it.
        /// </summary>
        public BatchStockChangeItemAdapter(Activity context, DataTable items) : base()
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
                // Uses the same item layout as BatchStockItemAdapter, filling the three text views
                // with movement data.
                view = context.LayoutInflater.Inflate(Resource.Layout.listitem_goods, null);
                int mPosition = (int)view.Tag;

                holder = new ViewHolder();
                holder.name = view.FindViewById<TextView>(Resource.Id.odli_name);
                holder.detail = view.FindViewById<TextView>(Resource.Id.odli_spec);
                holder.memo = view.FindViewById<TextView>(Resource.Id.odli_memo);
                holder.pos = position;

                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }


            string goo_code = gydatatable.of_GetData(Items, position, "goo_code", "");
            string goo_no = gydatatable.of_GetData(Items, position, "goo_no", "");//商品编号
            string goo_name = gydatatable.of_GetData(Items, position, "goo_name", "");//商品名称
            DateTime changedate = GyConvert.of_ToDatetime(gydatatable.of_GetData(Items, position, "changedate", ""));
            decimal num= GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "num", ""));
            string billNo = gydatatable.of_GetData(Items, position, "billNo", "");
            string customerName = gydatatable.of_GetData(Items, position, "customerName", "");
            decimal outnum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "outnum", ""));
            decimal innum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "inNum", ""));
            string itemName = gydatatable.of_GetData(Items, position, "itemName", "");
            string batchseq = gydatatable.of_GetData(Items, position, "BatchSeq", "");
            string location = gydatatable.of_GetData(Items, position, "Location", "");
            DateTime validdate = GyConvert.of_ToDatetime(gydatatable.of_GetData(Items, position, "ValidDate", ""));
            decimal nowstocknum = GyConvert.of_ToDecimal(gydatatable.of_GetData(Items, position, "nowstocknum", ""));

            // First line: business type, date in yyyy-MM-dd form and bill number.
            holder.name.Text = $"业务:{itemName}  {changedate.ToString("yyyy-MM-dd")} {billNo}";
            // In, out and the balance from nowstocknum are each padded to 6 characters, followed
            // by the counterparty from customerName.
            holder.detail.Text = $"进:{innum.ToString("0.##").PadRight(6, ' ')}出:{outnum.ToString("0.##").PadRight(6, ' ')}结余:{nowstocknum.ToString("0.##").PadRight(6, ' ')}单位:{customerName}";
            // Third line: location, batch and expiry date as eight digits.
            holder.memo.Text = $"库位:{location}  批次:{batchseq}  有效期:{validdate.ToString("yyyyMMdd")}";

            return view;
        }

        private class ViewHolder : Java.Lang.Object
        {
            public TextView name;
            public TextView detail;
            public TextView memo;
            public int pos;
        }

    }

}
