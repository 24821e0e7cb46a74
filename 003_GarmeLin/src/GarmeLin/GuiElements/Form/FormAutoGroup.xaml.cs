namespace GarmeLin.GuiElements.Form {

    using GarmeLin.GuiElements.Util;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FormAutoGroup.xaml
    /// </summary>
    public partial class FormAutoGroup : UserControl {


        /// <summary>
        /// 
        /// </summary>
        public FormAutoGroup() {
            // Loads the XAML markup of this partial class; elements defined there exist only after
            // this call.
            this.InitializeComponent();
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(FormAutoGroup),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool IsReadOnly {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty LabelPositionProperty =
            DependencyProperty.Register(
            "LabelPosition",
            typeof(GuiUtil.LabelPositions),
            typeof(FormAutoGroup),
            new PropertyMetadata(GuiUtil.LabelPositions.Left)
            );

        /// <summary>
        /// 
        /// </summary>
        public GuiUtil.LabelPositions LabelPosition {
            get { return (GuiUtil.LabelPositions)GetValue(LabelPositionProperty); }
            set { SetValue(LabelPositionProperty, value); }
        }
    }
}
