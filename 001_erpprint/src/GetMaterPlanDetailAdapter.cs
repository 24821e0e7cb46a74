/*
 * Renders the detail rows of a requisition plan, one list item per DataTable row, for the activity
 * that loads the plan. GetView inflates a row view once and caches its text views in a ViewHolder
 * in the view's Tag. It then reads the row's columns through gydatatable.of_GetData by position
 * and fills the item with material number, unit, name, planned and actual quantities, the
 * remaining quantity, and a done or not-done label. Nothing is written back to the table.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Data;

namespace erp.print
{
    public class GetMaterPlanDetailAdapter : BaseAdapter<DataTable>
    {
        private DataTable tables;
        private Activity context;
        private DateTime clickDate;
        public GetMaterPlanDetailAdapter(Activity context, DataTable tables)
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
            // Returns the whole table for every position; the position argument is not used.
            get { return tables; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }
        private class ViewHolder : Java.Lang.Object
        {
            public TextView item_name;
            public TextView item_no;
            public TextView item_memo;
            public TextView item_num;
            public TextView item_type;
            public int pos;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;
            ViewHolder holder = null;
            string ls_detailid, ls_billno, ls_gcode, ls_goopiecenum, ls_goonum, ls_materno;
            string ls_planget, ls_factget, ls_plan_produceno, ls_produceid, ls_plan_gid;
            string ls_mainplanno, ls_batchseq, ls_validdate, ls_location, ls_maanum;
            string ls_name, ls_specunit, ls_done, ls_num, ls_reparaumtaernum, ls_backmaternum;
            // Only a fresh view is inflated; a recycled one brings its ViewHolder back through
            // Tag, so the lookups run once per view.
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.list_getmater_plan_item, null);
                int t = (int)view.Tag;
                holder = new ViewHolder();
                holder.item_name = view.FindViewById<TextView>(Resource.Id.getmatercode_item_head);
                holder.item_no = view.FindViewById<TextView>(Resource.Id.getmatermaincode_item_no);
                holder.item_memo = view.FindViewById<TextView>(Resource.Id.getmatermaincode_item_memo);
                holder.item_num = view.FindViewById<TextView>(Resource.Id.getmatermaincode_item_num);
                holder.item_type = view.FindViewById<TextView>(Resource.Id.getmatermaincode_item_loose);
                holder.pos = position;
                view.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)view.Tag;
            }

            // Every column is read from the row at this position; only MaterNo, materunit,
            // MaterName, PlanGetNum, FactGetNum and HaveGeted feed the display below.
            ls_detailid = baseclass.gydatatable.of_GetData(this.tables, position, "DetailID", "");
            ls_billno = baseclass.gydatatable.of_GetData(this.tables, position, "BillNo", "");
            ls_gcode = baseclass.gydatatable.of_GetData(this.tables, position, "goo_code", "");
            ls_goopiecenum = baseclass.gydatatable.of_GetData(this.tables, position, "GoodsPlanPieceNum", "");
            ls_goonum = baseclass.gydatatable.of_GetData(this.tables, position, "GoodsPlanNum", "");
            ls_materno = baseclass.gydatatable.of_GetData(this.tables, position, "MaterCode", "");
            ls_planget = baseclass.gydatatable.of_GetData(this.tables, position, "PlanGetNum", "");
            ls_factget = baseclass.gydatatable.of_GetData(this.tables, position, "FactGetNum", "");
            ls_plan_produceno = baseclass.gydatatable.of_GetData(this.tables, position, "produceplanno", "");
            ls_produceid = baseclass.gydatatable.of_GetData(this.tables, position, "ProduceID", "");
            ls_plan_gid = baseclass.gydatatable.of_GetData(this.tables, position, "getproducePlanID", "");
            ls_mainplanno = baseclass.gydatatable.of_GetData(this.tables, position, "MainPlanNo", "");
            ls_batchseq = baseclass.gydatatable.of_GetData(this.tables, position, "BatchSeq", "");
            ls_validdate = baseclass.gydatatable.of_GetData(this.tables, position, "ValidDate", "");
            ls_location = baseclass.gydatatable.of_GetData(this.tables, position, "Location", "");
            ls_maanum = baseclass.gydatatable.of_GetData(this.tables, position, "MaterNo", "");
            ls_name = baseclass.gydatatable.of_GetData(this.tables, position, "MaterName", "");
            ls_specunit = baseclass.gydatatable.of_GetData(this.tables, position, "materunit", "");
            ls_done = baseclass.gydatatable.of_GetData(this.tables, position, "HaveGeted", "");
            ls_num = baseclass.gydatatable.of_GetData(this.tables, position, "StockNum", "");
            ls_reparaumtaernum = baseclass.gydatatable.of_GetData(this.tables, position, "repairmaternum", "");
            ls_backmaternum = baseclass.gydatatable.of_GetData(this.tables, position, "backmaternum", "");
            decimal ld_planget, ld_factget;
            // Unparseable quantities become 0, and the remaining amount is plan minus actual with
            // no lower bound: plan 10 and actual 12.5 shows -2.5.
            decimal.TryParse(ls_planget, out ld_planget);
            decimal.TryParse(ls_factget, out ld_factget);
            decimal ld_remainget = ld_planget - ld_factget;
            holder.item_name.Text = string.Format("原料编码:{0} 单位:{1}", ls_maanum, ls_specunit);
            holder.item_no.Text = string.Format("原料名称:{0}", ls_name);
            // The format 0.###### drops trailing zeros and keeps at most six decimals, so 4.500000
            // shows as 4.5 and 7 as 7.
            holder.item_memo.Text = string.Format("计划领用:{0} 实际领用:{1}", ld_planget.ToString("0.######"),ld_factget.ToString("0.######"));
            holder.item_num.Text = ld_remainget.ToString("0.######");
            // The status comes from the HaveGeted flag, not from the quantities: " y " trims and
            // upper-cases to Y and shows 已领完, while anything else, including empty, shows 未领完.
            holder.item_type.Text = ls_done.Trim().ToUpper() == "Y" ? "已领完" : "未领完";
            return view;
        }
    }
}
