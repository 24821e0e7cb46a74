/*
 * Maps a label position to a grid row index, with a special case for check boxes chosen by the
 * converter parameter.
 */
namespace GarmeLin.GuiElements.Form {

    using GarmeLin.GuiElements.Util;
    using GarmeLin.ValueConverters;
    using System;
    using System.Globalization;
    using System.Windows.Data;


    /// <summary>
    /// 
    /// </summary>
    [ValueConversion( typeof(GuiUtil.LabelPositions), typeof(Int32))]
    public class LabelPositionToGridRowConverter : BaseValueConverter<LabelPositionToGridRowConverter> {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if ( value is GuiUtil.LabelPositions positions ) {
                // Left gives row 1, and Top gives row 1 only when the parameter is the string
                // CheckBox; Equals on the literal is false for null or other types, and every
                // other case gives 0.
                if ( positions == GuiUtil.LabelPositions.Left ) {
                    return 1;
                } else if ( positions == GuiUtil.LabelPositions.Top && "CheckBox".Equals(parameter) ) {
                    return 1;
                }
            }
            return 0;
        }
    }
}
