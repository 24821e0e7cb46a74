namespace GarmeLin.GuiElements.Form {

    using System.Windows;


    /// <summary>
    /// A UI element with a label in front of a ListBox with entries that can be <i>checked</i>.
    /// Multiple entries can be selected at one.
    /// </summary>
    public partial class FormCheckListBox : FormBase {


        /// <summary>
        /// 
        /// </summary>
        public FormCheckListBox() {
            // Builds the check list layout from the XAML half of this partial class.
            this.InitializeComponent();
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty UseEnumColorsProperty =
            DependencyProperty.Register(
            "UseEnumColors",
            typeof(bool),
            typeof(FormCheckListBox),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool UseEnumColors {
            // Defaults to false. This is a separate registration from the UseEnumColors on
            // FormComboBox and FormRadioBox.
            get { return (bool)GetValue(UseEnumColorsProperty); }
            set { SetValue(UseEnumColorsProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty ShowSelectAllItemProperty =
            DependencyProperty.Register(
            "ShowSelectAllItem",
            typeof(bool),
            typeof(FormCheckListBox),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool ShowSelectAllItem {
            // Defaults to false, so no select-all entry is shown unless it is enabled per
            // instance.
            get { return (bool)GetValue(ShowSelectAllItemProperty); }
            set { SetValue(ShowSelectAllItemProperty, value); }
        }
    }
}
