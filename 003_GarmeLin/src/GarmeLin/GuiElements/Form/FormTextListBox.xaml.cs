namespace GarmeLin.GuiElements.Form {

    using System.Windows;


    /// <summary>
    /// A UI element with a label in front of a ListBox with text-only entires.
    /// Only one entry can be selected at one.
    /// </summary>
    public partial class FormTextListBox : FormBase {


        /// <summary>
        /// 
        /// </summary>
        public FormTextListBox() {
            // Builds the text list layout from the XAML half of this partial class.
            this.InitializeComponent();
        }
    }
}
