/*
 * Chooses the label's Thickness from the label position and the converter parameter.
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
    [ValueConversion( typeof(GuiUtil.LabelPositions), typeof(Thickness))]
    public class LabelPositionToLabelMarginConverter : BaseValueConverter<LabelPositionToLabelMarginConverter> {

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Thickness order is left, top, right, bottom: Top with parameter CheckBox gets a
            // 28-unit left indent, and every other case a left margin of 0; the other three sides
            // are always 4.
            if ( value is GuiUtil.LabelPositions positions && positions == GuiUtil.LabelPositions.Top && "CheckBox".Equals(parameter) ) {
                return new Thickness(28, 4, 4, 4);
            }
            return new Thickness(0, 4, 4, 4);
        }
    }
}
