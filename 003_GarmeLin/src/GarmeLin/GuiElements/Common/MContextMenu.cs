/*
 * Commands and a converter for MDataGrid's generic-filter UI. Three ICommands forward to the
 * grid's SearchInfo to show the filter history, show the filter info, or apply the typed filter
 * text. The converter builds a link tooltip from a row object's column value and the column's
 * format.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarmeLin.ValueConverters;

namespace GarmeLin.GuiElements.Common
{
    public class DataGridShowGenericFilterHistoryCommand : System.Windows.Input.ICommand
    {
        private readonly MDataGrid dataGrid;

        /// <summary>
        /// Initialised with an empty delegate so raising it never hits a null invocation list.
        /// </summary>
        public event EventHandler CanExecuteChanged = (a, b) => { };

        public DataGridShowGenericFilterHistoryCommand(MDataGrid dataGrid)
        {
            this.dataGrid = dataGrid;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object sender)
        {
            // The command parameter is expected to be the clicked MButton; any other parameter
            // reaches ShowGenericFilterHistory as null.
            MButton button = sender as MButton;
            dataGrid.SearchInfo.ShowGenericFilterHistory(button);
        }
    }


    public class DataGridShowGenericFilterInfoCommand : System.Windows.Input.ICommand
    {
        private readonly MDataGrid dataGrid;

        public event EventHandler CanExecuteChanged = (a, b) => { };

        public DataGridShowGenericFilterInfoCommand(MDataGrid dataGrid)
        {
            this.dataGrid = dataGrid;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            dataGrid.SearchInfo.ShowGenericFilterInfo();
        }
    }


    public class DataGridApplyGenericFilterCommand : System.Windows.Input.ICommand
    {
        private readonly MDataGrid dataGrid;

        public event EventHandler CanExecuteChanged = (a, b) => { };

        public DataGridApplyGenericFilterCommand(MDataGrid dataGrid)
        {
            this.dataGrid = dataGrid;
        }

        /// <summary>
        /// Bound buttons re-query this only when RaiseCanExecuteChanged is called, so callers must
        /// raise it whenever IsGenericFilterValid may have changed.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return dataGrid.SearchInfo.IsGenericFilterValid;
        }

        public void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Execute(object parameter)
        {
            // GenericFilterText is read at execution time, so the text applied is whatever is
            // current when the command runs.
            dataGrid.SearchInfo.UpdateGenericSearchToken(dataGrid.SearchInfo.GenericFilterText, true);
        }
    }
    
    
    public class DtoFieldValueToLinkTooltipConverter : BaseMultiValueConverter<DtoFieldValueToLinkTooltipConverter>
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the object whose property is read, and values[1] is its ColumnDef.
            // UnsetValue shows up while a binding is unresolved, and it, like null, gives no
            // tooltip.
            if (values[0] != null && values[0] != DependencyProperty.UnsetValue)
            {
                if (values[1] is ColumnDef columnDef)
                {
                    // A non-string property value becomes null through the as cast and gives no
                    // tooltip. With the format "Go to {0}" and the value "ABC", the result is "Go
                    // to ABC".
                    var propertyValue = Utils.ObjectUtil.GetPropertyValue(values[0], columnDef.PropertyName) as string;

                    if (!string.IsNullOrWhiteSpace(propertyValue))
                        return string.Format(columnDef.GoToLinkMenuFormat, propertyValue);
                }
            }
            return null;
        }
    }
}
