/*
 * General string helpers: case-insensitive comparison, clamped substrings, list joining, SQL quote
 * escaping, splitting, and GUID-based values.
 */
using System;
using System.Collections.Generic;

namespace baseclass
{
    public static class GYstring
    {
        public const string HUIJ_REP_CHAR = "\u001B";
        /// <summary>
        /// The ESC character followed by Pre_Str.ROWS_SPLIT.
        /// </summary>
        public const string HUIJ_REP_FLAG = HUIJ_REP_CHAR + Pre_Str.ROWS_SPLIT;

        public static bool of_IsSameStr(string as_str1, string as_str2)
        {
            // Ordinal and case-insensitive; two nulls compare equal.
            return string.Equals(as_str1, as_str2, StringComparison.OrdinalIgnoreCase);
        }

        public static void gf_addstring_list(ref string as_list, string as_add, string as_split)
        {
            // A null or empty list takes as_add alone, so "a" plus "b" with "," gives "a,b", and
            // null plus "b" gives "b".
            as_list = string.IsNullOrEmpty(as_list) ? as_add : as_list + as_split + as_add;
        }

        /// <summary>
        /// Extension method; null or empty input or a non-positive length gives an empty string,
        /// and a length past the end returns the whole string.
        /// </summary>
        public static string of_LeftStr(this string as_str, int ai_len)
        {
            if (string.IsNullOrEmpty(as_str) || ai_len <= 0) return string.Empty;
            return ai_len >= as_str.Length ? as_str : as_str.Substring(0, ai_len);
        }

        public static string of_LEFT(string as_str, int ai_len)
        {
            return of_LeftStr(as_str, ai_len);
        }

        public static string of_MidStr(string as_str, int ai_begin)
        {
            if (string.IsNullOrEmpty(as_str) || ai_begin >= as_str.Length) return string.Empty;
            // A negative start is treated as 0; a start at or past the end gives an empty string.
            return as_str.Substring(Math.Max(ai_begin, 0));
        }

        public static string of_RightStr(string as_str, int ai_len)
        {
            if (string.IsNullOrEmpty(as_str) || ai_len <= 0) return string.Empty;
            // "abcdef" with 2 gives "ef"; a length past the end returns the whole string.
            return ai_len >= as_str.Length ? as_str : as_str.Substring(as_str.Length - ai_len);
        }

        public static string of_Format(string as_format, params object[] aobj_args)
        {
            return string.Format(as_format, aobj_args);
        }

        public static string SQLEncode(string as_str)
        {
            // Doubles each single quote so the value can sit inside '...' in SQL text; null input
            // throws.
            return as_str.Replace("'", "''");
        }

        public static List<string> SplitToList(string as_str, string as_split)
        {
            return new List<string>(as_str.Split(as_split));
        }

        public static bool of_IsWhiteSpace(string as_char)
        {
            return string.IsNullOrWhiteSpace(as_char);
        }

        public static string of_trim(string as_str)
        {
            return as_str.Trim();
        }

        public static int of_length(string as_str)
        {
            // Null counts as length 0.
            return as_str == null ? 0 : as_str.Length;
        }

        public static long GuidToInt64()
        {
            // Reads the first eight bytes of a new GUID as a signed Int64, so the result can be
            // negative.
            return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
        }

        public static string UrlEncode(string as_str)
        {
            return System.Net.WebUtility.UrlEncode(as_str);
        }

        public static string of_GetNewGuid()
        {
            // "N" format: 32 hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }
    }
}
