/*
 * Wraps ERP server calls made through ERPcommClient. Each static method packs its arguments into a
 * SafeDictionary of strings, or into a one-row DataTable stored under key "main". It then names a
 * server object and method, and unpacks the reply into out parameters. Methods return "OK" on
 * success and an error text otherwise; on failure the outs get empty defaults or null, so callers
 * must test the returned string before using them. Most string replies go through
 * GetDataTableReturn and then GetSelectTable with "table". Dictionary replies from
 * RunSrc_DictDatatable are read by key. The class holds no fields, so calls share no state and
 * need no order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Net.Sockets;
using baseclass;

namespace erp.print
{
    class ERPGet
    {

        /// <summary>
        /// Looks up the batch for a goods code in a stock through n_batch_find.of_GetBath_Num,
        /// reading only row 0 of the reply table. A missing detailid makes the call fail. A blank
        /// batch or validity makes the method generate both values from the current time instead of
        /// failing.
        /// </summary>
        public static string GetFirstCheck(string stockcode, string goocode, int num, int printNum,
                out string batchseq, out DateTime validdate, out int detailid)
        {
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("stockcode", stockcode);
            _dict.Add("goo_code", goocode);
            _dict.Add("num", num.ToString());
            _dict.Add("printnum", printNum.ToString());
            _dict.Add("asc", "N");
            string _rc = ERPcommClient.RunSrc("n_batch_find", "of_GetBath_Num", _dict, "取到批次信息", null);

            string _errinfo;
            DataTable _adt_rc;
            // Every failure path assigns all three outs before returning, as C# requires: an empty
            // batch, DateTime.MinValue and 0.
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                batchseq = "";
                validdate = DateTime.MinValue;
                detailid = 0;
                return _errinfo;
            }
            DataTable _table = null;
            // Any exception raised while extracting the "table" result becomes a returned error
            // text with a prefix, instead of propagating.
            try
            {
                _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            }
            catch (Exception e)
            {
                batchseq = "";
                validdate = DateTime.MinValue;
                detailid = 0;
                return "转换出错:" + e.Message;
            }
            // Each field is read from the first row with an empty string given as the default.
            string _batchseq = gydatatable.of_GetData(_table, 0, "BatchSeq", "");
            string _validdate = gydatatable.of_GetData(_table, 0, "ValidDate", "");
            string _detailid = gydatatable.of_GetData(_table, 0, "detailid", "");
            // detailid is mandatory, so the lookup counts as failed even when a batch and a date
            // came back.
            if (string.IsNullOrEmpty(_detailid))
            {
                batchseq = "";
                validdate = DateTime.MinValue;
                detailid = 0;
                return "未获取到明细ID";
            }
            // The id text is converted with 0 supplied as the fallback argument.
            detailid = GyConvert.of_ToInt32(_detailid, 0);

            // Server values are used only when both are non-empty; otherwise both are replaced
            // together, so a server batch is never paired with a generated date.
            if (!string.IsNullOrEmpty(_batchseq) && !string.IsNullOrEmpty(_validdate))
            {
                batchseq = _batchseq;
                validdate = GyConvert.of_ToDatetime(_validdate);

                return "OK";
            }
            // Fallback batch: today's date in yyyyMMdd form as the batch number, and a validity
            // exactly three years after the current moment, time of day included. The method still
            // returns "OK".
            batchseq = DateTime.Now.ToString("yyyyMMdd");
            validdate = DateTime.Now.AddYears(3);
            return "OK";
        }

        //2020.07.07重构
        public static string GetBackCheck(string stockcode, string shop, string goocode, int num, int printNum,
            out string batchseq, out string validdate, out int detailid)
        {
            // Follows the same flow as GetFirstCheck, but calls of_GetBath_BackMater with an extra
            // shop and a fixed gettype. Validity is returned as text rather than a DateTime.
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("stockcode", stockcode);
            _dict.Add("goo_code", goocode);
            _dict.Add("num", num.ToString());
            _dict.Add("printnum", printNum.ToString());
            _dict.Add("gettype", "backmater");
            _dict.Add("shop", shop);
            _dict.Add("asc", "N");
            string _rc = ERPcommClient.RunSrc("n_batch_find", "of_GetBath_BackMater", _dict, "取到批次信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                batchseq = "";
                // The failure value is the minimum DateTime written in the same yyyy-MM-dd
                // 00:00:00 text format as the other outcomes.
                validdate = DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00");
                detailid = 0;
                return _errinfo;
            }
            DataTable _table = null;
            try
            {
                _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            }
            catch (Exception e)
            {
                batchseq = "";
                validdate = DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00");
                detailid = 0;
                return "转换出错:" + e.Message;
            }
            string _batchseq = gydatatable.of_GetData(_table, 0, "BatchSeq", "");
            string _validdate = gydatatable.of_GetData(_table, 0, "ValidDate", "");
            string _detailid = gydatatable.of_GetData(_table, 0, "detailid", "");
            if (string.IsNullOrEmpty(_detailid))
            {
                batchseq = "";
                validdate = DateTime.MinValue.ToString("yyyy-MM-dd 00:00:00");
                detailid = 0;
                return "未获取到明细ID";
            }
            detailid = GyConvert.of_ToInt32(_detailid, 0);

            if (!string.IsNullOrEmpty(_batchseq) && !string.IsNullOrEmpty(_validdate))
            {
                batchseq = _batchseq;
                // The server's ValidDate text is passed through as is, without parsing or
                // reformatting.
                validdate = _validdate;

                return "OK";
            }
            batchseq = DateTime.Now.ToString("yyyyMMdd");
            // The literal 00:00:00 in the format string drops the time of day, so the generated
            // validity is midnight three years from now.
            validdate = DateTime.Now.AddYears(3).ToString("yyyy-MM-dd 00:00:00");
            return "OK";
        }

        /// <summary>
        /// Fetches plan detail rows for a bill number and bill type from
        /// n_cst_getMaterPlan.Of_GetPlanDetail. On a failed reply the out table is a new empty
        /// DataTable, not null.
        /// </summary>
        public static string GetPlanDetail(string billno, string billtype, out DataTable table)
        {
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            // The bill number is sent upper-cased, so lowercase scanner or keyboard input reaches
            // the server in upper case.
            _dict.Add("billno",billno.ToUpper());
            _dict.Add("billtype", billtype);
            string _rc = ERPcommClient.RunSrc("n_cst_getMaterPlan", "Of_GetPlanDetail", _dict, "获取包材领料计划", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                table = new DataTable();
                return _errinfo;
            }

            // Unlike GetFirstCheck, there is no try/catch here, so an exception from
            // GetSelectTable reaches the caller.
            DataTable _table =  ERPcommClient.GetSelectTable(_adt_rc, "table");
            table = _table;
            return "OK";
        }

        /// <summary>
        /// 5.10重构，原料领料计划主单
        /// </summary>
        /// <param name="billno"></param>
        /// <param name="adt_main"></param>
        /// <param name="adt_detail"></param>
        /// <returns></returns>
        public static string GetMaterPlanMain(string billno, out DataTable adt_main, out DataTable adt_detail)
        {
            // Both outs start as null and are set only after an "OK" reply, so a failed call
            // leaves them null.
            adt_main = null;
            adt_detail = null;
            DataTable _adt_arg = new DataTable();
            gydatatable.of_AddColumn(_adt_arg, "billno", billno);

            SafeDictionary<string, DataTable> _piarr_jsoninput = new SafeDictionary<string, DataTable>();
            _piarr_jsoninput.Add("main", _adt_arg);

            SafeDictionary<string, DataTable> _adt_rc = new SafeDictionary<string, DataTable>();

            // The request is a dictionary of tables whose "main" entry is a one-column table
            // holding the bill number. The reply is expected to hold "main" and "detail" tables.
            string _rc = ERPcommClient.RunSrc_DictDatatable("n_cst_getmaterplanmain", "Of_GetMaterPlan", _piarr_jsoninput, "pda.获取原料领料计划", out _adt_rc);

            if (_rc != "OK")
                return _rc;
            adt_main = _adt_rc["main"];
            adt_detail = _adt_rc["detail"];
            return "OK";
        }

        /// <summary>
        /// Loads the rows for one detailid from n_batch_find.of_GetCheckNotice_Detail. The out is
        /// null when the reply reports failure.
        /// </summary>
        public static string GetBatchFind(string detailid, out DataTable adt_rc)
        {
            //2020.07.24重构，按来料送检单打印标签
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("detailid", detailid);
            _dict.Add("asc", "N");
            string _rc = ERPcommClient.RunSrc("n_batch_find", "of_GetCheckNotice_Detail", _dict, "取到送检信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                adt_rc = null;
                return _errinfo;
            }

            DataTable _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            adt_rc = _table;
            return "OK";
        }

        /// <summary>
        /// Returns the "table" result of n_batch_find.of_BatchStockNum for one goods code, or null
        /// with the error text.
        /// </summary>
        public static string GetBatchStockNum(string goocode, out DataTable adt_rc)
        {
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("goocode", goocode);
            string _rc = ERPcommClient.RunSrc("n_batch_find", "of_BatchStockNum", _dict, "获取批次库存明细信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                adt_rc = null;
                return _errinfo;
            }

            DataTable _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            adt_rc = _table;
            return "OK";
        }

        /// <summary>
        /// Requests stock movement rows for one goods code in one stock.
        /// </summary>
        public static string GetBatchStockChange(string goocode,string store, out DataTable adt_rc)
        {

            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("goo_code", goocode);
            _dict.Add("stockcode", store);
            _dict.Add("dellast", "Y");
            // The date window runs from this date one year ago through tomorrow's date, both as
            // yyyy-MM-dd with no time part.
            _dict.Add("begindate", DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd"));
            _dict.Add("enddate", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
            // Uses RunSrcMult rather than RunSrc; the reply is still parsed with
            // GetDataTableReturn.
            string _rc = ERPcommClient.RunSrcMult("n_cst_stockchange_ch", "of_retrieve_datatable", _dict, "获取库存流水账信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                adt_rc = null;
                return _errinfo;
            }

            DataTable _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            adt_rc = _table;
            return "OK";
        }

        /// <summary>
        /// Sends the user type together with ErpEntity.ComName, so the account returned depends on
        /// the current company name.
        /// </summary>
        public static string GetFtpUser(string usertype, out DataTable adt_rc)
        {
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("usertype", usertype);
            _dict.Add("comname", ErpEntity.ComName);
            string _rc = ERPcommClient.RunSrc("n_goodsno_photo", "of_GoodsImg_User", _dict, "获取FTP账号信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                adt_rc = null;
                return _errinfo;
            }

            DataTable _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            adt_rc = _table;
            var s = Json.DataTableToJson(_table);
            s = s ?? "";
            return "OK";
        }

        /// <summary>
        /// Returns the "table" result of n_goodsno_photo.of_Get_GoodsImg. An exception during
        /// extraction is caught and returned as text, with the out set to null.
        /// </summary>
        public static string GetGoodsImg(string goocode, out DataTable adt_rc)
        {
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("goocode", goocode);
            string _rc = ERPcommClient.RunSrc("n_goodsno_photo", "of_Get_GoodsImg", _dict, "获取产品图片信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                adt_rc = null;
                return _errinfo;
            }

            DataTable _table;
            try
            {
                _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
                adt_rc = _table;
            }
            catch (Exception e)
            {
                adt_rc = null;
                return "转换出错:" + e.Message;
            }
            
            return "OK";
        }

        /// <summary>
        /// Returns the list of image type names. On failure as_type is replaced by null.
        /// </summary>
        public static string GetGoodsImgType(out List<string> as_type)
        {
            as_type = new List<string>();
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            string _rc = ERPcommClient.RunSrc("n_goodsno_photo", "of_Get_GoodsImgType", _dict, "获取产品图片类型信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                as_type = null;
                return _errinfo;
            }

            DataTable _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            // When the reply has no table or no rows, a fixed list of five type names is returned
            // with "OK", so a successful call always yields a non-empty list.
            if (_table == null || _table.Rows.Count == 0)
            {
                List<string> list = new List<string>();
                list.Add("正面");
                list.Add("背面");
                list.Add("侧面");
                list.Add("整箱");
                list.Add("其他");
                as_type = list;
                return "OK";
            }
            foreach(DataRow dr in _table.Rows)
            {
                // Each name is taken from the itemvalue column and trimmed. A DBNull cell turns
                // into an empty string through ToString.
                as_type.Add(dr["itemvalue"].ToString().Trim());
            }

            return "OK";
        }

        /// <summary>
        /// Builds a map from printer name to user name from n_printTask.GetPrintShare. The out is
        /// null on failure and also when no rows come back with "OK", so callers must null-check
        /// even after success.
        /// </summary>
        public static string GetSharePint(out Dictionary<string, string> as_ptint)
        {
            as_ptint = new Dictionary<string, string>();
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            DataTable _adt_rc;
            // RunSrc_ReturnDatatable returns the status and the table directly, so no
            // GetDataTableReturn step is needed.
            string _rc = ERPcommClient.RunSrc_ReturnDatatable("n_printTask", "GetPrintShare", _dict, "获取共享打印机信息", out _adt_rc);
            if (_rc != "OK")
            {
                as_ptint = null;
                return _rc;
            }
            if (_adt_rc == null || _adt_rc.Rows.Count == 0)
            {
                as_ptint = null;
                return "OK";
            }
            foreach (DataRow dr in _adt_rc.Rows)
            {
                string ls_pname = gydatatable.of_GetData(dr, "username", "");
                string ls_printname = gydatatable.of_GetData(dr, "printname", "");
                // When a printer name appears more than once, the first user seen is kept. Later
                // rows are skipped instead of making Dictionary.Add throw.
                if (!as_ptint.ContainsKey(ls_printname))
                    as_ptint.Add(ls_printname, ls_pname);
            }
            return "OK";
        }

        /// <summary>
        /// Sends a print job to a shared printer with the PrintInfo's detailid as the parameter and
        /// a fixed print type. The page range is sent as "begin-end"; for example, begin 1 and end
        /// 20 send "1-20".
        /// </summary>
        public static string SendSharePint(FirstcheckActivity.PrintInfo info,string printName,int begin,int end)
        {
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            _dict.Add("printname", printName);
            _dict.Add("param", info.detailid.ToString());
            _dict.Add("printtype", "PDA盘点单");
            _dict.Add("range", string.Format("{0}-{1}", begin, end));
            string _rc = ERPcommClient.RunSrcStr("n_printTask", "printTask", _dict, "获取共享打印机信息", null);

            string _errinfo;
            // The reply is a plain status string checked with GetReturnInfo, since no table comes
            // back.
            if (!ERPcommClient.GetReturnInfo(_rc, out _errinfo))
            {
                return _errinfo;
            }
            return "OK";
        }

        /// <summary>
        /// Uses the same request shape as GetMaterPlanMain, sent to n_outone_pda.Of_GetOutOne, and
        /// returns that reply's "main" and "detail" tables.
        /// </summary>
        public static string GetOutOne(string billno, out DataTable adt_main, out DataTable adt_detail)
        {
            adt_main = null;
            adt_detail = null;
            DataTable _adt_arg = new DataTable();
            gydatatable.of_AddColumn(_adt_arg, "billno", billno);

            SafeDictionary<string, DataTable> _piarr_jsoninput = new SafeDictionary<string, DataTable>();
            _piarr_jsoninput.Add("main", _adt_arg);

            SafeDictionary<string, DataTable> _adt_rc = new SafeDictionary<string, DataTable>();

            string _rc = ERPcommClient.RunSrc_DictDatatable("n_outone_pda", "Of_GetOutOne", _piarr_jsoninput, "pda.获取出货单", out _adt_rc);

            if (_rc != "OK")
                return _rc;
            adt_main = _adt_rc["main"];
            adt_detail = _adt_rc["detail"];
            return "OK";
        }

        /// <summary>
        /// All three outs start as null. On an "OK" reply they are filled from the reply entries
        /// keyed "total", "many" and "traffic".
        /// </summary>
        public static string GetOutOneTotal(string billno, out DataTable adt_total, out DataTable adt_many, out DataTable adt_traffic)
        {
            adt_total = null;
            adt_many = null;
            adt_traffic = null;

            DataTable _adt_arg = new DataTable();
            gydatatable.of_AddColumn(_adt_arg, "billno", billno);

            SafeDictionary<string, DataTable> _piarr_jsoninput = new SafeDictionary<string, DataTable>();
            _piarr_jsoninput.Add("main", _adt_arg);

            SafeDictionary<string, DataTable> _adt_rc = new SafeDictionary<string, DataTable>();

            string _rc = ERPcommClient.RunSrc_DictDatatable("n_outone_pda", "Of_GetOutOneTotal", _piarr_jsoninput, "pda.获取出货汇总单", out _adt_rc);

            if (_rc != "OK")
                return _rc;
            adt_total = _adt_rc["total"];
            adt_many = _adt_rc["many"];
            adt_traffic = _adt_rc["traffic"];
            return "OK";
        }

        /// <summary>
        /// Sends the detailid in a one-row table and hands back the whole reply dictionary without
        /// picking tables, so callers choose the keys they need. The out is null on failure.
        /// </summary>
        public static string GetInputOne(string detailid, out SafeDictionary<string, DataTable> adt_rc)
        {
            DataTable _adt_arg = new DataTable();
            gydatatable.of_AddColumn(_adt_arg, "detailid", detailid);

            SafeDictionary<string, DataTable> _piarr_jsoninput = new SafeDictionary<string, DataTable>();
            _piarr_jsoninput.Add("main", _adt_arg);

            SafeDictionary<string, DataTable> _adt_rc = new SafeDictionary<string, DataTable>();

            string _rc = ERPcommClient.RunSrc_DictDatatable("n_inputone_print", "of_GetInputOne", _piarr_jsoninput, "打印入库单", out _adt_rc);

            if (_rc != "OK")
            {
                adt_rc = null;
                return _rc;
            }
            adt_rc = _adt_rc;
            return "OK";


        }

        /// <summary>
        /// Calls n_CheckProfileMain.GetResult with an empty argument dictionary and returns its
        /// "table" result, or null with the error text.
        /// </summary>
        public static string CheckGoods(out DataTable adt_rc)
        {
            SafeDictionary<string, string> _dict = new SafeDictionary<string, string>();
            string _rc = ERPcommClient.RunSrc("n_CheckProfileMain", "GetResult", _dict, "获取FTP账号信息", null);

            string _errinfo;
            DataTable _adt_rc;
            if (!ERPcommClient.GetDataTableReturn(_rc, out _adt_rc, out _errinfo))
            {
                adt_rc = null;
                return _errinfo;
            }

            DataTable _table = ERPcommClient.GetSelectTable(_adt_rc, "table");
            adt_rc = _table;
            var s= Json.DataTableToJson(_table);
            s = s ?? "";
            return "OK";
        }




    }//for class
}
