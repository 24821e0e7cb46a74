/*
 * ComboBox that copies the first WPF validation error into CurrentValidationError so its style can
 * bind to it. It can clear the selection on Delete or Backspace, swallows mouse presses while
 * read-only, and can focus itself on load. The validation watch is attached in Loaded and removed
 * in Unloaded, so it runs only while the control is in the tree.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GarmeLin.GuiElements.Common
{
    public class MComboBox : ComboBox
    {
        public enum ComboBoxType
        {
            /// <summary>
            /// The only value, and the default for Type.
            /// </summary>
            Item
        }

        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register(
                nameof(Type),
                typeof(ComboBoxType),
                typeof(MComboBox),
                new PropertyMetadata(ComboBoxType.Item)
            );

        public static readonly DependencyProperty TakeInitialFocusProperty =
            DependencyProperty.Register(
                nameof(TakeInitialFocus),
                typeof(bool),
                typeof(MComboBox),
                new PropertyMetadata(false)
            );


        public static readonly DependencyProperty NullTextProperty =
            DependencyProperty.Register(
                nameof(NullText),
                typeof(string),
                typeof(MComboBox),
                new PropertyMetadata(null)
            );


        public static readonly DependencyProperty UseEnumColorsProperty =
            DependencyProperty.Register(
                nameof(UseEnumColors),
                typeof(bool),
                typeof(MComboBox),
                new PropertyMetadata(false)
            );


        public static readonly DependencyProperty AllowDeleteValueProperty =
            DependencyProperty.Register(
                nameof(AllowDeleteValue),
                typeof(bool),
                typeof(MComboBox),
                new PropertyMetadata(false)
            );


        /// <summary>
        /// Holds the first entry of Validation.Errors, or null; it is kept current by
        /// MComboBox_ValidationErrorsChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentValidationErrorProperty =
            DependencyProperty.Register(
                nameof(CurrentValidationError),
                typeof(ValidationError),
                typeof(MComboBox),
                new PropertyMetadata(null)
            );
        
        

        static MComboBox()
        {
            // Uses MComboBox as the default style key so the theme's MComboBox style applies.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MComboBox),
                new FrameworkPropertyMetadata(typeof(MComboBox)));
        }

        public MComboBox()
        {
            // Descriptor for the attached Validation.Errors property. It is fetched once and
            // shared by both handlers, so the removal matches the addition exactly.
            var validationErrorDescriptor = DependencyPropertyDescriptor.FromProperty(Validation.ErrorsProperty, typeof(ComboBox));

            Loaded += (s, o) =>
            {
                // AddValueChanged keeps a reference to this control. The matching
                // RemoveValueChanged in Unloaded lets it go, and each repeated Loaded pairs with a
                // later Unloaded.
                validationErrorDescriptor.AddValueChanged(this, MComboBox_ValidationErrorsChanged);

                if (TakeInitialFocus)
                    Focus();
            };

            Unloaded += (s, o) =>
            {
                validationErrorDescriptor.RemoveValueChanged(this, MComboBox_ValidationErrorsChanged);
            };
        }
        
        /// <summary>
        /// Keeps only the first error. With no errors, or none readable, the property goes back to
        /// null, which clears the style's error display.
        /// </summary>
        public void MComboBox_ValidationErrorsChanged(object sender, EventArgs e)
        {
            ValidationError currentValidationError = null;
            ReadOnlyObservableCollection<ValidationError> validationErrors = DependencyPropertyDescriptor.FromProperty(Validation.ErrorsProperty, typeof(ComboBox)).GetValue(this) as ReadOnlyObservableCollection<ValidationError>;
            if (validationErrors != null && validationErrors.Count > 0)
                currentValidationError = validationErrors[0];
            CurrentValidationError = currentValidationError;
        }


        public ComboBoxType Type
        {
            get => (ComboBoxType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public bool TakeInitialFocus
        {
            get => (bool)GetValue(TakeInitialFocusProperty);
            set => SetValue(TakeInitialFocusProperty, value);
        }

        public string NullText
        {
            get => GetValue(NullTextProperty) as string;
            set => SetValue(NullTextProperty, value);
        }

        public bool UseEnumColors
        {
            get => (bool)GetValue(UseEnumColorsProperty);
            set => SetValue(UseEnumColorsProperty, value);
        }
        
        public bool AllowDeleteValue
        {
            get => (bool)GetValue(AllowDeleteValueProperty);
            set => SetValue(AllowDeleteValueProperty, value);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (AllowDeleteValue)
            {
                if (e.Key == Key.Delete || e.Key == Key.Back)
                {
                    // SetCurrentValue changes the value while leaving any binding on SelectedValue
                    // in place, so a two-way binding passes null to its source. Marking the key
                    // handled keeps it from reaching the base ComboBox handling.
                    SetCurrentValue(SelectedValueProperty, null);
                    e.Handled = true;
                    return;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // IsReadOnly is the ComboBox's own property. While it is set, every mouse press is
            // swallowed in preview, including those that would open the drop-down.
            if (IsReadOnly)
            {
                e.Handled = true;
                return;
            }

            base.OnPreviewMouseDown(e);
        }

        public ValidationError CurrentValidationError
        {
            // A non-ValidationError value reads as null.
            get => GetValue(CurrentValidationErrorProperty) as ValidationError;
            set => SetValue(CurrentValidationErrorProperty, value);
        }
    }
}
