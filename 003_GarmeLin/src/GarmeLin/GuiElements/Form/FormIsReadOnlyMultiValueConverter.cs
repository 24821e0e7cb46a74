namespace GarmeLin.GuiElements.Form {

    using GarmeLin.ValueConverters;
    using System;
    using System.Globalization;


    /// <summary>
    /// <para>Convert 2 boolean values to 1 boolean value.</para>
    /// <para><c>TRUE</c>: if either the 1st value is <c>TRUE</c>, or if the 2nd value is <c>FALSE</c></para>
    /// <para><c>FALSE:</c> else</para>
    /// </summary>
    public class FormIsReadOnlyMultiValueConverter : BaseMultiValueConverter<FormIsReadOnlyMultiValueConverter> {


        /// <summary>
        /// <para>Convert 2 boolean values to 1 boolean value.</para>
        /// <para><c>TRUE</c>: if either the 1st value is <c>TRUE</c>, or if the 2nd value is <c>FALSE</c></para>
        /// <para><c>FALSE:</c> else</para>
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {

            // Needs at least two values, or indexing throws. A non-bool value such as an unset
            // binding never forces true.
            if ( values[0] is bool b && b ) {
                return true;
            }

            if ( values[1] is bool b1 && !b1 ) {
                return true;
            }

            // Example: (false, true) gives false; (false, null) also gives false.
            return false;
        }
    }
}
