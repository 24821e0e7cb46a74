/*
 * Turns a list of cell values into line-feed-separated text for a grid cell or its tooltip,
 * rendering each item by the column's list element type: bool, enum, string with generic enum
 * rules, int with integer rules, or plain ToString. Cell text is cut to a fixed item count, while
 * a tooltip or full conversion lists every item.
 */
using GarmeLin.GuiElements.Common;
using GarmeLin.Properties;
using GarmeLin.Utils;
using System;
using System.Collections;
using System.Text;
using m = GarmeLin.Properties.Resources;

namespace GarmeLin.GuiElements
{
    public static class EnumConverterUtil
    {
        public static readonly int MAX_DISPLAYED_CELL_ITEMS = 3;

        /// <summary>
        /// A tooltip is returned only when the cell text would be cut; tooltip mode with three or
        /// fewer items returns null.
        /// </summary>
        public static string GetCellText(ColumnDef column, IList list, bool isTooltip, bool isConvertFull)
        {
            if (isTooltip)
            {
                if (list.Count <= MAX_DISPLAYED_CELL_ITEMS)
                {
                    return null;
                }
            }

            // Only plain cell text is limited; tooltip and full conversion list every item.
            bool isLimitItemsNumber = !isTooltip && !isConvertFull;
            StringBuilder sb = new StringBuilder();
            int index = 0;
            foreach (object obj in list)
            {
                index++;
                if (sb.Length > 0)
                {
                    sb.Append(StringUtil.CH_LINE_FEED);
                }
                // With 5 items, items 1 and 2 are appended, then at index 3 a line feed and "..."
                // are added and the loop stops. With exactly 3 items the count check fails and all
                // three are shown.
                if (isLimitItemsNumber && index == MAX_DISPLAYED_CELL_ITEMS && list.Count > MAX_DISPLAYED_CELL_ITEMS)
                {
                    sb.Append("...");
                    break;
                }
                if (obj == null)
                {
                    // Appending a null object adds nothing, so a null item becomes an empty line,
                    // or no line if it comes first.
                    sb.Append(obj);
                }
                else if (column.ColumnListGenericType == typeof(bool))
                {
                    bool boolVal = (bool)obj;
                    sb.Append(EnumUtil.GetBoolDisplayTextFromBoolValue(boolVal, column.BoolDisplayParams));
                }
                else if (column.ColumnListGenericType?.IsEnum ?? false)
                {
                    // Unboxing to int needs the boxed value to be an int or an enum whose
                    // underlying type is int; any other type throws InvalidCastException.
                    int enumIntValue = (int)obj;
                    sb.Append(EnumUtil.GetEnumDisplayTextFromEnumInt(enumIntValue, column.ColumnListGenericType, column.EnumDisplayParams));
                }
                else if (column.ColumnListGenericType == typeof(string) && column.GenericEnumDisplayParams != null)
                {
                    string strValue = obj as string;
                    sb.Append(EnumUtil.GetGenericEnumDisplayTextFromEnumString(strValue, column.GenericEnumDisplayParams));
                }
                else if (column.ColumnListGenericType == typeof(int) && column.IntegerDisplayParams != null)
                {
                    sb.Append(column.IntegerDisplayParams.GetDisplayText((int)obj));
                }
                else
                {
                    sb.Append(obj);
                }
            }
            return sb.ToString();
        }
    }
}
