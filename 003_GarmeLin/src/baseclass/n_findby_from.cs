/*
 * Builds a query request for a remote service. Callers register a base SQL statement and filter
 * values for each control, and the class turns them into a select string plus serialized condition
 * tables. SetSQL, or the SQL setter, hands the statement to an n_form_where helper. of_SetCol
 * records or removes a condition in _dicWhere, keyed by control name. vf_GetSQLselect rebuilds
 * dt_col and dt_where from the dictionaries on every call, so each send reflects the current
 * conditions. ExecuteDataTable and GetPrintBarCodeText pack everything into a parameter table and
 * send it; each resets ErrStr, and ExecuteDataTable also overwrites RowCount and group_sql_str.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace baseclass
{
    public class n_findby_From
    {
        /// <summary>
        /// Total row count from the last ExecuteDataTable reply; -1 before the first call. The
        /// paging overload derives its page count from it.
        /// </summary>
        public int RowCount = -1;
        /// <summary>
        /// Holds the server reply text when it differs from the expected success value; emptied at
        /// the start of each send.
        /// </summary>
        public string ErrStr = string.Empty;
        /// <summary>
        /// The last argument, 100, is the fallback value passed to the config reader. A value of -1
        /// makes the paging overload report exactly one page.
        /// </summary>
        public int PageSize = inifile.GetInt(inifile.ConfigIni, p.a(-2072454526), p.a(-2072453956), 100);//动态查询每页显示数
        /// <summary>
        /// Rebuilt by vf_GetSQLselect: one row for each single-field condition taken from
        /// _dicWhere.
        /// </summary>
        private DataTable dt_col = new DataTable();
        /// <summary>
        /// Refilled by vf_GetSQLselect from the _dicem_where entries; it has the same five columns
        /// as dt_col.
        /// </summary>
        private DataTable dt_where = new DataTable();
        /// <summary>
        /// Two-column table that is packed unchanged into each request.
        /// </summary>
        private DataTable dt_orderby = new DataTable();
        /// <summary>
        /// Same five columns as dt_col plus two more; vf_GetSQLselect clears it, and
        /// GetPrintBarCodeText sends it.
        /// </summary>
        private DataTable dt_partcol = new DataTable();
        /// <summary>
        /// When non-empty, GetPrintBarCodeText turns it into a separate two-column key/value table.
        /// </summary>
        private SafeDictionary<string, string> dic_partcol = new SafeDictionary<string, string>();//设置输出部分字段
        private SafeDictionary<string, _where> _dicWhere = new SafeDictionary<string, _where>();//设置查询条件    
        private SafeDictionary<string, _where> _dicHaving = new SafeDictionary<string, _where>();//设置查询条件    
        private SafeDictionary<string, _where> _dicem_where = new SafeDictionary<string, _where>();
        /// <summary>
        /// Receives the base SQL and produces the select string through of_GetSQLselect_bypart.
        /// </summary>
        private n_form_where dw_where = new n_form_where();
        
        string _sql;
        string _sqlforExecue = string.Empty;
        /// <summary>
        /// Sent with every ExecuteDataTable; SetSQL empties it so no text from an earlier statement
        /// carries over.
        /// </summary>
        private string _sql_from;

        /// <summary>
        /// Keeps the key generated by the last ExecuteDataTable, whether or not that send
        /// succeeded.
        /// </summary>
        private string group_sql_str = string.Empty;//拼接用

        /// <summary>
        /// Sent as text with each request.
        /// </summary>
        public int ServerValidHour = 1;

        /// <summary>
        /// Row offset sent with each ExecuteDataTable. Only GetNextdata sets it to a non-zero
        /// value, and it puts it back to 0 afterwards.
        /// </summary>
        private int _startrow = 0;

        private string _sqlselect = string.Empty;

        /// <summary>
        /// Copied onto dt_col as extended properties, and only by GetPrintBarCodeText.
        /// </summary>
        public SafeDictionary<string, string> ExtendedProperties = new SafeDictionary<string, string>();

        /// <summary>
        /// vf_GetSQLselect writes rows by these column names, so the names must stay in step with
        /// it. dt_col and dt_where have identical layouts; dt_partcol adds two columns.
        /// </summary>
        public n_findby_From()
        {
            dt_col.Columns.Add(p.a(-2072457933));
            dt_col.Columns.Add(p.a(-2072447899));
            dt_col.Columns.Add(p.a(-2072447852));
            dt_col.Columns.Add(p.a(-2072447862));
            dt_col.Columns.Add(p.a(-2072447809));

            // Replaces the table created by the field initializer.
            dt_where = new DataTable();
            dt_where.Columns.Add(p.a(-2072457933));
            dt_where.Columns.Add(p.a(-2072447899));
            dt_where.Columns.Add(p.a(-2072447852));
            dt_where.Columns.Add(p.a(-2072447862));
            dt_where.Columns.Add(p.a(-2072447809));

            this.dt_orderby = new DataTable();
            this.dt_orderby.Columns.Add(p.a(-2072447821));
            this.dt_orderby.Columns.Add(p.a(-2072447836));

            this.dt_partcol = new DataTable();
            this.dt_partcol.Columns.Add(p.a(-2072457933));
            this.dt_partcol.Columns.Add(p.a(-2072447899));
            this.dt_partcol.Columns.Add(p.a(-2072447852));
            this.dt_partcol.Columns.Add(p.a(-2072447862));
            this.dt_partcol.Columns.Add(p.a(-2072447787));
            this.dt_partcol.Columns.Add(p.a(-2072447800));
            this.dt_partcol.Columns.Add(p.a(-2072447809));
        }

        /// <summary>
        /// Write-only. Stores the text and forwards it to dw_where only when it is non-empty;
        /// unlike SetSQL, it does not clear _sql_from.
        /// </summary>
        public string SQL {
            set {
                _sql = value;
                if (!string.IsNullOrEmpty(_sql))
                {
                    dw_where.of_SetSQL(_sql);
                }
            }
        }

        /// <summary>
        /// Passes the same default value type that a new _where starts with.
        /// </summary>
        public void of_SetCol(string as_objectName, string as_dbfield, string as_oper, string as_value)
        {
            of_SetCol(as_objectName, as_dbfield, as_oper, as_value,p.a(-2072454847));
        }
        //基础值赋值
        public void of_SetCol(string as_objectName, string as_dbfield, string as_oper, string as_value, string as_valuetype)
        {
            // With dots replaced, "a.b" and "a_b" map to the same entry, and the later call wins.
            as_objectName = as_objectName.Replace('.', '_');//2012.3.30 如果有点先换成下滑线,为了带修改列的查询

            //如果输入的是空值,则在where条件中去除 1111 传入空值时,清除此空间选定好的记录 或清除selectrowwhammeter 属性
            if (string.IsNullOrEmpty(as_value) || as_value== p.a(-2072447749) || as_value == p.a(-2072447766))
            {
                // Nothing is stored for these values, and a missing key is simply left absent.
                if (this._dicWhere.ContainsKey(as_objectName))
                {
                    this._dicWhere.Remove(as_objectName);
                }
                return;
            }
           _where _w = new _where();

            _w.str_valuetype = as_valuetype;
            _w.str_objectName = as_objectName;
            _w.str_dbfield = as_dbfield;
            _w.str_oper = as_oper;
            _w.str_value = as_value;

            // Keeps one condition per control: a repeat call replaces the earlier field, operator,
            // value and type.
            if (!(this._dicWhere.ContainsKey(as_objectName)))
            {
                this._dicWhere.Add(as_objectName, _w);
            }
            else
            {
                this._dicWhere[as_objectName] = _w;
            }
        }

        /// <summary>
        /// Returns -1 and changes nothing for null or empty input. Otherwise it clears _sql_from,
        /// forwards the statement through the SQL setter and returns 1.
        /// </summary>
        public int SetSQL(string as_sql)
        {
            if (string.IsNullOrEmpty(as_sql))
            {
                return -1;
            }
            _sql_from = string.Empty;//每次改变sql 将 之前拼接的条件置空

            SQL = as_sql;
            return 1;
        }

        /// <summary>
        /// Runs the query, then computes the page count as a ceiling division. RowCount 250 with
        /// PageSize 100 gives 250/100 = 2, plus 1 for the remainder of 50, so 3. RowCount 200 gives
        /// exactly 2, and RowCount 0 gives 0.
        /// </summary>
        public DataTable ExecuteDataTable(ref int ai_PageCount,int ai_top = 0)
        {
            DataTable ldtb_ret = this.ExecuteDataTable(ai_top);

            // A PageSize of -1 skips the division and leaves the count at 1.
            ai_PageCount = 1;

            if (PageSize != -1)
            {
                ai_PageCount = RowCount / PageSize;

                if (RowCount % PageSize != 0)
                {
                    ai_PageCount += 1;
                }
            }
            return ldtb_ret;
        }

        /// <summary>
        /// Builds the select string, caches it and its hash under a freshly created key, packs
        /// everything into a parameter table and sends it, passing 30 as the wait argument. The
        /// reply table and RowCount come straight from the send call's out parameters.
        /// </summary>
        public DataTable ExecuteDataTable(int ai_top=0)
        {
            ErrStr = string.Empty;

            // Besides returning the select text, this call rebuilds dt_col and dt_where, so it
            // must run before those tables are packed below.
            string ls_sqlselect = this.vf_GetSQLselect(string.Empty, ai_top);

            string ls_Retrievalarguments = ERPcommClient.Client_ERP.CreateNewKey(p.a(-2072447177));

            // The hash is produced by DES.Md5_16 over the select text, then encoded by
            // DES.of_Get64Str.
            string ls_sql_PBmd5 = DES.of_Get64Str(DES.Md5_16(ls_sqlselect), false);//无须压缩

            // Both cache keys end in the generated key: one entry holds the hash and the other the
            // raw select text. The same key and hash also travel in the parameter table.
            CacheHelper.Set(p.a(-2072454019) + ls_Retrievalarguments, ls_sql_PBmd5, 0);//保存 dw数据窗口频繁调用。以供服务器端返回验证
            CacheHelper.Set(p.a(-2072454072)   + ls_Retrievalarguments, ls_sqlselect, 0);

            // Each call adds one named column carrying a value. The _byte variant carries the
            // select text, the key, the hash and the three condition tables.
            DataTable ldt_IO = new DataTable();
            ldt_IO = gydatatable.of_AddColumn_byte(ldt_IO, p.a(-2072457118), ls_sqlselect);
            ldt_IO = gydatatable.of_AddColumn_byte(ldt_IO, p.a(-2072454059), ls_Retrievalarguments);
            ldt_IO = gydatatable.of_AddColumn_byte(ldt_IO, p.a(-2072453325), ls_sql_PBmd5);
            ldt_IO = gydatatable.of_AddColumn(ldt_IO, p.a(-2072454045), p.a(-2072453993));
            ldt_IO = gydatatable.of_AddColumn_byte(ldt_IO, p.a(-2072447138), this.dt_col);
            ldt_IO = gydatatable.of_AddColumn_byte(ldt_IO, p.a(-2072447153), this.dt_where);
            ldt_IO = gydatatable.of_AddColumn_byte(ldt_IO, p.a(-2072447165), this.dt_orderby);
            ldt_IO = gydatatable.of_AddColumn(ldt_IO, p.a(-2072457137), p.a(-2072454847));
            ldt_IO = gydatatable.of_AddColumn(ldt_IO, p.a(-2072457099), ServerValidHour.ToString());//设置有效小时
            ldt_IO = gydatatable.of_AddColumn(ldt_IO, p.a(-2072447114), _sql_from);//跳过解析sql 等操作 直接执行select from 后的语句
            ldt_IO = gydatatable.of_AddColumn(ldt_IO, p.a(-2072453984), p.a(-2072454847));//写入判断数据标记
            ldt_IO = gydatatable.of_AddColumn(ldt_IO, p.a(-2072453956), PageSize.ToString());//写入分页信息
            // Carries the offset set by GetNextdata; it is 0 for ordinary calls.
            ldt_IO = gydatatable.of_AddColumn(ldt_IO, "startrow", _startrow.ToString());


            DataTable dt_io_ret;
            string ls_ret_value = ERPcommClient.Client_ERP.SendTextAndWaitSelectTable(p.a(-2072447228),
                                                                                       ldt_IO,
                                                                                       out dt_io_ret,
                                                                                       out RowCount,
                                                                                       ls_Retrievalarguments, 30);

            // The returned table is passed back even when the reply differs, so callers must check
            // ErrStr rather than rely on the table alone.
            if (ls_ret_value != p.a(-2072457798))//正确
            {
                ErrStr = ls_ret_value;
            }

            group_sql_str = ls_Retrievalarguments;
            return dt_io_ret;
        }


        /// <summary>
        /// Fetches with the same conditions but starting from ai_startrow, then resets _startrow so
        /// later ExecuteDataTable calls start from 0 again.
        /// </summary>
        public DataTable GetNextdata(int ai_startrow)
        {
            _startrow = ai_startrow;
            DataTable ldt_ret = ExecuteDataTable(0);
            _startrow = 0;
            return ldt_ret;
        }

        /// <summary>
        /// Gets the select string from dw_where, then rebuilds the condition tables. Each _dicWhere
        /// entry with a usable value becomes one dt_col row with a normalised value, and dt_where
        /// is refilled from the _dicem_where entries that pass of_CheckValue.
        /// </summary>
        public string vf_GetSQLselect(string as_partCol = "", int ai_top = 0)
        {
            this._sqlselect = dw_where.of_GetSQLselect_bypart(as_partCol, ai_top);

            #region

            string ls_key = null;
            string ls_value = null;

            // Clearing first keeps repeated calls from accumulating rows from earlier runs.
            dt_col.Rows.Clear();
            dt_where.Rows.Clear();
            dt_partcol.Rows.Clear();
            
            foreach (string _key in this._dicWhere.Keys)
            {
                ls_key = _key;
                ls_value = _dicWhere[ls_key].str_value;

                if (string.IsNullOrEmpty(ls_value))
                {
                    continue;
                }

                // Values equal to this sentinel are skipped; the comparison goes through
                // GYstring.of_IsSameStr.
                if (!GYstring.of_IsSameStr(ls_value, p.a(-2072447766)))
                {
                    string ls_valuetype = _dicWhere[ls_key].str_valuetype.ToLower();//obj dbfield

                    DateTime ld_date;
                    // When the operator matches this value and the text parses as a date, the
                    // value becomes the following day's formatted text, cut to its first 10
                    // characters.
                    if (_dicWhere[ls_key].str_oper == p.a(-2072447064) && DateTime.TryParse(ls_value, out ld_date))
                    {
                        ls_value = gydate.of_GetDateStr(ld_date.AddDays(1));
                        ls_value = GYstring.of_LeftStr(ls_value, 10);
                    }

                    // A bracketed list value gets each of its items quoted; any other value is
                    // only trimmed.
                    ls_value = GetValueInStr(ls_value);

                    // A field list containing the separator after position 0 takes this branch and
                    // never reaches dt_col.
                    if (_dicWhere[ls_key].str_dbfield.IndexOf(p.a(-2072458763)) > 0)//如果由多列查询.
                    {
                        string[] ls_obj = _dicWhere[ls_key].str_dbfield.Split(',');

                        foreach (string ls in ls_obj)
                        {
                            DataRow ld_row = dt_where.NewRow();
                            ld_row[p.a(-2072457933)] = _dicWhere[ls_key].str_valuetype;
                            ld_row[p.a(-2072447899)] = _dicWhere[ls_key].str_objectName;
                            ld_row[p.a(-2072447852)] = ls;
                            ld_row[p.a(-2072447862)] = _dicWhere[ls_key].str_oper;
                            ld_row[p.a(-2072447809)] = ls_value;
                        }
                        continue;
                    }

                    // Single-field condition: one dt_col row, keyed by the dictionary key and
                    // carrying the adjusted value.
                    DataRow ld_tbrow = dt_col.NewRow();
                    ld_tbrow[p.a(-2072457933)] = _dicWhere[ls_key].str_valuetype;
                    ld_tbrow[p.a(-2072447899)] = ls_key;
                    ld_tbrow[p.a(-2072447852)] = _dicWhere[ls_key].str_dbfield;
                    ld_tbrow[p.a(-2072447862)] = _dicWhere[ls_key].str_oper;
                    ld_tbrow[p.a(-2072447809)] = ls_value;
                    dt_col.Rows.Add(ld_tbrow);
                }
            }

            // Emptied before being refilled from _dicem_where.
            dt_where.Rows.Clear();

            foreach (string _key in this._dicem_where.Keys)
            {
                string ls_type = null;
                ls_type = this._dicem_where[_key].str_valuetype.ToLower();
                ls_value = this._dicem_where[_key].str_value;

                // Entries rejected by of_CheckValue are skipped.
                if (of_CheckValue(ls_value, ref ls_type) == string.Empty)
                {
                    continue;
                }

                DataRow ld_whererow = dt_where.NewRow();
                ld_whererow[p.a(-2072457933)] = _dicWhere[_key].str_valuetype;
                ld_whererow[p.a(-2072447899)] = _key;
                ld_whererow[p.a(-2072447852)] = _dicWhere[_key].str_dbfield;
                ld_whererow[p.a(-2072447862)] = _dicWhere[_key].str_oper;
                ld_whererow[p.a(-2072447809)] = _dicWhere[_key].str_value;
                dt_where.Rows.Add(ld_whererow);
            }

            #endregion

            return this._sqlselect;
        }

        /// <summary>
        /// The trimmed value is rewritten only if it starts with one marker, ends with another and
        /// contains the separator; otherwise it is returned unchanged apart from trimming. For
        /// example, start marker, "a", separator, " b", separator, end marker becomes start marker,
        /// quoted a, separator, quoted b, end marker. Empty items are dropped and the rest are
        /// trimmed.
        /// </summary>
        public string GetValueInStr(string as_Value)
        {
            as_Value = as_Value.Trim();

            if (GYstring.of_LeftStr(as_Value, 1) != p.a(-2072447064)) //非in查询
            {
                return as_Value;
            }
            if (GYstring.of_RightStr(as_Value, 1) != p.a(-2072455778))
            {
                return as_Value;
            }
            if (as_Value.IndexOf(p.a(-2072458763)) < 0)// 没有逗号优化查询封闭符号
            {
                return as_Value;
            }

            // The checks above guarantee these first and last characters are the two markers.
            as_Value = as_Value.Substring(1, as_Value.Length - 2); //去首尾

            List<string> ls = new List<string>();

            foreach (string ls_column in GYstring.SplitToList(as_Value, p.a(-2072458763)))
            {
                if (!string.IsNullOrEmpty(ls_column))
                {
                    ls.Add(p.a(-2072458777) + ls_column.Trim() + p.a(-2072458777));
                }
            }

            as_Value = p.a(-2072447064) + string.Join(p.a(-2072458763), ls.ToArray()) + p.a(-2072455778);

            return as_Value;
        }


        /// <summary>
        /// Returns empty for null, blank or either sentinel value, and for values that fail the
        /// numeric or date check. Otherwise it returns the value after GYstring.SQLEncode.
        /// as_valuetype is lowercased and cut to its first letter, with a default when null, and
        /// that letter selects the check.
        /// </summary>
        private string of_CheckValue(string as_value, ref string as_valuetype)
        {
            if (as_value == null)
            {
                return string.Empty;
            }
            if (as_value.Trim().Length == 0)
            {
                return string.Empty;
            }
            if (as_value == p.a(-2072447766) || as_value == p.a(-2072447072))
            {
                return string.Empty;
            }

            as_value = GYstring.SQLEncode(as_value);

            if (as_valuetype == null)
            {
                as_valuetype = p.a(-2072449653); //设置str
            }

            as_valuetype = as_valuetype.ToLower();
            as_valuetype = GYstring.of_LeftStr(as_valuetype, 1);//设置首字母 值

            if (as_valuetype == p.a(-2072447911))//数字
            {
                as_valuetype = as_valuetype.Replace(p.a(-2072459227), string.Empty);

                try
                {
                    // Only whether the conversion succeeds matters; an exception rejects the
                    // value.
                    Convert.ToDecimal(as_value);
                }
                catch
                {
                    return string.Empty;
                }
            }

            if (as_valuetype == p.a(-2072447023))//时间
            {
                try
                {
                    // Same pattern: the parsed result is discarded, and a failure rejects the
                    // value.
                    GyConvert.of_ToDatetime(as_value);
                }
                catch
                {
                    return string.Empty;
                }
            }

            return as_value;
        }

        /// <summary>
        /// 按当前查询条件从后台获取条码打印文本
        /// </summary>
        /// <param name="as_dwName"></param>
        /// <param name="as_winName"></param>
        /// <param name="as_PrintText"></param>
        /// <returns></returns>
        public bool GetPrintBarCodeText(string as_dwName,string as_winName,out string as_PrintText)
        {
            // Sends a request like ExecuteDataTable's but with dt_partcol, as_dwName and
            // as_winName instead of the select text, hash and cache entries. dt_col is tagged with
            // ExtendedProperties first.
            ErrStr = string.Empty;

            // Called only to refresh dt_col and dt_where before they are packed; the returned
            // select text is not used.
            this.vf_GetSQLselect();

            foreach (string str in this.ExtendedProperties.Keys )
            {
                    gydatatable.SetExtendedProperties(ref this.dt_col, str, this.ExtendedProperties[str]);
            }

            string ls_key = ERPcommClient.Client_ERP.CreateNewKey(p.a(-2072447031));
            DataTable dt_io = new DataTable();
            gydatatable.of_AddColumn_byte(ref dt_io, p.a(-2072454059), ls_key);
            gydatatable.of_AddColumn(ref dt_io, p.a(-2072454045), p.a(-2072453993));
            gydatatable.of_AddColumn_byte(ref dt_io, p.a(-2072447138), this.dt_col);
            gydatatable.of_AddColumn_byte(ref dt_io, p.a(-2072447153), this.dt_where);
            gydatatable.of_AddColumn_byte(ref dt_io, p.a(-2072447165), this.dt_orderby);
            gydatatable.of_AddColumn_byte(ref dt_io, p.a(-2072447787), this.dt_partcol);
            gydatatable.of_AddColumn(ref dt_io, p.a(-2072457137), p.a(-2072454847));
            gydatatable.of_AddColumn(ref dt_io, p.a(-2072457099), ServerValidHour.ToString());//设置有效小时
            gydatatable.of_AddColumn(ref dt_io, p.a(-2072447114), as_dwName);
            gydatatable.of_AddColumn(ref dt_io, p.a(-2072453984), p.a(-2072454847));//写入判断数据标记
            gydatatable.of_AddColumn(ref dt_io, p.a(-2072453956), PageSize.ToString());//写入分页信息
            gydatatable.of_AddColumn(ref dt_io, p.a(-2072446988), as_winName);//一并提交窗体日志

            if (this.dic_partcol.Count > 0)
            {
                // This local table shadows the dt_partcol field, which was already packed above.
                // It holds one row per dic_partcol entry.
                DataTable dt_partcol = new DataTable();
                dt_partcol.Columns.Add(p.a(-2072446998));
                dt_partcol.Columns.Add(p.a(-2072447464));

                foreach (string strkey in this.dic_partcol.Keys)
                {
                    DataRow row = dt_partcol.NewRow();
                    row[p.a(-2072446998)] = strkey;
                    row[p.a(-2072447464)] = this.dic_partcol[strkey];
                    dt_partcol.Rows.Add(row);
                }
                gydatatable.of_AddColumn_byte(ref dt_io, p.a(-2072447464), dt_partcol);//设置部分列
            }

            DataTable dt_io_ret;
            bool lb_ret = ERPcommClient.Client_ERP.SendTextAndWaitTable(p.a(-2072447474), dt_io, out dt_io_ret, out as_PrintText);

            // On failure, as_PrintText keeps whatever the send call set through its out parameter.
            if (!lb_ret)
            {
                return lb_ret;
            }

            // On success, the text is read from row 0 of the reply, with empty as the fallback.
            as_PrintText = gydatatable.of_GetData(dt_io_ret, 0, p.a(-2072447433), string.Empty);//返回条码列表
                 
            return lb_ret;
        }

        /// <summary>
        /// One stored condition. str_valuetype starts as the same value the short of_SetCol
        /// overload passes.
        /// </summary>
        private sealed class _where
        {
            public string str_objectName;
            public string str_oper;
            public string str_dbfield;
            public string str_value;
            public string str_valuetype = p.a(-2072454847);
            public string str_other = string.Empty;
        }
    }
}
