/*
 * String helpers for resource lookup and case-insensitive comparison, plus typed reads of app
 * settings that fall back to defaults.
 */
using GarmeLin.Properties;
using System;
using System.Configuration;
using System.Linq;

namespace GarmeLin.Utils
{
    public static class StringUtil
    {
        public const char CH_COMMA = ',';
        public const char CH_DOT = '.';
        public const char CH_LINE_FEED = '\n';
        public const char CH_SPACE = ' ';
        public const char CH_UNDERLINE = '_';
        public const string STR_DOT = ".";

        public static string GetResourceText(string key, params object[] args)
        {
            string text = Resources.ResourceManager.GetString(key);
            // Formatting runs only when arguments are given, so text with literal braces comes
            // back unchanged when called without arguments.
            return args.Length == 0 ? text : string.Format(text, args);
        }

        public static bool EqualsWithIgnoreCase(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A null s gives false rather than throwing, and the same holds for the other helpers
        /// written this way below.
        /// </summary>
        public static bool StartsWithIgnoreCase(string s, string start) => s?.StartsWith(start, StringComparison.OrdinalIgnoreCase) == true;

        public static bool EndsWithIgnoreCase(string s, string end) => s?.EndsWith(end, StringComparison.OrdinalIgnoreCase) == true;

        /// <summary>
        /// An empty ends array gives false.
        /// </summary>
        public static bool EndsWithIgnoreCaseAny(string s, string[] ends) => ends.Any(end => EndsWithIgnoreCase(s, end));

        public static bool ContainsIgnoreCase(string s, string part) => s?.Contains(part, StringComparison.OrdinalIgnoreCase) == true;
    }

    public static class ConfigUtil
    {
        /// <summary>
        /// A missing key returns the default.
        /// </summary>
        public static string GetStringConfigParameter(string key, string defaultValue) => ConfigurationManager.AppSettings[key] ?? defaultValue;

        /// <summary>
        /// Missing values, and any value other than true or false (case ignored), fall back to the
        /// default.
        /// </summary>
        public static bool GetBoolConfigParameter(string key, bool defaultValue) => bool.TryParse(ConfigurationManager.AppSettings[key], out bool value) ? value : defaultValue;
    }
}
