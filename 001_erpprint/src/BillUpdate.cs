/*
 * Keeps a handheld device's local SQLite data in step with the server and records scanned
 * quantities against bills. Product rows are pulled from the server, either in pages or one at a
 * time, and upserted locally through one shared batch save. The bill status lookup only queries
 * the server. The three add methods reject repeat scans, and two of them also reject bills already
 * flagged as uploaded. They then compare the quantity already recorded plus the new one with the
 * bill's allowance before writing a detail row, and two of them recompute the header total
 * afterwards. Over-limit material scans leave their id and QR table in static properties shared by
 * every caller.
 */
using System;
using System.Collections;
using System.Data;
using baseclass;

namespace erp.print
{
    public static class BillUpdate
    {
        /// <summary>
        /// Id and QR table of the last material scan rejected for exceeding the bill.
        /// AddGetMaterDetail sets them unless that scan was itself a 9999 tail-fill; being static,
        /// they are shared by every caller until overwritten.
        /// </summary>
        public static string GetMaterDetailID { get; set; } = "";
        public static Hashtable GetMaterDetailHatable { get; set; } = new Hashtable();
        /// <summary>
        /// Same pair for the last pack-plan scan rejected for exceeding the plan, set by
        /// AddGetPackPlanDetail under the same 9999 rule.
        /// </summary>
        public static string GetGetPackPlanDetailID { get; set; } = "";
        public static Hashtable GetPackPlanDetailHatable { get; set; } = new Hashtable();

        /// <summary>
        /// Server query for visible products, where a null visible flag counts as visible. Its
        /// select list must stay in step with is_goodsnoCols, which decides which columns are
        /// copied locally.
        /// </summary>
        private const string is_goodsnoSql = @"select goo_code,goo_no,goo_name,goo_unit,specnum,spec,content,goodfunc,barcode,savestockcode,modifydate
                        from goodsno where isnull(visible,'Y')='Y'";
        /// <summary>
        /// Columns copied into the local goodsno table; a column missing from a result table is
        /// skipped rather than failing the save.
        /// </summary>
        private static readonly string[] is_goodsnoCols = { "goo_code", "goo_no", "goo_name", "goo_unit", "specnum", "spec", "content", "goodfunc", "barcode", "savestockcode", "modifydate" };

        //增量同步产品资料
        public static void SyncGoodsNo(int ai_pagesize)
        {
            // Incremental sync needs an existing local table with at least one modifydate.
            // Otherwise nothing is downloaded and the caller gets no error.
            if (!SqliteHelper.of_ExistTable("goodsno"))
            {
                return;
            }
            string ls_last = SqliteHelper.ExecuteScalar("select max(modifydate) from goodsno");
            if (string.IsNullOrEmpty(ls_last))
            {
                return;
            }
            n_findby_From lnv_find = new n_findby_From();
            lnv_find.SetSQL(is_goodsnoSql);
            lnv_find.PageSize = ai_pagesize;
            // Using >= instead of > fetches again the rows that share the newest local timestamp,
            // so rows saved at that same instant are not missed. The upsert in of_SaveGoodsNo
            // makes these repeats harmless.
            lnv_find.of_SetCol("modifydate", "modifydate", ">=", ls_last);
            int li_pages = 0;
            // li_pages comes back from the first query and is used as the page count; the first
            // page is already in ldt.
            DataTable ldt = lnv_find.ExecuteDataTable(ref li_pages, 0);
            // Each page is saved before the next is requested, and a null table or non-empty
            // ErrStr ends the loop without an error. Example: page size 100 and three pages fetch
            // at offsets 0, 100 and 200, then break on page 3.
            for (int li_page = 1; ldt != null && string.IsNullOrEmpty(lnv_find.ErrStr); li_page++)
            {
                of_SaveGoodsNo(ldt);
                if (li_page >= li_pages)
                {
                    break;
                }
                ldt = lnv_find.GetNextdata(li_page * ai_pagesize);
            }
        }

        //从服务器下载一个产品
        public static bool DownGoodsNoOne(string as_code, out string as_err)
        {
            as_err = "";
            n_findby_From lnv_find = new n_findby_From();
            lnv_find.SetSQL(is_goodsnoSql);
            lnv_find.of_SetCol("goo_code", "goo_code", "=", as_code);
            DataTable ldt = lnv_find.ExecuteDataTable(0);
            if (ldt == null || !string.IsNullOrEmpty(lnv_find.ErrStr))
            {
                as_err = "下载产品资料失败:" + lnv_find.ErrStr;
                return false;
            }
            if (ldt.Rows.Count == 0)
            {
                as_err = $"服务器上未找到产品:【{as_code}】";
                return false;
            }
            of_SaveGoodsNo(ldt);
            return true;
        }

        private static void of_SaveGoodsNo(DataTable adt_goodsno)
        {
            // One database object is shared by all rows and committed once after the loop, so the
            // whole table is saved as a single batch.
            SqliteDbca ldb_ca = new SqliteDbca();
            foreach (DataRow ldr in adt_goodsno.Rows)
            {
                Sqlite_create_sql lnv_sql = new Sqlite_create_sql(ldb_ca, "goodsno");
                foreach (string ls_col in is_goodsnoCols)
                {
                    if (adt_goodsno.Columns.Contains(ls_col))
                    {
                        lnv_sql.of_AddCol(ls_col, ldr[ls_col]);
                    }
                }
                // Upsert keyed on goo_code: an existing local product is updated, otherwise a new
                // row is inserted.
                lnv_sql.of_executeInsertOrUpdate("goo_code=@goo_code", "@goo_code=" + ldr["goo_code"]);
            }
            ldb_ca.CommitAndClose();
        }

        //查询服务器上该单是否已出仓
        public static string vf_GetHaveSave(string as_billno)
        {
            // Pairs of query and server column to filter on: requisition bills first, then repair
            // bills. Each query aliases its number column to billno.
            string[,] ls_find = { { "select gm_no as billno,haveout from getmatermain", "gm_no" }, { "select repairno as billno,haveout from repairmain", "repairno" } };
            for (int i = 0; i < ls_find.GetLength(0); i++)
            {
                n_findby_From lnv_find = new n_findby_From();
                lnv_find.SetSQL(ls_find[i, 0]);
                lnv_find.of_SetCol("billno", ls_find[i, 1], "=", as_billno);
                DataTable ldt = lnv_find.ExecuteDataTable(0);
                // A server error stops the search at once, without trying the remaining table.
                if (ldt == null || !string.IsNullOrEmpty(lnv_find.ErrStr))
                {
                    return "查询单据状态失败:" + lnv_find.ErrStr;
                }
                if (ldt.Rows.Count > 0)
                {
                    // The first table holding the number decides. haveout is compared
                    // case-insensitively with y, and a missing value counts as not shipped.
                    return gydatatable.of_GetData(ldt, 0, "haveout", "").ToLower() == "y" ? $"单号【{as_billno}】已出仓" : $"单号【{as_billno}】未出仓";
                }
            }
            return $"服务器上没有单号【{as_billno}】";
        }

        //出货明细:as_type B扫描二维码,Y手工录入(as_barcode 0完成 -1缺货),F防窜码
        public static bool AddOutMany(string as_out_no, string as_outmanyid, string as_num, string as_goo_code, string as_barcode, string as_type, Hashtable aht_qr, out string as_err)
        {
            as_err = "";
            // Once the local outbound header is flagged as uploaded, no more detail may be added
            // to it.
            if (SqliteHelper.ExecuteScalar("select pda_upload from pda_outone where out_no=@out_no", "@out_no=" + as_out_no) == "Y")
            {
                as_err = "该单已上传,不能再修改";
                return false;
            }
            decimal ldc_num = GyConvert.of_ToDecimal(as_num);
            if (ldc_num <= 0)
            {
                as_err = "出货数量必须大于0";
                return false;
            }
            // QR scans append the serial from the QR table, so each label gets its own row. For
            // example, barcode ABC with seq 7 becomes ABC-7.
            if (as_type == "B") as_barcode += "-" + aht_qr["seq"];
            string[] ls_key = { "@outmanyid=" + as_outmanyid, "@barcode=" + as_barcode, "@type=" + as_type };
            // Quantity already recorded on this line for the same barcode and type; 0 when there
            // is no such row.
            decimal ldc_have = GyConvert.of_ToDecimal(SqliteHelper.ExecuteScalar("select num from pda_outmany where outmanyid=@outmanyid and barcode=@barcode and type=@type", ls_key));
            // Scanned and type F entries may be recorded only once. Manual entries (type Y) are
            // allowed again and add up in the same row.
            if (as_type != "Y" && ldc_have > 0)
            {
                as_err = "该二维码已扫描,不能重复扫描";
                return false;
            }
            decimal ldc_bill = GyConvert.of_ToDecimal(SqliteHelper.ExecuteScalar("select num from outmany where outmanyid=@outmanyid", ls_key));
            decimal ldc_pda = GyConvert.of_ToDecimal(SqliteHelper.ExecuteScalar("select ifnull(sum(num),0) from pda_outmany where outmanyid=@outmanyid", ls_key));
            // Everything recorded for the line plus this entry must not exceed the bill quantity.
            // Example: bill 10, recorded 8, entry 3 gives 11 > 10, which is rejected.
            if (ldc_pda + ldc_num > ldc_bill)
            {
                as_err = $"出货数量超出:单据数量{ldc_bill:0.###},已录{ldc_pda:0.###},本次{ldc_num:0.###}";
                return false;
            }
            Sqlite_create_sql lnv_sql = new Sqlite_create_sql("pda_outmany");
            lnv_sql.of_AddCol("outmanyid", as_outmanyid);
            lnv_sql.of_AddCol("out_no", as_out_no);
            lnv_sql.of_AddCol("goo_code", as_goo_code);
            lnv_sql.of_AddCol("barcode", as_barcode);
            // For manual entries the stored number is old plus new, e.g. 4 + 2 = 6. For other
            // types ldc_have is 0 at this point, so the entry itself is stored.
            lnv_sql.of_AddCol("num", ldc_have + ldc_num);
            lnv_sql.of_AddCol("pda_upload", "N");
            lnv_sql.of_AddCol("type", as_type);
            // A missing key in the QR table yields null, which is stored as an empty string.
            lnv_sql.of_AddCol("batchseq", aht_qr["batchseq"]?.ToString() ?? "");
            lnv_sql.of_AddCol("validdate", aht_qr["validdate"]?.ToString() ?? "");
            if (lnv_sql.of_executeInsertOrUpdate("outmanyid=@outmanyid and barcode=@barcode and type=@type", ls_key) <= 0)
            {
                as_err = "保存出货明细失败:" + lnv_sql.SqlErr;
                return false;
            }
            // After each detail change the header total is recomputed from all detail rows of the
            // bill, and the uploaded flag is reset to N.
            Sqlite_create_sql lnv_main = new Sqlite_create_sql("pda_outone");
            lnv_main.of_AddCol("out_no", as_out_no);
            lnv_main.of_AddCol("totalnum", SqliteHelper.ExecuteScalar("select sum(num) from pda_outmany where out_no=@out_no", "@out_no=" + as_out_no));
            lnv_main.of_AddCol("pda_upload", "N");
            lnv_main.of_executeInsertOrUpdate("out_no=@out_no", "@out_no=" + as_out_no);
            return true;
        }

        //防窜码出货
        public static bool AddOutManyFw(string as_out_no, string as_outmanyid, int ai_num, string as_goo_code, string as_barcode, out string as_err)
        {
            // An empty line id is rejected here, before any of the quantity and duplicate checks
            // in AddOutMany run.
            if (string.IsNullOrEmpty(as_outmanyid))
            {
                as_err = "请先选择出货明细";
                return false;
            }
            // Type F with an empty QR table, so batch and expiry are stored blank and the barcode
            // is used unchanged.
            return AddOutMany(as_out_no, as_outmanyid, ai_num.ToString(), as_goo_code, as_barcode, "F", new Hashtable(), out as_err);
        }

        //领料明细:as_seq 9999为补尾数
        public static bool AddGetMaterDetail(string as_gm_no, string as_gm_detailid, string as_num, string as_goo_code, string as_id, string as_seq, Hashtable aht_qr, out string as_err)
        {
            as_err = "";
            if (SqliteHelper.ExecuteScalar("select pda_upload from pdagetmatermain where gm_no=@gm_no", "@gm_no=" + as_gm_no) == "Y")
            {
                as_err = "该单已上传,不能再修改";
                return false;
            }
            decimal ldc_num = GyConvert.of_ToDecimal(as_num);
            if (ldc_num <= 0)
            {
                as_err = "领料数量必须大于0";
                return false;
            }
            string[] ls_key = { "@gm_no=" + as_gm_no, "@gm_detailid=" + as_gm_detailid, "@id=" + as_id, "@seq=" + as_seq };
            // Duplicates are matched on id and seq alone, across every bill, so the same QR cannot
            // be recorded on two requisitions.
            if (SqliteHelper.ExecuteScalarNum("select count(*) from pdagetmaterdetail where id=@id and seq=@seq", ls_key) > 0)
            {
                as_err = "该二维码已扫描,不能重复扫描";
                return false;
            }
            decimal ldc_bill = GyConvert.of_ToDecimal(SqliteHelper.ExecuteScalar("select quanty from getmaterdetail where gm_no=@gm_no and gm_detailid=@gm_detailid", ls_key));
            decimal ldc_pda = GyConvert.of_ToDecimal(SqliteHelper.ExecuteScalar("select ifnull(sum(num),0) from pdagetmaterdetail where gm_no=@gm_no and gm_detailid=@gm_detailid", ls_key));
            // Same over-limit rule as for outbound. On rejection, a normal scan (seq other than
            // 9999) is kept in the static properties so it can be read after the error.
            if (ldc_pda + ldc_num > ldc_bill)
            {
                if (as_seq != "9999")
                {
                    GetMaterDetailID = as_id;
                    GetMaterDetailHatable = aht_qr;
                }
                as_err = $"领料数量超出:单据数量{ldc_bill:0.###},已录{ldc_pda:0.###},本次{ldc_num:0.###},请补尾数";
                return false;
            }
            Sqlite_create_sql lnv_sql = new Sqlite_create_sql("pdagetmaterdetail");
            lnv_sql.of_AddCol("gm_no", as_gm_no);
            lnv_sql.of_AddCol("gm_detailid", as_gm_detailid);
            lnv_sql.of_AddCol("id", as_id);
            lnv_sql.of_AddCol("code", as_goo_code);
            lnv_sql.of_AddCol("num", ldc_num);
            lnv_sql.of_AddCol("seq", as_seq);
            lnv_sql.of_AddCol("batchseq", aht_qr["batchseq"]?.ToString() ?? "");
            lnv_sql.of_AddCol("validdate", aht_qr["validdate"]?.ToString() ?? "");
            lnv_sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            lnv_sql.of_AddCol("isup", "N");
            // Plain insert, so each accepted scan becomes a new row; duplicates were already
            // excluded above.
            if (lnv_sql.of_execute() <= 0)
            {
                as_err = "保存领料明细失败:" + lnv_sql.SqlErr;
                return false;
            }
            Sqlite_create_sql lnv_main = new Sqlite_create_sql("pdagetmatermain");
            lnv_main.of_AddCol("gm_no", as_gm_no);
            // Header total is recomputed from all detail rows of the requisition.
            lnv_main.of_AddCol("totalnum", SqliteHelper.ExecuteScalar("select sum(num) from pdagetmaterdetail where gm_no=@gm_no", ls_key));
            lnv_main.of_AddCol("pda_upload", "N");
            lnv_main.of_executeInsertOrUpdate("gm_no=@gm_no", ls_key);
            return true;
        }

        //包材计划领料明细:as_seq 9999为补尾数
        public static bool AddGetPackPlanDetail(string as_billno, string as_detailid, string as_num, string as_goo_code, string as_id, string as_seq, string as_type, string as_store, Hashtable aht_qr, out string as_err)
        {
            as_err = "";
            decimal ldc_num = GyConvert.of_ToDecimal(as_num);
            if (ldc_num <= 0)
            {
                as_err = "领料数量必须大于0";
                return false;
            }
            string[] ls_key = { "@billno=" + as_billno, "@detailid=" + as_detailid, "@id=" + as_id, "@seq=" + as_seq, "@type=" + as_type };
            // Duplicates are matched on id, seq and type together, so the same QR may be recorded
            // once per type.
            if (SqliteHelper.ExecuteScalarNum("select count(*) from pdagetpackplandetail where id=@id and seq=@seq and type=@type", ls_key) > 0)
            {
                as_err = "该二维码已扫描,不能重复扫描";
                return false;
            }
            // The allowance is what the plan still needs: planned minus already issued, with a
            // null issued amount counted as 0. Example: planned 50 and issued 30 give 20.
            decimal ldc_bill = GyConvert.of_ToDecimal(SqliteHelper.ExecuteScalar("select plangetnum-ifnull(factgetnum,0) from getpackplandetail where billno=@billno and detailid=@detailid", ls_key));
            // Only rows not yet uploaded (isup N or null) count against the remaining need, and
            // they are matched by detail id only.
            decimal ldc_pda = GyConvert.of_ToDecimal(SqliteHelper.ExecuteScalar("select ifnull(sum(num),0) from pdagetpackplandetail where detailid=@detailid and (isup='N' or isup is null)", ls_key));
            if (ldc_pda + ldc_num > ldc_bill)
            {
                if (as_seq != "9999")
                {
                    GetGetPackPlanDetailID = as_id;
                    GetPackPlanDetailHatable = aht_qr;
                }
                as_err = $"领料数量超出计划:计划还需{ldc_bill:0.###},已录{ldc_pda:0.###},本次{ldc_num:0.###},是否补尾数?";
                return false;
            }
            Sqlite_create_sql lnv_sql = new Sqlite_create_sql("pdagetpackplandetail");
            lnv_sql.of_AddCol("billno", as_billno);
            lnv_sql.of_AddCol("detailid", as_detailid);
            lnv_sql.of_AddCol("type", as_type);
            lnv_sql.of_AddCol("id", as_id);
            lnv_sql.of_AddCol("code", as_goo_code);
            lnv_sql.of_AddCol("num", ldc_num);
            lnv_sql.of_AddCol("seq", as_seq);
            lnv_sql.of_AddCol("batchseq", aht_qr["batchseq"]?.ToString() ?? "");
            lnv_sql.of_AddCol("validdate", aht_qr["validdate"]?.ToString() ?? "");
            lnv_sql.of_AddCol("store", as_store);
            lnv_sql.of_AddCol("insdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            lnv_sql.of_AddCol("isup", "N");
            // noticenum takes the QR's specnum as an integer, with 0 passed as the fallback.
            lnv_sql.of_AddCol("noticenum", GyConvert.of_ToInt32(aht_qr["specnum"]?.ToString(), 0));
            if (lnv_sql.of_execute() <= 0)
            {
                as_err = "保存领料明细失败:" + lnv_sql.SqlErr;
                return false;
            }
            // Unlike the other two add paths, no header total is updated here.
            return true;
        }
    }
}
