using GarmeLin.Model;
using System;

namespace GarmeLin.GuiElements.Common
{
	/// <summary>
	/// This class stores value of a filter on the basis of ColumnDef.
	/// </summary>
	public class MFilterElement
	{
		
		#region Properties
		/// <summary>
		/// Supplies the column scheme used when compiling the filter; when null, compilation
		/// receives a null scheme.
		/// </summary>
		public SearchInfoType SearchInfo { get; set; }

		/// <summary>
		/// The column information of the element.
		/// </summary>
		public ColumnDef ColumnDef { get; set; }

		/// <summary>
		/// Current Value.
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Current Second Value. Value range value for example.
		/// </summary>
		public object Value2 { get; set; }

		/// <summary>
		/// Current Operator.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public MFilterOperator Operator { get; private set; }

		/// <summary>
		/// String value representation.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public string ValueString { get; private set; }

		/// <summary>
		/// Second value string representation.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public string Value2String { get; private set; }

		/// <summary>
		/// Current Operator.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public MFilterOperator TypOperator { get; private set; }

		/// <summary>
		/// String value representation.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public string TypValueString { get; private set; }

		/// <summary>
		/// Second value string representation.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public string TypValue2String { get; private set; }

		/// <summary>
		/// Current Operator.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public MFilterOperator MaxOperator { get; private set; }

		/// <summary>
		/// String value representation.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public string MaxValueString { get; private set; }

		/// <summary>
		/// Second value string representation.
		/// NOTE: Setting this value is only for deserialization purposes. Changing it in program has no effect.
		/// </summary>
		public string MaxValue2String { get; private set; }

		/// <summary>
		/// When used, the compiled representation of the Value string field
		/// </summary>
		public MCompiledFilter CompiledFilter { get; private set; }
		#endregion

		#region Methods
		/// <summary>
		/// Creates a clone of the filter element, including its Value and Value2 fields.
		/// </summary>
		public MFilterElement Clone()
		{
			// Value, Value2 and CompiledFilter are copied by reference, so the clone shares its
			// range objects with this element.
			MFilterElement newFilter =  new MFilterElement
			{
				SearchInfo = SearchInfo,
				ColumnDef = this.ColumnDef,
				Value = this.Value,
				Value2 = this.Value2,
				Operator = this.Operator,
				ValueString = this.ValueString,
				Value2String = this.Value2String,
				TypOperator = this.TypOperator,
				TypValueString = this.TypValueString,
				TypValue2String = this.TypValue2String,
				MaxOperator = this.MaxOperator,
				MaxValueString = this.MaxValueString,
				MaxValue2String = MaxValue2String,
				CompiledFilter = CompiledFilter,
			};

			return newFilter;
		}

		/// <summary>
		/// Returns a display-ready string that represents the current filter.
		/// </summary>
		public string FilterDisplayString
		{
			get
			{
				return MFilterOperatorHelper.DisplayString(this);
			}
		}

		/// <summary>
		/// This property retursn true if the filter currently has valid arguments to be applied.
		/// </summary>
		public bool IsValid
		{ 
			get
			{
				// Returns true when either value carries something: a range with any bound set, a
				// DateTime other than MinValue, a non-blank string, or any other non-null value,
				// including 0 or false. Value2 is only examined when Value is empty.
				MinMaxRange range = Value as MinMaxRange;
				if (range != null)
				{
					if (range.Min != null || range.Max != null)
						return true;
				}
				else
				{
					MinTypMax range2 = Value as MinTypMax;
					if (range2 != null)
					{
						if (range2.Min != null || range2.Typ != null || range2.Max != null)
							return true;
					}
					else
					{
						object value = Value;
						if (value is DateTime)
						{
							DateTime val = (DateTime)value;
							if (val != DateTime.MinValue)
								return true;
						}
						else
						{
							string str = Value as string;
							if (str != null)
							{
								if (!string.IsNullOrWhiteSpace(str))
									return true;
							}
							else if (Value != null)
								return true;
						}
					}
				}

				range = Value2 as MinMaxRange;
				if (range != null)
				{
					if (range.Min != null || range.Max != null)
						return true;
				}
				else
				{
					MinTypMax range2 = Value2 as MinTypMax;
					if (range2 != null)
					{
						if (range2.Min != null || range2.Typ != null || range2.Max != null)
							return true;
					}
					else
					{
						object value2 = Value2;
						if (value2 is DateTime)
						{
							DateTime val = (DateTime)value2;
							if (val != DateTime.MinValue)
								return true;
						}
						else
						{
							string str2 = Value2 as string;
							if (str2 != null)
							{
								if (!string.IsNullOrWhiteSpace(str2))
									return true;
							}
							else if (Value2 != null)
								return true;
						}
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Clears all values.
		/// </summary>
		public void Reset()
		{
			// Fields are reassigned rather than cleared in place, so a clone made before Reset
			// keeps the values it shares. All three operators go back to Eq.
			Value = null;
			Value2 = null;
			Operator = MFilterOperator.Eq;
			ValueString = null;
			Value2String = null;
			TypOperator = MFilterOperator.Eq;
			TypValueString = null;
			TypValue2String = null;
			MaxOperator = MFilterOperator.Eq;
			MaxValueString = null;
			MaxValue2String = null;
			CompiledFilter = null;
		}

		private void NormalizeAndCompileStringExpression()
		{
			// Normalization applies only to columns typed string, List<string> or IList<string>,
			// or when no column is attached. It never applies when the column maps generic enum
			// strings.
			if ((ColumnDef == null || ColumnDef.ColumnType == typeof(string) || ColumnDef.ColumnType == typeof(System.Collections.Generic.List<string>) || ColumnDef.ColumnType == typeof(System.Collections.Generic.IList<string>)) && 
				ColumnDef?.GenericEnumDisplayParams == null)
			{
				Value = MFilterEvaluator.NormalizeExpression(Value as string);
			}
			string error;
			this.CompiledFilter = MFilterEvaluator.Compile(Value as string, SearchInfo?.GetFilterableColumnScheme(), out error);
		}

		/// <summary>
		/// Calculates the filter operator and processes the filter expression.
		/// </summary>
		public void ProcessFilter()
		{
			// Compilation runs first, on Value as it stands, before any bounds are swapped below.
			// A Value that is not a string is compiled as null.
			NormalizeAndCompileStringExpression();
			// The range path is taken only when Value and Value2 hold the same range type. A
			// mismatch falls through to the scalar path below.
			MinMaxRange range1 = Value as MinMaxRange;
			if (range1 != null)
			{
				MinMaxRange range2 = Value2 as MinMaxRange;
				if (range2 != null)
				{
					// Each bound pair is ordered on its own, and only when both sides are set. The
					// swap happens inside the range objects themselves, which a clone may share:
					// Min values 10 and 5 become 5 and 10, while an already ordered Max pair stays
					// as it is.
					if (range1.Min != null && range2.Min != null && range1.Min > range2.Min)
					{
						double? tempMin = range1.Min;
						range1.Min = range2.Min;
						range2.Min = tempMin;
					}

					ValueString = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, range1.Min);
					Value2String = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, range2.Min);

					Operator = MFilterOperatorHelper.DetermineOperator(ColumnDef, ValueString, Value2String);

					if (range1.Max != null && range2.Max != null && range1.Max > range2.Max)
					{
						double? tempMax = range1.Max;
						range1.Max = range2.Max;
						range2.Max = tempMax;
					}

					MaxValueString = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, range1.Max);
					MaxValue2String = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, range2.Max);

					MaxOperator = MFilterOperatorHelper.DetermineOperator(ColumnDef, MaxValueString, MaxValue2String);
					// Returning here skips the scalar path, so the Typ strings and TypOperator are
					// not touched for a min/max range.
					return;                    
				}
			}

			MinTypMax minTypMax1 = Value as MinTypMax;
			if (minTypMax1 != null)
			{
				MinTypMax minTypMax2 = Value2 as MinTypMax;
				if (minTypMax2 != null)
				{
					#region Min values handling
					if (minTypMax1.Min != null && minTypMax2.Min != null && minTypMax1.Min > minTypMax2.Min)
					{
						double? tempMin = minTypMax1.Min;
						minTypMax1.Min = minTypMax2.Min;
						minTypMax2.Min = tempMin;
					}

					ValueString = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, minTypMax1.Min);
					Value2String = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, minTypMax2.Min);

					Operator = MFilterOperatorHelper.DetermineOperator(ColumnDef, ValueString, Value2String);
					#endregion
					#region Typ values handling
					if (minTypMax1.Typ != null && minTypMax2.Typ != null && minTypMax1.Typ > minTypMax2.Typ)
					{
						double? tempTyp = minTypMax1.Typ;
						minTypMax1.Typ = minTypMax2.Typ;
						minTypMax2.Typ = tempTyp;
					}

					TypValueString = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, minTypMax1.Typ);
					TypValue2String = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, minTypMax2.Typ);

					TypOperator = MFilterOperatorHelper.DetermineOperator(ColumnDef, TypValueString, TypValue2String);
					#endregion
					#region Max values handling
					if (minTypMax1.Max != null && minTypMax2.Max != null && minTypMax1.Max > minTypMax2.Max)
					{
						double? tempMax = minTypMax1.Max;
						minTypMax1.Max = minTypMax2.Max;
						minTypMax2.Max = tempMax;
					}

					MaxValueString = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, minTypMax1.Max);
					MaxValue2String = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, minTypMax2.Max);

					MaxOperator = MFilterOperatorHelper.DetermineOperator(ColumnDef, MaxValueString, MaxValue2String);
					#endregion
					return;
				}
			}

			// At most one of these reorders anything, since each needs both values to be of its
			// own type; a long paired with a double is left as it is. The display strings are
			// built afterwards, so they follow the final order.
			ValidateDateTimeOrder();
			ValidateLongOrder();
			ValidateDoubleOrder();
			ValueString = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, Value);
			Value2String = MFilterOperatorHelper.DetermineDisplayStringFromValue(ColumnDef, Value2);

			Operator = MFilterOperatorHelper.DetermineOperator(ColumnDef, ValueString, Value2String);
		}

		/// <summary>
		/// Validates the order of the Value and Value2 fields if they are DateTime types.
		/// </summary>
		private void ValidateDateTimeOrder()
		{
			object value = Value;
			if (value is DateTime)
			{
				DateTime val = (DateTime)value;
				value = Value2;
				if (value is DateTime)
				{
					DateTime val2 = (DateTime)value;
					// DateTime.MinValue counts as unset, the same rule IsValid uses, so an unset
					// side never causes a swap.
					if (val != DateTime.MinValue && val2 != DateTime.MinValue && val > val2)
					{
						object temp = Value;
						Value = Value2;
						Value2 = temp;
					}
				}
			}
		}

		/// <summary>
		/// Validates the order of the Value and Value2 fields if they are Long types.
		/// </summary>
		private void ValidateLongOrder()
		{
			object value = Value;
			if (value is long)
			{
				long val = (long)value;
				value = Value2;
				if (value is long)
				{
					long val2 = (long)value;
					if (val > val2)
					{
						object temp = Value;
						Value = Value2;
						Value2 = temp;
					}
				}
			}
		}

		/// <summary>
		/// Validates the order of the Value and Value2 fields if they are Double types.
		/// </summary>
		private void ValidateDoubleOrder()
		{
			object value = Value;
			if (value is double)
			{
				double val = (double)value;
				value = Value2;
				if (value is double)
				{
					double val2 = (double)value;
					if (val > val2)
					{
						object temp = Value;                        
						Value = Value2;
						Value2 = temp;
					}
				}
			}
		}
		#endregion
	}
}
