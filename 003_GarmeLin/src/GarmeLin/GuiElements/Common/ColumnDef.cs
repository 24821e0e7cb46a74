using GarmeLin.Icons;
using GarmeLin.Model;
using GarmeLin.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarmeLin.GuiElements.Common
{
	/// <summary>
	/// This class represents a column in the MDataGrid tables.
	/// </summary>
	public class ColumnDef : INotifyPropertyChanged
	{
		/// <summary>
		/// Occurs when the value of the current filter changes.
		/// </summary>
		public event EventHandler OnFilterApplied;

		#region Serializable properties
		/// <summary>
		/// The unique field name in the DataGrid. Used for setting resource keys and settings.
		/// </summary>
		public string FieldName { get; set; } = null;
		/// <summary>
		/// The type of the MModel object.
		/// </summary>
		public Type DTOType { get; set; } = null;         
		/// <summary>
		/// The property name in the MModel object that has the value to display in this column.
		/// </summary>
		public string PropertyName { get; set; }           
		/// <summary>
		/// The property name in the MModel object that sorting will be performed on.
		/// Can be empty, in which case the regular PropertyName field will be used for sorting.
		/// </summary>
		public string SortPropertyName { get; set; }
		/// <summary>
		/// The sorting direction of this column.
		/// </summary>
		public ListSortDirection? SortDirection { get; set; }
		/// <summary>
		/// The text that will be displayed in the Header of the DataGrid.
		/// </summary>
		public string Header { get; set; } = null;
		/// <summary>
		/// The text displayed in the tooltip for this column.
		/// </summary>
		public string HeaderToolTip { get; set; } = null;
		/// <summary>
		/// The string format for DateTime values.
		/// If value is null or empty, 'G' is assumed.
		/// </summary>
		public string DateTimeMask { get; set; } = "G";
		/// <summary>
		/// The ColumnType for the current column. Used for the typecasting of the value of the HeaderText field.
		/// </summary>
		public Type ColumnType { get; set; } = typeof(string);
		/// <summary>
		/// When the ColumnType is a IList or List type, this field points to the internal generic type.
		/// </summary>
		public Type ColumnListGenericType { get; set; } = null;
		/// <summary>
		/// If the column type is a dictionary, then this field points to the item that will be used as column data.
		/// </summary>
		public Type ColumnDictionayItemType { get; set; } = null;
		/// <summary>
		/// The real CLR type of the property PropertyName in the object DTOType. If the Column.HeaderText is not an Enum but a Nullable enum, this property contains the
		/// nullable type, whereas ColumnType contains the inner enum type.
		/// </summary>
		public Type ColumnRealType { get; set; } = typeof(string);
		/// <summary>
		/// The name for the Range's minimum value field.
		/// </summary>
		public string MinFieldName { get; set; } = StringUtil.GetResourceText("RangeMinValueFieldName");
		/// <summary>
		/// The name for the Range's typical (middle) value field.
		/// </summary>
		public string TypFieldName { get; set; } = StringUtil.GetResourceText("RangeTypValueFieldName");
		/// <summary>
		/// The name for the Range's maximum value field.
		/// </summary>
		public string MaxFieldName { get; set; } = StringUtil.GetResourceText("RangeMaxValueFieldName");
		/// <summary>
		/// The type of the special column this is.
		/// </summary>
		public SpecialColumnTypes SpecialColumnType { get; set; } = SpecialColumnTypes.None;
		/// <summary>
		/// The format of the link tooltip.
		/// </summary>
		public string GoToLinkMenuFormat { get; set; } = StringUtil.GetResourceText("MDataGridGoToLink");
		/// <summary>
		/// The Icon to display on the action call to action button.
		/// </summary>
		public FontIcon.FontIconType ActionButtonIcon { get; set; }
		/// <summary>
		/// When set to true, an additional line is added before the button that appears when clicking the call-to-action button, to separate the button from with the menu items.
		/// </summary>
		public bool HasActionContextMenuSeparator { get; set; }
		#endregion

		#region Editable Properties
		private bool _isVisible = true;
		/// <summary>
		/// Determines whether the field is visible or not.
		/// </summary>
		public bool IsVisible
		{
			get { return _isVisible; }
			set 
			{ 
				_isVisible = value;
				// The WPF column is only updated once one is bound; before that only the flag is
				// kept. Collapsed is used rather than Hidden, so the column takes no space. No
				// PropertyChanged is raised for this property.
				if (this.DataGridColumn != null)
				{
					this.DataGridColumn.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Indicates that the individual filter boxes should also be in place for this column when it is not visible.
		/// </summary>
		public bool IsSearchableIfNotVisible { get; set; }

		/// <summary>
		/// The bottom filter element that stores the current values as Value objects and strings. It is considered task-complete when
		/// the user figured out what to look for. So, when the filter is applied to the underlying IMCore object collection, this object
		/// is cloned to CurrentFilterElement, which in turn is used during the filtering process.
		/// </summary>
		public MFilterElement CurrentFilterElement
		{
			get
			{
				return _currentFilterElement;
			}
			
			set
			{
				_currentFilterElement = value;
				// The value must not be null, since IsValid is read from it. HasColumnFilter is
				// recomputed on every assignment and raises PropertyChanged only when its value
				// actually changes.
				HasColumnFilter = _currentFilterElement.IsValid;
			}
		}

		private MFilterElement _currentFilterElement;

		/// <summary>
		/// The upper filter element that stores the current values as Value objects and strings. This object
		/// has its property changed when the user interacts with the DataGrid. It becomes CurrentFilterElement once processed and by clicking the ApplyFilter button.
		/// </summary>
		public MFilterElement NextFilterElement { get; set; }

		private bool _hasColumnFilter = false;
		/// <summary>
		/// This property gets, sets whether the column has any active filter for its contents.
		/// </summary>
		public bool HasColumnFilter
		{
			get
			{
				return _hasColumnFilter;
			}
			set
			{
				// PropertyChanged is raised only on an actual change, so assigning the same value
				// again does not refresh bindings.
				if (_hasColumnFilter != value)
				{
					_hasColumnFilter = value;
					OnPropertyChanged();
				}
			}
		}

		private bool _fixedWidth = false;

		/// <summary>
		/// Gets, sets whether the Width is fixed (no resizing or star fill).
		/// </summary>
		public bool FixedWidth
		{
			get
			{
				return _fixedWidth;
			}
			set
			{
				if (_fixedWidth != value)
				{
					_fixedWidth = value;
					OnPropertyChanged();                   
				}
			}
		}

		private bool _allowResizing = true;

		/// <summary>
		/// Gets, sets whether the column is resizable.
		/// </summary>
		public bool AllowResizing
		{
			get
			{
				return _allowResizing;
			}
			set
			{
				if (_allowResizing != value)
				{
					_allowResizing = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Defaults to one star, so the column takes one share of the leftover width until another
		/// width is set.
		/// </summary>
		private DataGridLength _width = new DataGridLength(1, DataGridLengthUnitType.Star);
		/// <summary>
		/// The width of the column in the DataGrid
		/// </summary>
		public DataGridLength Width
		{
			get
			{
				return _width;
			}
			set
			{
				if (_width != value)
				{
					_width = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Setting that describes the values display mode for the bool typed columns.
		/// </summary>
		public BoolValueToDisplayParamsDictionary BoolDisplayParams { get; set; }

		/// <summary>
		/// Setting that describes the values display mode for enum typed columns.
		/// </summary>
		public EnumValueToDisplayParamsDictionary EnumDisplayParams { get; set; }

		/// <summary>
		/// Setting that describes the values display mode for enum typed columns, where the enums are based on strings from ReferenceLibrary tables.
		/// </summary>
		public EnumStringToDisplayParamsDictionary GenericEnumDisplayParams { get; set; }

		/// <summary>
		/// Setting that describes the values display mode for integer values.
		/// </summary>
		public IntegerToDisplayParamsDictionary IntegerDisplayParams { get; set; }

		/// <summary>
		/// Describes how the enum values are displayed in the column (as name, description, or both)
		/// </summary>
		public EnumDisplayMode EnumDisplayMode { get; set; }
		#endregion

		#region Special properties for images
		/// <summary>
		/// When the special column type is Image, this is the text to display as tooltip to the image.
		/// </summary>
		public string UnitText { get; set; }
		/// <summary>
		/// When the special column type is Image, the tooltip to display with the unit image (when the text is not usable). For example it can
		/// contain the detailed unit text when the single-symbol text does not describe the symbol perfectly.
		/// </summary>
		public string ImageTooltip { get; set; }
		/// <summary>
		/// When the special column type is Image, the height of the image.
		/// </summary>
		public double ImageHeight { get; set; } = 25;
		/// <summary>
		/// When the special column type is Image, the cursor to show when hovering over the image.
		/// </summary>
		public Cursor ImageCursor { get; set; } = Cursors.Arrow;
		#endregion

		#region System Properties
		/// <summary>
		/// The WPF column boud the the current object.
		/// </summary>
		public DataGridColumn DataGridColumn { get; set; }
		#endregion

		#region INotifyPropertyChanged implementation (UI refresh interface mechanism levered by the framework)
		/// <summary>
		/// Event handler for the property changed mechanism of the framework.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Calls the registered event handler(s) with the name of the field that has changed.
		/// </summary>
		/// <param name="propertyName"></param>
		public void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			// CallerMemberName supplies the calling property's name, for example "Width" when
			// called from the Width setter.
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region Constructor
		/// <summary>
		/// This default constructor initializes the current and next filters.
		/// </summary>
		public ColumnDef()
		{
			// Both elements point back to this column so filter processing can read its types.
			// Assigning through the CurrentFilterElement setter also sets HasColumnFilter, which
			// starts false because the new element holds no values.
			this.CurrentFilterElement = new MFilterElement
			{
				ColumnDef = this
			};
			this.NextFilterElement = new MFilterElement
			{
				ColumnDef = this
			};
		}

		/// <summary>
		/// This constructor does the same as the default constructor and also sets the other db properties of the current instance.
		/// </summary>
		/// <param name="fieldName">The key name of the column, that the GUI settings are stored under.</param>
		/// <param name="dtoType">The DTO type of the object.</param>
		/// <param name="propertyName">The property name in the DTO type. Multiple levels can be used, separated by a '.', in which case the type is resolved from the
		/// owner instead of the DTO type, going one level deeper.</param>
		/// <param name="visible">Whether the current column should be visible.</param>
		/// <param name="overrideColumnType">If the DTO Type is not provided, this function can be used to specify the type of the column explicitly. When the DTO type also
		/// is provided, however, this property is ignored.</param>
		/// <param name="fixedWidth">If set to true, the column will not resize.</param>
		/// <param name="width">The width of the column. This property is ignored if FixedWidth is set to false.</param>
		/// <param name="specialColumnType">The type of the representation to use when displaying data into this column.</param>
		/// <param name="actionIcon">The Icon to display on the action call to action button.</param>
		/// <param name="isSearchableIfNotVisible">When set to true, the filter text boxes will be in place even if this column is not visible.</param>
		/// <param name="hasActionContextMenuSeparator">When set to true, an extra menu entry is added to separate the call to action button from the menu items.</param>
		public static ColumnDef Create(string fieldName, Type dtoType, string propertyName, bool visible, Type overrideColumnType = null, bool fixedWidth = false, DataGridLength width = default,
			SpecialColumnTypes specialColumnType = SpecialColumnTypes.None, FontIcon.FontIconType actionIcon = FontIcon.FontIconType.IconNone,
			bool isSearchableIfNotVisible = false, bool hasActionContextMenuSeparator = false)
		{
			// A null or empty field name falls back to the property name, which then also becomes
			// the default header and tooltip.
			if (string.IsNullOrEmpty(fieldName))
			{
				fieldName = propertyName;
			}

			// IsVisible is assigned while DataGridColumn is still null, so only the flag is stored
			// and no WPF column is touched.
			ColumnDef columnDef = new ColumnDef
			{
				FieldName = fieldName,
				Header = fieldName,
				HeaderToolTip = fieldName,
				DTOType = dtoType,
				PropertyName = propertyName,
				IsVisible = visible,
				FixedWidth = fixedWidth,
				Width = width,
				SpecialColumnType = specialColumnType,
				ActionButtonIcon = actionIcon,
				IsSearchableIfNotVisible = isSearchableIfNotVisible,
				HasActionContextMenuSeparator = hasActionContextMenuSeparator
			};

			// An action button column ignores the header, width and fixed width arguments. The
			// header is cleared and the width is pinned to 35 pixels.
			if (specialColumnType == SpecialColumnTypes.ActionButton)
			{
				columnDef.Header = string.Empty;
				columnDef.Width = new DataGridLength(35, DataGridLengthUnitType.Pixel);
				columnDef.FixedWidth = true;
			}

			// The real type comes from reflection only when both a DTO type and a property name
			// are given. Otherwise the override type, possibly null, is used as the real type as
			// well.
			if (dtoType != null && propertyName != null)
			{
				if (propertyName.Contains(StringUtil.STR_DOT))
				{
					// Each dotted segment is looked up on the type found for the previous one. For
					// "Owner.Name", the type of Owner is read from the DTO and Name is read from
					// that type. Every segment must name a public property, because GetProperty
					// returns null for a missing name and reading PropertyType then throws.
					Type type = dtoType;
					string[] parts = propertyName.Split(StringUtil.CH_DOT);
					foreach (string part in parts)
					{
						type = type.GetProperty(part).PropertyType;
					}
					columnDef.ColumnRealType = type;
				}
				else
				{
					// The property must exist on the DTO type, otherwise reading PropertyType
					// throws here.
					columnDef.ColumnRealType = dtoType.GetProperty(propertyName).PropertyType;
				}
			}
			else
			{
				columnDef.ColumnRealType = overrideColumnType;
			}

			// Reached when neither a DTO property nor an override supplied a type, so the column
			// falls back to string.
			if (columnDef.ColumnRealType == null)
			{
				columnDef.ColumnRealType = typeof(string);
			}

			// A non-null override always sets ColumnType, even when ColumnRealType was read from
			// the DTO, so the two types can then differ.
			if (overrideColumnType != null)
			{
				columnDef.ColumnType = overrideColumnType;
			}
			else
			{
				columnDef.ColumnType = columnDef.ColumnRealType;
				// Without an override, Nullable is unwrapped here. An int? property gives
				// ColumnRealType int? and ColumnType int, so the list and enum checks below see
				// the inner type.
				if (columnDef.ColumnType.IsGenericType && columnDef.ColumnType.GetGenericTypeDefinition() == typeof(Nullable<>))
				{
					columnDef.ColumnType = columnDef.ColumnType.GenericTypeArguments[0];
				}

			}
			// Taken from ColumnType, so it reflects the override or the unwrapped Nullable type,
			// not ColumnRealType.
			columnDef.ColumnListGenericType = ObjectUtil.GetListGenericType(columnDef.ColumnType);

			// Enum display settings are only filled for an enum column or a list of enums. Every
			// other type leaves EnumDisplayParams null.
			if (columnDef.ColumnType.IsEnum)
			{
				columnDef.EnumDisplayParams = EnumMapper.GetEnumDisplayParams(columnDef.ColumnType);
			}
			else if (columnDef.ColumnListGenericType?.IsEnum ?? false)
			{
				columnDef.EnumDisplayParams = EnumMapper.GetEnumDisplayParams(columnDef.ColumnListGenericType);
			}


			return columnDef;
		}

		/// <summary>
		/// Applies the next filter and makes it the active filter.
		/// After this, the next filter is reset, so it can receive new parameters.
		/// </summary>
		public void ApplyFilter()
		{
			// step 1: process the next filter
			this.NextFilterElement.ProcessFilter();

			// step 2: clone the filter
			this.CurrentFilterElement = this.NextFilterElement.Clone();

			// step 3: clear the changes on the next element
			this.NextFilterElement.Reset();

			// Notify anyone interested that the filter changed so they can refresh their filter function
			OnFilterApplied?.Invoke(this, new EventArgs());
		}
		#endregion

		#region Nested types
		/// <summary>
		/// Used of the special column types.
		/// </summary>
		public enum SpecialColumnTypes
		{
			/// <summary>
			/// No special column processing.
			/// </summary>
			None,
			/// <summary>
			/// The contents in this column are strings based on which images will be displayed.
			/// </summary>
			Image,
			/// <summary>
			/// The contents in this column are strings that will be handled as hyperlinks.
			/// </summary>
			Hyperlink,
			/// <summary>
			/// The contents in this column will be handled as action buttons - generally used by the user (opens a menu with actions on click).
			/// </summary>
			ActionButton,
			/// <summary>
			/// The contents in this column represent a list of text - will means it will have a down-arrow combo-box-like button the user clicks and
			/// a drop-down list will appear, from which the user can select one of the values.
			/// </summary>
			DictionaryItem,
		}
		#endregion
	}
}
