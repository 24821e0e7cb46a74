namespace GarmeLin.GuiElements.Form {

    using GarmeLin.ValueConverters;
    using System;
    using System.Globalization;
    using System.Windows.Data;


    /// <summary>
    /// Converts not NULL to <c>"UnitColumn"</c>, else to NULL as SharedGroupName for several Form_ auto_columns.
    /// </summary>
    [ValueConversion( typeof(String), typeof(String))]
    public class UnitTextToSharedGroupConverter : BaseValueConverter<UnitTextToSharedGroupConverter> {


        /// <summary>
        /// Converts not NULL to <c>"UnitColumn"</c>, else to NULL for several Form_ auto_columns to a SharedGroupName.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null leaves the column out of any shared size group.
            if ( value == null ) {
                return null;
            }
            // Every non-null value maps to the same group name, so all such unit columns share one
            // width.
            return "UnitColumn";
        }
    }
}
