namespace GarmeLin.GuiElements.Form {

    using System.Windows;


    /// <summary>
    /// A UI element with a label in front of a min and a max input field. 
    /// </summary>
    public partial class FormMinMaxRangeBox : FormBase {


        /// <summary>
        /// 
        /// </summary>
        public FormMinMaxRangeBox() {
            // Builds the min/max layout from the XAML half of this partial class.
            this.InitializeComponent();
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty SeparatorTextProperty =
            DependencyProperty.Register(
            "SeparatorText",
            typeof(string),
            typeof(FormMinMaxRangeBox),
            new PropertyMetadata("...")
            );

        /// <summary>
        /// 
        /// </summary>
        public string SeparatorText {
            // Defaults to three dots. An explicitly set null reads back as null.
            get { return GetValue(SeparatorTextProperty) as string; }
            set { SetValue(SeparatorTextProperty, value); }
        }
    }
}
