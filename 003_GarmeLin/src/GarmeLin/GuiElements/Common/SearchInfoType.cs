/*
 * Holds the filter state behind an MDataGrid: one free-text generic filter element plus each
 * column's filter elements. UpdateSearchTokens rebuilds SelectedFilters from whichever of these
 * are valid, then refreshes the parent's DefaultRowsView. ColumnFilterHandler is the row predicate
 * that requires every selected filter to match. The detailed filter dialog edits each column's
 * NextFilterElement, and those edits take effect only when the dialog applies them. Generic filter
 * strings are also kept in a short history, most recent first, that can be re-run from a context
 * menu.
 */
using GarmeLin.GuiElements.Util;
using GarmeLin.Icons.FontIcon;
using GarmeLin.Model;
using GarmeLin.Utils;
using GarmeLin.Workspace;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
  /// <summary>
  /// This class represents a search info type used by MDataGrid. It apears as a list of SearchToken objects.
  /// </summary>
  public class SearchInfoType : NotifyPropertyBase
  {
    private static readonly IGuiLog Log = GuiLog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Must be non-null for the dialog, token and filter-handler methods, which dereference it
    /// directly.
    /// </summary>
    private readonly MDataGrid _parent;
    internal MFilterElement GenericFilterElement;

    /// <summary>
    /// AddToGenericFilterHistory keeps this list free of duplicates, newest first, and at most
    /// GENERIC_FILTER_HISTORY_MAX_ELEM long.
    /// </summary>
    public List<string> GenericFilterHistory { get; set; } = new List<string>();
    /// <summary>
    /// Rebuilt from scratch by UpdateSearchTokens; it holds the generic element itself and, for
    /// columns, the result of Clone() on each valid CurrentFilterElement.
    /// </summary>
    public ObservableCollection<MFilterElement> SelectedFilters { get; set; } = new ObservableCollection<MFilterElement>();
    private string _genericFilterText;
    private bool _isFGenericFilterInfoPopupOpen = false;
    private bool _isGenericFilterValid = true;

    public SearchInfoType(MDataGrid parent)
    {
      _parent = parent;
      GenericFilterElement = new MFilterElement
      {
        SearchInfo = this,
      };
    }

    public string GenericFilterText
    {
      get
      {
        return _genericFilterText;
      }

      set
      {
        SetProperty(ref _genericFilterText, value);
      }
    }

    public bool IsGenericFilterInfoPopupOpen
    {
      get
      {
        return _isFGenericFilterInfoPopupOpen;
      }

      set
      {
        SetProperty(ref _isFGenericFilterInfoPopupOpen, value);
      }
    }

    public bool IsGenericFilterValid
    {
      get
      {
        return _isGenericFilterValid;
      }

      set
      {
        // CanExecuteChanged is raised only when the value actually changes, so the apply command
        // re-queries its enabled state just when validity flips.
        if (SetProperty(ref _isGenericFilterValid, value))
        {
          (_parent?.DataGridApplyGenericFilterCommand as DataGridApplyGenericFilterCommand)?.RaiseCanExecuteChanged();
        }
      }
    }

    /// <summary>
    /// Null or empty input is ignored, so clearing must go through ClearGenericSearchToken. The
    /// value is processed before UpdateSearchTokens reads IsValid, and the string enters the
    /// history whether or not it proved valid. Passing false keeps the current text box contents.
    /// </summary>
    public void UpdateGenericSearchToken(string filterString, bool updateGenericFilterText = true)
    {
      if (!string.IsNullOrEmpty(filterString))
      {
        if (updateGenericFilterText)
        {
          GenericFilterText = filterString;
        }
        GenericFilterElement.Value = filterString;
        GenericFilterElement.ProcessFilter();
        UpdateSearchTokens();
        AddToGenericFilterHistory(filterString);
      }
    }

    /// <summary>
    /// Leaves the history untouched; only the active generic filter is dropped.
    /// </summary>
    public void ClearGenericSearchToken()
    {
      GenericFilterText = "";
      GenericFilterElement.Reset();
      UpdateSearchTokens();
    }

    public void ShowGenericFilterInfo()
    {
      IsGenericFilterInfoPopupOpen = !IsGenericFilterInfoPopupOpen;
    }

    /// <summary>
    /// Returns null when there is no parent or column list. Keys are case-insensitive headers with
    /// any " (" suffix cut off, e.g. "Voltage (V)" gives pos 7 and the key "Voltage". A header
    /// starting with " (" gives pos 0 and is kept whole.
    /// </summary>
    public Dictionary<string, MFilterColumnType> GetFilterableColumnScheme()
    {
      var columnDefs = _parent?.ColumnDefs;
      if (columnDefs == null)
        return null;
      var result = new Dictionary<string, MFilterColumnType>(StringComparer.OrdinalIgnoreCase);

      foreach (ColumnDef columnDef in columnDefs)
      {
        if (columnDef.PropertyName == null || columnDef.FieldName == null)
          continue;
        if (!columnDef.IsVisible && !columnDef.IsSearchableIfNotVisible)
          continue;
        if (columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.ActionButton ||
            columnDef.SpecialColumnType == ColumnDef.SpecialColumnTypes.Image)
          continue;

        // Precedence is dictionary item type, then list element type, then the plain column type.
        var type = columnDef.ColumnListGenericType;
        if (type == null)
          type = columnDef.ColumnType;
        if (columnDef.ColumnDictionayItemType != null)
          type = columnDef.ColumnDictionayItemType;
        string colHeader = columnDef.Header;
        int pos = colHeader.IndexOf(" (");
        if (pos > 0)
        {
          colHeader = colHeader.Substring(0, pos);
        }
        // Assigning by indexer means two columns with the same trimmed header do not throw; the
        // later column's type wins.
        result[colHeader] = ToColumnType(type);
      }
      return result;
    }

    /// <summary>
    /// Nullable types are unwrapped first, so int? counts as Number. Any type not listed, such as
    /// enums or unsigned integers, falls back to String.
    /// </summary>
    private MFilterColumnType ToColumnType(Type type)
    {
      if (type == null)
        return MFilterColumnType.String;

      type = Nullable.GetUnderlyingType(type) ?? type;

      if (type == typeof(string))
        return MFilterColumnType.String;

      if (type == typeof(bool))
        return MFilterColumnType.Boolean;

      if (type == typeof(DateTime))
        return MFilterColumnType.DateTime;

      if (type == typeof(byte) || type == typeof(short) || type == typeof(int) || type == typeof(long) ||
          type == typeof(float) || type == typeof(double) || type == typeof(decimal) ||
          type == typeof(MinMaxRange) || type == typeof(MinTypMax))
        return MFilterColumnType.Number;

      return MFilterColumnType.String;
    }


    private bool _isGenericFilterHistoryOpen = false;
    private const int GENERIC_FILTER_HISTORY_MAX_ELEM = 10;

    public bool IsGenericFilterHistoryOpen
    {
      get
      {
        return _isGenericFilterHistoryOpen;
      }

      set
      {
        SetProperty(ref _isGenericFilterHistoryOpen, value);
      }
    }

    /// <summary>
    /// Example: [a, b] plus "b" gives [b, a]. Once an insert makes the list 11 long,
    /// RemoveRange(10, 1) drops the oldest entry.
    /// </summary>
    void AddToGenericFilterHistory(string item)
    {
      GenericFilterHistory.Remove(item);
      GenericFilterHistory.Insert(0, item);
      if (GenericFilterHistory.Count > GENERIC_FILTER_HISTORY_MAX_ELEM)
      {
        GenericFilterHistory.RemoveRange(GENERIC_FILTER_HISTORY_MAX_ELEM, GenericFilterHistory.Count - GENERIC_FILTER_HISTORY_MAX_ELEM);
      }
    }

    /// <summary>
    /// A new menu is built on each call. Its first item is a disabled title, and each history entry
    /// stores its string in Tag for the click handler. The menu is opened at once, anchored to the
    /// button.
    /// </summary>
    public void ShowGenericFilterHistory(MButton historyButton)
    {
      ContextMenu cm = new ContextMenu();

      var contextMenuItem1 = new MContextMenuItem() { Header = StringUtil.GetResourceText("MDataGridFilterHistoryPopupTitle"), IsEnabled = false };
      cm.Items.Add(contextMenuItem1);
      cm.Items.Add(new MContextMenuSeparator());

      foreach (string item in GenericFilterHistory)
      {
        MContextMenuItem contextMenuItem2 = new MContextMenuItem
        {
          Header = item,
          Tag = item,
          FontIcon = FontIconType.IconFilterApply,
          ToolTip = StringUtil.GetResourceText("MDataGridFilterHistoryFilterAgainButtonTooltip", item),
        };
        contextMenuItem2.Click += ButtonGenericFilterHistorySearchAgain_Click;

        cm.Items.Add(contextMenuItem2);
      }
      historyButton.ContextMenu = cm;
      cm.PlacementTarget = historyButton;
      cm.IsOpen = true;
    }

    private void ButtonGenericFilterHistorySearchAgain_Click(object sender, RoutedEventArgs e)
    {
      string item = (sender as MContextMenuItem)?.Tag as string;
      // Re-running an entry also moves it back to the top of the history.
      UpdateGenericSearchToken(item, true);
    }

    public void ShowDetailedFilterDialog()
    {
      var customContent = new ItemsControl();
      Grid.SetIsSharedSizeScope(customContent, true);
      foreach (var column in _parent.ColumnDefs)
      {
        // copy the filter to be able to reset if filter was only edited but not "applied"
        column.NextFilterElement = column.CurrentFilterElement.Clone();

        if (!column.IsVisible && !column.IsSearchableIfNotVisible)
          continue;

        if (column.SpecialColumnType == ColumnDef.SpecialColumnTypes.ActionButton ||
          column.SpecialColumnType == ColumnDef.SpecialColumnTypes.Image)
          continue;

        var searchFilterElem = new DetailedSearchFilterElem(column, false);

        customContent.Items.Add(searchFilterElem);
      }

      var dialog = DialogManager.Instance.ShowCustomDialog(StringUtil.GetResourceText("MDataGridDetailedFilter"),
        string.Empty, StringUtil.GetResourceText("MDataGridButtonClearFilter"),
        StringUtil.GetResourceText("MDataGridButtonApplyFilter"), customContent, null,
        512);
      dialog.MaxWidth = 765;

      // "Clear" resets and applies every column filter at once, then closes the dialog.
      dialog.ButtonLeftEvent += (s, o) =>
      {
        // reset filter and save to repository
        ResetColumnFilters();
        dialog.Close();
      };

      dialog.ButtonRightEvent += (s, o) =>
      {
        Log.Debug($"DetailedFilterDialog right click");
        var isValid = true;
        foreach (var item in customContent.Items)
        {
          // The && stops reading IsValidInput after the first invalid entry. Any invalid entry
          // shows a toast and leaves the dialog open with its edits.
          isValid = isValid && ((DetailedSearchFilterElem)item).IsValidInput;
        }
        if (!isValid)
        {
          DialogManager.Instance.ShowNotificationToastValError();
          return;
        }
        // apply filter to columns
        ApplyNewDetailedFilter();
        dialog.Close();
      };
    }

    /// <summary>
    /// Applies every column's filter first and rebuilds the tokens only once afterwards.
    /// </summary>
    internal void ApplyNewDetailedFilter()
    {
      foreach (var columnDef in _parent.ColumnDefs)
      {
        columnDef.ApplyFilter();
      }
      UpdateSearchTokens();
    }

    /// <summary>
    /// Only column filters are reset here; the generic filter stays active.
    /// </summary>
    public void ResetColumnFilters()
    {
      // remove filter from each column
      foreach (var columnDef in _parent.ColumnDefs)
      {
        columnDef.NextFilterElement.Reset();
      }
      ApplyNewDetailedFilter();
    }

    public void ApplyColumFilter(ColumnDef column)
    {
      column.ApplyFilter();
      UpdateSearchTokens();
    }

    /// <summary>
    /// Filters are combined with AND, so an empty SelectedFilters accepts every row.
    /// </summary>
    public bool ColumnFilterHandler(object obj)
    {
      // since we're doing AND-filters all operators/filters must be true
      foreach (var filter in SelectedFilters)
      {
        // A filter without a ColumnDef is the generic one and is matched against all of the
        // parent's columns.
        if (filter.ColumnDef == null)
        {
          if (MFilterOperatorHelper.GenericFilterColumns(obj, _parent.ColumnDefs, filter))
            continue;
          else
            return false; // one failed so we can just return
        }
        if (!MFilterOperatorHelper.ComplexFilterColumn(obj, filter.ColumnDef, filter))
        {
          return false; // one failed so we can just return
        }
      }

      return true;
    }

    public void EditTokenElement(ColumnDef column, UIElement placementTarget)
    {
      // A null column is ignored, so no popup opens.
      if (column != null)
      {
        _parent.ShowColumnFilterPopup(column, placementTarget);
      }
    }

    /// <summary>
    /// The generic token always comes first, followed by column tokens in ColumnDefs order. The
    /// final refresh re-evaluates the rows view against the rebuilt list.
    /// </summary>
    public void UpdateSearchTokens()
    {
      SelectedFilters.Clear();
      if (GenericFilterElement.IsValid)
      {
        SelectedFilters.Add(GenericFilterElement);
      }
      if (_parent.ColumnDefs != null)
        foreach (var columnDef in _parent.ColumnDefs)
        {
          if (columnDef.CurrentFilterElement.IsValid)
          {
            var filterElement = columnDef.CurrentFilterElement.Clone();
            SelectedFilters.Add(filterElement);
          }
        }
      _parent?.DefaultRowsView?.Refresh();
    }
  }
}
