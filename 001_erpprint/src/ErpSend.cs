/*
 * Uploads barcode scans and other records kept in the handheld's local SQLite tables to the ERP
 * server, and writes each row's returned state back into the local table. A typical method selects
 * rows, often those still flagged isup='N', and sends them in one of two ways. Either they go in a
 * SafeDictionary under "barcode" through ERPcommClient.PDABillSave or RunSrc_DictDatatable, or
 * they are packed into a one-row table with an MD5 of their JSON for
 * Client_ERP.SendTextAndWaitTable. The method then walks the server's result table, updating the
 * local flag and tallying state codes. Every bool method clears the shared static Msg first and
 * leaves in it either the error text or a tally summary for the caller to show. A few methods send
 * only string arguments through RunSrcStr or RunSrc and judge success with GetReturnInfo or
 * GetDataTableReturn.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using baseclass;

namespace erp.print
{
   /// <summary>
   /// Static upload helpers grouped by business action; each call is independent except for the
   /// shared Msg, so a caller must read Msg right after the call whose result it wants.
   /// </summary>
   internal class ErpSend
    {
        /// <summary>
        /// Result text of the most recent bool-returning call in this class, whichever method it
        /// was; a later call overwrites it, so read it before starting another upload.
        /// </summary>
        public static string Msg { get; private set; }

        /// <summary>
        /// 库位调拨上传
        /// </summary>
        /// <param name="ls_fromStockcode"></param>
        /// <returns></returns>
        public static bool SendMoveLocation(string ls_fromStockcode)
        {
            // Clearing Msg first matters because the success path appends with +=; without the
            // reset the new summary would follow the previous call's text.
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();
            // Only rows still flagged isup='N' are picked up; once the loop below writes any other
            // state into isup, that row drops out of this selection and is not resent.
            ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,code,num,seq,store,batchseq,validdate,insdate,location from movelocation where isup='N'");
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }
            DataTable ldt_return = new DataTable();
            // The destination store is read from the first pending row only, so all pending rows
            // are sent as one move into that row's store, whatever store the other rows hold.
            string ls_tostockcode = gydatatable.of_GetData(ldt_sqlite, 0, "store", "");

            // 增加仓库数据
            gydatatable.SetExtendedProperties(ref ldt_sqlite, "fromstockcode", ls_fromStockcode);
            gydatatable.SetExtendedProperties(ref ldt_sqlite, "tostockcode", ls_tostockcode);

            SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
            dict.Add("barcode", ldt_sqlite);

            SafeDictionary<string, DataTable> dt;
            // Any return other than the exact string "OK" is treated as failure and shown
            // verbatim; in that case no local row is updated, so every row stays 'N' for a retry.
            string ls_return = ERPcommClient.RunSrc_DictDatatable("n_barcode_movelocation", "MoveLocation", dict, "pda.库位调拨", out dt);
            if (ls_return != "OK")
            {
                Msg = ls_return;
                return false;
            }

            // The result table is read by position: row i of the result is taken as the answer for
            // row i of the sent table, so the server must return rows in the order they were sent.
            DataTable ldt_result = dt["barcode"];

            int cn = 0;
            int fail = 0;
            int ec = 0;
            int ok = 0;
            foreach (DataRow row in ldt_sqlite.Rows)
            {
                // The state comes from the result row with the same index as this local row; if
                // the lookup yields the default "", that empty string is what gets written to isup
                // below.
                string state = gydatatable.of_GetData(ldt_result, ldt_sqlite.Rows.IndexOf(row), "state", "");
                string id = row["id"] == null ? "" : row["id"].ToString();
                string seq = row["seq"] == null ? "" : row["seq"].ToString();
                // The returned state is stored as-is, so a row answered with "C", "B" or "Y" (or
                // anything but "N") leaves the pending set; only a row answered "N" is selected
                // again on the next call.
                SqliteHelper.ExecuteNonQuery("update movelocation set isup=@isup where id=@id and seq=@seq", "@isup=" + state, "@id=" + id, "@seq=" + seq);
                // Codes counted: C as a repeated upload, B as no matching record found, N as an
                // entry failure, Y as success. A state outside these four updates isup but raises
                // no counter.
                switch (state)
                {
                    case "C":
                        cn++;
                        break;
                    case "B":
                        fail++;
                        break;
                    case "N":
                        ec++;
                        break;
                    case "Y":
                        ok++;
                        break;
                }
            }
            // The total is the number of rows sent, not the sum of the counters. For example, 10
            // rows returning 7 Y, 2 C and 1 unknown code give a total of 10, 7 successes and 2
            // repeats, and no line for the unknown one.
            Msg += String.Format("共上传{0}条记录", ldt_sqlite.Rows.Count);
            Msg += String.Format("\n其中成功同步{0}条记录", ok);
            if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
            if (fail > 0) Msg += String.Format("\n其中{0}条记录未找到对应记录", fail);
            if (ec > 0) Msg += String.Format("\n其中{0}条记录录入失败", ec);
            return true;
        }

        /// <summary>
        /// 正式 收货确认 上传
        /// </summary>
        /// <returns></returns>
        public static bool SendInStoreTmp()
        {
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();
            // Same flow as the location move, but it reads the instortmp table and sends no stock
            // codes; the store travels only as a column of each row.
            ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,code,num,seq,store,batchseq,validdate,insdate,location from instortmp where isup='N'");
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }
            DataTable ldt_return = new DataTable();

            SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
            dict.Add("barcode", ldt_sqlite);

            SafeDictionary<string, DataTable> dt;
            // Goes through PDABillSave instead of RunSrc_DictDatatable; the reply is still "OK" or
            // an error text, and the returned tables still come back keyed by "barcode".
            string ls_return = ERPcommClient.PDABillSave("n_barcode_inputone", "inputone", dict, "pda.待检入库", out dt);
            if (ls_return != "OK")
            {
                Msg = ls_return;
                return false;
            }

            DataTable ldt_result = dt["barcode"];

            int cn = 0;
            int fail = 0;
            int ec = 0;
            int ok = 0;
            foreach (DataRow row in ldt_sqlite.Rows)
            {
                // As in the other index-matched uploads, result row i answers local row i, and the
                // state written back decides whether the row is selected again.
                string state = gydatatable.of_GetData(ldt_result, ldt_sqlite.Rows.IndexOf(row), "state", "");
                string id = row["id"] == null ? "" : row["id"].ToString();
                string seq = row["seq"] == null ? "" : row["seq"].ToString();
                SqliteHelper.ExecuteNonQuery("update instortmp set isup=@isup where id=@id and seq=@seq", "@isup=" + state, "@id=" + id, "@seq=" + seq);
                switch (state)
                {
                    case "C":
                        cn++;
                        break;
                    case "B":
                        fail++;
                        break;
                    case "N":
                        ec++;
                        break;
                    case "Y":
                        ok++;
                        break;
                }
            }
            Msg += String.Format("共上传{0}条记录", ldt_sqlite.Rows.Count);
            Msg += String.Format("\n其中成功同步{0}条记录", ok);
            if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
            if (fail > 0) Msg += String.Format("\n其中{0}条记录未找到对应记录", fail);
            if (ec > 0) Msg += String.Format("\n其中{0}条记录录入失败", ec);
            return true;
        }

        /// <summary>
        /// 正式收货确认  结束
        /// </summary>
        /// <returns></returns>
        public static bool SendInStoreTmpEnd()
        {
            Msg = "";

            // The id and store come from two separate queries, each taking the row with the latest
            // insdate, so both values describe the newest instortmp row.
            string detailid = SqliteHelper.ExecuteScalar("select id from instortmp order by insdate desc limit 1");
            string store = SqliteHelper.ExecuteScalar("select store from instortmp order by insdate desc limit 1");
            // Only the id is checked; an empty table gives no id and stops here before anything is
            // sent.
            if (string.IsNullOrEmpty(detailid))
            {
                Msg = "没有数据,无法结束入库";
                return false;
            }
            DataTable ldt_result = new DataTable();


            SafeDictionary<string, string> arg = new SafeDictionary<string, string>();
            arg.Add("detailid", detailid);
            arg.Add("stockcode", store);
            // Sends just the newest detail id and its store as string arguments, with no row data.
            string as_return = ERPcommClient.RunSrcStr("n_barcode_inputone", "InputOneFinished", arg, "pda.待检入库");
            string ls_msg;
            // Two gates: GetReturnInfo must succeed, and the message it extracts must itself be
            // exactly "OK"; either failure leaves the local table untouched so the finish can be
            // retried.
            if (!ERPcommClient.GetReturnInfo(as_return, out ls_msg))
            {
                Msg = ls_msg;
                return false;
            }
            if (ls_msg != "OK")
            {
                Msg = ls_msg;
                return false;
            }

            // Runs only after the server confirmed, and removes every instortmp row whatever its
            // isup value, clearing the table for the next receiving session.
            SqliteHelper.ExecuteNonQuery("delete from instortmp");
            Msg = "已完成";
            return true;
        }
        /// <summary>
        /// 正式入库 上传
        /// </summary>
        /// <returns></returns>
        public static bool SendInStore()
        {
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();
            // Reads the instor table; the column order differs from the other uploads (location
            // before batchseq), which matters only if the server reads columns by position.
            ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,code,num,seq,store,location,batchseq,validdate,insdate from instor where isup='N'");
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }
            DataTable ldt_return = new DataTable();

            SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
            dict.Add("barcode", ldt_sqlite);

            SafeDictionary<string, DataTable> dt;
            // The reply check, index-matched state write-back and counting below follow the same
            // rules as the location move, against the instor table.
            string ls_return = ERPcommClient.PDABillSave("n_barcode_movemain", "movemain", dict, "pda.正式入库", out dt);
            if (ls_return != "OK")
            {
                Msg = ls_return;
                return false;
            }

            DataTable ldt_result = dt["barcode"];

            int cn = 0;
            int fail = 0;
            int ec = 0;
            int ok = 0;
            foreach (DataRow row in ldt_sqlite.Rows)
            {
                string state = gydatatable.of_GetData(ldt_result, ldt_sqlite.Rows.IndexOf(row), "state", "");
                string id = row["id"] == null ? "" : row["id"].ToString();
                string seq = row["seq"] == null ? "" : row["seq"].ToString();
                SqliteHelper.ExecuteNonQuery("update instor set isup=@isup where id=@id and seq=@seq", "@isup=" + state, "@id=" + id, "@seq=" + seq);
                switch (state)
                {
                    case "C":
                        cn++;
                        break;
                    case "B":
                        fail++;
                        break;
                    case "N":
                        ec++;
                        break;
                    case "Y":
                        ok++;
                        break;
                }
            }
            Msg += String.Format("共上传{0}条记录", ldt_sqlite.Rows.Count);
            Msg += String.Format("\n其中成功同步{0}条记录", ok);
            if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
            if (fail > 0) Msg += String.Format("\n其中{0}条记录未找到对应记录", fail);
            if (ec > 0) Msg += String.Format("\n其中{0}条记录录入失败", ec);
            return true;
        }

        /// <summary>
        /// 录入盘点数据上传
        /// </summary>
        /// <param name="as_period"></param>
        /// <returns></returns>
        public static bool SendGoodsCheck(string as_period)
        {
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();
            // Rows are limited to the given stock-count period through the no column, so each call
            // uploads the pending counts of one period only.
            ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,code,num,seq,no,location,batchseq,validdate from checkgoods where isup='N' and no=@no", "@no=" + as_period);
            DataTable adt_run = new DataTable();

            // The request row carries an MD5 of the JSON form of the table alongside the table
            // itself sent as bytes, which lets the receiver compare the payload against the hash.
            adt_run = gydatatable.of_AddColumn(adt_run, "datamd5", Crypto.MD5_Hash(Json.DataTableToJson(ldt_sqlite)));
            adt_run = gydatatable.of_AddColumn_byte(adt_run, "barcodetable", ldt_sqlite);        //把sqlite的表采用字节上传

            DataTable adt_return;
            string ls_calldata;
            // The command name selects the server action; on a false result ls_calldata holds the
            // error text that becomes Msg.
            if (ERPcommClient.Client_ERP.SendTextAndWaitTable("C-barcodecheck", adt_run, out adt_return, out ls_calldata))
            {
                // The per-row results come back as a table nested in the first row's rcdata
                // column; unlike the index-matched uploads, each result row carries its own id and
                // seq.
                DataTable ldt_result = gydatatable.of_GetDataTable(adt_return, 0, "rcdata");   //服务器返回的结果
                string ls_rcstr = gydatatable.of_GetData(adt_return, 0, "rcstr", "");

                int cn = 0;
                int fail = 0;
                int ec = 0;
                int ok = 0;
                // This loop walks the server's rows, not the local ones, so a local row the server
                // does not return keeps isup='N' and is sent again next time.
                foreach (DataRow row in ldt_result.Rows)
                {
                    string state = row["state"]==null?"":row["state"].ToString();
                    string id = row["id"] == null ? "" : row["id"].ToString();
                    string seq = row["seq"] == null ? "" : row["seq"].ToString();
                    // The local row is found by the id and seq echoed in the result row, and its
                    // isup takes the returned state.
                    SqliteHelper.ExecuteNonQuery("update checkgoods set isup=@isup where id=@id and seq=@seq", "@isup=" + state, "@id=" + id, "@seq=" + seq);
                    // Here N counts as an entry failure and there is no B code; any other state is
                    // written to isup but not counted.
                    switch (state)
                    {
                        case "C":
                            cn++;
                            break;
                        case "N":
                            fail++;
                            break;
                        case "Y":
                            ok++;
                            break;
                    }
                }
                // The total is the number of result rows the server returned, which can differ
                // from the number of rows sent.
                Msg += String.Format("共上传{0}条记录", ldt_result.Rows.Count);
                Msg += String.Format("\n其中成功同步{0}条记录", ok);
                if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
                if (fail > 0) Msg += String.Format("\n其中{0}条记录录入失败", fail);
                return true;
            }
            else
            {
                Msg = ls_calldata;
                return false;
            }            
        }


        /// <summary>
        /// 录入期初库存上传
        /// </summary>
        /// <returns></returns>
        public static bool SendFirstCheck()
        {
            Msg = "";
            // Grouping by store yields one row per distinct store that still has pending rows;
            // each store is uploaded as its own bill in the loop below.
            DataTable ldt_store = SqliteHelper.ExecuteDataTable("select store from firstcheck where isup='N' group by store ");
            if (gydatatable.of_DataTableRowcount(ldt_store) == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }
            int cn = 0;
            int fail = 0;
            int ec = 0;
            int ok = 0;

            // Counters accumulate across all stores, so the final message sums every store's
            // results.
            foreach (DataRow row in ldt_store.Rows)
            {
                string as_store = gydatatable.of_GetData(row, "store", "");
                DataTable ldt_sqlite = new System.Data.DataTable();
                // Pending rows for this store only; the store itself is not among the sent columns
                // and travels in the "main" table instead.
                ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,goo_code,num,specnum,batchseq,validdate,location from firstcheck where isup='N' and  store=@store", "@store=" + as_store);
                if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
                {
                    Msg = "没有需要上传的数据";
                    return false;
                }

                SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
                SafeDictionary<string, System.Data.DataTable> dict_return = new SafeDictionary<string, DataTable>();
                DataTable ldt_profile = new System.Data.DataTable();
                // Header table for the bill. Per the code list on this line, profile_type "0"
                // marks an opening-stock upload, "1" is used by SendCheckGoods and "Z" by
                // SendCheckOne.
                ldt_profile = gydatatable.of_AddColumn(ldt_profile, "profile_type", "0"); //0:期初 1:盘点 Z:余下盘点
                ldt_profile = gydatatable.of_AddColumn(ldt_profile, "stockcode", as_store);
                dict.Add("main", ldt_profile);
                dict.Add("barcode", ldt_sqlite);

                // A failure on any store returns at once with the error in Msg; stores processed
                // earlier in the loop keep their updated flags and are not resent.
                string ls_return = ERPcommClient.PDABillSave("n_barcode_profile", "profilemain", dict, "pda.期初盘点", out dict_return);
                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                DataTable ldt_result = dict_return["barcode"];

                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                // Result row i is read as the answer for local row i of this store.
                for (int i = 0; i < ldt_sqlite.Rows.Count; i++)
                {
                    string state = gydatatable.of_GetData(ldt_result, i, "state", "");
                    string goo_code = gydatatable.of_GetData(ldt_sqlite, i, "goo_code", "");
                    // Both Y and SK set isup to Y. The update matches goo_code alone, so every
                    // firstcheck row with that code is marked, in any store.
                    if (state == "Y" || state == "SK")
                        SqliteHelper.ExecuteNonQuery("update firstcheck set isup=@isup where goo_code=@goo_code", "@isup=Y", "@goo_code=" + goo_code);
                    // Each pass raises exactly one counter: Y as success, SK as a repeat, anything
                    // else as a failure that leaves the row 'N' for a retry. The total below
                    // therefore equals the rows processed; for example, stores of 3 and 2 rows
                    // give a total of 5.
                    if (state == "Y")
                        ok++;
                    else
                        if (state == "SK")
                            cn++;
                        else
                            ec++;
                }
            }
            Msg += String.Format("共上传{0}条记录", cn + fail + ec + ok);
            Msg += String.Format("\n其中成功同步{0}条记录", ok);
            if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
            if (fail > 0) Msg += String.Format("\n其中{0}条记录未找到对应记录", fail);
            if (ec > 0) Msg += String.Format("\n其中{0}条记录录入失败", ec);
            return true;
        }

        public static bool SendCheckGoods(string as_period, string as_stockcode)
        {
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();
            // Renames code to goo_code in the sent table, since the server reads the goods code
            // under that name, and limits rows to the given period.
            ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,code as goo_code,num,seq,no,location,batchseq,validdate from checkgoods where isup='N' and no=@no", "@no=" + as_period);
            if (gydatatable.of_DataTableRowcount(ldt_sqlite) == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }

            int cn = 0;
            int fail = 0;
            int ec = 0;
            int ok = 0;
            {
                SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
                SafeDictionary<string, System.Data.DataTable> dict_return = new SafeDictionary<string, DataTable>();
                DataTable ldt_profile = new System.Data.DataTable();
                // Profile type "1" with the stock code passed in by the caller, not one taken from
                // the rows.
                ldt_profile = gydatatable.of_AddColumn(ldt_profile, "profile_type", "1"); //0:期初 1:盘点 Z:余下盘点
                ldt_profile = gydatatable.of_AddColumn(ldt_profile, "stockcode", as_stockcode);
                dict.Add("main", ldt_profile);
                dict.Add("barcode", ldt_sqlite);

                // Uses n_barcode_profile_comm rather than the opening-stock service, with the same
                // "main" plus "barcode" layout.
                string ls_return = ERPcommClient.PDABillSave("n_barcode_profile_comm", "profilemain", dict, "pda.盘点(sample)", out dict_return);
                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                DataTable ldt_result = dict_return["barcode"];

                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                for (int i = 0; i < ldt_sqlite.Rows.Count; i++)
                {
                    string state = gydatatable.of_GetData(ldt_result, i, "state", "");
                    string goo_code = gydatatable.of_GetData(ldt_sqlite, i, "goo_code", "");
                    if (state == "Y" || state == "SK")
                        SqliteHelper.ExecuteNonQuery("update checkgoods set isup=@isup where code=@goo_code and no=@no", "@isup=Y", "@goo_code=" + goo_code, "@no=" + as_period);
                    if (state == "Y")
                        ok++;
                    else
                        if (state == "SK")
                            cn++;
                        else
                            ec++;
                }
            }
            Msg += String.Format("共上传{0}条记录", cn + fail + ec + ok);
            Msg += String.Format("\n其中成功同步{0}条记录", ok);
            if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
            if (fail > 0) Msg += String.Format("\n其中{0}条记录未找到对应记录", fail);
            if (ec > 0) Msg += String.Format("\n其中{0}条记录录入失败", ec);
            return true;
        }


        /// <summary>
        /// 复盘上传
        /// </summary>
        /// <returns></returns>
        public static bool SendCheckOne(string as_stockcode)
        {
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();
            // No isup filter: every checkone row is read, so each call sends the whole recheck
            // table again.
            ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,code as goo_code,num,seq,location,batchseq,validdate,isadd from checkone");
            if (gydatatable.of_DataTableRowcount(ldt_sqlite) == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }

            int cn = 0;
            int fail = 0;
            int ec = 0;
            int ok = 0;
            {
                SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
                SafeDictionary<string, System.Data.DataTable> dict_return = new SafeDictionary<string, DataTable>();
                DataTable ldt_profile = new System.Data.DataTable();
                // Profile type "Z" marks the recheck of remaining goods, with the caller's stock
                // code.
                ldt_profile = gydatatable.of_AddColumn(ldt_profile, "profile_type", "Z"); //0:期初 1:盘点 Z:余下盘点
                ldt_profile = gydatatable.of_AddColumn(ldt_profile, "stockcode", as_stockcode);
                dict.Add("main", ldt_profile);
                dict.Add("barcode", ldt_sqlite);

                string ls_return = ERPcommClient.PDABillSave("n_barcode_profile_comm", "profilemain", dict, "pda.盘点(recheck)", out dict_return);
                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                DataTable ldt_result = dict_return["barcode"];

                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                for (int i = 0; i < ldt_sqlite.Rows.Count; i++)
                {
                    string state = gydatatable.of_GetData(ldt_result, i, "state", "");
                    // The server returns a new seq for each row; the old seq read from the local
                    // row at the same index is used to find the row to rewrite.
                    string seq = gydatatable.of_GetData(ldt_result, i, "seq", "");//更新序号
                    string oldseq = gydatatable.of_GetData(ldt_sqlite, i, "seq", "");//更新序号
                    // Rows are not flagged as uploaded here; only their seq is replaced with the
                    // server's value, so the table keeps every row.
                    SqliteHelper.ExecuteNonQuery("update checkone set seq=@seq where seq=@oldseq", "@seq=" + seq, "@oldseq=" + oldseq);
                    // Y counts as success, C as a repeat, and any other state, including empty, as
                    // a failure; each row raises exactly one counter.
                    switch (state)
                    {
                        case "Y":
                            ok++;
                            break;
                        case "C":
                            cn++;
                            break;
                        default:
                            ec++;
                            break;
                    }
                }
            }
            Msg += String.Format("共上传{0}条记录", cn + fail + ec + ok);
            Msg += String.Format("\n其中成功同步{0}条记录", ok);
            if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
            if (fail > 0) Msg += String.Format("\n其中{0}条记录未找到对应记录", fail);
            if (ec > 0) Msg += String.Format("\n其中{0}条记录录入失败", ec);
            return true;
        }
        /// <summary>
        /// 退料上传
        /// </summary>
        /// <returns></returns>
        public static bool SendBackMater(FirstcheckActivity.PrintInfo info, string shop, string backtype)
        {
            Msg = "";
            int nofind = 0;
            int cn = 0;
            int fail = 0;
            int ok = 0;
            {
                SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
                SafeDictionary<string, System.Data.DataTable> dict_return = new SafeDictionary<string, DataTable>();
                // Header table with the store taken from info, plus the shop and back type passed
                // in by the caller.
                DataTable mian = new System.Data.DataTable();
                mian = gydatatable.of_AddColumn(mian, "stockcode", info.store);
                mian = gydatatable.of_AddColumn(mian, "shop", shop);
                mian = gydatatable.of_AddColumn(mian, "backtype", backtype);
                DataTable barcode = new System.Data.DataTable();
                // The detail table is built from the single info record instead of a SQLite query,
                // so nothing is read from or written to the local database.
                barcode = gydatatable.of_AddColumn(barcode, "id", info.detailid.ToString());
                barcode = gydatatable.of_AddColumn(barcode, "goo_code", info.GooCode);
                barcode = gydatatable.of_AddColumn(barcode, "num", info.checkNum.ToString());
                barcode = gydatatable.of_AddColumn(barcode, "specnum", info.specNum.ToString());
                barcode = gydatatable.of_AddColumn(barcode, "batchseq", info.BatchSeq);
                // The valid date is sent as text in 24-hour "yyyy-MM-dd HH:mm:ss" form, e.g. 5
                // March at 14:30 becomes "...-03-05 14:30:00".
                barcode = gydatatable.of_AddColumn(barcode, "validdate", info.ValidDate.ToString("yyyy-MM-dd HH:mm:ss"));
                barcode = gydatatable.of_AddColumn(barcode, "location", info.location);
                dict.Add("main", mian);
                dict.Add("barcode", barcode);

                // On a non-OK reply Msg holds the server text and no count is produced.
                string ls_return = ERPcommClient.PDABillSave("n_barcode_backmater", "backmatermain", dict, "pda.退料", out dict_return);
                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                DataTable ldt_result = dict_return["barcode"];

                if (ls_return != "OK")
                {
                    Msg = ls_return;
                    return false;
                }

                // Y counts as success, SK as not found, and anything else as a failure; every pass
                // raises exactly one counter.
                for (int i = 0; i < barcode.Rows.Count; i++)
                {
                    string state = gydatatable.of_GetData(ldt_result, i, "state", "");
                    if (state == "Y")
                        ok++;
                    else
                        if (state == "SK")
                            nofind++;
                        else
                            fail++;
                }
            }
            // Because each row raises one counter, this total equals the row count of the detail
            // table; Msg reports only that total, not the breakdown.
            Msg += String.Format("共上传{0}条记录", cn + nofind + fail + ok);
            return true;
        }
        /// <summary>
        /// 出仓上传
        /// </summary>
        /// <returns></returns>
        public static bool SendOutStore()
        {
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();
            // Pending rows of the outstor table; no store or location columns are sent with them.
            ldt_sqlite = SqliteHelper.ExecuteDataTable("select id,code,num,seq,batchseq,validdate from outstor where isup='N'");
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }
            DataTable adt_run = new DataTable();

            adt_run = gydatatable.of_AddColumn(adt_run, "datamd5", Crypto.MD5_Hash(Json.DataTableToJson(ldt_sqlite)));
            adt_run = gydatatable.of_AddColumn_byte(adt_run, "barcodetable", ldt_sqlite);        //把sqlite的表采用字节上传

            DataTable adt_return;
            string ls_calldata;
            // Same hashed byte upload as the stock count, with a different command name.
            if (ERPcommClient.Client_ERP.SendTextAndWaitTable("C-barcodeout", adt_run, out adt_return, out ls_calldata))
            {
                DataTable ldt_result = gydatatable.of_GetDataTable(adt_return, 0, "rcdata");   //服务器返回的结果
                string ls_rcstr = gydatatable.of_GetData(adt_return, 0, "rcstr", "");

                int cn = 0;
                int fail = 0;
                int ec = 0;
                int ok = 0;
                // Result rows carry id and seq, so write-back matches by those keys rather than by
                // position; unreturned local rows keep 'N'.
                foreach (DataRow row in ldt_result.Rows)
                {
                    string state = row["state"] == null ? "" : row["state"].ToString();
                    string id = row["id"] == null ? "" : row["id"].ToString();
                    string seq = row["seq"] == null ? "" : row["seq"].ToString();
                    SqliteHelper.ExecuteNonQuery("update outstor set isup=@isup where id=@id and seq=@seq", "@isup=" + state, "@id=" + id, "@seq=" + seq);
                    switch (state)
                    {
                        case "C":
                            cn++;
                            break;
                        case "N":
                            fail++;
                            break;
                        case "Y":
                            ok++;
                            break;
                    }
                }
                // The total is the count of returned rows; N is reported as an entry failure.
                Msg += String.Format("共上传{0}条记录", ldt_result.Rows.Count);
                Msg += String.Format("\n其中成功同步{0}条记录", ok);
                if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
                if (fail > 0) Msg += String.Format("\n其中{0}条记录录入失败", fail);
                return true;
            }
            else
            {
                Msg = ls_calldata;
                return false;
            }            
        }


        /// <summary>
        /// 原料领料上传
        /// </summary>
        /// <returns></returns>
        public static bool SendGetMaterMain(string gm_no)
        {
            Msg = "";
            DataTable ldt_sqlite = new System.Data.DataTable();

            // A header already marked 'Y' blocks the upload. A missing header row gives no 'Y', so
            // the check passes.
            string ls_upload = SqliteHelper.ExecuteScalar("select pda_upload from pdagetmatermain where gm_no=@gm_no","@gm_no="+gm_no);
            if (ls_upload == "Y") 
            {
                Msg = "该单已上传,不能重复上传";
                return false;
            }

            // Compares the planned quantity in getmaterdetail with the scanned quantity in
            // pdagetmaterdetail for the same order number.
            int total_gettern = SqliteHelper.ExecuteScalarNum("select sum(quanty) as num from getmaterdetail where gm_no=@gm_no","@gm_no="+gm_no);
            int total_num_getterng = SqliteHelper.ExecuteScalarNum("select sum(num) as num from pdagetmaterdetail where gm_no=@gm_no","@gm_no="+gm_no);
            // Only a shortfall blocks: planned 100 against scanned 80 leaves 20 > 0 and refuses,
            // while scanned 100 or 120 gives 0 or -20 and continues.
            if(total_gettern-total_num_getterng >0)
            {
                Msg = "该单明细未领完,无法上传";
                return false;
            }

            // Every detail row of the order is read, without an isup filter, so rows already
            // answered are included again in a new send.
            ldt_sqlite = SqliteHelper.ExecuteDataTable(@"select gm_no,gm_detailid,id,code,num,seq,batchseq,validdate 
                from pdagetmaterdetail where gm_no=@gm_no","@gm_no="+gm_no);
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }
            DataTable adt_run = new DataTable();

            adt_run = gydatatable.of_AddColumn(adt_run, "datamd5", Crypto.MD5_Hash(Json.DataTableToJson(ldt_sqlite)));
            adt_run = gydatatable.of_AddColumn_byte(adt_run, "barcodetable", ldt_sqlite);        //把sqlite的表采用字节上传

            DataTable adt_return;
            string ls_calldata;
            // The whole order goes in one request; the hash and byte packing match the other
            // SendTextAndWaitTable uploads.
            if (ERPcommClient.Client_ERP.SendTextAndWaitTable("C-barcodegetmater", adt_run, out adt_return, out ls_calldata))
            {
                DataTable ldt_result = gydatatable.of_GetDataTable(adt_return, 0, "rcdata");   //服务器返回的结果
                string ls_rcstr = gydatatable.of_GetData(adt_return, 0, "rcstr", "");

                int cn = 0;
                int fail = 0;
                int ec = 0;
                int ok = 0;
                foreach (DataRow row in ldt_result.Rows)
                {
                    string state = row["state"] == null ? "" : row["state"].ToString();
                    string gm_detailid = row["gm_detailid"] == null ? "" : row["gm_detailid"].ToString();
                    string id = row["id"] == null ? "" : row["id"].ToString();
                    string seq = row["seq"] == null ? "" : row["seq"].ToString();
                    // Rows are matched by gm_detailid, id and seq together, since the same id and
                    // seq may occur under different plan detail lines.
                    SqliteHelper.ExecuteNonQuery("update pdagetmaterdetail set isup=@isup where gm_detailid=@gm_detailid and id=@id and seq=@seq", "@isup=" + state, "@gm_detailid=" + gm_detailid, "@id=" + id, "@seq=" + seq);
                    switch (state)
                    {
                        case "C":
                            cn++;
                            break;
                        case "N":
                            fail++;
                            break;
                        case "Y":
                            ok++;
                            break;
                    }
                }

                // The header is closed only when every returned row is Y or C. For example, 12
                // returned rows with 10 Y, 2 C gives 12 and closes it; a single N leaves it open
                // for another upload.
                if (ok + cn == ldt_result.Rows.Count)
                    SqliteHelper.ExecuteNonQuery("update pdagetmatermain set pda_upload='Y',isend='Y' where gm_no=@gm_no", "@gm_no=" + gm_no);

                Msg += String.Format("共上传{0}条明细记录", ldt_result.Rows.Count);
                Msg += String.Format("\n其中成功同步{0}条记录", ok);
                if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
                if (fail > 0) Msg += String.Format("\n其中{0}条记录录入失败", fail);
                return true;
            }
            else
            {
                Msg = ls_calldata;
                return false;
            }            
        }
        /// <summary>
        /// 包材领料上传
        /// </summary>
        /// <returns></returns>
        public static bool SendGetPackPlanMain(string billno, string goocode)
        {
            Msg = "";

            // Counts this goods code's rows on the plan that are 'N' or have no flag; zero means
            // nothing has been scanned for it.
            int pendingupload_total = SqliteHelper.ExecuteScalarNum("select count(*) from pdagetpackplandetail where billno=@billno and code=@code and (isup='N' or isup is null)", "@billno=" + billno, "@code=" + goocode);
            if (pendingupload_total == 0)
            {
                Msg = "该单品种没有录入,不能上传";
                return false;
            }
            // Counts rows not yet 'Y' (including unflagged ones); zero means all of them were
            // accepted earlier.
            int not_pendingupload_total = SqliteHelper.ExecuteScalarNum("select count(*) from pdagetpackplandetail where billno=@billno and code=@code and (isup<>'Y' or isup is null)", "@billno=" + billno, "@code=" + goocode);
            if (not_pendingupload_total == 0)
            {
                Msg = "该单品种已上传,不能重复上传";
                return false;
            }

            int total_gettern = SqliteHelper.ExecuteScalarNum("select sum(plangetnum-factgetnum) as num from getpackplandetail where billno=@billno","@billno="+billno );

            DataTable ldt_sqlite = new System.Data.DataTable();
            // Only rows flagged exactly 'N' are sent; if the pending rows all have a null flag,
            // the first check passes but this query finds nothing and the method stops with the
            // "not found" message.
            ldt_sqlite = SqliteHelper.ExecuteDataTable(@"select type,billno,detailid,id,code,num,seq,store,batchseq,validdate,memo,noticenum 
                from pdagetpackplandetail where billno=@billno and code=@code and isup='N'","@billno="+billno,"@code="+goocode);
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有找到需要上传的数据";
                return false;
            }

            SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
            dict.Add("barcode", ldt_sqlite);

            DataTable ldt_main = new DataTable();
            gydatatable.of_AddColumn(ldt_main, "planbillno", billno);
            // The header's store is taken from the first selected row, so all rows go under that
            // row's store.
            gydatatable.of_AddColumn(ldt_main, "store", gydatatable.of_GetData(ldt_sqlite, 0, "store", ""));
            gydatatable.of_AddColumn(ldt_main, "goo_code", goocode);
            SafeDictionary<string, System.Data.DataTable> dict2 = new SafeDictionary<string, DataTable>();
            dict2.Add("main", ldt_main);
            dict2.Add("detail", ldt_sqlite);

            SafeDictionary<string, System.Data.DataTable> dictreturn;
            // The rows travel under "detail" next to a "main" header holding the plan number,
            // store and goods code.
            string ls_return = ERPcommClient.RunSrc_DictDatatable("n_GetMaterPlan_2PDA", "SavePlanDetailOneGood", dict2, "pda.包材计划领料,补料",out dictreturn);
            if (ls_return!="OK") 
            {
                Msg = ls_return;
                return false;
            }

            // Results are read from the "detail" table of the reply, matching the key the rows
            // were sent under.
            DataTable ldt_result = dictreturn["detail"];   //服务器返回的结果

                int cn = 0;
                int fail = 0;
                int ec = 0;
                int ok = 0;
                foreach (DataRow row in ldt_sqlite.Rows)
                {
                    // The default here is "Y", so when no state is found for a row, it is counted
                    // as a success and its flag set to Y.
                    string state = gydatatable.of_GetData(ldt_result, ldt_sqlite.Rows.IndexOf(row), "state", "Y");
                    string detailid = row["detailid"] == null ? "" : row["detailid"].ToString();
                    string id = row["id"] == null ? "" : row["id"].ToString();
                    string seq = row["seq"] == null ? "" : row["seq"].ToString();
                    // The goods code is part of the match, so only rows of the goods being
                    // uploaded are updated even if ids repeat across goods.
                    SqliteHelper.ExecuteNonQuery("update pdagetpackplandetail set isup=@isup where detailid=@detailid and id=@id and seq=@seq and code=@code", "@isup=" + state, "@detailid=" + detailid, "@id=" + id, "@seq=" + seq,"@code="+goocode);
                    switch (state)
                    {
                        case "C":
                            cn++;
                            break;
                        case "N":
                            fail++;
                            break;
                        case "Y":
                            ok++;
                            break;
                    }
                }

                Msg += String.Format("共上传{0}条明细记录", ldt_sqlite.Rows.Count);
                Msg += String.Format("\n其中成功同步{0}条记录", ok);
                if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
                if (fail > 0) Msg += String.Format("\n其中{0}条记录录入失败", fail);
                return true;
        }
        /// <summary>
        /// 原料领料上传 追加补料
        /// </summary>
        /// <param name="billno"></param>
        /// <param name="adt_detail"></param>
        /// <returns></returns>
        public static bool SendGetMaterPlanMain(string billno, DataTable adt_detail)
        {
            Msg = "";

            // The caller supplies the detail rows; nothing is read from or written to SQLite, so
            // any local flagging is left to the caller.
            SafeDictionary<string, System.Data.DataTable> dict = new SafeDictionary<string, DataTable>();
            dict.Add("barcode", adt_detail);

            DataTable ldt_main = new DataTable();
            gydatatable.of_AddColumn(ldt_main, "planbillno", billno);
            // Store and goods code for the header come from the first detail row, so the table
            // must have at least one row for these to carry values.
            gydatatable.of_AddColumn(ldt_main, "store", gydatatable.of_GetData(adt_detail, 0, "store", ""));
            gydatatable.of_AddColumn(ldt_main, "goo_code", gydatatable.of_GetData(adt_detail, 0, "code", ""));
            SafeDictionary<string, System.Data.DataTable> dict2 = new SafeDictionary<string, DataTable>();
            dict2.Add("main", ldt_main);
            dict2.Add("detail", adt_detail);

            SafeDictionary<string, System.Data.DataTable> dictreturn;
            string ls_return = ERPcommClient.RunSrc_DictDatatable("n_GetMaterPlan_2PDA", "SavePlanDetailOneGood", dict2, "pda.原料计划领料,补料",out dictreturn);
            // Msg is set to the reply even on success, so a caller sees "OK" rather than a
            // summary.
            Msg = ls_return;
            if (ls_return!="OK") 
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 快递单出库 直接出库
        /// </summary>
        /// <param name="out_no"></param>
        /// <returns></returns>
        public static bool sendOutOne(string out_no)
        {
            Msg = "";

            // A closed express order (pda_upload 'Y') cannot be sent twice; this flag is set at
            // the end of a fully accepted upload.
            string ls_upload = SqliteHelper.ExecuteScalar("select pda_upload from pda_outone where out_no=@out_no","@out_no="+out_no);
            if (ls_upload == "Y") 
            {
                Msg = "该单已上传,不能重复上传";
                return false;
            }

            // The ordered quantity in outmany is compared with the scanned quantity in
            // pda_outmany; for example 5 ordered and 3 scanned leaves 2 > 0 and blocks shipping.
            int num_ = SqliteHelper.ExecuteScalarNum("select sum(num) as num from outmany where out_no=@out_no","@out_no="+out_no);
            int num_pda = SqliteHelper.ExecuteScalarNum("select sum(num) as num from pda_outmany where out_no=@out_no","@out_no="+out_no);
            if(num_-num_pda >0)
            {
                Msg = "该单明细未发完,无法出仓";
                return false;
            }

            DataTable ldt_sqlite = new System.Data.DataTable();
            ldt_sqlite = SqliteHelper.ExecuteDataTable(@"select out_no,outmanyid,goo_code,barcode,num,pda_memo,type,batchseq,validdate 
                from pda_outmany where out_no=@out_no","@out_no="+out_no);
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }

            DataTable adt_run = new DataTable();
            // Hash and bytes describe the detail table only; the express number and image list are
            // added as separate columns afterwards.
            adt_run = gydatatable.of_AddColumn(adt_run, "datamd5", Crypto.MD5_Hash(Json.DataTableToJson(ldt_sqlite)));
            adt_run = gydatatable.of_AddColumn_byte(adt_run, "barcodetable", ldt_sqlite);        //把sqlite的表采用字节上传

            // The express number is read from the order header and sent in its own column of the
            // request row.
            string expressno = SqliteHelper.ExecuteScalar("select expressno from pda_outone where out_no=@out_no", "@out_no=" + out_no);
            adt_run = gydatatable.of_AddColumn(adt_run, "expressno", expressno);

            // The image list holds the file names and insert times recorded for this order, packed
            // as bytes like the detail table.
            DataTable ldt_images = SqliteHelper.ExecuteDataTable(@"select filename,insdate from pda_expressno where out_no=@out_no", "@out_no=" + out_no);
            adt_run = gydatatable.of_AddColumn_byte(adt_run, "images", ldt_images);        //把sqlite的表采用字节上传


            DataTable adt_return;
            string ls_calldata;
            // Same command name as the custom variant below; the two differ only in what they
            // check and which columns they send.
            if (ERPcommClient.Client_ERP.SendTextAndWaitTable("C-barcodeoutone", adt_run, out adt_return, out ls_calldata))
            {
                DataTable ldt_result = gydatatable.of_GetDataTable(adt_return, 0, "rcdata");   //服务器返回的结果
                string ls_rcstr = gydatatable.of_GetData(adt_return, 0, "rcstr", "");

                int cn = 0;
                int fail = 0;
                int ec = 0;
                int ok = 0;
                foreach (DataRow row in ldt_result.Rows)
                {
                    string state = row["state"] == null ? "" : row["state"].ToString();

                    string outmanyid = row["outmanyid"] == null ? "" : row["outmanyid"].ToString();
                    string barcode = row["barcode"] == null ? "" : row["barcode"].ToString();
                    string type = row["type"] == null ? "" : row["type"].ToString();
                    // Scanned lines are matched by outmanyid, barcode and type, so the same line
                    // can hold several barcodes and types, each flagged separately in pda_upload.
                    SqliteHelper.ExecuteNonQuery("update pda_outmany set pda_upload=@isup where outmanyid=@outmanyid and barcode=@barcode and type=@type", "@isup=" + state, "@outmanyid=" + outmanyid, "@barcode=" + barcode, "@type=" + type);
                    switch (state)
                    {
                        case "C":
                            cn++;
                            break;
                        case "N":
                            fail++;
                            break;
                        case "Y":
                            ok++;
                            break;
                    }
                }

                // The order header closes only when every returned line is Y or C; any other state
                // keeps it open so the order can be sent again.
                if (ok + cn == ldt_result.Rows.Count)
                    SqliteHelper.ExecuteNonQuery("update pda_outone set pda_upload='Y',isend='Y' where out_no=@out_no", "@out_no=" + out_no);

                Msg += String.Format("共上传{0}条明细记录", ldt_result.Rows.Count);
                Msg += String.Format("\n其中成功同步{0}条记录", ok);
                if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
                if (fail > 0) Msg += String.Format("\n其中{0}条记录录入失败", fail);
                return true;
            }
            else
            {
                Msg = ls_calldata;
                return false;
            }            
        }
        /// <summary>
        /// 快递单出库 自定义
        /// </summary>
        /// <param name="out_no"></param>
        /// <returns></returns>
        public static bool sendOutOneFw(string out_no)
        {
            Msg = "";

            string ls_upload = SqliteHelper.ExecuteScalar("select pda_upload from pda_outone where out_no=@out_no", "@out_no=" + out_no);
            if (ls_upload == "Y")
            {
                Msg = "该单已上传,不能重复上传";
                return false;
            }

            // Both quantity sums are read, but unlike sendOutOne there is no comparison, so an
            // order can be sent before all lines are scanned.
            int num_ = SqliteHelper.ExecuteScalarNum("select sum(num) as num from outmany where out_no=@out_no", "@out_no=" + out_no);
            int num_pda = SqliteHelper.ExecuteScalarNum("select sum(num) as num from pda_outmany where out_no=@out_no", "@out_no=" + out_no);

            DataTable ldt_sqlite = new System.Data.DataTable();
            // Sends fewer columns than sendOutOne: no memo, batch or valid date.
            ldt_sqlite = SqliteHelper.ExecuteDataTable(@"select out_no,outmanyid,goo_code,barcode,num,type 
                from pda_outmany where out_no=@out_no", "@out_no=" + out_no);
            if (ldt_sqlite == null || ldt_sqlite.Rows.Count == 0)
            {
                Msg = "没有需要上传的数据";
                return false;
            }

            DataTable adt_run = new DataTable();
            adt_run = gydatatable.of_AddColumn(adt_run, "datamd5", Crypto.MD5_Hash(Json.DataTableToJson(ldt_sqlite)));
            adt_run = gydatatable.of_AddColumn_byte(adt_run, "barcodetable", ldt_sqlite);        //把sqlite的表采用字节上传

            string expressno = SqliteHelper.ExecuteScalar("select expressno from pda_outone where out_no=@out_no", "@out_no=" + out_no);
            adt_run = gydatatable.of_AddColumn(adt_run, "expressno", expressno);

            DataTable ldt_images = SqliteHelper.ExecuteDataTable(@"select filename,insdate from pda_expressno where out_no=@out_no", "@out_no=" + out_no);
            adt_run = gydatatable.of_AddColumn_byte(adt_run, "images", ldt_images);        //把sqlite的表采用字节上传


            DataTable adt_return;
            string ls_calldata;
            // Result handling and header closing below match sendOutOne: lines are flagged by
            // outmanyid, barcode and type, and the header is marked only when every returned line
            // is Y or C.
            if (ERPcommClient.Client_ERP.SendTextAndWaitTable("C-barcodeoutone", adt_run, out adt_return, out ls_calldata))
            {
                DataTable ldt_result = gydatatable.of_GetDataTable(adt_return, 0, "rcdata");   //服务器返回的结果
                string ls_rcstr = gydatatable.of_GetData(adt_return, 0, "rcstr", "");

                int cn = 0;
                int fail = 0;
                int ec = 0;
                int ok = 0;
                foreach (DataRow row in ldt_result.Rows)
                {
                    string state = row["state"] == null ? "" : row["state"].ToString();

                    string outmanyid = row["outmanyid"] == null ? "" : row["outmanyid"].ToString();
                    string barcode = row["barcode"] == null ? "" : row["barcode"].ToString();
                    string type = row["type"] == null ? "" : row["type"].ToString();
                    SqliteHelper.ExecuteNonQuery("update pda_outmany set pda_upload=@isup where outmanyid=@outmanyid and barcode=@barcode and type=@type", "@isup=" + state, "@outmanyid=" + outmanyid, "@barcode=" + barcode, "@type=" + type);
                    switch (state)
                    {
                        case "C":
                            cn++;
                            break;
                        case "N":
                            fail++;
                            break;
                        case "Y":
                            ok++;
                            break;
                    }
                }

                if (ok + cn == ldt_result.Rows.Count)
                    SqliteHelper.ExecuteNonQuery("update pda_outone set pda_upload='Y',isend='Y' where out_no=@out_no", "@out_no=" + out_no);

                Msg += String.Format("共上传{0}条明细记录", ldt_result.Rows.Count);
                Msg += String.Format("\n其中成功同步{0}条记录", ok);
                if (cn > 0) Msg += String.Format("\n其中{0}条记录重复上传", cn);
                if (fail > 0) Msg += String.Format("\n其中{0}条记录录入失败", fail);
                return true;
            }
            else
            {
                Msg = ls_calldata;
                return false;
            }            
        }
        /// <summary>
        /// 上传产品图片信息
        /// </summary>
        /// <param name="goocode"></param>
        /// <param name="memo"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string SendGoodsImg(string goocode,string memo,string filename)
        {
            SafeDictionary<string, string> arg = new SafeDictionary<string, string>();
            arg.Add("goocode", goocode);
            arg.Add("memo", memo);
            arg.Add("filename", filename);
            // A fresh GUID per call gives each image record its own id, so uploading the same file
            // twice creates two records.
            arg.Add("id", GYstring.of_GetNewGuid());

            // Only the goods code, memo and file name are sent, not file contents; Msg is not
            // touched, and the outcome is the returned string.
            string ls_return = ERPcommClient.RunSrc("n_goodsno_photo", "of_Save_GoodsImg", arg, "上传产品图片信息");
            string ls_msg;
            DataTable ldt_return;
            // Any returned table is discarded; failure returns the extracted message, success
            // returns the literal "OK".
            if (!ERPcommClient.GetDataTableReturn(ls_return, out ldt_return, out ls_msg))
            {
                return ls_msg;
            }
            return "OK";
        }
        /// <summary>
        /// 乳化投料验证
        /// </summary>
        /// <param name="qrcode"></param>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static bool SendEmulsifyCheck(string qrcode, string barcode)
        {
            Msg = "";
            SafeDictionary<string, string> arg = new SafeDictionary<string, string>();
            // The scanned QR text is UTF-8 encoded then Base64 encoded before sending, so any
            // character survives the string argument; for example "AB" is sent as "QUI=". The
            // barcode parameter goes out as facilityno.
            arg.Add("barcode", Convert.ToBase64String(Encoding.UTF8.GetBytes(qrcode)));
            arg.Add("facilityno", barcode);
            SafeDictionary<string, System.Data.DataTable> dt;
            string ls_return = ERPcommClient.RunSrcStr("n_halfproduce_PDA_barcode", "UpText", arg, "pda.乳化投料验证");
            string ls_msg;
            // Success depends only on GetReturnInfo; the message it extracts is shown only on
            // failure, and success always reports the same confirmation.
            if (!ERPcommClient.GetReturnInfo(ls_return, out ls_msg))
            {
                Msg = ls_msg;
                return false;
            }
            Msg = "已确认";
            return true;
        }
        /// <summary>
        /// 提交出库
        /// </summary>
        /// <param name="qrcode"></param>
        /// <returns></returns>
        public static bool SendQRSend(string qrcode)
        {
            Msg = "";
            SafeDictionary<string, string> arg = new SafeDictionary<string, string>();
            // The QR text goes twice: Base64-encoded as barcode and unchanged as billno.
            arg.Add("barcode", Convert.ToBase64String(Encoding.UTF8.GetBytes(qrcode)));
            arg.Add("billno", qrcode);
            SafeDictionary<string, System.Data.DataTable> dt;
            // Success or failure is decided by GetReturnInfo as in the emulsify check, with the
            // same fixed confirmation on success.
            string ls_return = ERPcommClient.RunSrcStr("n_ds_haveout", "HaveOut", arg, "pda.SendQRSend");
            string ls_msg;
            if (!ERPcommClient.GetReturnInfo(ls_return, out ls_msg))
            {
                Msg = ls_msg;
                return false;
            }
            Msg = "已确认";
            return true;
        }
    }
}
