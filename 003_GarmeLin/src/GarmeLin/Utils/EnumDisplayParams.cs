/*
 * Describes how enum values and similar values are shown: each value maps to an icon, a resource
 * text and a color. Builders are ordinary dictionaries that callers fill and then wrap read-only.
 * EnumMapper fills one for a whole enum from resource keys, and the dictionary types pass their
 * lookups on to EnumUtil.
 */
using GarmeLin.Icons.FontIcon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GarmeLin.Utils
{
    public enum EnumColor
    {
        Default,
        Red,
        Green,
        Yellow
    }

    public enum EnumDisplayMode
    {
        IconAndText,
        TextOnly,
        IconOnly
    }

    public class EnumDisplayParams
    {
        public FontIconType Icon { get; private set; }
        public string Text { get; private set; }
        public EnumColor Color { get; private set; }

        /// <summary>
        /// Text only, with no icon and the default color.
        /// </summary>
        public static EnumDisplayParams FromResourceText(string key) => FromResourceText(FontIconType.IconNone, key, EnumColor.Default);

        public static EnumDisplayParams FromResourceText(FontIconType icon, string key, EnumColor color) =>
            new EnumDisplayParams { Icon = icon, Text = StringUtil.GetResourceText(key), Color = color };
    }

    public class BoolValueToDisplayParamsDictionary : ReadOnlyDictionary<bool, EnumDisplayParams>
    {
        public BoolValueToDisplayParamsDictionary(IDictionary<bool, EnumDisplayParams> dictionary) : base(dictionary) { }

        public string GetDisplayText(bool value) => EnumUtil.GetBoolDisplayTextFromBoolValue(value, this);

        public class Builder : Dictionary<bool, EnumDisplayParams>
        {
            /// <summary>
            /// ReadOnlyDictionary wraps the builder instead of copying it, so later changes to the
            /// builder still show through.
            /// </summary>
            public BoolValueToDisplayParamsDictionary ToReadOnly() => new BoolValueToDisplayParamsDictionary(this);
        }
    }

    public class EnumValueToDisplayParamsDictionary : ReadOnlyDictionary<Enum, EnumDisplayParams>
    {
        public EnumValueToDisplayParamsDictionary(IDictionary<Enum, EnumDisplayParams> dictionary) : base(dictionary) { }

        /// <summary>
        /// Converts a raw underlying value into the enum first; for example, 2 with
        /// typeof(EnumColor) becomes Green.
        /// </summary>
        public string GetDisplayText(Type enumType, object value) => GetDisplayText((Enum)Enum.ToObject(enumType, value));

        public string GetDisplayText(Enum value) => EnumUtil.GetEnumDisplayTextFromEnumValue(value, value.GetType(), this);

        public class Builder : Dictionary<Enum, EnumDisplayParams>
        {
            public EnumValueToDisplayParamsDictionary ToReadOnly() => new EnumValueToDisplayParamsDictionary(this);
        }
    }

    public class EnumStringToDisplayParamsDictionary : ReadOnlyDictionary<string, EnumDisplayParams>
    {
        public EnumStringToDisplayParamsDictionary(IDictionary<string, EnumDisplayParams> dictionary) : base(dictionary) { }

        public string GetDisplayText(string value) => EnumUtil.GetGenericEnumDisplayTextFromEnumString(value, this);
    }

    public class IntegerToDisplayParamsDictionary : ReadOnlyDictionary<int, EnumDisplayParams>
    {
        public IntegerToDisplayParamsDictionary(IDictionary<int, EnumDisplayParams> dictionary) : base(dictionary) { }

        public string GetDisplayText(int value) => EnumUtil.GetIntegerEnumDisplayTextFromInteger(value, this);
    }

    public static class EnumMapper
    {
        public static EnumValueToDisplayParamsDictionary GetEnumDisplayParams(Type enumType)
        {
            var builder = new EnumValueToDisplayParamsDictionary.Builder();
            foreach (Enum value in Enum.GetValues(enumType))
                builder[value] = EnumDisplayParams.FromResourceText(enumType.Name + value);
            return builder.ToReadOnly();
        }
    }
}
