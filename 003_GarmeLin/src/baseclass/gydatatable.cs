/*
 * Reads and writes DataTable cells through bounds-checked helpers that return a default value,
 * null or a message string instead of throwing for a bad row or column. Name-based accessors
 * resolve the column with Columns.IndexOf and pass it to the index-based ones, so an unknown name
 * becomes index -1 and follows the out-of-range path. The of_AddColumn family treats a table as a
 * one-row parameter record: each call adds the column if needed and writes row 0. The _byte
 * variants store UTF-8 text or a table packed by Gybyte.DataTableToGyImByte, which of_GetDataTable
 * unpacks.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace baseclass
{
    public static class gydatatable
    {
        public static string ErrStr = string.Empty;
        /// <summary>
        /// As an extension method it lets a table that may be null be counted without a check; null
        /// counts as 0.
        /// </summary>
        public static int of_DataTableRowcount(this DataTable adt_dt)
        {
            ErrStr = string.Empty;
            if (adt_dt == null)
            {
                return 0;
            }
            return adt_dt.Rows.Count;
        }
        /// <summary>
        /// Builds filter text over the columns in al_cols. Single quotes are doubled so that a word
        /// cannot end the string literal, and words are split on spaces and tabs. The AND filter
        /// requires every word to match some column; the OR filter requires one column to contain
        /// all words in order. as_search must not be null.
        /// </summary>
        public static void GetFilter(List<string> al_cols, string as_search, out string as_andfilter, out string as_orfilter)
        {
            string[] ls_words = as_search.Replace("'", "''").Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> ls_and = new List<string>();
            foreach (string ls_word in ls_words)
            {
                ls_and.Add("(" + string.Join(" or ", al_cols.ConvertAll(c => c + " like '%" + ls_word + "%'")) + ")");
            }
            // A blank search yields no words, so the AND filter becomes "1=1", which matches every
            // row.
            as_andfilter = ls_and.Count == 0 ? "1=1" : string.Join(" and ", ls_and);
            // Example: columns name and code with the search "red shirt" give "(name like
            // '%red%shirt%' or code like '%red%shirt%')" here, and the AND filter gets one such
            // bracketed group per word.
            as_orfilter = "(" + string.Join(" or ", al_cols.ConvertAll(c => c + " like '%" + string.Join("%", ls_words) + "%'")) + ")";
        }
        /// <summary>
        /// A null table returns an empty string, not as_defaultValue; every other invalid input
        /// returns the default.
        /// </summary>
        public static string of_GetData(DataTable adt_dt, int ai_row, string as_colName, string as_defaultValue = "")
        {
            if (adt_dt == null)
            {
                return string.Empty;
            }
            if (ai_row < 0)
            {
                return as_defaultValue;
            }
            if (ai_row >= adt_dt.Rows.Count)
            {
                return as_defaultValue;
            }
            if (string.IsNullOrEmpty(as_colName))
            {
                return as_defaultValue;
            }
            int li_col = adt_dt.Columns.IndexOf(as_colName);
            return of_GetData(adt_dt, ai_row, li_col, as_defaultValue);
        }
        /// <summary>
        /// Reads the cell by column name inside try, so a missing column falls back to
        /// as_defaultValue; every path ends in GyConvert.of_ToInt32 with 0 passed as its fallback.
        /// </summary>
        public static int of_GetInt(DataTable adt_dt, int ai_row, string as_colName, string as_defaultValue = "")
        {
            string ls_value;
            if (adt_dt == null)
            {
                return GyConvert.of_ToInt32(as_defaultValue, 0);
            }
            if (ai_row < 0)
            {
                return GyConvert.of_ToInt32(as_defaultValue, 0);
            }
            if (ai_row >= adt_dt.Rows.Count)
            {
                return GyConvert.of_ToInt32(as_defaultValue, 0);
            }
            if (string.IsNullOrEmpty(as_colName))
            {
                return GyConvert.of_ToInt32(as_defaultValue, 0);
            }
            try
            {
                ls_value = adt_dt.Rows[ai_row][as_colName].ToString();
            }
            catch
            {
                ls_value = as_defaultValue;
            }
            return GyConvert.of_ToInt32(ls_value, 0);
        }
        public static string SetData(DataTable adt_dt, int ai_row, string as_ColumnName, string as_value)
        {
            int ai_col = adt_dt.Columns.IndexOf(as_ColumnName);
            return SetData(adt_dt, ai_row, ai_col, as_value);
        }
        /// <summary>
        /// Returns a status text instead of throwing: empty for a null table, a message for a bad
        /// row, column or date, and "设置值成功" on success. Callers must compare against that success
        /// text to know whether the write happened.
        /// </summary>
        public static string SetData(DataTable adt_dt, int ai_row, int ai_col, string as_value)
        {
            if (adt_dt == null)
            {
                return string.Empty;
            }
            if (ai_row < 0)
            {
                return "设置值时，指定的行小于0";
            }
            if (ai_row >= adt_dt.Rows.Count)
            {
                return @"设置值时，指定的行超过totalrows:" + adt_dt.Rows.Count.ToString();
            }
            if (ai_col < 0)
            {
                return "设置值时，指定的列小于0";
            }
            if (ai_col >= adt_dt.Columns.Count)
            {
                return @"设置值时，指定的列超过列:" + adt_dt.Columns.Count.ToString();
            }
            //按照他们的类型进行转换。
            if (adt_dt.Columns[ai_col].DataType == typeof(DateTime))
            {
                DateTime ldt_date;
                if (DateTime.TryParse(as_value, out ldt_date))
                {
                    adt_dt.Rows[ai_row][ai_col] = ldt_date;
                }
                else
                {
                    return "设置时间值为错误的日期格式：" + as_value;
                }
            }
            else
            {
                // Other column types take the string as given, so the DataColumn's own conversion
                // applies, and its failures are not caught here.
                adt_dt.Rows[ai_row][ai_col] = as_value;
            }
            return ("设置值成功");
        }
        /// <summary>
        /// Empty results fall through to as_defaultValue, so a DBNull cell or an empty-string cell
        /// reads as the default.
        /// </summary>
        public static string of_GetData(DataTable adt_dt, int ai_row, int ai_col, string as_defaultValue = "")
        {
            if (adt_dt == null)
            {
                return string.Empty;
            }
            if (ai_row < 0)
            {
                return as_defaultValue;
            }
            if (ai_row >= adt_dt.Rows.Count)
            {
                return as_defaultValue;
            }
            if (ai_col < 0)
            {
                return as_defaultValue;
            }
            if (ai_col >= adt_dt.Columns.Count)
            {
                return as_defaultValue;
            }
            try
            {
                // byte[] columns are decoded as UTF-8, matching what of_AddColumn_byte stores from
                // strings; a DBNull cell fails the cast, and the catch returns the default.
                if (adt_dt.Columns[ai_col].DataType == typeof(byte[] ))
                {
                    string val = System.Text.Encoding.UTF8.GetString((byte[])adt_dt.Rows[ai_row][ai_col]);
                    if (!string.IsNullOrEmpty(val)) return val;
                }else if (adt_dt.Rows[ai_row][ai_col].GetType() == typeof(DateTime))
                {
                    return baseclass.gydate.of_GetDateStr((DateTime)adt_dt.Rows[ai_row][ai_col]);
                }
                else
                {
                    string val = adt_dt.Rows[ai_row][ai_col].ToString();
                    if (!string.IsNullOrEmpty(val)) return val;
                }
            }
            catch
            {
                return as_defaultValue;
            }
            return as_defaultValue;
        }
        /// <summary>
        /// Adds a string column if it is absent. On an empty table it creates row 0 with only this
        /// column set; otherwise it overwrites row 0 through SetData and ignores the returned
        /// status text. Rows after row 0 are never touched.
        /// </summary>
        public static void of_AddColumn(ref DataTable adt_tb, string as_columnName, string as_value)
        {
            if (adt_tb == null)
            {
                return;
            }
            if (adt_tb.Columns.IndexOf(as_columnName) < 0)
            {
                adt_tb.Columns.Add(as_columnName);
            }
            if (adt_tb.Rows.Count <= 0)
            {
                DataRow ldr = adt_tb.NewRow();
                ldr[as_columnName] = as_value;
                adt_tb.Rows.Add(ldr);
                return;
            }
            gydatatable.SetData(adt_tb, 0, as_columnName, as_value);
        }
        /// <summary>
        /// Works like the ref overload but returns the same table instance, or null for null input,
        /// so calls can be chained as in YWcommClient.RunSrc.
        /// </summary>
        public static DataTable of_AddColumn(DataTable adt_tb, string as_columnName, string as_value)
        {
            if (adt_tb == null)
            {
                return null;
            }
            if (adt_tb.Columns.IndexOf(as_columnName) < 0)
            {
                adt_tb.Columns.Add(as_columnName);
            }
            if (adt_tb.Rows.Count <= 0)
            {
                DataRow ldr = adt_tb.NewRow();
                ldr[as_columnName] = as_value;
                adt_tb.Rows.Add(ldr);
            }else
            {
                gydatatable.SetData(adt_tb, 0, as_columnName, as_value);
            }
            return adt_tb;
        }
        /// <summary>
        /// Packs adt_Add with Gybyte.DataTableToGyImByte and stores the bytes in row 0;
        /// of_GetDataTable reverses this.
        /// </summary>
        public static void of_AddColumn_byte(ref DataTable adt_tb, string as_columnName, DataTable adt_Add)
        {
            byte[] lbt_value = Gybyte.DataTableToGyImByte(adt_Add, 0, 0);
            of_AddColumn_byte(ref adt_tb, as_columnName, lbt_value );
        }
        public static void of_AddColumn_byte(ref DataTable adt_tb, string as_columnName, byte [] abt_value)
        {
            adt_tb = of_AddColumn_byte(adt_tb, as_columnName,abt_value);
        }
        /// <summary>
        /// Stores the string as UTF-8 bytes in row 0 and creates a byte[] column if the name is
        /// new. Unlike of_AddColumn, it writes row 0 directly, without SetData.
        /// </summary>
        public static DataTable of_AddColumn_byte(DataTable adt_tb, string as_columnName, string as_value)
        {
            if (adt_tb == null)
            {
                return null;
            }
            if (adt_tb.Columns.IndexOf(as_columnName) < 0)
            {
                adt_tb.Columns.Add(as_columnName,Type.GetType("System.Byte[]"));
            }
            if (adt_tb.Rows.Count <= 0)
            {
                DataRow ldr = adt_tb.NewRow();
                ldr[as_columnName] = System.Text.Encoding.UTF8.GetBytes( as_value);
                adt_tb.Rows.Add(ldr);
            }
            else
            {
                adt_tb.Rows[0][as_columnName]  = System.Text.Encoding.UTF8.GetBytes(as_value);
            }
            return adt_tb;
        }
        public static void of_AddColumn_byte(ref DataTable adt_tb, string as_columnName, string as_value)
        {
            if (adt_tb == null)
            {
                return ;
            }
            if (adt_tb.Columns.IndexOf(as_columnName) < 0)
            {
                adt_tb.Columns.Add(as_columnName, Type.GetType("System.Byte[]"));
            }
            if (adt_tb.Rows.Count <= 0)
            {
                DataRow ldr = adt_tb.NewRow();
                ldr[as_columnName] = System.Text.Encoding.UTF8.GetBytes(as_value);
                adt_tb.Rows.Add(ldr);
            }
            else
            {
                adt_tb.Rows[0][as_columnName] = System.Text.Encoding.UTF8.GetBytes(as_value);
            }
           
        }
        public static DataTable of_AddColumn_byte(DataTable adt_tb, string as_columnName, DataTable adt_Add)
        {

            byte[] lbt_value = Gybyte.DataTableToGyImByte(adt_Add, 0, 0);
            return of_AddColumn_byte(adt_tb, as_columnName,lbt_value);
        }
        /// <summary>
        /// Final step for the table and byte[] overloads: it creates the byte[] column if it is
        /// absent and writes abt_value into row 0, adding that row when the table is empty.
        /// </summary>
        public static DataTable of_AddColumn_byte(DataTable adt_tb, string as_columnName, byte [] abt_value)
        {
            if (adt_tb == null)
            {
                return null;
            }
            if (adt_tb.Columns.IndexOf(as_columnName) < 0)
            {
                adt_tb.Columns.Add(as_columnName, Type.GetType("System.Byte[]"));
            }
            if (adt_tb.Rows.Count <= 0)
            {
                DataRow ldr = adt_tb.NewRow();
                ldr[as_columnName] = abt_value;
                adt_tb.Rows.Add(ldr);
            }
            else
            {
                adt_tb.Rows[0][as_columnName] = abt_value;
            }
            return adt_tb;
        }
        /// <summary>
        /// Returns null for a null table, an out-of-range row or column, or a cell that is not a
        /// byte array, such as DBNull, because the failed cast is caught.
        /// </summary>
        public static byte [] of_GetByte(DataTable adt_dt, int ai_row, int ai_col)
        {
            byte[] ldt_value = null;
            if (adt_dt == null)
            {
                return ldt_value;
            }
            if (ai_row < 0)
            {
                return ldt_value;
            }
            if (ai_row >= adt_dt.Rows.Count)
            {
                return ldt_value;
            }
            if (ai_col < 0 || ai_col >= adt_dt.Columns.Count)
            {
                return ldt_value;
            }
            try
            {

                ldt_value = (byte[])adt_dt.Rows[ai_row][ai_col];
            }
            catch
            {
                return ldt_value;
            }
            return ldt_value;
        }
        public static DataTable of_GetDataTable(DataTable adt_dt, int ai_row, string as_ColName)
        {
            int ai_ColIndex= adt_dt.Columns.IndexOf(as_ColName);
            return of_GetDataTable(adt_dt, ai_row, ai_ColIndex);
        }
        /// <summary>
        /// Unpacks the cell with Gybyte.GyImByteToDataTable; a missing or non-byte value gives
        /// null.
        /// </summary>
        public static DataTable of_GetDataTable(DataTable adt_dt, int ai_row, int ai_col)
        {
            if (ai_col >= adt_dt.Columns.Count)
            {
                return null;
            }
            if(ai_col < 0)
            {
                return null;
            }
            byte[] ldt_Value = of_GetByte(adt_dt, ai_row, ai_col);
            if (ldt_Value == null)
            {
                return null;
            }
            return Gybyte.GyImByteToDataTable(ldt_Value);
        }
        /// <summary>
        /// DBNull gives as_defaultValue, but an exception, such as one from an unknown column name,
        /// gives an empty string rather than the default.
        /// </summary>
        public static string of_GetData(DataRow adt_row, string as_colName,string as_defaultValue="")
        {
            string ls_value = as_defaultValue;
            try {
                if (adt_row[as_colName] == System.DBNull.Value)
                {
                    return as_defaultValue;
                }
                else if (adt_row[as_colName].GetType() == typeof(DateTime))
                {
                    return baseclass.gydate.of_GetDateStr((DateTime)adt_row[as_colName]);
                }
                ls_value = adt_row[as_colName].ToString();
            }
            catch{
                ls_value = string.Empty;
            }
            return ls_value;
        }
        /// <summary>
        /// Keys are trimmed and lowercased, so "  Mode " and "mode" refer to the same property, and
        /// an existing key is overwritten. Returns -1 only for a null table and 1 otherwise.
        /// </summary>
        public static int SetExtendedProperties(ref DataTable adt_tb, string as_Item, string as_Value)
        {
            if (adt_tb == null)
            {
                return -1;
            }
            as_Item = as_Item.Trim().ToLower();
            if (!adt_tb.ExtendedProperties.ContainsKey(as_Item))
            {
                adt_tb.ExtendedProperties.Add(as_Item, as_Value);
                return 1;
            }
           
            adt_tb.ExtendedProperties[as_Item] = as_Value;
            return 1;
        }
    }
}
