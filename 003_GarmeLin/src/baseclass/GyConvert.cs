/*
 * Parses strings to numbers and dates, returning a fallback instead of throwing.
 */
using System;

namespace baseclass
{
    public static class GyConvert
    {
        public static int of_ToInt32(string as_value, int ai_default = 0)
        {
            return int.TryParse(as_value, out int li_value) ? li_value : ai_default;
        }

        public static decimal of_ToDecimal(string as_value)
        {
            // Unparseable or null text gives 0.
            return decimal.TryParse(as_value, out decimal ldec_value) ? ldec_value : 0;
        }

        public static DateTime of_ToDatetime(string as_value)
        {
            // Tries the general culture-aware parse first and then the exact eight-digit
            // "yyyyMMdd" form; if both fail the result is DateTime.MinValue.
            return DateTime.TryParse(as_value, out DateTime ldt_value) || DateTime.TryParseExact(as_value, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out ldt_value) ? ldt_value : DateTime.MinValue;
        }
    }
}
