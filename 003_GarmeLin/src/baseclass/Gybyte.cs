/*
 * Converts a DataTable to a tagged byte layout and parses that layout back into a DataTable.
 * DataTableToGyImByte first writes a header: text column names (optionally with type names),
 * binary column names prefixed by their ordinal, extended properties and the table name. It then
 * appends one block per row, built by DataTableToGyImByte_OneLine. In each row, text values are
 * separated by ROWS_SPLIT, and binary values follow the text, sized by 4-byte length slots
 * reserved at the start of the row. GyImByteToDataTable finds the same marker strings inside a
 * GyStream to rebuild columns, properties and rows, and records per-field failures in a static
 * buffer read through ErrStr.
 */
using System;
using System.Data;
using System.Collections.Generic;
namespace baseclass
{
    public class Gybyte
    {
        //--错误信息
        private static System.Text.StringBuilder _ErrStr =
        new System.Text.StringBuilder();
        public static void ClearErrStr()
        {

            // Empties the existing builder in place instead of allocating a new one.
            _ErrStr.Remove(0, _ErrStr.Length);
        }

        public static string ErrStr { get {
                return _ErrStr.ToString();
            } }

        /// <summary>
        /// Decodes ai_Count bytes of srcBytes from ai_BeginPos as ASCII text; returns an empty
        /// string for a non-positive count, a negative start or a start past the array end.
        /// </summary>
        public static string Read(byte[] srcBytes, int ai_BeginPos, int ai_Count)
        {
            if (ai_Count <= 0)
            {
                return string.Empty;
            }
            if (ai_BeginPos < 0)
            {
                return string.Empty;
            }
            if (ai_BeginPos > srcBytes.Length)
            {
                return string.Empty;
            }
            byte[] bar = new byte[ai_Count];
            Array.Copy(srcBytes, ai_BeginPos, bar, 0, ai_Count);
            // ASCII decoding turns any byte above 127 into '?', so this is only meaningful for the
            // ASCII marker and field text the format uses.
            return System.Text.Encoding.ASCII.GetString(bar);
        }
        //--一行数据转换
        public static byte[] DataTableToGyImByte_OneLine(DataTable adt_tb,
                          int ai_beginrow, List<string> llt_Cols,
                          List<string> llt_BCols)
        {

            // Row block layout: DATAROW_BEG, then (only when binary columns exist) ROW_COL_BEG,
            // one reserved slot per binary column and ROW_COL_END, then each text value followed
            // by ROWS_SPLIT, then the raw bytes of each non-null binary value.
            GyStream ms = new GyStream(1024);
            int lpos = 0;
            //内容标识符，数据开始
            ms.Write(Pre_Str.DATAROW_BEG);

            if (llt_BCols.Count > 0)
            {
                //----加入二进制数据保存位置
                //--第一个@二进制个数，然后加入每个二进制数据长度
                ms.Write(Pre_Str.ROW_COL_BEG);
                // Offset of the first reserved slot; the binary loop below overwrites the slots
                // here with real lengths and steps 4 bytes per column, matching the 4-byte reads
                // the parser makes.
                lpos = ms.Count;
                foreach (string ls_val in llt_BCols)
                {
                    //--保留位置
                    ms.Write(Pre_Str.ROW_COL_AUTO);
                }
                //--写行结束
                ms.Write(Pre_Str.ROW_COL_END);
            }
            //---加入非二进制数据
            foreach (string str in llt_Cols)
            {
                // DBNull writes an empty field; the parser leaves empty fields unassigned, so both
                // null and empty strings come back as DBNull.
                string ls_value = string.Empty;
                if (adt_tb.Rows[ai_beginrow][str] != DBNull.Value)
                {
                    // DateTime values go through gydate.of_GetDateStr; every other type uses
                    // ToString with trailing spaces removed.
                    if (adt_tb.Columns[str].DataType == typeof(DateTime))
                    {
                        ls_value = gydate.of_GetDateStr((DateTime)adt_tb.Rows[ai_beginrow][str]);
                    }
                    else
                    {
                        ls_value = adt_tb.Rows[ai_beginrow][str].ToString().TrimEnd();
                    }

                }
                //--去掉回车
                ls_value = ls_value.Replace(Pre_Str.ROWS_SPLIT,
                    GYstring.HUIJ_REP_FLAG);
                // Embedded ROWS_SPLIT text was replaced by HUIJ_REP_FLAG just above, so the
                // separator appears only at field ends; the parser reverses this replacement.
                ms.Write(ls_value + Pre_Str.ROWS_SPLIT);
            }

            //---加入二进制数据
            if (llt_BCols.Count > 0)
            {
                foreach (string str in llt_BCols)
                {
                    // Entries come from GetDataTableColList as ordinal + DATA_SPLIT + name, so the
                    // text after the first DATA_SPLIT is the column name; an entry without
                    // DATA_SPLIT is used whole.
                    string ls_bname = str;
                    int i = ls_bname.IndexOf(Pre_Str.DATA_SPLIT);
                    if (i >= 0)
                    {
                        ls_bname = ls_bname.Substring(i + 1);
                    }
                    if (adt_tb.Rows[ai_beginrow][ls_bname] != DBNull.Value)
                    {
                        byte[] lbts = (byte[])adt_tb.Rows[ai_beginrow][ls_bname];
                        // Binary bytes go after all text fields; the length written into the slot
                        // tells the parser how many bytes to take.
                        ms.Write(lbts);
                        ms.Write(lbts.Length, lpos);

                    }
                    else
                    {
                        // A null binary value stores length 0; the parser skips zero-length slots,
                        // leaving the column DBNull.
                        ms.Write(0, lpos);
                    }
                    // Example: with two binary columns, the first length goes to lpos and the
                    // second to lpos + 4.
                    lpos = lpos + 4;

                }
            }
            return ms.ToArray();
        }
        /// <summary>
        /// Splits the table's columns in ordinal order. A column whose DataType.ToString() matches
        /// GY_COL_BTYPE goes to llt_BCols as its index + DATA_SPLIT + name, for example column 2
        /// "Photo" becomes "2" + DATA_SPLIT + "Photo". Every other column goes to llt_Cols by name.
        /// All column type names are recorded in ldy_ColDataType.
        /// </summary>
        public static void GetDataTableColList(DataTable adt_tb,
            out List<string> llt_Cols,
        out List<string> llt_BCols, out SafeDictionary<string, string> ldy_ColDataType)
        {
            //--生成列名
            llt_Cols = new List<string>();
            llt_BCols = new List<string>();
            ldy_ColDataType = new SafeDictionary<string, string>();
            for (int i = 0; i < adt_tb.Columns.Count; i++)
            {
                string ls_ColName = adt_tb.Columns[i].ColumnName;
                string ls_DataType = adt_tb.Columns[i].DataType.ToString();
                ldy_ColDataType.Add(ls_ColName, ls_DataType);
                if (GYstring.of_IsSameStr(ls_DataType, Pre_Str.GY_COL_BTYPE))
                {
                    llt_BCols.Add(i.ToString() + Pre_Str.DATA_SPLIT + ls_ColName);
                }
                else
                {
                    llt_Cols.Add(ls_ColName);
                }

            }
        }
        /// <summary>
        /// Writes the header, then row blocks from ai_beginrow; ai_Count &lt;= 0 means all rows
        /// from ai_beginrow to the end.
        /// </summary>
        public static byte[] DataTableToGyImByte(DataTable adt_tb, int ai_beginrow = 0,
                                          int ai_Count = 0)
        {
            //--将表格
            GyStream ms;
            List<string> llt_Cols = new List<string>();
            List<string> llt_BCols = new List<string>();
            ms = new GyStream(10240);
            string ls_filed;
            //--增加对特别类型的支持
            bool lb_IsByteType = false;
            // When the table carries GY_COL_BACKTYPE in its extended properties and it converts to
            // true, non-string columns are written with their type names, letting the parser
            // recreate typed columns.
            if (adt_tb.ExtendedProperties.ContainsKey(Pre_Str.GY_COL_BACKTYPE))
            {
                lb_IsByteType = publicfuns.of_CharToBool(adt_tb.ExtendedProperties[Pre_Str.GY_COL_BACKTYPE].ToString());
            }
            SafeDictionary<string, string> ldy_ColDataType;
            GetDataTableColList(adt_tb, out llt_Cols, out llt_BCols, out ldy_ColDataType);

            //--写入字段名
            if (llt_Cols.Count > 0)
            {
                if (lb_IsByteType)
                {
                    ls_filed = string.Empty;
                    foreach (string ls_col in llt_Cols)
                    {
                        // GY_COL_STYPE columns are written bare; any other type becomes name +
                        // DATA_COL_BACKTYPE_BEG + type name + DATA_COL_BACKTYPE_END.
                        if (GYstring.of_IsSameStr(ldy_ColDataType[ls_col],
                            Pre_Str.GY_COL_STYPE))
                        {
                            GYstring.gf_addstring_list(ref ls_filed, ls_col,
                                    Pre_Str.ROWS_SPLIT);
                        }
                        else
                        {
                            GYstring.gf_addstring_list(ref ls_filed, ls_col + Pre_Str.DATA_COL_BACKTYPE_BEG +
                                    ldy_ColDataType[ls_col] + Pre_Str.DATA_COL_BACKTYPE_END,
                                    Pre_Str.ROWS_SPLIT);
                        }
                    }
                    ls_filed = Pre_Str.DATA_COL_BEG + ls_filed + Pre_Str.DATA_COL_END;
                }
                else
                {
                    // Without the type flag only names are written, and the parser creates every
                    // text column with the default string type.
                    ls_filed = Pre_Str.DATA_COL_BEG +
                            string.Join(Pre_Str.ROWS_SPLIT, llt_Cols.ToArray()) + Pre_Str.DATA_COL_END;
                }
                ms.Write(ls_filed);
            }
            //--写入二进制字段名
            if (llt_BCols.Count > 0)
            {
                // Binary names keep their ordinal prefix so the parser can put each binary column
                // back at its original position.
                ls_filed = Pre_Str.DATA_COLB_BEG +
                        string.Join(Pre_Str.ROWS_SPLIT, llt_BCols.ToArray()) + Pre_Str.DATA_COLB_END;
                ms.Write(ls_filed);
            }

            {

                //--写入扩展属性
                List<string> lls_ext = new List<string>();
                foreach (string str in adt_tb.ExtendedProperties.Keys)
                {
                    // Each property becomes key + DATA_SPLIT + value text (a null value gives
                    // empty text); GY_COL_BACKTYPE is included too, so the type flag survives a
                    // round trip.
                    lls_ext.Add(str + Pre_Str.DATA_SPLIT + adt_tb.ExtendedProperties[str]?.ToString());
                }
                if (lls_ext.Count > 0)
                {
                    ms.Write(Pre_Str.FILED_EXT_BEG +
                            string.Join(Pre_Str.ROWS_EXT_SPLIT, lls_ext.ToArray()) + Pre_Str.FILED_EXT_END);
                }
                //--写入:dwName--名字
                if (!string.IsNullOrEmpty(adt_tb.TableName))
                {
                    ms.Write(Pre_Str.FILED_DWNAME_BEG + adt_tb.TableName + Pre_Str.FILED_DWNAME_END);
                }

                //写入数据
                int i;
                // Row range example: 10 rows, ai_beginrow 3, ai_Count 4 gives end 7 (rows 3 to 6);
                // ai_Count 20 is clamped to end 10; ai_Count 0 also gives end 10.
                if (ai_beginrow < 0)
                {
                    ai_beginrow = 0;
                }
                if (adt_tb != null && adt_tb.Rows.Count > 0)
                {
                    if (ai_Count <= 0)
                    {
                        ai_Count = adt_tb.Rows.Count;
                    }
                    else
                    {
                        ai_Count = ai_beginrow + ai_Count;
                    }
                    if (ai_Count > adt_tb.Rows.Count)
                    {
                        ai_Count = adt_tb.Rows.Count;
                    }
                    for (i = ai_beginrow; i < ai_Count; i++)
                    {
                        // Every row is serialized by the one-line method and appended after the
                        // header.
                        ms.Write(DataTableToGyImByte_OneLine(adt_tb, i, llt_Cols,
                                            llt_BCols));
                    }
                }

                return ms.ToArray();
            }

        }
        /// <summary>
        /// Parses the layout written by DataTableToGyImByte inside [ai_BeginPos, end), where end is
        /// ai_BeginPos + ai_count, or the whole stream when ai_count &lt;= 0, clamped to ms.Count.
        /// Returns an empty table for 20 or fewer bytes, null when the text column header is
        /// missing, and otherwise the rebuilt table.
        /// </summary>
        public static DataTable GyImByteToDataTable(GyStream ms, int ai_BeginPos = 0,
                                 int ai_count = -1)
        {
            Gybyte.ClearErrStr();
            int li_EndPos;
            int li_pos = 0;
            DataTable adt_tb = new DataTable();
            //--如果小于20，一定是出错了
            if (ms.Length <= 20)
            {
                return adt_tb;
            }

            if (ai_count <= 0)
            {
                li_EndPos = ms.Count;
            }
            else
            {
                li_EndPos = ai_BeginPos + ai_count;
            }
            if (li_EndPos > ms.Count)
            {
                li_EndPos = ms.Count;
            }
            int li_BegPos, li_EndPose, li_i, li_pos1, li_pos2;
            int li_TagBeg, li_TagEnd;
            List<string> llt_Cols = new List<string>();
            string ls_Val;
            int li_dataPos;
            string ls_TmpVal;
            string ls_ColName;
            string ls_DataType;
            int li_i_temp;
            List<string> llt_BCols = new List<string>();
            //--先得到字段名
            List<int> llt_BColsSize = new List<int>();
            llt_Cols = new List<string>();
            // The text column header is required; without DATA_COL_BEG or DATA_COL_END the result
            // is null rather than an empty table.
            li_BegPos = ms.IndexOf(Pre_Str.DATA_COL_BEG, ai_BeginPos, li_EndPos);
            if (li_BegPos < 0)
            {
                ///--如果非串数据未找到说明结构发生了变化
                return null;
            }
            li_EndPose = ms.IndexOf(Pre_Str.DATA_COL_END, li_BegPos, li_EndPos);
            if (li_EndPose < 0)
            {
                return null;
            }

            // Splits on the first character of ROWS_SPLIT. When DATA_COL_BACKTYPE_BEG is present,
            // the name is the text before it and the type name is the remaining text with its last
            // character dropped.
            foreach (string ls_col in ms.Read(li_BegPos + Pre_Str.DATA_COL_BEG.Length, li_EndPose - li_BegPos - Pre_Str.DATA_COL_BEG.Length).Split(Pre_Str.ROWS_SPLIT[0]))
            {
                ls_ColName = ls_col;
                ls_DataType = string.Empty;
                li_pos = ls_col.IndexOf(Pre_Str.DATA_COL_BACKTYPE_BEG);
                if (li_pos > 0)
                {

                    ls_ColName = GYstring.of_LeftStr(ls_col, li_pos);
                    ls_DataType = GYstring.of_MidStr(ls_col, li_pos + 1);
                    ls_DataType = GYstring.of_LeftStr(ls_DataType, ls_DataType.Length - 1);
                }
                // A repeated name reuses the existing column but is still added to llt_Cols, so
                // field values are assigned by name in order.
                if (adt_tb.Columns.IndexOf(ls_ColName) < 0)
                {
                    if (string.IsNullOrEmpty(ls_DataType))
                    {
                        adt_tb.Columns.Add(ls_ColName);
                    }
                    else
                    {
                        // Type.GetType resolves names such as "System.Int32"; when it returns null
                        // the column falls back to the default string type.
                        Type lt = System.Type.GetType(ls_DataType);
                        if (lt != null)
                        {
                            adt_tb.Columns.Add(ls_ColName, lt);
                        }
                        else
                        {

                            adt_tb.Columns.Add(ls_ColName);
                        }

                    }
                }
                llt_Cols.Add(ls_ColName);
            }
            //---查找二进制数据
            li_BegPos = ms.IndexOf(Pre_Str.DATA_COLB_BEG, ai_BeginPos, li_EndPos);
            if (li_BegPos > 0)
            {
                li_EndPose = ms.IndexOf(Pre_Str.DATA_COLB_END, li_BegPos, li_EndPos);

                foreach (string ls_col in ms.Read(li_BegPos + Pre_Str.DATA_COLB_BEG.Length, li_EndPose - li_BegPos - Pre_Str.DATA_COLB_BEG.Length).Split(Pre_Str.ROWS_SPLIT[0]))
                {
                    ls_Val = ls_col;
                    li_pos2 = ls_Val.IndexOf(Pre_Str.DATA_SPLIT);
                    li_pos1 = 0;
                    if (li_pos2 > 0)
                    {
                        li_pos1 = GyConvert.of_ToInt32(GYstring.of_LeftStr(ls_Val, li_pos2), 0);
                        ls_Val = GYstring.of_MidStr(ls_Val, li_pos2 + 1);
                    }
                    if (adt_tb.Columns.IndexOf(ls_Val) < 0)
                    {
                        adt_tb.Columns.Add(ls_Val, Type.GetType(Pre_Str.GY_COL_BTYPE));
                        if (li_pos1 > 0)
                        {
                            adt_tb.Columns[ls_Val].SetOrdinal(li_pos1);
                        }
                    }
                    llt_BCols.Add(ls_Val);
                }
            }




            {
                //-----查询扩展数据
                li_TagEnd = -1;
                // The first DATAROW_BEG marks where the header ends; the property and table-name
                // searches stop there, so matching text inside row data is never taken as header.
                int li_HeadEnd = ms.IndexOf(Pre_Str.DATAROW_BEG, ai_BeginPos, li_EndPos);
                li_TagBeg = ms.IndexOf(Pre_Str.FILED_EXT_BEG, ai_BeginPos, li_HeadEnd);
                if (li_TagBeg > 0)
                {
                    li_TagEnd = ms.IndexOf(Pre_Str.FILED_EXT_END, li_TagBeg, li_EndPos);
                }
                string tmpstr = string.Empty;
                if (li_TagBeg > 0 && li_TagEnd > 0)
                {
                    tmpstr = ms.Read(li_TagBeg + Pre_Str.FILED_EXT_BEG.Length,
                                             li_TagEnd - li_TagBeg - Pre_Str.FILED_EXT_BEG.Length);
                    if (!string.IsNullOrEmpty(tmpstr))
                    {
                        // Each property is split at its first DATA_SPLIT; the values come back as
                        // strings whatever their original type.
                        foreach (string str in tmpstr.Split(Pre_Str.ROWS_EXT_SPLIT[0]))
                        {
                            li_i = str.IndexOf(Pre_Str.DATA_SPLIT);
                            if (li_i >= 0)
                            {
                                string extProperty = GYstring.of_LeftStr(str, li_i);
                                string extValue = GYstring.of_MidStr(str, li_i + 1);
                                adt_tb.ExtendedProperties.Add(extProperty, extValue);
                            }

                        }
                    }

                }
                //-----查找datawindow名
                li_TagBeg = ms.IndexOf(Pre_Str.FILED_DWNAME_BEG, ai_BeginPos, li_HeadEnd);
                if (li_TagBeg > 0)
                {
                    li_TagEnd = ms.IndexOf(Pre_Str.FILED_DWNAME_END, li_TagBeg, li_EndPos);
                }
                if (li_TagBeg > 0 && li_TagEnd > 0)
                {
                    string ls_dw = ms.Read(li_TagBeg + Pre_Str.FILED_DWNAME_BEG.Length,
                                   li_TagEnd - li_TagBeg - Pre_Str.FILED_DWNAME_END.Length);
                    adt_tb.TableName = ls_dw;

                }
                //-----查找非二进制数据


                li_BegPos = ms.IndexOf(Pre_Str.DATAROW_BEG, ai_BeginPos, li_EndPos);
                if (li_BegPos < 0)
                {
                    return adt_tb;
                }
                //---行标识符
                li_EndPose = ms.IndexOf(Pre_Str.DATAROW_BEG, li_BegPos + Pre_Str.DATAROW_BEG.Length, li_EndPos);
                if (li_EndPose < 0)
                {
                    li_EndPose = li_EndPos;
                }

                //--根据字段得到对象个数
                while (li_BegPos > 0)
                {
                    //--计算二进制数据大小
                    //--得到二进制人数据
                    llt_BColsSize.Clear();
                    for (li_i = 0; li_i < llt_BCols.Count; li_i++)
                    {
                        byte[] lbt_size = new byte[4];
                        // Slot i is read from the 4 bytes at row start + DATAROW_BEG.Length + 1 +
                        // i*4, that is, after one character of ROW_COL_BEG.
                        ms.Read(lbt_size, li_BegPos + Pre_Str.DATAROW_BEG.Length + 1 + li_i * 4, 4);
                        llt_BColsSize.Add(GyStream.bytesToInt(lbt_size));
                    }
                    //--得到数据开始位置
                    if (llt_BCols.Count > 0)
                    {
                        // Text starts after the marker, the single-character open and close tags
                        // around the slots, and 4 bytes per slot. Example: with 2 binary columns,
                        // text begins DATAROW_BEG.Length + 10 bytes after the row start.
                        li_dataPos = li_BegPos + Pre_Str.DATAROW_BEG.Length + 2 + llt_BCols.Count * 4;
                    }
                    else
                    {
                        li_dataPos = li_BegPos + Pre_Str.DATAROW_BEG.Length + llt_BCols.Count * 4;
                    }

                    DataRow ldr_row = adt_tb.NewRow();
                    for (li_i = 0; li_i < llt_Cols.Count; li_i++)
                    {
                        // A separator whose preceding byte is HUIJ_REP_CHAR belongs to an escaped
                        // value, so the search continues past it. If no separator is found in this
                        // row, the remaining text columns stay unset.
                        li_pos1 = ms.IndexOf(Pre_Str.ROWS_SPLIT, li_dataPos, li_EndPose);
                        while (li_pos1 > 0)
                        {
                            if (ms.Read(li_pos1 - 1, 1) != GYstring.HUIJ_REP_CHAR)
                            {
                                break;
                            }
                            li_pos1 = ms.IndexOf(Pre_Str.ROWS_SPLIT, li_pos1 + 1, li_EndPose);
                        }
                        if (li_pos1 < 0)
                        {
                            //---遇到行尾符了
                            break;
                        }
                        ls_TmpVal = ms.Read(li_dataPos, li_pos1 - li_dataPos);
                        try
                        {
                            // Empty fields stay DBNull. A value the column cannot accept (for
                            // example, a non-number in an Int32 column) is logged with the row
                            // index and column name, and parsing continues.
                            if (!string.IsNullOrEmpty(ls_TmpVal))
                            {
                                ls_TmpVal = ls_TmpVal.Replace(GYstring.HUIJ_REP_FLAG,
                                  Pre_Str.ROWS_SPLIT);
                                ldr_row[llt_Cols[li_i]] = ls_TmpVal;
                            }
                        }
                        catch (Exception le)
                        {
                            string as_error = GYstring.of_Format("记录" + "{0}" + "{1}数据异常：" +
                                   "( {2})->" + "{3}", adt_tb.Rows.Count,
                                   llt_Cols[li_i], ls_TmpVal, le.ToString());
                            _ErrStr.AppendLine(as_error);

                        }

                        // The next field starts one byte past the separator.
                        li_dataPos = li_pos1 + 1;

                    }
                    //--二进制数据
                    if (llt_BCols.Count > 0)
                    {
                        // Binary values are read back to back after the text, using the sizes from
                        // the slots; zero-size slots consume no bytes.
                        for (li_i = 0; li_i < llt_BCols.Count; li_i++)
                        {
                            li_i_temp = llt_BColsSize[li_i];
                            if (li_i_temp > 0)
                            {
                                byte[] lbts = new byte[li_i_temp];
                                ms.Read(lbts, li_dataPos, li_i_temp);
                                ldr_row[llt_BCols[li_i]] = lbts;
                                li_dataPos += li_i_temp;
                            }
                        }

                    }



                    adt_tb.Rows.Add(ldr_row);
                    // Binary content may contain bytes that match DATAROW_BEG, so the search for
                    // the next row resumes after the consumed data rather than at the marker found
                    // earlier.
                    if (li_EndPose < li_dataPos)
                    {
                        li_EndPose = li_dataPos;
                    }
                    li_BegPos = ms.IndexOf(Pre_Str.DATAROW_BEG, li_EndPose, li_EndPos);
                    if (li_BegPos < 0)
                    {
                        return adt_tb;
                    }
                    li_EndPose = ms.IndexOf(Pre_Str.DATAROW_BEG, li_BegPos + Pre_Str.DATAROW_BEG.Length,
                        li_EndPos);
                    if (li_EndPose < 0)
                    {
                        li_EndPose = li_EndPos;
                    }
                }
                return adt_tb;


            }
        }
        /// <summary>
        /// Unlike the stream overload, this wrapper returns null (not an empty table) for null
        /// input or input of 20 bytes or fewer.
        /// </summary>
        public static System.Data.DataTable GyImByteToDataTable(byte[] abt_values)
        {
            //--如果小于20，一定是出错了
            if (abt_values == null)
            {
                return null;
            }
            if (abt_values.Length <= 20)
            {
                return null;
            }

            DataTable ldt_tb = GyImByteToDataTable(new GyStream(abt_values));
            return ldt_tb;

        }

    }
}
