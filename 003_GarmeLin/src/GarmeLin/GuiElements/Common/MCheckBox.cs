/*
 * CheckBox that picks up its own default style and exposes dependency properties (item kind,
 * read-only, yes/no display) for that style to use. In its own code, it acts only on
 * TakeInitialFocus, focusing itself once it is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarmeLin.GuiElements.Common
{
    public class MCheckBox : CheckBox
    {
        public enum CheckBoxType
        {
            CheckBoxItem,
            RadioButtonItem
        }

        /// <summary>
        /// Defaults to CheckBoxItem; the style reads the value.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register(
                nameof(Type),
                typeof(CheckBoxType),
                typeof(MCheckBox),
                new PropertyMetadata(CheckBoxType.CheckBoxItem)
            );

        public static readonly DependencyProperty TakeInitialFocusProperty =
           DependencyProperty.Register(
               nameof(TakeInitialFocus),
               typeof(bool),
               typeof(MCheckBox),
               new PropertyMetadata(false)
           );


        public static readonly DependencyProperty IsReadOnlyProperty =
           DependencyProperty.Register(
               nameof(IsReadOnly),
               typeof(bool),
               typeof(MCheckBox),
               new PropertyMetadata(false)
           );

        public static readonly DependencyProperty ShowYesNoInReadOnlyProperty =
           DependencyProperty.Register(
               nameof(ShowYesNoInReadOnly),
               typeof(bool),
               typeof(MCheckBox),
               new PropertyMetadata(false)
           );


        static MCheckBox()
        {
            // Uses MCheckBox as the default style key, so the theme's MCheckBox style replaces the
            // plain CheckBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MCheckBox),
                new FrameworkPropertyMetadata(typeof(MCheckBox)));
        }

        public MCheckBox()
        {
            // Focus is requested in Loaded because the control must be in the visual tree to take
            // focus. Loaded can fire again when the control is re-added, and each time it focuses
            // again if the flag is still set.
            Loaded += (s, o) =>
            {
                if (TakeInitialFocus)
                    Focus();
            };
        }

        public CheckBoxType Type
        {
            get => (CheckBoxType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public bool TakeInitialFocus
        {
            get => (bool)GetValue(TakeInitialFocusProperty);
            set => SetValue(TakeInitialFocusProperty, value);
        }


        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool ShowYesNoInReadOnly
        {
            get => (bool)GetValue(ShowYesNoInReadOnlyProperty);
            set => SetValue(ShowYesNoInReadOnlyProperty, value);
        }
    }
}
