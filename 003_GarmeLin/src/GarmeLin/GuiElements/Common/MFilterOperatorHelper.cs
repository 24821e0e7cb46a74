/*
 * Turns filter elements into readable text and tests whether a row object passes a filter.
 * DetermineOperator picks an operator from the column type and the one or two entered values, and
 * DisplayString renders an element with that operator through DisplayStringInternal.
 * DetermineDisplayStringFromValue renders cell values, including lists. ComplexFilterColumn checks
 * one column by reading the row value through GetColumnValue and comparing it in FilterScalar.
 * GenericFilterColumns instead collects translated values of all searchable columns into a
 * name-to-value map and hands it to the element's compiled filter.
 */
using GarmeLin.GuiElements.Util;
using GarmeLin.Model;
using GarmeLin.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace GarmeLin.GuiElements.Common
{
	public static class MFilterOperatorHelper
	{
		private static readonly IGuiLog Log = GuiLog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Eq, Ilike, Between and In share ":", and Allin has no symbol. Only the Lt, Le, Gt and Ge
		/// cases of DisplayStringInternal use these texts.
		/// </summary>
		private static readonly Dictionary<MFilterOperator, string> FilterOperatorDisplayTexts = new Dictionary<MFilterOperator, string>()
		{
			{ MFilterOperator.Eq, ":" },
			{ MFilterOperator.Ne, "!=" },
			{ MFilterOperator.Lt, "<" },
			{ MFilterOperator.Le, "<=" },
			{ MFilterOperator.Gt, ">" },
			{ MFilterOperator.Ge, ">=" },
			{ MFilterOperator.Ilike, ":" },
			{ MFilterOperator.Between, ":" },
			{ MFilterOperator.Allin, "" },
			{ MFilterOperator.In, ":" },
		};

		/// <summary>
		/// TryGetValue leaves s null for an operator missing from the map, so the result is null
		/// rather than an exception.
		/// </summary>
		public static string DisplayName(this MFilterOperator enumValue)
		{
			string s;
			FilterOperatorDisplayTexts.TryGetValue(enumValue, out s);
			return s;
		}

		/// <summary>
		/// Composes the header and each non-null part, joined by the comma separator. For a
		/// MinTypMax column with header H, a min part "m &gt;= 3", no typ part and a max part "x
		/// &lt;= 5", the result is "H m &gt;= 3, x &lt;= 5". If every part is null, only the header
		/// is returned.
		/// </summary>
		public static string DisplayString(MFilterElement filterElement)
		{
			// Whether to include the leading ", " for the 2nd or following fields (min, typ or max)
			bool includeComma = false;

			ColumnDef columnDef = filterElement.ColumnDef;

			// Without a column the field name is empty. An Eq value v becomes ": v", while Allin
			// (which DetermineOperator returns for a null column) yields just v.
			if (columnDef == null)
			{
				return DisplayStringInternal(filterElement.ValueString, filterElement.Value2String, filterElement.Operator, "");
			}

			Type columnType = columnDef.ColumnType;

			// Dictionary item columns are rendered by the type of the stored item, not by the
			// dictionary type.
			if (columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.DictionaryItem)
			{
				columnType = columnDef.ColumnDictionayItemType;
			}

			// For ranges, Value/Value2/Operator describe the min field and the Max* members
			// describe the max field.
			if (columnType == typeof(MinMaxRange))
			{
				string rangeFilterString = DisplayStringInternal(filterElement.ValueString, filterElement.Value2String, filterElement.Operator, columnDef.MinFieldName);
				string maxFilterString = DisplayStringInternal(filterElement.MaxValueString, filterElement.MaxValue2String, filterElement.MaxOperator, columnDef.MaxFieldName);

				StringBuilder filterString = new StringBuilder(columnDef.Header);
				if (rangeFilterString != null)
				{
					filterString.Append(StringUtil.CH_SPACE);
					filterString.Append(rangeFilterString);
					includeComma = true;
				}
				if (maxFilterString != null)
				{
					// The comma goes only after a part that was actually appended, so a lone max
					// part is never preceded by one.
					if (includeComma)
					{
						filterString.Append(StringUtil.CH_COMMA);
					}
					filterString.Append(StringUtil.CH_SPACE);
					filterString.Append(maxFilterString);
				}
				return filterString.ToString();
			}
			if (columnType == typeof(MinTypMax))
			{
				string minFilterString = DisplayStringInternal(filterElement.ValueString, filterElement.Value2String, filterElement.Operator, columnDef.MinFieldName);
				string typFilterString = DisplayStringInternal(filterElement.TypValueString, filterElement.TypValue2String, filterElement.TypOperator, columnDef.TypFieldName);
				string maxFilterString = DisplayStringInternal(filterElement.MaxValueString, filterElement.MaxValue2String, filterElement.MaxOperator, columnDef.MaxFieldName);

				StringBuilder filterString = new StringBuilder(columnDef.Header);
				if (minFilterString != null)
				{
					filterString.Append(StringUtil.CH_SPACE);
					filterString.Append(minFilterString);
					includeComma = true;
				}
				if (typFilterString != null)
				{
					if (includeComma)
					{
						filterString.Append(StringUtil.CH_COMMA);
					}
					filterString.Append(StringUtil.CH_SPACE);
					filterString.Append(typFilterString);
					includeComma = true;
				}
				if (maxFilterString != null)
				{
					if (includeComma)
					{
						filterString.Append(StringUtil.CH_COMMA);
					}
					filterString.Append(StringUtil.CH_SPACE);
					filterString.Append(maxFilterString);
				}
				return filterString.ToString();
			}
			// Plain columns use the header itself as the field name.
			return DisplayStringInternal(filterElement.ValueString, filterElement.Value2String, filterElement.Operator, columnDef.Header);
		}

		private static string DisplayStringInternal(string value, string value2, MFilterOperator op, string fieldName)
		{
			// A null return tells DisplayString to leave this part out entirely.
			if (value == null && value2 == null)
			{
				return null;
			}

			switch (op)
			{
				case MFilterOperator.Lt:
				case MFilterOperator.Le:
				case MFilterOperator.Gt:
				case MFilterOperator.Ge:
					// DetermineOperator returns Le when only value2 is filled, so the bound may
					// sit in either slot. For example, value null, value2 "10" and Le give "F <=
					// 10".
					string valueToDisplay = value ?? value2;
					return fieldName + " " + op.DisplayName() + " " + valueToDisplay;

				case MFilterOperator.Eq:
				case MFilterOperator.Ne:
				case MFilterOperator.Ilike:
					return fieldName + ": " + value;

				case MFilterOperator.Between:
					// For fieldName "F", value "1" and value2 "5", the result is "F: 1 ... 5".
					return fieldName + ": " + value + " ... " + value2;

				case MFilterOperator.Allin:
					// Allin shows only the raw value, with no field name, and an empty string when
					// value is null.
					return value ?? "";

				case MFilterOperator.In:
					return fieldName + ": " + value;

				default:
					// Unlisted operators are logged, then the method falls through to return null.
					Log.Warn(string.Format("DisplayStringInternal(): Not handled switch case: {0}", op));
					break;
			}
			return null;
		}

		/// <summary>
		/// The checks run in order and the first match wins. Without a column the result is Allin,
		/// and without a resolvable type it is Eq.
		/// </summary>
		public static MFilterOperator DetermineOperator(ColumnDef columnDef, string value, string value2)
		{
			if (columnDef == null)
			{
				return MFilterOperator.Allin;
			}

			Type columnType = columnDef.ColumnType;

			if (columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.DictionaryItem)
			{
				columnType = columnDef.ColumnDictionayItemType;
			}

			if (columnType == null)
			{
				return MFilterOperator.Eq;
			}

			// String columns, scalar or list, get Ilike unless they carry generic enum display
			// params. In that case a comma-separated selection becomes In and a single value
			// becomes Eq.
			if (columnType == typeof(string) || columnDef.ColumnListGenericType == typeof(string))
			{
				if (columnDef.GenericEnumDisplayParams != null)
				{
					if (value != null && value.Contains(","))
					{
						return MFilterOperator.In;
					}
					return MFilterOperator.Eq;
				}
				return MFilterOperator.Ilike;
			}

			if (columnType.IsEnum || columnDef.ColumnListGenericType?.IsEnum == true)
			{
				if (value != null && value.Contains(","))
				{
					return MFilterOperator.In;
				}
				return MFilterOperator.Eq;
			}

			// Int columns without integer display params skip this block and fall into the range
			// logic below.
			if (columnType == typeof(int) || columnDef.ColumnListGenericType == typeof(int))
			{
				if (columnDef.IntegerDisplayParams != null)
				{
					if (value != null && value.Contains(","))
					{
						return MFilterOperator.In;
					}
					return MFilterOperator.Eq;
				}
			}

			// For range types the choice comes from which inputs are non-empty. "3","7" gives
			// Between, "3","3" gives Eq, "3","" gives Ge, and "","7" gives Le. The equality test
			// is textual, so "3" and "3.0" still give Between. With neither value filled, the
			// method ends at the final Eq.
			if (columnType == typeof(int) || columnType == typeof(Int64) || columnType == typeof(float) ||
				columnType == typeof(double) || columnType == typeof(DateTime) ||
				columnType == typeof(MinTypMax) || columnType == typeof(MinMaxRange))
			{
				bool valueGiven = !string.IsNullOrEmpty(value);
				bool value2Given = !string.IsNullOrEmpty(value2);

				if (valueGiven && value2Given)
				{
					if (string.Equals(value, value2))
					{
						return MFilterOperator.Eq;
					}
					return MFilterOperator.Between;
				}

				if (valueGiven)
				{
					return MFilterOperator.Ge;
				}

				if (value2Given)
				{
					return MFilterOperator.Le;
				}
			}

			return MFilterOperator.Eq;
		}

		/// <summary>
		/// A null value gives null. Without a column, only string values are returned, and any
		/// other type gives null through the as cast.
		/// </summary>
		public static string DetermineDisplayStringFromValue(ColumnDef columnDef, object value)
		{
			if (value == null)
			{
				return null;
			}
			if (columnDef == null)
			{
				return value as string;
			}

			Type columnType = columnDef.ColumnType;

			if (columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.DictionaryItem)
			{
				columnType = columnDef.ColumnDictionayItemType;
			}

			string displayString = string.Empty;

			// List values are rendered item by item and joined with ", ". An empty list or one
			// with only null items yields an empty string.
			IList valueAsList = value as IList;

			if (valueAsList != null)
			{
				// Either scalar columnDef.ColumnType is not set, but columnDef.ColumnListGenericType is, or both are set.
				// In the latter case columnDef.ColumnListGenericType takes precedence.
				columnType = columnDef.ColumnListGenericType;

				List<string> displayStringList = new List<string>();

				foreach (var listItem in valueAsList)
				{
					if (listItem != null)
					{
						// If no list item type is declared, the type of the first non-null item is
						// taken and reused for all later items.
						if (columnType == null)
						{
							columnType = listItem.GetType();
						}

						displayString = DetermineDisplayStringFromScalar(columnType, columnDef, listItem);

						displayStringList.Add(displayString);
					}
				}
				displayString = string.Join(", ", displayStringList);
			}
			else
			{
				displayString = DetermineDisplayStringFromScalar(columnType, columnDef, value);
			}
			return displayString;
		}

		/// <summary>
		/// columnType must be non-null, since IsEnum is read on it first. Int and bool columns
		/// whose value is not of that boxed type fall through to the final null.
		/// </summary>
		public static string DetermineDisplayStringFromScalar(Type columnType, ColumnDef columnDef, object value)
		{
			if (columnType.IsEnum)
			{
				EnumValueToDisplayParamsDictionary paramsDictionary = columnDef.EnumDisplayParams;
				if (paramsDictionary == null)
				{
					// Columns without their own enum display params use the shared mapping for the
					// enum type.
					paramsDictionary = EnumMapper.GetEnumDisplayParams(columnType);
				}
				return paramsDictionary.GetDisplayText(columnType, value);
			}

			// Special display for strings with GenericEnumDisplayParams
			if (columnType == typeof(string) && columnDef.GenericEnumDisplayParams != null)
			{
				return columnDef.GenericEnumDisplayParams.GetDisplayText(value as string);
			}
			// Numbers with displayParams for Int32
			if (columnType == typeof(int) && columnDef.IntegerDisplayParams != null)
			{
				if (value is int intValue)
				{
					return columnDef.IntegerDisplayParams.GetDisplayText(intValue);
				}
			}
			// Booleans
			else if (columnType == typeof(bool))
			{
				if (value is bool boolValue)
				{
					return EnumUtil.GetBoolDisplayTextFromBoolValue(boolValue, columnDef.BoolDisplayParams);
				}
			}
			// DateTime
			else if (columnType == typeof(DateTime))
			{
				// This is an unboxing cast, so a DateTime column must hold a boxed DateTime here
				// or the cast throws.
				DateTime dtValue = (DateTime)value;

				// DateTime.MinValue is treated as "no date" and rendered as null instead of as a
				// date string.
				if (dtValue == DateTime.MinValue)
				{
					return null;
				}
				return dtValue.ToString(columnDef.DateTimeMask);
			}
			else
			{
				// Types without special display rules, including strings without generic enum
				// params and ints without integer params, use ToString.
				return value.ToString();
			}
			return null;
		}

		/// <summary>
		/// Reads the raw cell value for a column and returns the type it should be compared as. A
		/// dotted path such as "A.B.C" is walked one property at a time starting from obj.
		/// </summary>
		private static object GetColumnValue(object obj, ColumnDef columnDef, out Type columnType)
		{
			object propVal = null;

			// Generic handling for complex property name with path separation
			if (columnDef.PropertyName.Contains(StringUtil.STR_DOT))
			{
				propVal = obj;

				foreach (string p in columnDef.PropertyName.Split(StringUtil.CH_DOT))
				{
					if (propVal == null)
					{
						// In case propertyValue is null while recursion, we stop because further calls may cause problems.
						break;
					}

					propVal = ObjectUtil.GetPropertyValue(propVal, p);
				}
			}
			else
			{
				propVal = ObjectUtil.GetPropertyValue(obj, columnDef.PropertyName);
			}

			columnType = columnDef.ColumnType;

			// For dictionary item columns, the property holds a Dictionary<string, object>, and
			// the entry keyed by FieldName is the actual value. A missing key makes TryGetValue
			// set propVal to null.
			if (columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.DictionaryItem)
			{
				columnType = columnDef.ColumnDictionayItemType;

				if (propVal is Dictionary<string, Object> propertyDictionary)
				{
					propertyDictionary.TryGetValue(columnDef.FieldName, out propVal);
				}
			}

			return propVal;
		}

		/// <summary>
		/// A column without a property name never excludes a row. List values pass if any single
		/// item passes, and an empty list fails.
		/// </summary>
		public static bool ComplexFilterColumn(object obj, ColumnDef columnDef, MFilterElement filterElem)
		{
			if (columnDef.PropertyName == null)
			{
				return true;
			}

			object propVal;
			Type columnType;
			propVal = GetColumnValue(obj, columnDef, out columnType);

			if (propVal is IList valueList)
			{
				columnType = columnDef.ColumnListGenericType;

				foreach (var listItem in valueList)
				{
					if (FilterScalar(columnType, listItem, columnDef, filterElem))
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return FilterScalar(columnType, propVal, columnDef, filterElem);
			}
		}

		/// <summary>
		/// Starts from "passes" and returns false only when a check rejects the value. A bound
		/// whose filter value is not of the boxed type tested here is ignored. Int columns need
		/// bounds boxed as long, and float or double columns need them boxed as double.
		/// </summary>
		private static bool FilterScalar(Type columnType, object propVal, ColumnDef columnDef, MFilterElement filterElem)
		{
			if (columnType == typeof(string))
			{
				string valueString = propVal as string;

				if (columnDef.GenericEnumDisplayParams != null)
				{
					// Enum filter has been selected: We could have either a scalar enumValue or a list with more that one member.
					List<object> enumListFilterValue = filterElem.Value as List<object>;

					if (enumListFilterValue != null)
					{
						// Check whether one of the enum values given is contained in enumListValue.
						// Equals() because not a numeric value
						foreach (var enumMember in enumListFilterValue)
						{
							// We need the explicit cast because enumMember is object type.
							string filterValueString = enumMember as string;

							if (filterValueString != null && filterValueString.Equals(valueString))
							{
								return true;
							}
							// try next valueString
						}
						return false;
					}
					else
					{
						// On operator could be: eq, ne .. for now we ignore and use eq only
						if (!string.Equals(valueString, filterElem.Value as string))
						{
							return false;
						}
					}
				}
				else
				{
					// Check whether string contains filter element value
					if (!filterElem.CompiledFilter.Evaluate(valueString))
					{
						return false;
					}
				}
			}
			else if (columnDef.ColumnListGenericType == typeof(string))
			{
				// not used currently
			}
			// Numbers and other filters
			else if (columnType == typeof(int) || columnType == typeof(Int64))
			{
				if (propVal == null)
				{
					return false;
				}

				// Convert.ToInt64 lets int and long cells share one comparison path.
				long valueLong = Convert.ToInt64(propVal);

				if (columnDef.IntegerDisplayParams != null)
				{
					List<object> integerListFilterValue = filterElem.Value as List<object>;

					// With integer display params, a list filter value is a set of allowed codes,
					// each converted to long before comparison.
					if (integerListFilterValue != null)
					{
						// Check whether one of the integers given is contained in enumListValue.
						foreach (var integerMember in integerListFilterValue)
						{
							long filterValueLong = Convert.ToInt64(integerMember);

							if (filterValueLong.Equals(valueLong))
							{
								return true;
							}
							// try next integer
						}
						return false;
					}
					else
					{
						// Check for minimum value
						if (filterElem.Value is long minValueLong)
						{
							if (valueLong < minValueLong)
							{
								return false;
							}
						}

						// Check for maximum value
						if (filterElem.Value2 is long maxValueLong)
						{
							if (valueLong > maxValueLong)
							{
								return false;
							}
						}
					}
				}
				else
				{
					// Check for minimum value
					if (filterElem.Value is long minValueLong)
					{
						if (valueLong < minValueLong)
						{
							return false;
						}
					}

					// Check for maximum value
					if (filterElem.Value2 is long maxValueLong)
					{
						if (valueLong > maxValueLong)
						{
							return false;
						}
					}
				}
			}
			else if (columnType == typeof(float) || columnType == typeof(double))
			{
				if (propVal == null)
				{
					return false;
				}

				double valueDouble = Convert.ToDouble(propVal);

				// Check for minimum value
				if (filterElem.Value is double minValueDouble)
				{
					if (valueDouble < minValueDouble)
					{
						return false;
					}
				}

				// Check for maximum value
				if (filterElem.Value2 is double maxValueDouble)
				{
					if (valueDouble > maxValueDouble)
					{
						return false;
					}
				}
			}
			else if (columnType == typeof(MinTypMax))
			{
				if (propVal == null)
				{
					return false;
				}

				// The as cast passes null to FilterMinTypMax if the cell holds some other type.
				if (!FilterMinTypMax(propVal as MinTypMax, filterElem)) return false;
			}
			else if (columnType == typeof(MinMaxRange))
			{
				if (propVal == null)
				{
					return false;
				}

				if (!FilterMinMaxRange(propVal as MinMaxRange, filterElem)) return false;
			}
			else if (columnType == typeof(DateTime))
			{
				if (propVal == null)
				{
					return false;
				}

				DateTime valueDateTime = Convert.ToDateTime(propVal);

				// Min. value
				if (filterElem.Value is DateTime minValueDateTime)
				{
					if (valueDateTime < minValueDateTime)
					{
						return false;
					}
				}

				// Max. value
				if (filterElem.Value2 is DateTime maxValueDateTime)
				{
					if (valueDateTime > maxValueDateTime)
					{
						return false;
					}
				}
			}
			else if (columnType == typeof(bool))
			{
				if (propVal == null)
				{
					return false;
				}

				bool valueBool = (bool)propVal;

				if (filterElem.Value is bool boolValue)
				{
					if (valueBool != boolValue)
					{
						return false;
					}
				}
			}
			else if (columnType.IsEnum)
			{
				if (propVal == null)
				{
					return false;
				}

				// Enum.Parse of ToString() accepts a cell that is either the enum value itself or
				// a string form that Enum.Parse understands.
				Enum enumValue = (Enum)Enum.Parse(columnType, propVal.ToString());

				List<object> enumListFilterValue = filterElem.Value as List<object>;

				if (enumListFilterValue != null)
				{
					// Compare items of filter to enumValue
					foreach (object filterObject in enumListFilterValue)
					{
						// We need the explicit cast because enumMember is object type
						Enum filterEnum = filterObject as Enum;

						if (filterEnum != null && filterEnum.Equals(enumValue))
						{
							return true;
						}
						// try next enumValue
					}
					return false;
				}
				else
				{
					Enum filterEnum = filterElem.Value as Enum;

					// A filter value that is not an Enum imposes no constraint, so the row passes.
					if (filterEnum != null && !filterEnum.Equals((Enum)enumValue))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Checks are made only when both Value and Value2 are MinTypMax. Value supplies the lower
		/// bounds and Value2 the upper bounds, component by component. Any component missing on the
		/// row or on the bound is skipped. For example, a row with Typ 5 and an upper Typ of 4
		/// fails.
		/// </summary>
		private static bool FilterMinTypMax(MinTypMax minTypMaxValue, MFilterElement filterElem)
		{
			// Min. value
			if (filterElem.Value is MinTypMax minValue)
			{
				if (filterElem.Value2 is MinTypMax maxValue)
				{
					if (minTypMaxValue.Min.HasValue)
					{
						if (minValue.Min.HasValue)
						{
							if (minTypMaxValue.Min < minValue.Min)
							{
								return false;
							}
						}

						if (maxValue.Min.HasValue)
						{
							if (minTypMaxValue.Min > maxValue.Min)
							{
								return false;
							}
						}
					}

					if (minTypMaxValue.Typ.HasValue)
					{
						if (minValue.Typ.HasValue)
						{
							if (minTypMaxValue.Typ < minValue.Typ)
							{
								return false;
							}
						}

						if (maxValue.Typ.HasValue)
						{
							if (minTypMaxValue.Typ > maxValue.Typ)
							{
								return false;
							}
						}
					}

					if (minTypMaxValue.Max.HasValue)
					{
						if (minValue.Max.HasValue)
						{
							if (minTypMaxValue.Max < minValue.Max)
							{
								return false;
							}
						}

						if (maxValue.Max.HasValue)
						{
							if (minTypMaxValue.Max > maxValue.Max)
							{
								return false;
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Works like FilterMinTypMax but compares only the Min and Max components. A filter with
		/// just one of Value/Value2 set does no checks and passes.
		/// </summary>
		private static bool FilterMinMaxRange(MinMaxRange minMaxRangeValue, MFilterElement filterElem)
		{
			// Min. value
			if (filterElem.Value is MinMaxRange minValue)
			{
				if (filterElem.Value2 is MinMaxRange maxValue)
				{
					if (minMaxRangeValue.Min.HasValue)
					{
						if (minValue.Min.HasValue)
						{
							if (minMaxRangeValue.Min < minValue.Min)
							{
								return false;
							}
						}

						if (maxValue.Min.HasValue)
						{
							if (minMaxRangeValue.Min > maxValue.Min)
							{
								return false;
							}
						}
					}

					if (minMaxRangeValue.Max.HasValue)
					{
						if (minValue.Max.HasValue)
						{
							if (minMaxRangeValue.Max < minValue.Max)
							{
								return false;
							}
						}

						if (maxValue.Max.HasValue)
						{
							if (minMaxRangeValue.Max > maxValue.Max)
							{
								return false;
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The first applicable display params win, in the order enum, generic enum string, bool,
		/// int, with ToString otherwise. propVal must be non-null, and the only caller skips nulls
		/// before calling it.
		/// </summary>
		private static string GetColumTranslatedValue(ColumnDef columnDef, object propVal)
		{
			if (columnDef.EnumDisplayParams != null)
			{
				if (propVal is Enum enumVal)
				{
					return columnDef.EnumDisplayParams.GetDisplayText(enumVal);
				}
			}
			if (columnDef.GenericEnumDisplayParams != null)
			{
				if (propVal is string strVal)
				{
					return columnDef.GenericEnumDisplayParams.GetDisplayText(strVal);
				}
			}
			if (columnDef.BoolDisplayParams != null && (propVal is bool))
			{
				bool boolVal = (bool)propVal;
				return columnDef.BoolDisplayParams.GetDisplayText(boolVal);
			}
			if (columnDef.IntegerDisplayParams != null && (propVal is int))
			{
				int intVal = (int)propVal;
				return columnDef.IntegerDisplayParams.GetDisplayText(intVal);
			}
			return propVal.ToString();
		}

		/// <summary>
		/// Builds a case-insensitive map from column name to displayed text and lets the compiled
		/// filter judge the whole row. If the element has no compiled filter, the row is rejected.
		/// </summary>
		public static bool GenericFilterColumns(object obj, IEnumerable<ColumnDef> columnDefs, MFilterElement filterElem)
		{
			Dictionary<string, object> columnNameVals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

			foreach (ColumnDef columnDef in columnDefs)
			{
				if (columnDef.PropertyName != null && columnDef.FieldName != null)
				{
					// Hidden columns count only when marked searchable while hidden. Action button
					// and image columns are never searched.
					if (!columnDef.IsVisible && !columnDef.IsSearchableIfNotVisible)
					{
						continue;
					}

					if(columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.ActionButton || columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.Image)
					{
						continue;
					}

					object propVal;
					Type columnType;
					propVal = GetColumnValue(obj, columnDef, out columnType);

					if (propVal != null)
					{
						// FilterName is field header but we want the field name, so cut away the unit in braces if included
						string filterName = columnDef.Header;
						// A header like "Length (mm)" becomes "Length". Since pos must be above 0,
						// a header starting with " (" is kept whole.
						int pos = filterName.IndexOf(" (");

						if (pos > 0)
						{
							filterName = filterName.Substring(0, pos);
						}

						if (propVal is IList valueList)
						{
							columnType = columnDef.ColumnListGenericType;
							// List cells are stored as a List<string> of translated items, with
							// null items dropped, instead of as a single string.
							List<string> displayList = new List<string>();

							foreach (var listItem in valueList)
							{
								if (listItem == null)
								{
									continue;
								}
								// translateValue
								string displayValue = GetColumTranslatedValue(columnDef, listItem);
								displayList.Add(displayValue);
							}

							// Assigning through the indexer means a later column with the same
							// trimmed name, ignoring case, overwrites an earlier one.
							columnNameVals[filterName] = displayList;
						}
						else
						{
							// translateValue
							string displayValue = GetColumTranslatedValue(columnDef, propVal);
							columnNameVals[filterName] = displayValue;
						}
					}
				}
			}

			return filterElem.CompiledFilter?.EvaluateRow(columnNameVals) ?? false;
		}
	}
}
