using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using GarmeLin.Icons;

namespace GarmeLin.Utils
{
    /// <summary>
    ///   Helper class for coding and decoding enumeration values to and from their displayed language neutral name and values.
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>
        ///   The default dictionary for true and false values, used when no dictionary is given.
        /// </summary>
        public static BoolValueToDisplayParamsDictionary DefaultBoolDisplayParams
        {
            // Only the static members of this class reassign it, so code outside always gets a
            // dictionary built here.
            get;
            private set;
        }


        /// <summary>
        ///   Static constructor for setting certain defaults.
        /// </summary>
        static EnumUtil()
        {
            // Runs before any member is used, so DefaultBoolDisplayParams is set before
            // GetBoolDisplayTextFromBoolValue can fall back on it without a null check.
            CreateDefaultBoolDisplayParams();
        }

        /// <summary>
        ///   Called upon language change to recreate the default boolean display parameters with their new language localized texts.
        /// </summary>
        public static void OnLanguageChange()
        {
            // Resource texts are read when the dictionary is built, so the defaults must be
            // rebuilt to show the new language.
            CreateDefaultBoolDisplayParams();
        }

        /// <summary>
        ///   Create the default dictionary for booleans.
        /// </summary>
        private static void CreateDefaultBoolDisplayParams()
        {
            // This assigns a new dictionary. A reference fetched earlier keeps the old texts; only
            // later reads of the property see the new ones.
            DefaultBoolDisplayParams = new BoolValueToDisplayParamsDictionary.Builder
            {
                { false, EnumDisplayParams.FromResourceText(FontIcon.FontIconType.IconWindowClose, "BooleanFalseText", EnumColor.Red) },
                { true , EnumDisplayParams.FromResourceText(FontIcon.FontIconType.IconFilterApply, "BooleanTrueText" , EnumColor.Green) }
            }.ToReadOnly();
        }

        /// <summary>
        ///   The text value for True or False boolean value.
        /// </summary>
        /// <param name="boolValue">The boolean value (True or False).</param>
        /// <param name="boolDisplayParams">The dictionary holding values for showing boolean values.</param>
        /// <returns>
        ///   The text value corresponding to the boolean value (True or False).
        /// </returns>
        public static string GetBoolDisplayTextFromBoolValue(bool boolValue, BoolValueToDisplayParamsDictionary boolDisplayParams)
        {
            // A null dictionary falls back to the localized defaults. The icon and color lookups
            // below do not do this.
            BoolValueToDisplayParamsDictionary dict = boolDisplayParams ?? DefaultBoolDisplayParams;
            dict.TryGetValue(boolValue, out EnumDisplayParams iv);
            if(iv != null && iv.Text != null)
                return iv.Text;
            // Also used when the entry exists but has no text, giving "True" or "False".
            return boolValue.ToString();
        }

        /// <summary>
        ///   The icon for True or False boolean value.
        /// </summary>
        /// <param name="boolValue">The boolean value (True or False).</param>
        /// <param name="boolDisplayParams">The dictionary holding values for showing boolean values.</param>
        /// <returns>
        ///   The Icon corresponding to the boolean value (True or False).
        /// </returns>
        public static FontIcon.FontIconType GetBoolIconFromBoolValue(bool boolValue, BoolValueToDisplayParamsDictionary boolDisplayParams)
        {
            // A null dictionary yields IconNone here, not the default dictionary's icon.
            if(boolDisplayParams != null)
            {
                boolDisplayParams.TryGetValue(boolValue, out EnumDisplayParams iv);
                if(iv != null)
                    return iv.Icon;
            }
            return FontIcon.FontIconType.IconNone;
        }

        /// <summary>
        ///   The color for True or False boolean value.
        /// </summary>
        /// <param name="boolValue">The boolean value (True or False).</param>
        /// <param name="boolDisplayParams">The dictionary holding values for showing boolean values.</param>
        /// <returns>
        ///   The Color corresponding to the boolean value (True or False).
        /// </returns>
        public static EnumColor GetBoolColorFromBoolValue(bool boolValue, BoolValueToDisplayParamsDictionary boolDisplayParams)
        {
            // As with the icon, a null dictionary yields EnumColor.Default, not the default
            // dictionary's color.
            if(boolDisplayParams != null)
            {
                boolDisplayParams.TryGetValue(boolValue, out EnumDisplayParams iv);
                if(iv != null)
                    return iv.Color;
            }
            return EnumColor.Default;
        }

        /// <summary>
        ///   Returns the enum display text with text being either the EnumDisplayParams.Text property if enumDisplayParams is not null and the enum value is in the enumDisplayParams list or the name of the enumeration value.
        /// </summary>
        /// <param name="intValue">Int value of an enumeration</param>
        /// <param name="enumType">The enum type. Can be a sub enumeration type</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The display text of the enumeration value.
        /// </returns>
        public static string GetEnumDisplayTextFromEnumInt(int intValue, Type enumType, EnumValueToDisplayParamsDictionary enumDisplayParams)
        {
            if(enumDisplayParams != null)
            {
                // Enum.ToObject throws if enumType is not an enum type. For a valid type it boxes
                // any number, defined or not, so this check only does the cast.
                if(Enum.ToObject(enumType, intValue) is Enum enumValue)
                {
                    enumDisplayParams.TryGetValue(enumValue, out EnumDisplayParams iv);
                    if(iv != null && iv.Text != null)
                        return iv.Text;
                }
            }
            // GetEnumName returns null for an undefined value. For example, 99 with no entry in
            // the dictionary gives null.
            return enumType.GetEnumName(intValue);
        }

        /// <summary>
        ///   Gets the enumeration object from an int enum value.
        /// </summary>
        /// <param name="intValue">Int value of an enumeration</param>
        /// <param name="enumType">The enum type. Can be a sub enumeration type</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The enumeration value, or null if no dictionary is given.
        /// </returns>
        public static Enum GetEnumFromEnumInt(int intValue, Type enumType, EnumValueToDisplayParamsDictionary enumDisplayParams)
        {
            // The dictionary is only tested for null here and is never searched. Without one the
            // result is null even for a defined value.
            if(enumDisplayParams != null)
            {
                if(Enum.ToObject(enumType, intValue) is Enum enumValue)
                {
                    return enumValue;
                }
            }
            return null;
        }
        
        /// <summary>
        ///   The icon for some enumeration value.
        /// </summary>
        /// <param name="intValue">Int value of an enumeration</param>
        /// <param name="enumType">The enum type. Can be a sub enumeration type</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The Icon corresponding to the enumeration value.
        /// </returns>
        public static FontIcon.FontIconType GetEnumIconFromEnumInt(int intValue, Type enumType, EnumValueToDisplayParamsDictionary enumDisplayParams)
        {
            // A found entry returns its icon even when its text is null.
            if(enumDisplayParams != null)
            {
                if(Enum.ToObject(enumType, intValue) is Enum enumValue)
                {
                    enumDisplayParams.TryGetValue(enumValue, out EnumDisplayParams iv);
                    if(iv != null)
                        return iv.Icon;
                }
            }
            return FontIcon.FontIconType.IconNone;
        }

        /// <summary>
        ///   The color for some enumeration value.
        /// </summary>
        /// <param name="intValue">Int value of an enumeration</param>
        /// <param name="enumType">The enum type. Can be a sub enumeration type</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The Color corresponding to the enumeration value.
        /// </returns>
        public static EnumColor GetEnumColorFromEnumInt(int intValue, Type enumType, EnumValueToDisplayParamsDictionary enumDisplayParams)
        {
            // A found entry returns its color even when its text is null.
            if(enumDisplayParams != null)
            {
                if(Enum.ToObject(enumType, intValue) is Enum enumValue)
                {
                    enumDisplayParams.TryGetValue(enumValue, out EnumDisplayParams iv);
                    if(iv != null)
                        return iv.Color;
                }
            }
            return EnumColor.Default;
        }

        /// <summary>
        ///   Returns the int value for an enum value from its display text.
        /// </summary>
        /// <param name="displayText">The displayed text.</param>
        /// <param name="enumType">The enum type. Can be a sub enumeration type</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The translated enum int value.
        /// </returns>
        public static int GetEnumValueFromDisplayText(string displayText, Type enumType, EnumValueToDisplayParamsDictionary enumDisplayParams)
        {
            // If no entry matches, the display text itself is passed on as a name.
            string innerEnumName = GetEnumNameFromDisplayText(displayText, enumType, enumDisplayParams);
            // Enum.Parse throws on an unknown name. It also takes numeric strings, so "3" gives 3
            // even when 3 is not defined.
            return (int) Enum.Parse(enumType, innerEnumName);
        }

        /// <summary>
        ///   Returns the enum display text with text being either the EnumDisplayParams.Text property if enumDisplayParams is not null and the enum value is in the enumDisplayParams list or the name of the enumeration value.
        /// </summary>
        /// <param name="enumObj">The enum value.</param>
        /// <param name="enumType">The enum type. Can be a sub enumeration type</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The display text of the enumeration value.
        /// </returns>
        public static string GetEnumDisplayTextFromEnumValue(Enum enumObj, Type enumType, EnumValueToDisplayParamsDictionary enumDisplayParams)
        {
            // enumObj must be of enumType, or GetEnumName throws on the fallback path.
            if(enumDisplayParams != null)
            {
                enumDisplayParams.TryGetValue(enumObj, out EnumDisplayParams iv);
                if(iv != null && iv.Text != null)
                    return iv.Text;
            }
            return enumType.GetEnumName(enumObj);
        }

        /// <summary>
        ///   Returns the enum name given a display text value.
        /// </summary>
        /// <param name="displayText">The displayed text.</param>
        /// <param name="enumType">The enum type. Can be a sub enumeration type</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The display text if an enum name is not found from this text otherwise the enum name.
        /// </returns>
        public static string GetEnumNameFromDisplayText(string displayText, Type enumType, EnumValueToDisplayParamsDictionary enumDisplayParams)
        {
            if(enumDisplayParams != null)
            {
                // The search is linear and the first match in enumeration order wins, so two
                // entries with the same text always map to the first.
                foreach(KeyValuePair<Enum, EnumDisplayParams> keyValuePair in enumDisplayParams)
                {
                    // The comparison is ordinal and case sensitive. A null displayText matches the
                    // first entry whose Text is null.
                    if(string.Equals(keyValuePair.Value.Text, displayText))
                        return enumType.GetEnumName(keyValuePair.Key);
                }
            }
            // Returning the input lets a text that is already an enum name, with no display entry,
            // parse unchanged.
            return displayText;
        }

        /// <summary>
        ///   Returns the brush name for foreground color use given an enum color.
        /// </summary>
        /// <param name="enumColor">The enum color.</param>
        /// <returns>
        ///   The brush name for foreground color to use.
        /// </returns>
        public static string EnumColorToBrushName(EnumColor? enumColor)
        {
            // These names are resource keys and must match brush resources exactly. Null, Default
            // and any color not listed below keep this default.
            string foregroundBrushName = "MBrushInputFieldForegroundDefault";
            if(enumColor.HasValue)
            {
                switch(enumColor)
                {
                    case EnumColor.Red:
                        foregroundBrushName = "MBrushInputFieldForegroundRed";
                        break;
                    case EnumColor.Green:
                        foregroundBrushName = "MBrushInputFieldForegroundGreen";
                        break;
                    case EnumColor.Yellow:
                        foregroundBrushName = "MBrushInputFieldForegroundYellow";
                        break;
                }
            }
            return foregroundBrushName;
        }

        /// <summary>
        ///   Returns the enum display text with text being either the EnumDisplayParams.Text property if enumDisplayParams is not null and the string value is in the enumDisplayParams list or the string value itself.
        /// </summary>
        /// <param name="stringValue">String value of an enumeration</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The display text of the string enumeration value.
        /// </returns>
        public static string GetGenericEnumDisplayTextFromEnumString(string stringValue, EnumStringToDisplayParamsDictionary enumDisplayParams)
        {
            if(enumDisplayParams != null)
            {
                // The string key lookup follows the comparer of the dictionary.
                enumDisplayParams.TryGetValue(stringValue, out EnumDisplayParams iv);
                if(iv != null && iv.Text != null)
                    return iv.Text;
            }
            return stringValue;
        }

        /// <summary>
        ///   The icon for some enumeration value.
        /// </summary>
        /// <param name="stringValue">String value of an enumeration</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The Icon corresponding to the generic enum value.
        /// </returns>
        public static FontIcon.FontIconType GetGenericEnumIconFromEnumString(string stringValue, EnumStringToDisplayParamsDictionary enumDisplayParams)
        {
            if(enumDisplayParams != null)
            {
                enumDisplayParams.TryGetValue(stringValue, out EnumDisplayParams iv);
                if(iv != null)
                    return iv.Icon;
            }
            return FontIcon.FontIconType.IconNone;
        }

        /// <summary>
        ///   The color for some enumeration value.
        /// </summary>
        /// <param name="stringValue">String value of an enumeration</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The Color corresponding to the generic enum value.
        /// </returns>
        public static EnumColor GetGenericEnumColorFromEnumString(string stringValue, EnumStringToDisplayParamsDictionary enumDisplayParams)
        {
            if(enumDisplayParams != null)
            {
                enumDisplayParams.TryGetValue(stringValue, out EnumDisplayParams iv);
                // Unlike the other color lookups, an entry without text gives EnumColor.Default
                // here rather than its own color.
                if(iv != null && iv.Text != null)
                    return iv.Color;
            }
            return EnumColor.Default;
        }
        
        /// <summary>
        ///   Returns the enum string value given a display text value.
        /// </summary>
        /// <param name="displayText">The displayed text.</param>
        /// <param name="enumDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The display text if an enum string value is not found from this text otherwise the enum string value.
        /// </returns>
        public static string GetGenericEnumStringFromDisplayText(string displayText, EnumStringToDisplayParamsDictionary enumDisplayParams)
        {
            if(enumDisplayParams != null)
            {
                // The first entry in enumeration order whose text matches wins. The comparison is
                // ordinal and case sensitive.
                foreach(KeyValuePair<string, EnumDisplayParams> keyValuePair in enumDisplayParams)
                {
                    if(string.Equals(keyValuePair.Value.Text, displayText))
                        return keyValuePair.Key;
                }
            }
            // An unmatched text comes back unchanged, so callers cannot tell a miss from a key
            // equal to the text.
            return displayText;
        }

        /// <summary>
        ///   Returns the display text with text being either the EnumDisplayParams.Text property if integerDisplayParams is not null and the int is in the integerDisplayParams list or the int value as text.
        /// </summary>
        /// <param name="intValue">Int value for which to get a display text.</param>
        /// <param name="integerDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The display text of the int value.
        /// </returns>
        public static string GetIntegerEnumDisplayTextFromInteger(int intValue, IntegerToDisplayParamsDictionary integerDisplayParams)
        {
            if(integerDisplayParams != null)
            {
                integerDisplayParams.TryGetValue(intValue, out EnumDisplayParams iv);
                if(iv != null && iv.Text != null)
                    return iv.Text;
            }
            return intValue.ToString();
        }

        /// <summary>
        ///   The icon for some int value.
        /// </summary>
        /// <param name="intValue">Int value for which to get an icon.</param>
        /// <param name="integerDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The Icon corresponding to the int value.
        /// </returns>
        public static FontIcon.FontIconType GetIntegerEnumIconFromInteger(int intValue, IntegerToDisplayParamsDictionary integerDisplayParams)
        {
            if(integerDisplayParams != null)
            {
                integerDisplayParams.TryGetValue(intValue, out EnumDisplayParams iv);
                if(iv != null)
                    return iv.Icon;
            }
            return FontIcon.FontIconType.IconNone;
        }

        /// <summary>
        ///   The color for some int value.
        /// </summary>
        /// <param name="intValue">Int value for which to get a Color</param>
        /// <param name="integerDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The Color corresponding to the int value.
        /// </returns>
        public static EnumColor GetIntegerEnumColorFromInteger(int intValue, IntegerToDisplayParamsDictionary integerDisplayParams)
        {
            if(integerDisplayParams != null)
            {
                integerDisplayParams.TryGetValue(intValue, out EnumDisplayParams iv);
                if(iv != null)
                    return iv.Color;
            }
            return EnumColor.Default;
        }

        /// <summary>
        ///   Returns the int value given a display text value.
        /// </summary>
        /// <param name="displayText">The displayed text.</param>
        /// <param name="integerDisplayParams">The dictionary holding values for showing an enumeration in a combo box.</param>
        /// <returns>
        ///   The int value matching the display text, or 0 if none is found.
        /// </returns>
        public static int GetIntegerEnumStringFromDisplayText(string displayText, IntegerToDisplayParamsDictionary integerDisplayParams)
        {
            if(integerDisplayParams != null)
            {
                // The first entry whose text matches wins, using an ordinal, case-sensitive
                // comparison.
                foreach(KeyValuePair<int, EnumDisplayParams> keyValuePair in integerDisplayParams)
                {
                    if(string.Equals(keyValuePair.Value.Text, displayText))
                        return keyValuePair.Key;
                }
            }
            // A miss returns 0, the same result as a match on key 0.
            return 0;
        }
    }
}
