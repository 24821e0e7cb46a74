/*
 * Maps a label position to a grid column index, returned as a boxed Int32.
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
    public class LabelPositionToGridColumnConverter : BaseValueConverter<LabelPositionToGridColumnConverter> {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Top puts the label in column 1; Left, None and any non-enum value give column 0.
            if ( value is GuiUtil.LabelPositions positions && positions == GuiUtil.LabelPositions.Top ) {
                return 1;
            }
            return 0;
        }
    }
}
