/*
 * Filter expression tree evaluated against a single string or against a row of named values.
 * MCompiledFilter wraps the root node and treats a null root as match-all. Term nodes test a
 * predicate, and And, Or and Not nodes combine children with short-circuit logic. Comparison nodes
 * compare a column with another column or a constant: numerically for ordering operators and as
 * case-insensitive text for equality. Comparison nodes rely on MFilterEvaluator to recognise
 * column and quoted tokens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GarmeLin.GuiElements.Common
{
    #region Compiled model

    /// <summary>
    /// Represents a compiled filter that can be evaluated against single values or rows.
    /// </summary>
    public class MCompiledFilter
    {
        /// <summary>
        /// A null root means no filter, so both Evaluate methods return true.
        /// </summary>
        private readonly MFilterNode _root;

        internal MCompiledFilter(MFilterNode root)
        {
            _root = root;
        }

        public bool Evaluate(string value)
        {
            return _root == null || _root.Evaluate(value);
        }

        public bool EvaluateRow(IDictionary<string, object> row)
        {
            return _root == null || _root.EvaluateRow(row);
        }
    }

    internal abstract class MFilterNode
    {
        public abstract bool Evaluate(string value);

        public virtual bool EvaluateRow(IDictionary<string, object> row)
        {
            // By default, a row is tested as one string of all its values joined with spaces. A
            // null row tests as an empty string, and null values become empty pieces. For example,
            // the values "Ann" and 30 are tested as "Ann 30".
            return Evaluate(string.Join(" ", row?.Values ?? Array.Empty<object>()));
        }
    }

    internal class MTermNode : MFilterNode
    {
        private readonly Func<string, bool> _predicate;

        public MTermNode(Func<string, bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool Evaluate(string value)
        {
            return _predicate(value);
        }

        /// <summary>
        /// A term matches a row when its predicate matches any single non-null value, so it cannot
        /// match across two columns the way the joined default would. A null row never matches.
        /// </summary>
        public override bool EvaluateRow(IDictionary<string, object> row)
        {
            if (row == null)
                return false;

            foreach (var kv in row)
            {
                var v = kv.Value?.ToString();
                if (v != null && _predicate(v))
                    return true;
            }

            return false;
        }
    }

    internal class MAndNode : MFilterNode
    {
        /// <summary>
        /// Both children must be set before evaluation. Right is skipped when Left is false, and in
        /// MOrNode it is skipped when Left is true.
        /// </summary>
        public MFilterNode Left;
        public MFilterNode Right;

        public override bool Evaluate(string value)
        {
            return Left.Evaluate(value) && Right.Evaluate(value);
        }

        public override bool EvaluateRow(IDictionary<string, object> row)
        {
            return Left.EvaluateRow(row) && Right.EvaluateRow(row);
        }
    }

    internal class MOrNode : MFilterNode
    {
        public MFilterNode Left;
        public MFilterNode Right;

        public override bool Evaluate(string value)
        {
            return Left.Evaluate(value) || Right.Evaluate(value);
        }

        public override bool EvaluateRow(IDictionary<string, object> row)
        {
            return Left.EvaluateRow(row) || Right.EvaluateRow(row);
        }
    }

    internal class MNotNode : MFilterNode
    {
        /// <summary>
        /// Any row that Inner rejects, including one missing a column a comparison needs, becomes a
        /// match here.
        /// </summary>
        public MFilterNode Inner;

        public override bool Evaluate(string value)
        {
            return !Inner.Evaluate(value);
        }

        public override bool EvaluateRow(IDictionary<string, object> row)
        {
            return !Inner.EvaluateRow(row);
        }
    }

    internal class MComparisonNode : MFilterNode
    {
        public string LeftColumn;
        public string RightColumn;
        public object RightConstant;
        public string Operator;
        public bool IsRightConstant;

        /// <summary>
        /// A column token on the right gives a column-to-column comparison. Anything else is parsed
        /// once into a constant, a decimal when possible.
        /// </summary>
        public MComparisonNode(string left, string op, string rightToken)
        {
            LeftColumn = MFilterEvaluator.ExtractColumn(left);
            Operator = op;

            if (MFilterEvaluator.IsColumn(rightToken))
            {
                RightColumn = MFilterEvaluator.ExtractColumn(rightToken);
                IsRightConstant = false;
            }
            else
            {
                RightConstant = ParseConstant(rightToken);
                IsRightConstant = true;
            }
        }

        /// <summary>
        /// Comparisons need named columns, so plain-string evaluation always fails; under a Not
        /// node it becomes true.
        /// </summary>
        public override bool Evaluate(string value)
        {
            return false;
        }

        public override bool EvaluateRow(IDictionary<string, object> row)
        {
            if (row == null)
                return false;

            // A missing column, or a null on either side, rejects the row before the operator is
            // checked, so even "<>" is false there.
            if (!row.TryGetValue(LeftColumn, out object left))
                return false;

            object right;
            if (IsRightConstant)
                right = RightConstant;
            else if (!row.TryGetValue(RightColumn, out right))
                return false;

            if (left == null || right == null)
                return false;

            int cmp;

            // Operators accepted by IsNumericOperator compare as decimals, and a side that is not
            // a number rejects the row. A value "10" against the constant 9 gives cmp 1, so ">"
            // matches, whereas text order would put "10" before "9". Only <, >, <= and >= give
            // results; others return false.
            if (MFilterEvaluator.IsNumericOperator(Operator))
            {
                if (!TryGetNumber(left, out decimal l) || !TryGetNumber(right, out decimal r))
                    return false;

                cmp = l.CompareTo(r);

                switch (Operator)
                {
                    case "<": return cmp < 0;
                    case ">": return cmp > 0;
                    case "<=": return cmp <= 0;
                    case ">=": return cmp >= 0;
                    default: return false;
                }
            }

            // All other operators compare ToString text, ordinal and ignoring case, so "abc" =
            // "ABC" is true. Unknown operators return false.
            cmp = CompareValues(left, right);

            switch (Operator)
            {
                case "=":  return cmp == 0;
                case "==": return cmp == 0;
                case "<>": return cmp != 0;
                case "!=": return cmp != 0;
                default:   return false;
            }
        }

        /// <summary>
        /// Numeric types are read directly. Other values go through trimmed text, then
        /// slash-separated parts.
        /// </summary>
        private static bool TryGetNumber(object o, out decimal value)
        {
            value = 0;

            if (o == null)
                return false;

            if (o is decimal d)
            {
                value = d;
                return true;
            }

            if (o is int i)
            {
                value = i;
                return true;
            }

            if (o is long l)
            {
                value = l;
                return true;
            }

            if (o is double db)
            {
                // Casting a double or float that is NaN, infinite or outside decimal's range
                // throws OverflowException instead of returning false.
                value = (decimal)db;
                return true;
            }

            if (o is float f)
            {
                value = (decimal)f;
                return true;
            }

            var s = o.ToString()?.Trim();

            // This parse uses the current culture, whereas ParseConstant uses the invariant
            // culture.
            if (decimal.TryParse(s, out value))
                return true;

            // With three parts, the middle is tried, then the first, then the last; with two
            // parts, the first and then the second. So "a/42/7" gives 42, "12/x" gives 12 and
            // "x/7" gives 7. With four or more parts, only the first two are tried.
            var parts = s.Split('/');

            if (parts.Length > 1)
            {
                if (parts.Length == 3 && decimal.TryParse(parts[1], out decimal dId))
                {
                    value = dId;
                    return true;
                }

                if (decimal.TryParse(parts[0], out decimal dPlayer))
                {
                    value = dPlayer;
                    return true;
                }

                if (parts.Length == 3)
                {
                    if (decimal.TryParse(parts[2], out decimal dRating))
                    {
                        value = dRating;
                        return true;
                    }
                }
                else if (decimal.TryParse(parts[1], out decimal dRating))
                {
                    value = dRating;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Nulls sort first; otherwise the ToString texts are compared ordinally, ignoring case.
        /// </summary>
        private static int CompareValues(object left, object right)
        {
            if (left == null && right == null)
                return 0;

            if (left == null)
                return -1;

            if (right == null)
                return 1;

            return string.Compare(left.ToString(), right.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null or empty tokens are returned unchanged. A quoted token is unwrapped first, so a
        /// quoted number still becomes a decimal. With NumberStyles.Any and the invariant culture,
        /// "1,000" becomes 1000, and text that does not parse stays a string.
        /// </summary>
        public static object ParseConstant(string token)
        {
            if (string.IsNullOrEmpty(token))
                return token;

            if (MFilterEvaluator.IsQuoted(token))
                token = MFilterEvaluator.ExtractQuoted(token);

            if (decimal.TryParse(token, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal num))
                return num;

            return token;
        }
    }

    #endregion
}
