/*
 * Serves as the abstract base for the labelled form controls, registering the dependency
 * properties they share for label layout, read-only state, initial focus and input appearance.
 * Derived controls add their own properties and load their own markup. None of these registrations
 * supplies a change callback, so in this class the properties only store values with defaults.
 */
namespace GarmeLin.GuiElements.Form {

    using GarmeLin.GuiElements.Util;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;


    /// <summary>
    /// 
    /// </summary>
    public abstract class FormBase : UserControl {


        /// <summary>
        /// 
        /// </summary>
        protected FormBase() {
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty TakeInitialFocusProperty =
            DependencyProperty.Register(
            "TakeInitialFocus",
            typeof(bool),
            typeof(FormBase),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool TakeInitialFocus {
            // Defaults to false; this class only stores the flag and moves no focus itself.
            get { return (bool)GetValue(TakeInitialFocusProperty); }
            set { SetValue(TakeInitialFocusProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(FormBase),
            new PropertyMetadata(false)
            );

        /// <summary>
        /// 
        /// </summary>
        public bool IsReadOnly {
            // Defaults to false; this is a separate property from FormAutoGroup.IsReadOnly, which
            // is registered on a different owner type.
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register(
            "LabelText",
            typeof(string),
            typeof(FormBase),
            new PropertyMetadata(null)
            );

        /// <summary>
        /// 
        /// </summary>
        public string LabelText {
            // Defaults to null, so a control that never sets it has no label text.
            get { return GetValue(LabelTextProperty) as string; }
            set { SetValue(LabelTextProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty LabelPositionProperty =
            DependencyProperty.Register(
            "LabelPosition",
            typeof(GuiUtil.LabelPositions),
            typeof(FormBase),
            new PropertyMetadata(GuiUtil.LabelPositions.Left)
            );

        /// <summary>
        /// 
        /// </summary>
        public GuiUtil.LabelPositions LabelPosition {
            // Defaults to Left; values of this enum are what the LabelPositionTo converters turn
            // into grid placement, margin and visibility.
            get { return (GuiUtil.LabelPositions)GetValue(LabelPositionProperty); }
            set { SetValue(LabelPositionProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register(
            "LabelWidth",
            typeof(double),
            typeof(FormBase),
            new PropertyMetadata(160.0)
            );

        /// <summary>
        /// 
        /// </summary>
        public double LabelWidth {
            // Defaults to 160.0 device-independent units.
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty InputMaxHeightProperty =
            DependencyProperty.Register(
            "InputMaxHeight",
            typeof(double),
            typeof(FormBase),
            new PropertyMetadata(double.PositiveInfinity)
            );

        /// <summary>
        /// 
        /// </summary>
        public double InputMaxHeight {
            // Defaults to double.PositiveInfinity, which places no limit when used as a MaxHeight.
            get { return (double)GetValue(InputMaxHeightProperty); }
            set { SetValue(InputMaxHeightProperty, value); }
        }


        /// <summary>
        /// 
        /// </summary>
        public static readonly DependencyProperty InputBackgroundProperty =
            DependencyProperty.Register(
            "InputBackground",
            typeof(Brush),
            typeof(FormBase),
            new PropertyMetadata(Application.Current.TryFindResource("MBrushInputFieldBackgroundDefault") as Brush)
            );

        /// <summary>
        /// 
        /// </summary>
        public Brush InputBackground {
            // The default brush is looked up once, when the static field is initialized, through
            // Application.Current.TryFindResource. If that resource is missing or is not a Brush,
            // the default is null, and later changes to the resource do not alter the default.
            get { return GetValue(InputBackgroundProperty) as Brush; }
            set { SetValue(InputBackgroundProperty, value); }
        }

    }
}
