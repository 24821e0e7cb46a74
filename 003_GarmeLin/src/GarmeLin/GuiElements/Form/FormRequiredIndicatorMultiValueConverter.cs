namespace GarmeLin.GuiElements.Form {

    using GarmeLin.ValueConverters;
    using System;
    using System.Globalization;


    /// <summary>
    /// <para>Convert 3 boolean values to 1 boolean value.</para>
    /// <para><c>FALSE</c>: if the 1st value is <c>FALSE</c>, the 2nd value is <c>TRUE</c> or the 3rd value is <c>FALSE</c></para>
    /// <para><c>TRUE:</c> else</para>
    /// </summary>
    public class FormRequiredIndicatorMultiValueConverter : BaseMultiValueConverter<FormRequiredIndicatorMultiValueConverter> {


        /// <summary>
        /// <para>Convert 3 boolean values to 1 boolean value.</para>
        /// <para><c>FALSE</c>: if the 1st value is <c>FALSE</c>, the 2nd value is <c>TRUE</c> or the 3rd value is <c>FALSE</c></para>
        /// <para><c>TRUE:</c> else</para>
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {

            // Needs at least three values, or indexing throws. A non-bool value never forces
            // false.
            if ( values[0] is bool b && !b ) {
                return false;
            }

            if ( values[1] is bool b1 && b1 ) {
                return false;
            }

            if ( values[2] is bool b2 && !b2 ) {
                return false;
            }
            // Example: (true, false, true) gives true; (true, null, true) also gives true.
            return true;
        }
    }
}
