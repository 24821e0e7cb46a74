// Stands in for the ERP server functions of the counting and material screens: the packing plan lines with the batches to take first.
using System.Data;
using baseclass;

namespace ErpServer
{
    public partial class Server
    {
        string PlanDetailBatches(Call c)
        {
            PlanDetail(c);
            DataTable t = c.Out["table"];
            t.Columns.Add("batchall", typeof(byte[]));
            foreach (DataRow r in t.Rows)
                r["batchall"] = Gybyte.DataTableToGyImByte(Query(@"select location,batchseq,validdate,stocknum from stock where goo_code=@p0 and stocknum>0
                    and stockcode=ifnull((select stockcode from materplan where detailid=@p1),stockcode) order by validdate,batchseq", r["goo_code"], r["detailid"]));
            return "OK";
        }
    }
}
