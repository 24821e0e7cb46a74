/*
 * Converts a read-only flag into a GridLength so a grid column sizes to its content when read-only
 * and takes the remaining space otherwise.
 */
namespace GarmeLin.GuiElements.Form {

    using GarmeLin.ValueConverters;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;


    /// <summary>
    /// 
    /// </summary>
    [ValueConversion( typeof(Boolean), typeof(GridLength))]
    public class IsReadonlyToGridColumWidthConverter : BaseValueConverter<IsReadonlyToGridColumWidthConverter> {

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Only a boxed true yields Auto, and the 0 is ignored for Auto sizing; false, null or
            // a non-bool value all give one star.
            if ( value is Boolean isReadonly && isReadonly ) {
                return new GridLength(0, GridUnitType.Auto);
            }

            return new GridLength(1, GridUnitType.Star);
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class IsReadonlyToGridColumWidthMultiValueConverter : BaseMultiValueConverter<IsReadonlyToGridColumWidthMultiValueConverter> {

        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // Both conditions are needed: true in the first value and any string, even an empty
            // one, in the second; a null second value gives one star.
            if ( values[0] is Boolean isReadonly && isReadonly && values[1] is string ) {
                return new GridLength(0, GridUnitType.Auto);
            }

            return new GridLength(1, GridUnitType.Star);
        }
    }
}
