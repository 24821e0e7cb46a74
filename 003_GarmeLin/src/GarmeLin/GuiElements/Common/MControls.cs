/*
 * Small WPF control helpers. They cover enums for filter column types and grid separator styles, a
 * menu item whose icon is set from a font glyph type, and two commands that set a date picker to
 * today or clear it.
 */
using GarmeLin.Icons.FontIcon;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarmeLin.GuiElements.Common
{
    public enum MFilterColumnType
    {
        String,
        Number,
        Boolean,
        DateTime
    }

    public enum MDataGridRowSeparatorMode
    {
        None,
        SeparatorRow,
        SeparatorColumn,
        SeparatorGrid
    }

    public class MTextBox : TextBox
    {
    }

    public class MContextMenuItem : MenuItem
    {
        public FontIconType FontIcon
        {
            set => Icon = new MIcon { Icon = value };
        }
    }

    public class MDataPickerTodayCommand : ICommand
    {
        private readonly MDatePicker _datePicker;

        public MDataPickerTodayCommand(MDatePicker datePicker)
        {
            _datePicker = datePicker;
        }

        /// <summary>
        /// The command is always runnable, so no change notification is ever raised and
        /// subscriptions are ignored.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// SetCurrentValue changes the date without replacing any binding on SelectedDate, so the
        /// bound source still receives the new value.
        /// </summary>
        public void Execute(object parameter) => _datePicker.SetCurrentValue(DatePicker.SelectedDateProperty, DateTime.Today);
    }

    public class MDataPickerClearCommand : ICommand
    {
        private readonly MDatePicker _datePicker;

        public MDataPickerClearCommand(MDatePicker datePicker)
        {
            _datePicker = datePicker;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _datePicker.SetCurrentValue(DatePicker.SelectedDateProperty, null);
    }
}
