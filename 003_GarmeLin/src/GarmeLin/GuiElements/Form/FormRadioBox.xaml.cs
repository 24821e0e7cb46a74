/*
 * Declares the radio-style labelled list control. It inherits the shared label, read-only and
 * input settings from FormBase and adds three boolean dependency properties of its own, each
 * defaulting to false.
 */
namespace GarmeLin.GuiElements.Form {

    using System.Windows;


    /// <summary>
    /// A UI element with a label in front of a ListBox with entries that behave like <i>radio buttons</i>.
    /// </summary>
    public partial class FormRadioBox : FormBase {


        /// <summary>
        /// 
        /// </summary>
        public FormRadioBox() {
            // Loads the XAML markup of this partial class; named elements from it exist only after
            // this call.
            this.InitializeComponent();
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty UseEnumColorsProperty =
            DependencyProperty.Register(
            "UseEnumColors",
            typeof(bool),
            typeof(FormRadioBox),
            new PropertyMetadata(false));

        /// <summary>
        /// 
        /// </summary>
        public bool UseEnumColors {
            // Registered on FormRadioBox itself, so it is a different property from the
            // UseEnumColors of FormComboBox and FormCheckListBox despite the same name.
            get { return (bool)GetValue(UseEnumColorsProperty); }
            set { SetValue(UseEnumColorsProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty IsHorizontalProperty =
            DependencyProperty.Register(
            "IsHorizontal",
            typeof(bool),
            typeof(FormRadioBox),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool IsHorizontal {
            // Like ShowEmptyItem, this defaults to false and has no change callback here, so any
            // effect comes from whatever binds to it.
            get { return (bool)GetValue(IsHorizontalProperty); }
            set { SetValue(IsHorizontalProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty ShowEmptyItemProperty =
            DependencyProperty.Register(
            "ShowEmptyItem",
            typeof(bool),
            typeof(FormRadioBox),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool ShowEmptyItem {
            get { return (bool)GetValue(ShowEmptyItemProperty); }
            set { SetValue(ShowEmptyItemProperty, value); }
        }
    }
}
