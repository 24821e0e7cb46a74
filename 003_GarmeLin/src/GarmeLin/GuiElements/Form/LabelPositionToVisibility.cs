/*
 * Hides the label when its position is None and shows it otherwise.
 */
namespace GarmeLin.GuiElements.Form {

    using GarmeLin.GuiElements.Util;
    using GarmeLin.ValueConverters;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;


    /// <summary>
    /// 
    /// </summary>
    [ValueConversion( typeof(GuiUtil.LabelPositions), typeof(Visibility))]
    public class LabelPositionToVisibility : BaseValueConverter<LabelPositionToVisibility> {

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Collapsed rather than Hidden, so the label also takes no layout space; null or
            // non-enum values give Visible.
            if ( value is GuiUtil.LabelPositions positions && positions == GuiUtil.LabelPositions.None ) {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }
}
