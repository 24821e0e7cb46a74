namespace GarmeLin.GuiElements.Form {

    using System.Windows;


    /// <summary>
    /// A UI element with a label in front of a ComboBox.
    /// </summary>
    public partial class FormComboBox : FormBase {


        /// <summary>
        /// 
        /// </summary>
        public FormComboBox() {
            // Builds the combo layout from the XAML half of this partial class.
            this.InitializeComponent();
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty UseEnumColorsProperty =
            DependencyProperty.Register(
            "UseEnumColors",
            typeof(bool),
            typeof(FormComboBox),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool UseEnumColors {
            // Defaults to false. It is registered on FormComboBox alone, separately from the
            // same-named properties on the other controls.
            get { return (bool)GetValue(UseEnumColorsProperty); }
            set { SetValue(UseEnumColorsProperty, value); }
        }
    }
}
