/*
 * Extends the WPF DatePicker with today and clear commands, a few extra dependency properties, and
 * a live copy of the first validation error in CurrentValidationError. The constructor builds both
 * commands around this instance and gets a property descriptor for the attached Validation.Errors
 * property. Loaded registers a change handler through that descriptor and takes focus if asked;
 * Unloaded removes the handler. CurrentValidationError therefore follows the errors only while the
 * control is loaded, and the handler re-reads the whole collection on every change.
 */
using GarmeLin.GuiElements.Common;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarmeLin.GuiElements.Common
{
    public class MDatePicker : DatePicker
    {
        public enum MDatePickerType
        {
            Default
        }

        public ICommand MDataPickerTodayCommand { get; protected set; }

        public ICommand MDataPickerClearCommand { get; protected set; }

        /// <summary>
        /// Type has a single member, Default, which is also the registered default value.
        /// </summary>
        public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(MDatePickerType), typeof(MDatePicker), new PropertyMetadata(MDatePickerType.Default));

        /// <summary>
        /// Read only inside the Loaded handler, so setting it after the control has loaded does not
        /// move focus.
        /// </summary>
        public static readonly DependencyProperty TakeInitialFocusProperty = DependencyProperty.Register("TakeInitialFocus", typeof(bool), typeof(MDatePicker), new PropertyMetadata(false));

        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register("NullText", typeof(string), typeof(MDatePicker), new PropertyMetadata(null));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(MDatePicker), new PropertyMetadata(false));

        public static readonly DependencyProperty CurrentValidationErrorProperty = DependencyProperty.Register(nameof(CurrentValidationError), typeof(ValidationError), typeof(MDatePicker));

        static MDatePicker()
        {
            // Makes the theme look for a style keyed by MDatePicker instead of reusing the
            // DatePicker style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MDatePicker), new FrameworkPropertyMetadata(typeof(MDatePicker)));
        }

        public MDatePicker()
        {
            // Each picker gets its own pair of command objects, and each command is given this
            // instance.
            this.MDataPickerTodayCommand = new MDataPickerTodayCommand(this);
            this.MDataPickerClearCommand = new MDataPickerClearCommand(this);

            // The one descriptor is captured by both lambdas below, so add and remove act on the
            // same property and handler pair.
            var validationErrorDescriptor = DependencyPropertyDescriptor.FromProperty(Validation.ErrorsProperty, typeof(DatePicker));

            // The handler is added on Loaded and removed on Unloaded, so a control that is
            // unloaded and loaded again subscribes again without adding a second copy.
            this.Loaded += (s, o) =>
            {
                // Subscribe to the Errors PropertyChanged event
                validationErrorDescriptor.AddValueChanged(this, MDatePicker_ValidationErrorsChanged);

                // Keyboard focus is set only if TakeInitialFocus flag is set
                if (TakeInitialFocus)
                    this.Focus();
            };

            this.Unloaded += (s, o) =>
            {
                // Unsubscribe from the Errors PropertyChanged event
                validationErrorDescriptor.RemoveValueChanged(this, MDatePicker_ValidationErrorsChanged);
            };
        }

        /// <summary>
        /// Re-reads the current Validation.Errors value and keeps only its first entry; an empty
        /// collection, or a value that is not the expected collection type, leaves firstError null.
        /// </summary>
        public void MDatePicker_ValidationErrorsChanged(object sender, EventArgs e)
        {
            ValidationError firstError = null;

            if (DependencyPropertyDescriptor.FromProperty(Validation.ErrorsProperty, typeof(DatePicker)).GetValue(this) is ReadOnlyObservableCollection<ValidationError> validationErrors)
            {
                if (validationErrors.Count > 0)
                    firstError = validationErrors[0];
            }

            // Assigning null clears a stale error once the last validation error goes away.
            CurrentValidationError = firstError;
        }

        public MDatePickerType Type
        {
            get { return (MDatePickerType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public bool TakeInitialFocus
        {
            get { return (bool)GetValue(TakeInitialFocusProperty); }
            set { SetValue(TakeInitialFocusProperty, value); }
        }

        public string NullText
        {
            get { return GetValue(NullTextProperty) as string; }
            set { SetValue(NullTextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public ValidationError CurrentValidationError
        {
            get { return GetValue(CurrentValidationErrorProperty) as ValidationError; }
            set { SetValue(CurrentValidationErrorProperty, value); }
        }
    }
}
