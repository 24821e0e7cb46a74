/*
 * Wraps the ERP server calls that a handheld client uses for batches, material plans, shipments,
 * stock, product photos and printers. Each method packs its inputs into a string-keyed or
 * table-keyed parameter dictionary, calls a named server object and method through ERPcommClient
 * with a descriptive caption, then unpacks the reply into out parameters. Success is reported by
 * returning the string "OK". Any other return value is an error message for display, and the out
 * values are then empty, null or defaults. The methods share no state and can be called in any
 * order.
 */
using baseclass;
using System;
using System.Collections.Generic;
using System.Data;
using static Android.Views.View;

namespace erp.print
{
    class ERPGet
    {
        /// <summary>
        /// Asks the server for the batch to use when printing a first check for a goods code in a
        /// stock location, sending num and printNum as text and asc as N. On success, detailid is
        /// parsed from the reply. If either the batch number or the valid date is blank, a batch
        /// number made from today's date as yyyyMMdd and a valid date three years from now are
        /// substituted, so the caller still gets printable values. A missing detailid is an error
        /// even when a batch was found.
        /// </summary>
        public static string GetFirstCheck(string stockcode, string goocode, int num, int printNum, out string batchseq, out DateTime validdate, out int detailid)
        {
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("stockcode", stockcode);
            lds_Param.Add("goo_code", goocode);
            lds_Param.Add("num", num.ToString());
            lds_Param.Add("printnum", printNum.ToString());
            lds_Param.Add("asc", "N");
            // GetDataTableReturn either produces the result table or returns false together with
            // the server's error text.
            string result = ERPcommClient.RunSrc("n_batch_find", "of_GetBath_Num", lds_Param, "取到批次信息", null);
            string str_error;
            DataTable adtr;
            if (!ERPcommClient.GetDataTableReturn(result, out adtr, out str_error))
            {
                // Out parameters must be assigned on every return path, so each failure resets
                // them to empty, the minimum date and zero.
                batchseq = ""; validdate = DateTime.MinValue; detailid = 0;
                return str_error;
            }
            DataTable adt = null;
            // Extracting the inner "table" is guarded here; any exception becomes a message
            // prefixed with the Chinese words for conversion error.
            try
            {
                adt = ERPcommClient.GetSelectTable(adtr, "table");
            }
            catch (Exception ex)
            {
                batchseq = ""; validdate = DateTime.MinValue; detailid = 0;
                return "转换出错:" + ex.Message;
            }

            batchseq = gydatatable.of_GetData(adt, 0, "BatchSeq", "", true);
            string sValiddate = gydatatable.of_GetData(adt, 0, "ValidDate", "", true);
            string sDetailid = gydatatable.of_GetData(adt, 0, "detailid", "", true);
            if (string.IsNullOrEmpty(sDetailid))
            {
                batchseq = ""; validdate = DateTime.MinValue; detailid = 0;
                return "未获取到明细ID";
            }
            detailid = GyConvert.of_ToInt32(sDetailid);
            // Both fields must be present to use the server's batch; if only one is present, the
            // code falls back to the generated pair.
            if (!string.IsNullOrEmpty(batchseq) && !string.IsNullOrEmpty(sValiddate))
            {
                batchseq = batchseq;
                validdate = GyConvert.of_ToDatetime(sValiddate);
            }
            else
            {
                // In the generated fallback, the batch number is the current local date in eight
                // digits, and the valid date is the current moment plus three years, including the
                // time of day.
                batchseq = DateTime.Now.ToString("yyyyMMdd");
                validdate = DateTime.Now.AddYears(3);
            }
            return "OK";
        }
        /// <summary>
        /// Follows the same flow as GetFirstCheck but for returned material, calling
        /// of_GetBath_BackMater with the shop code and gettype backmater added. The valid date
        /// comes back as text rather than a DateTime: the server's string unchanged on success, or
        /// a date formatted with a midnight time part on failure and on fallback.
        /// </summary>
        public static string GetBackCheck(string stockcode, string shop, string goocode,int num, int printNum, out string batchseq, out string validdate, out int  detailid)
        {
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("stockcode", stockcode);
            lds_Param.Add("goo_code", goocode);
            lds_Param.Add("num", num.ToString());
            lds_Param.Add("printnum", printNum.ToString());
            lds_Param.Add("gettype", "backmater");
            lds_Param.Add("shop", shop);
            lds_Param.Add("asc", "N");
            string result = ERPcommClient.RunSrc("n_batch_find", "of_GetBath_BackMater", lds_Param, "取到批次信息", null);
            string str_error;
            DataTable adtr;
            if (!ERPcommClient.GetDataTableReturn(result, out adtr, out str_error))
            {
                // On failure, validdate holds the minimum date in this text format rather than an
                // empty string, so an emptiness check does not detect failure.
                batchseq = ""; validdate = DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00"); detailid = 0;
                return str_error;
            }
            DataTable adt = null;
            try
            {
                adt = ERPcommClient.GetSelectTable(adtr, "table");
            }
            catch (Exception ex)
            {
                batchseq = ""; validdate = DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00"); detailid = 0;
                return "转换出错:" + ex.Message;
            }

            batchseq = gydatatable.of_GetData(adt, 0, "BatchSeq", "", true);
            string sValiddate = gydatatable.of_GetData(adt, 0, "ValidDate", "", true);
            string sDetailid = gydatatable.of_GetData(adt, 0, "detailid", "", true);
            if (string.IsNullOrEmpty(sDetailid))
            {
                batchseq = ""; validdate = DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00"); detailid = 0;
                return "未获取到明细ID";
            }
            detailid = GyConvert.of_ToInt32(sDetailid);
            if (!string.IsNullOrEmpty(batchseq) && !string.IsNullOrEmpty(sValiddate))
            {
                batchseq = batchseq;
                validdate = sValiddate;
            }
            else
            {
                batchseq = DateTime.Now.ToString("yyyyMMdd");
                // The fallback keeps only the day from three years ahead; the time part is the
                // fixed text in the format.
                validdate = DateTime.Now.AddYears(3).ToString("yyyy-MM-dd 00:00:00");
            }
            return "OK";
        }
        /// <summary>
        /// Fetches the packaging-material plan rows for a bill, upper-casing the bill number before
        /// sending. On failure, table is an empty DataTable rather than null. Exceptions from
        /// extracting the inner table are not caught here and reach the caller.
        /// </summary>
        public static string GetPlanDetail(string billno, string billtype, out DataTable table)
        {
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("billno", billno.ToUpper());
            lds_Param.Add("billtype", billtype);
            string result = ERPcommClient.RunSrc("n_cst_getMaterPlan", "Of_GetPlanDetail", lds_Param, "获取包材领料计划", null);
            string str_error = "";
            DataTable ds;
            if (!ERPcommClient.GetDataTableReturn(result, out ds, out str_error))
            {
                table = new DataTable();
                return str_error;
            }
            DataTable adt = ERPcommClient.GetSelectTable(ds, "table");
            table = adt;
            return "OK";
        }
        /// <summary>
        /// 原料领料单
        /// </summary>
        /// <param name="billno"></param>
        /// <param name="adt_main"></param>
        /// <param name="adt_detail"></param>
        /// <returns></returns>
        public static string GetMaterPlanMain(string billno, out DataTable adt_main,out DataTable adt_detail)
        {
            // Raw material requisition: sends a table built by of_AddColumn, with a billno column
            // holding the bill number, under the key main, and reads main and detail tables back.
            // The outs start as null, so an error return leaves both null.
            adt_main = null;
            adt_detail = null;
            DataTable adt = new DataTable();
            gydatatable.of_AddColumn(adt, "billno", billno);
            SafeDictionary<string, DataTable> parm = new SafeDictionary<string, DataTable>();
            parm.Add("main", adt);
            SafeDictionary<string, DataTable> adtReturn = new SafeDictionary<string, DataTable>();
            string result = ERPcommClient.RunSrc_DictDatatable("n_cst_getmaterplanmain", "Of_GetMaterPlan", parm, "pda.获取原料领料计划", out adtReturn);
            if (result != "OK")
            {
                return result;
            }
            adt_main = adtReturn["main"];
            adt_detail = adtReturn["detail"];
            return "OK";
        }
        /// <summary>
        /// Gets the inspection notice detail for a detail id, such as one produced by GetFirstCheck
        /// or GetBackCheck. adt_rc is null on failure.
        /// </summary>
        public static string GetBatchFind(string detailid, out DataTable adt_rc)
        {
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("detailid", detailid);
            lds_Param.Add("asc", "N");
            string result = ERPcommClient.RunSrc("n_batch_find", "of_GetCheckNotice_Detail", lds_Param, "取到送检信息", null);
            string str_error;
            DataTable adtr;
            if (!ERPcommClient.GetDataTableReturn(result, out adtr, out str_error))
            {
                adt_rc = null;
                return  str_error;
            }
            DataTable adt = ERPcommClient.GetSelectTable(adtr, "table");
            adt_rc = adt;
            return "OK";
        }
        /// <summary>
        /// Lists batch-level stock for a goods code. The table is null on failure, and extraction
        /// exceptions propagate to the caller.
        /// </summary>
        public static string GetBatchStockNum(string goocode, out DataTable adt_rc)
        {
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("goocode", goocode);
            string result = ERPcommClient.RunSrc("n_batch_find", "of_BatchStockNum", lds_Param, "获取批次库存明细信息", null);
            string str_error;
            DataTable adtr;
            if (!ERPcommClient.GetDataTableReturn(result, out adtr, out str_error))
            {
                adt_rc = null;
                return str_error;
            }
            DataTable adt = ERPcommClient.GetSelectTable(adtr, "table");
            adt_rc = adt;
            return "OK";
        }
        /// <summary>
        /// Gets the stock ledger for a goods code and store over a window from one year before now
        /// to tomorrow, with the dates sent as yyyy-MM-dd and dellast sent as Y. It calls
        /// RunSrcMult rather than RunSrc, but the reply is unpacked the same way.
        /// </summary>
        public static string GetBatchStockChange(string goocode,string store, out DataTable adt_rc)
        {
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("goo_code", goocode);
            lds_Param.Add("stockcode", store);
            lds_Param.Add("dellast", "Y");

            lds_Param.Add("begindate", DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd"));
            // Ending the window at tomorrow keeps today's entries in range even if the server
            // excludes the end date.
            lds_Param.Add("enddate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
            string result = ERPcommClient.RunSrcMult("n_cst_stockchange_ch", "of_retrieve_datatable", lds_Param, "获取库存流水账信息", null);
            string str_error;
            DataTable adtr;
            if (!ERPcommClient.GetDataTableReturn(result, out adtr, out str_error))
            {
                adt_rc = null;
                return str_error;
            }
            DataTable adt = ERPcommClient.GetSelectTable(adtr, "table");
            adt_rc = adt;
            return "OK";
        }
        /// <summary>
        /// 取ftp账号
        /// </summary>
        /// <param name="usertype">默认类型goosnap,装修mindspace</param>
        /// <param name="adt_rc"></param>
        /// <returns></returns>
        public static string GetFtpUser(string usertype, out DataTable adt_rc)
        {
            // Requests the FTP account row for a user type and the current company name taken from
            // ErpEntity.ComName. The table is null on failure.
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("usertype", usertype);
            lds_Param.Add("comname", ErpEntity.ComName);
            string result = ERPcommClient.RunSrc("n_goodsno_photo", "of_GoodsImg_User", lds_Param, "获取FTP账号信息", null);
            string str_error;
            DataTable ds;
            if (!ERPcommClient.GetDataTableReturn(result, out ds, out str_error))
            {
                adt_rc = null;
                return str_error;
            }
            DataTable adt = ERPcommClient.GetSelectTable(ds, "table");
            adt_rc = adt;
            string strJosn = Json.DataTableToJson(adt) ?? "";
            return "OK";
        }
        /// <summary>
        /// 获取产品图片信息
        /// </summary>
        /// <param name="goocode">产品编码</param>
        /// <param name="adt_rc"></param>
        /// <returns></returns>
        public static string GetGoodsImg(string goocode, out DataTable adt_rc)
        {
            // Fetches photo records for a goods code. Like GetFirstCheck, it turns an extraction
            // exception into a conversion-error message and leaves a null table.
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            lds_Param.Add("goocode", goocode);
            string result = ERPcommClient.RunSrc("n_goodsno_photo", "of_Get_GoodsImg", lds_Param, "获取产品图片信息", null);
            string str_error;
            DataTable ds;
            if (!ERPcommClient.GetDataTableReturn(result, out ds, out str_error))
            {
                adt_rc = null;
                return str_error;
            }
            try
            {
                DataTable adt = ERPcommClient.GetSelectTable(ds, "table");
                adt_rc = adt;
            }
            catch (Exception ex)
            {
                adt_rc = null;
                return  "转换出错:" + ex.Message;
            }
            return "OK";
        }
        /// <summary>
        /// 获取照片类型
        /// </summary>
        /// <param name="as_type"></param>
        /// <returns></returns>
        public static string GetGoodsImgType(out List<string> as_type)
        {
            // Fills as_type with the trimmed itemvalue of each returned row, in row order. If the
            // reply has no rows, five built-in Chinese labels (front, back, side, full case,
            // other) are used instead and the method still reports OK. On a server error, as_type
            // is null.
            as_type = new List<string>();
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            string result = ERPcommClient.RunSrc("n_goodsno_photo", "of_Get_GoodsImgType", lds_Param, "获取产品图片类型信息", null);
            string str_error;
            DataTable ds;
            if (!ERPcommClient.GetDataTableReturn(result, out ds, out str_error))
            {
                as_type = null;
                return str_error;
            }
            DataTable adt = ERPcommClient.GetSelectTable(ds, "table");
            if (adt == null || adt.Rows.Count == 0)//默认五个类型
            {
                as_type = new List<string> { "正面", "背面", "侧面", "整箱", "其他" };
                return "OK";
            }
            foreach (DataRow dr in adt.Rows)
            {
                // A DBNull itemvalue becomes an empty string here, because DBNull.ToString returns
                // an empty string.
                as_type.Add(dr["itemvalue"].ToString().Trim());
            }
            return "OK";
        }
        /// <summary>
        /// 获取共享打印机
        /// </summary>
        /// <param name="as_ptint"></param>
        /// <returns></returns>
        public static string GetSharePint(out Dictionary<string,string> as_ptint)
        {
            // Builds a map from printer name to user name for shared printers, using
            // RunSrc_ReturnDatatable, which yields the table directly. An error and an empty
            // result both leave as_ptint null, but only the error returns something other than OK,
            // so callers must null-check even after OK.
            as_ptint = new Dictionary<string, string>();
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            DataTable adt_rc;
            string rc = ERPcommClient.RunSrc_ReturnDatatable("n_printTask", "GetPrintShare", lds_Param, "获取共享打印机信息", out adt_rc);
            if (rc != "OK")
            {
                as_ptint = null;
                return rc;
            }
            if (adt_rc == null || adt_rc.Rows.Count == 0)
            {
                as_ptint = null;
                return "OK";
            }
            foreach (DataRow dr in adt_rc.Rows)
            {
                string username = gydatatable.of_GetData(dr, "username", "", true);
                string printname = gydatatable.of_GetData(dr, "printname", "", true);
                // When several rows share a printer name, the first row's user is kept; later
                // duplicates are skipped instead of throwing on Add.
                if (!as_ptint.ContainsKey(printname))
                {
                    as_ptint.Add(printname, username);
                }
            }
            return "OK";
        }
        //获取出货单
        public static string GetOutOne(string billno, out DataTable adt_main, out DataTable adt_detail)
        {
            // Loads a shipment bill by number, using the same request shape as GetMaterPlanMain
            // and expecting main and detail tables back. Both outs stay null on error.
            adt_main = null;
            adt_detail = null;
            DataTable adt = new DataTable();
            gydatatable.of_AddColumn(adt, "billno", billno);
            SafeDictionary<string, DataTable> parm = new SafeDictionary<string, DataTable>();
            parm.Add("main", adt);
            SafeDictionary<string, DataTable> adtReturn = new SafeDictionary<string, DataTable>();
            string result = ERPcommClient.RunSrc_DictDatatable("n_outone_pda", "Of_GetOutOne", parm, "pda.获取出货单", out adtReturn);
            if (result != "OK")
            {
                return result;
            }
            adt_main = adtReturn["main"];
            adt_detail = adtReturn["detail"];
            return "OK";
        }
        /// <summary>
        /// 取出货汇总单
        /// </summary>
        /// <param name="billno"></param>
        /// <param name="adt_total"></param>
        /// <param name="adt_many"></param>
        /// <param name="adt_traffic"></param>
        /// <returns></returns>
        public static string GetOutOneTotal(string billno, out DataTable adt_total, out DataTable adt_many, out DataTable adt_traffic)
        {
            // Gets the shipment summary for a bill. The reply must carry total, many and traffic
            // tables, which are copied to the matching outs; all three stay null on error.
            adt_total = null;
            adt_many = null;
            adt_traffic = null;
            DataTable adt = new DataTable();
            gydatatable.of_AddColumn(adt, "billno", billno);
            SafeDictionary<string, DataTable> parm = new SafeDictionary<string, DataTable>();
            parm.Add("main", adt);
            SafeDictionary<string, DataTable> adtReturn = new SafeDictionary<string, DataTable>();
            string result = ERPcommClient.RunSrc_DictDatatable("n_outone_pda", "Of_GetOutOneTotal", parm, "pda.获取出货汇总单", out adtReturn);
            if (result != "OK")
            {
                return result;
            }
            adt_total = adtReturn["total"];
            adt_many = adtReturn["many"];
            adt_traffic = adtReturn["traffic"];
            return "OK";
        }
        /// <summary>
        /// 获取入库单
        /// </summary>
        /// <param name="detailid"></param>
        /// <param name="adt_rc"></param>
        /// <returns></returns>
        public static string  GetInputOne(string detailid, out SafeDictionary<string, DataTable> adt_rc)
        {
            // Passes back the whole dictionary of tables for the input bill identified by
            // detailid, leaving the caller to choose the keys. adt_rc is null on error.
            DataTable adt = new DataTable();
            gydatatable.of_AddColumn(adt, "detailid", detailid);
            SafeDictionary<string, DataTable> parm = new SafeDictionary<string, DataTable>();
            parm.Add("main", adt);
            SafeDictionary<string, DataTable> adtReturn = new SafeDictionary<string, DataTable>();
            string result = ERPcommClient.RunSrc_DictDatatable("n_inputone_print", "of_GetInputOne", parm, "打印入库单", out adtReturn);
            if (result != "OK")
            {
                adt_rc = null;
                return result;
            }
            adt_rc = adtReturn;
            return "OK";
        }
        /// <summary>
        /// 检查单
        /// </summary>
        /// <param name="adt_rc"></param>
        /// <returns></returns>
        public static string CheckGoods( out DataTable adt_rc)
        {
            // Sends no parameters and takes the check result table from GetResult. adt_rc is null
            // on failure.
            SafeDictionary<string, string> lds_Param = new SafeDictionary<string, string>();
            string result = ERPcommClient.RunSrc("n_CheckProfileMain", "GetResult", lds_Param, "获取FTP账号信息", null);
            string str_error;
            DataTable ds;
            if (!ERPcommClient.GetDataTableReturn(result, out ds, out str_error))
            {
                adt_rc = null;
                return str_error;
            }
            DataTable adt = ERPcommClient.GetSelectTable(ds, "table");
            adt_rc = adt;
            string strJosn = Json.DataTableToJson(adt) ?? "";
            return "OK";
        }
    }
}
