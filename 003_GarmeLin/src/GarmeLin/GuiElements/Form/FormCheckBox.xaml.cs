namespace GarmeLin.GuiElements.Form {

    using System.Windows;


    /// <summary>
    /// A UI element with a label in front of a <c>"tristate"</c> CheckBox.
    /// </summary>
    public partial class FormCheckBox : FormBase{


        /// <summary>
        /// 
        /// </summary>
        public FormCheckBox() {
            // Builds the check box layout from the XAML half of this partial class.
            this.InitializeComponent();
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty ShowYesNoInReadOnlyProperty =
            DependencyProperty.Register(
            "ShowYesNoInReadOnly",
            typeof(bool),
            typeof(FormCheckBox),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool ShowYesNoInReadOnly {
            // Defaults to false. It is registered on FormCheckBox only, so other FormBase controls
            // do not have it.
            get { return (bool)GetValue(ShowYesNoInReadOnlyProperty); }
            set { SetValue(ShowYesNoInReadOnlyProperty, value); }
        }
    }
}
