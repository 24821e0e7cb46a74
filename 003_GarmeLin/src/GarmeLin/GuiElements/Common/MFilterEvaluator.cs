/*
 * Turns a typed filter string into an MCompiledFilter, or returns null and sets a localized error
 * text. Compile first checks that quotes are balanced, then tokenizes and validates the tokens.
 * With a column-type schema it enforces column comparisons; without one it forbids them. It then
 * parses by recursive descent (OR below AND below NOT below primary) into MOrNode, MAndNode,
 * MNotNode, MComparisonNode and MTermNode trees. Plain words become case-insensitive string
 * predicates. NormalizeExpression uses the same tokenizer to produce canonical spacing and
 * uppercase keywords.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using GarmeLin.Utils;
using System.Text.RegularExpressions;

namespace GarmeLin.GuiElements.Common
{
    public static class MFilterEvaluator
    {
        private const string OPERATOR_AND = "AND";

        private const string OPERATOR_OR = "OR";

        private const string OPERATOR_NOT = "NOT";

        public const string OPERATOR_EQ = "=";

        /// <summary>
        /// The "==" and "!=" spellings are rewritten to "=" and "&lt;&gt;" by NormalizeOperator
        /// during tokenizing, so the parser compares against the canonical forms only.
        /// </summary>
        public const string OPERATOR_EQ2 = "==";

        public const string OPERATOR_NEQ = "<>";

        public const string OPERATOR_NEQ2 = "!=";

        public const string OPERATOR_LT = "<";

        public const string OPERATOR_GT = ">";

        public const string OPERATOR_LE = "<=";

        public const string OPERATOR_GE = ">=";

        private const string PARENTHESIS_OPEN = "(";

        private const string PARENTHESIS_CLOSE = ")";

        private const string STR_QUOTE_MARK = "\"";

        private const string STR_ASTERIX = "*";

        private const string STR_COLUMN_BEGIN = "[";

        private const string STR_COLUMN_END = "]";

        // Normalizes the expression by ensuring operators are consistently uppercase and parenthesis are handled correctly
        public static string NormalizeExpression(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                // Null, empty and whitespace-only input is returned unchanged rather than trimmed.
                return expression;
            }

            var tokens = Tokenize(expression);
            var sb = new StringBuilder();

            for (int i = 0; i < tokens.Count; i++)
            {
                var tok = tokens[i];

                // Convert logical operators to uppercase (case-insensitive)
                if (StringUtil.EqualsWithIgnoreCase(tok, OPERATOR_AND) || StringUtil.EqualsWithIgnoreCase(tok, OPERATOR_OR) || StringUtil.EqualsWithIgnoreCase(tok, OPERATOR_NOT))
                {
                    sb.Append(tok.ToUpperInvariant());
                }
                else
                {
                    sb.Append(tok);
                }

                if (i < tokens.Count - 1)
                {
                    var nextTok = tokens[i + 1];
                    if (!(tok == PARENTHESIS_OPEN) && !(nextTok == PARENTHESIS_CLOSE))
                    {
                        sb.Append(' ');
                    }
                }
            }

            return sb.ToString().Trim();
        }

        // Compiles the filter expression and validates against optional schema
        // Returns null on error with error message in 'error' parameter
        public static MCompiledFilter Compile(string expression, Dictionary<string, MFilterColumnType> schema, out string error)
        {
            error = null;

            // An empty expression is not an error; it yields a filter with no root node.
            if (string.IsNullOrWhiteSpace(expression))
            {
                return new MCompiledFilter(null);
            }

            // Quote balance is checked on the raw string before tokenizing. An unmatched quote
            // would not match the quoted-string pattern and would otherwise end up inside an
            // ordinary word.
            if (!ValidateQuotes(expression, out error))
            {
                return null;
            }

            // Phase 1: Tokenize
            var tokens = Tokenize(expression);

            // Schema validation (if schema is provided)
            if (!ValidateTokens(tokens, schema, out error))
            {
                return null;
            }

            // Phase 2: Parse to AST
            int index = 0;
            var rootNode = ParseOr(tokens, ref index, out error);
            if (error != null)
            {
                return null;
            }

            // The parser stops at the first token it cannot continue with. For example, "a (b)"
            // parses "a" and then stops at "(", because juxtaposed terms are not joined by an
            // implicit AND and the leftover token is reported here.
            if (index < tokens.Count)
            {
                error = StringUtil.GetResourceText("FilterErrorUnexpectedToken", tokens[index]);
                return null;
            }

            // Phase 3: Freeze
            return new MCompiledFilter(rootNode);
        }

        // Tokenizes the filter expression into a list of tokens (including words, operators, parenthesis, quoted strings, column tokens)
        public static List<string> Tokenize(string expression)
        {
            var tokens = new List<string>();
            // Alternatives are tried in order at each position, so parentheses, quoted strings,
            // bracketed columns and two-character operators win over the catch-all word pattern.
            // The \b anchors keep "android" from splitting on AND. An operator glued to a plain
            // word stays inside it: "a<b" is one token, while "[x]<5" splits because the column
            // pattern matches first.
            var regex = new Regex(@"\(|\)|""[^""]*""|\[[^\]]*\]|<=|>=|<>|!=|==|=|<|>|\bAND\b|\bOR\b|\bNOT\b|[^()\s]+", RegexOptions.IgnoreCase);
            var matches = regex.Matches(expression);
            
            foreach (Match m in matches)
            {
                tokens.Add(m.Value);
            }

            // Joins operator halves that were separated by spaces. The operators are normalized
            // before structural tokens are identified.
            tokens = MergeOperators(tokens);

            // Merge consecutive non-structural tokens into single space-separated words
            var normalizedTokens = new List<string>();
            var buffer = new List<string>();
            // Keywords, parentheses, comparison operators and columns end a phrase. Every run of
            // other tokens is joined with single spaces, so "red cotton shirt" becomes one term
            // token.
            Func<string, bool> isStructural = t => 
                StringUtil.EqualsWithIgnoreCase(t, OPERATOR_AND) || 
                StringUtil.EqualsWithIgnoreCase(t, OPERATOR_OR) || 
                StringUtil.EqualsWithIgnoreCase(t, OPERATOR_NOT) || 
                t == PARENTHESIS_OPEN || 
                t == PARENTHESIS_CLOSE || 
                IsComparisonOperator(t) || 
                IsColumn(t);

            foreach (var t in tokens)
            {
                if (isStructural(t))
                {
                    if (buffer.Count > 0)
                    {
                        normalizedTokens.Add(string.Join(" ", buffer));
                        buffer.Clear();
                    }
                    normalizedTokens.Add(t);
                }
                else
                {
                    buffer.Add(t);
                }
            }

            if (buffer.Count > 0)
            {
                normalizedTokens.Add(string.Join(" ", buffer));
            }

            return normalizedTokens;
        }

        /// <summary>
        /// Counts every double quote in the string, including ones inside brackets. An odd total,
        /// such as in "abc, fails.
        /// </summary>
        private static bool ValidateQuotes(string expression, out string error)
        {
            error = null;
            int quoteCount = 0;
            for (int i = 0; i < expression.Length; i++)
            {
                if (expression[i] == '"')
                {
                    quoteCount++;
                }
            }

            if (quoteCount % 2 != 0)
            {
                error = StringUtil.GetResourceText("FilterErrorUnterminatedQuotedString");
                return false;
            }
            return true;
        }

        private static bool ValidateTokens(List<string> tokens, Dictionary<string, MFilterColumnType> schema, out string error)
        {
            error = null;

            if (tokens == null || tokens.Count == 0)
            {
                return true;
            }

            // A non-null schema switches to column mode; a null schema means plain text search
            // only.
            bool schemaOnly = (schema != null);

            if (!ValidateBrackets(tokens, out error))
            {
                return false;
            }

            // Check for columns in plain mode
            if (!schemaOnly)
            {
                // In plain mode any bracketed column or comparison operator rejects the whole
                // expression, so the per-column checks below only run with a schema.
                bool hasColumn = tokens.Any(t => IsColumn(t));
                bool hasComparison = tokens.Any(t => IsComparisonOperator(t));
                if (hasColumn || hasComparison)
                {
                    error = StringUtil.GetResourceText("FilterColumnCoparationNotAllowedInThisMode");
                    return false;
                }
            }

            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i];

                // Each column found here starts a triple of column, operator and operand. The
                // lookahead checks all three before the parser sees them.
                if (IsColumn(token))
                {
                    MFilterColumnType? colType = null;
                    if (schemaOnly)
                    {
                        string innerCol = ExtractColumn(token);
                        if (!schema.TryGetValue(innerCol, out MFilterColumnType ct))
                        {
                            error = StringUtil.GetResourceText("FilterUnknownColumn", innerCol);
                            return false;
                        }
                        colType = ct;
                    }

                    // Lookahead: Verify comparison operator and right operand exist
                    if (i + 1 >= tokens.Count)
                    {
                        error = StringUtil.GetResourceText("FilterUnknownComparisonOperatorExpected");
                        return false;
                    }

                    string op = tokens[i + 1];
                    if (!IsComparisonOperator(op))
                    {
                        error = StringUtil.GetResourceText("FilterUnknownComparisonOperatorExpected");
                        return false;
                    }

                    // Verify operator allowed for column type
                    if (colType == MFilterColumnType.String && IsNumericOperator(op))
                    {
                        error = StringUtil.GetResourceText("FilterOperatorNotAllowedForColumn", op, token);
                        return false;
                    }

                    // Lookahead right operand
                    if (i + 2 >= tokens.Count)
                    {
                        error = StringUtil.GetResourceText("FilterColumnOrConstantOperandExpected");
                        return false;
                    }

                    string right = tokens[i + 2];
                    bool isRightColumn = IsColumn(right);
                    bool isRightQuoted = IsQuoted(right);
                    bool isNumeric = TryParseNumber(right, out _);

                    if (schemaOnly)
                    {
                        // A column on the right must exist in the schema and have the same type as
                        // the left column.
                        if (isRightColumn)
                        {
                            string innerRight = ExtractColumn(right);
                            if (!schema.TryGetValue(innerRight, out MFilterColumnType rt))
                            {
                                error = StringUtil.GetResourceText("FilterUnknownColumn", innerRight);
                                return false;
                            }
                            if (colType != rt)
                            {
                                error = StringUtil.GetResourceText("FilterColumnTypeMismatch", token, right);
                                return false;
                            }
                        }
                        else
                        {
                            // A Number column accepts a numeric literal or any quoted value on the
                            // right. "\"5\"" passes as numeric through TryParseNumber, and
                            // "\"abc\"" passes as quoted.
                            if (colType == MFilterColumnType.Number && !isNumeric && !isRightQuoted)
                            {
                                error = StringUtil.GetResourceText("FilterInvalidNumericValue", right);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        if (!isRightColumn && !isRightQuoted && !isNumeric)
                        {
                            error = StringUtil.GetResourceText("FilterColumnOrConstantOperandExpected");
                            return false;
                        }
                    }

                    // Skip operator and right operand tokens
                    i += 2;
                }
            }

            // Validating that the expression does not start with AND or OR
            if (StringUtil.EqualsWithIgnoreCase(tokens[0], OPERATOR_AND) || StringUtil.EqualsWithIgnoreCase(tokens[0], OPERATOR_OR))
            {
                error = StringUtil.GetResourceText("FilterErrorOperatorWithoutFirstOperand", tokens[0]?.ToUpperInvariant());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Strips one pair of surrounding quotes before parsing. The decimal.TryParse overload used
        /// here follows the current culture, so the decimal separator the user types must match it.
        /// </summary>
        private static bool TryParseNumber(string token, out decimal value)
        {
            value = 0;
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            // Strip quotes if token is quoted
            if (token.StartsWith(STR_QUOTE_MARK) && token.EndsWith(STR_QUOTE_MARK))
            {
                token = token.Substring(1, token.Length - 2);
            }

            return decimal.TryParse(token, out value);
        }

        /// <summary>
        /// Any token that starts with "[" or ends with "]" must be a full bracket pair with
        /// non-blank content and no nested bracket. "[abc" (unclosed, so caught by the word
        /// pattern), "[ ]" and "[[a]" all fail.
        /// </summary>
        private static bool ValidateBrackets(List<string> tokens, out string error)
        {
            error = null;
            foreach (var token in tokens)
            {
                if (token.StartsWith(STR_COLUMN_BEGIN) || token.EndsWith(STR_COLUMN_END))
                {
                    if (!token.StartsWith(STR_COLUMN_BEGIN) || !token.EndsWith(STR_COLUMN_END))
                    {
                        error = StringUtil.GetResourceText("FilterInvalidColumnSyntax");
                        return false;
                    }

                    string inner = token.Substring(1, token.Length - 2);
                    if (string.IsNullOrWhiteSpace(inner))
                    {
                        error = StringUtil.GetResourceText("FilterInvalidColumnSyntax");
                        return false;
                    }

                    if (inner.Contains(STR_COLUMN_BEGIN) || inner.Contains(STR_COLUMN_END))
                    {
                        error = StringUtil.GetResourceText("FilterInvalidColumnSyntax");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the tree and returns true as soon as any branch holds a comparison node. Null
        /// subtrees, term nodes and unknown node types count as false.
        /// </summary>
        private static bool ContainsComparisonNode(MFilterNode node)
        {
            if (node == null)
            {
                return false;
            }
            if (node is MComparisonNode)
            {
                return true;
            }
            if (node is MAndNode andNode)
            {
                return ContainsComparisonNode(andNode.Left) || ContainsComparisonNode(andNode.Right);
            }
            if (node is MOrNode orNode)
            {
                return ContainsComparisonNode(orNode.Left) || ContainsComparisonNode(orNode.Right);
            }
            if (node is MNotNode notNode)
            {
                return ContainsComparisonNode(notNode.Inner);
            }
            return false;
        }

        /// <summary>
        /// Two adjacent tokens are merged when together they spell a two-character operator, so
        /// "[x] &lt; = 5" is read as "&lt;=" and "! =" becomes "&lt;&gt;". Every token is also
        /// passed through NormalizeOperator.
        /// </summary>
        private static List<string> MergeOperators(List<string> tokens)
        {
            var merged = new List<string>();
            for (int i = 0; i < tokens.Count; i++)
            {
                // Check two-character operators merging
                if (i < tokens.Count - 1)
                {
                    string combined = tokens[i] + tokens[i + 1];
                    if (combined == OPERATOR_GE || combined == OPERATOR_LE || combined == OPERATOR_EQ2 || combined == OPERATOR_NEQ || combined == OPERATOR_NEQ2)
                    {
                        merged.Add(NormalizeOperator(combined));
                        i++; // Skip next token
                        continue;
                    }
                }
                merged.Add(NormalizeOperator(tokens[i]));
            }
            return merged;
        }

        private static string NormalizeOperator(string op)
        {
            switch (op)
            {
                case OPERATOR_EQ2:
                    return OPERATOR_EQ;
                case OPERATOR_NEQ2:
                    return OPERATOR_NEQ;
                default:
                    return op;
            }
        }

        // OR precedence: lowest precedence (left-associative)
        private static MFilterNode ParseOr(List<string> tokens, ref int index, out string error)
        {
            var node = ParseAnd(tokens, ref index, out error);
            if (error != null) return null;

            while (index < tokens.Count && StringUtil.EqualsWithIgnoreCase(tokens[index], OPERATOR_OR))
            {
                if (index == 0)
                {
                    error = StringUtil.GetResourceText("FilterErrorOperatorWithoutFirstOperand", OPERATOR_OR);
                    return null;
                }

                index++; // consume 'OR'

                // Catches a trailing OR such as "a OR" before descending.
                if (index >= tokens.Count)
                {
                    error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                    return null;
                }

                var right = ParseAnd(tokens, ref index, out error);
                if (error != null) return null;

                node = new MOrNode { Left = node, Right = right };
            }

            return node;
        }

        // AND precedence: higher than OR, lower than NOT (left-associative)
        private static MFilterNode ParseAnd(List<string> tokens, ref int index, out string error)
        {
            error = null;

            var node = ParseNot(tokens, ref index, out error);
            if (error != null) return null;

            while (index < tokens.Count && StringUtil.EqualsWithIgnoreCase(tokens[index], OPERATOR_AND))
            {
                if (index == 0)
                {
                    error = StringUtil.GetResourceText("FilterErrorOperatorWithoutFirstOperand", OPERATOR_AND);
                    return null;
                }

                index++; // consume 'AND'

                if (index >= tokens.Count)
                {
                    error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                    return null;
                }

                var right = ParseNot(tokens, ref index, out error);
                if (error != null) return null;

                node = new MAndNode { Left = node, Right = right };
            }

            return node;
        }

        // NOT precedence: higher than AND/OR
        private static MFilterNode ParseNot(List<string> tokens, ref int index, out string error)
        {
            error = null;

            bool negate = false;
            // Repeated NOTs cancel in pairs. "NOT NOT a" returns a unchanged, and "NOT NOT NOT a"
            // returns Not(a). NOT applies to the next primary only, so "NOT a AND b" is
            // And(Not(a), b).
            while (index < tokens.Count && StringUtil.EqualsWithIgnoreCase(tokens[index], OPERATOR_NOT))
            {
                negate = !negate;
                index++;
            }

            if (index >= tokens.Count)
            {
                error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                return null;
            }
            var innerNode = ParsePrimary(tokens, ref index, out error);
            if (error != null) return null;

            if (!negate)
            {
                return innerNode;
            }
            
            return new MNotNode { Inner = innerNode };
        }

        // Primary parsing
        private static MFilterNode ParsePrimary(List<string> tokens, ref int index, out string error)
        {
            error = null;

            if (index >= tokens.Count)
            {
                error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                return null;
            }

            // The index advances as the token is read, so every branch below sees index pointing
            // at the following token.
            string token = tokens[index++];
            if (IsComparisonOperator(token))
            {
                error = StringUtil.GetResourceText("FilterErrorOperatorWithoutFirstOperand", token);
                return null;
            }

            if (token == PARENTHESIS_CLOSE)
            {
                error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                return null;
            }

            // Handle opening parenthesis
            if (token == PARENTHESIS_OPEN)
            {
                if (index < tokens.Count && tokens[index] == PARENTHESIS_CLOSE)
                {
                    index++; // consume ')'
                    // "()" compiles to a term that accepts every value.
                    return new MTermNode(v => true); // Empty parenthesis group matches everything
                }

                if (index >= tokens.Count)
                {
                    error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                    return null;
                }

                // The group content is parsed from the lowest precedence level, so anything can
                // nest inside parentheses, but a closing ")" is required afterwards.
                var groupNode = ParseOr(tokens, ref index, out error);
                if (error != null) return null;

                if (index >= tokens.Count || tokens[index] != PARENTHESIS_CLOSE)
                {
                    error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                    return null;
                }

                index++; // consume ')'
                return groupNode;
            }

            // Check if it's a column followed by a comparison operator
            if (index < tokens.Count)
            {
                string op = tokens[index];
                // A comparison is formed only when a column comes directly before an operator. A
                // plain word followed by an operator becomes a term, and the operator is then left
                // over for Compile to report.
                if (IsComparisonOperator(op) && IsColumn(token))
                {
                    index++; // consume operator
                    if (index >= tokens.Count)
                    {
                        error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                        return null;
                    }
                    
                    string rightToken = tokens[index++];
                    bool isNum = MComparisonNode.ParseConstant(rightToken) is decimal;
                    bool isCol = IsColumn(rightToken);
                    bool isQuoted = IsQuoted(rightToken);
                    bool isValid = false;

                    // The operator is already in canonical form, so this check also covers "=="
                    // and "!=". Equality tests accept a column, a number or a quoted string.
                    // Ordering tests accept only a column or a number.
                    if (op == OPERATOR_EQ || op == OPERATOR_NEQ)
                    {
                        isValid = isCol || isNum || isQuoted;
                    }
                    else
                    {
                        isValid = isCol || isNum;
                    }

                    if (!isValid)
                    {
                        error = StringUtil.GetResourceText("FilterColumnOrConstantOperandExpected");
                        return null;
                    }
                    
                    return new MComparisonNode(token, op, rightToken);
                }
            }

            // A column with no operator after it cannot be a term, so it is reported as an
            // incomplete expression.
            if (IsColumn(token))
            {
                error = StringUtil.GetResourceText("FilterErrorUnexpectedEndOfExpression");
                return null;
            }

            return new MTermNode(CompilePredicate(token));
        }

        /// <summary>
        /// Examples, all case-insensitive: "\"\"" matches null or empty; "\"Red\"" matches exactly
        /// "red"; "red*" is a prefix test; "*red" is a suffix test; "*red*" is a contains test; and
        /// plain "red" is also a contains test. A lone "*" or "**" fails the length checks and is
        /// searched for literally. The quoted text is not trimmed, unlike ExtractQuoted.
        /// </summary>
        private static Func<string, bool> CompilePredicate(string token)
        {
            if (token == "\"\"")
            {
                return v => string.IsNullOrEmpty(v);
            }
            if (IsQuoted(token))
            {
                string exact = token.Substring(1, token.Length - 2);
                return v => StringUtil.EqualsWithIgnoreCase(v, exact);
            }
            if (token.EndsWith(STR_ASTERIX) && !token.StartsWith(STR_ASTERIX) && token.Length > 1)
            {
                string sub = token.Substring(0, token.Length - 1);
                return v => StringUtil.StartsWithIgnoreCase(v, sub);
            }
            if (token.StartsWith(STR_ASTERIX) && !token.EndsWith(STR_ASTERIX) && token.Length > 1)
            {
                string sub = token.Substring(1);
                return v => StringUtil.EndsWithIgnoreCase(v, sub);
            }
            if (token.StartsWith(STR_ASTERIX) && token.EndsWith(STR_ASTERIX) && token.Length > 2)
            {
                string sub = token.Substring(1, token.Length - 2);
                return v => StringUtil.ContainsIgnoreCase(v, sub);
            }
            return v => StringUtil.ContainsIgnoreCase(v, token);
        }

        public static bool IsColumn(string token)
        {
            // Only the first and last characters are checked; nested brackets are caught by
            // ValidateBrackets.
            return token.StartsWith(STR_COLUMN_BEGIN) && token.EndsWith(STR_COLUMN_END);
        }

        public static string ExtractColumn(string token)
        {
            // Surrounding spaces are trimmed, so "[ Price ]" is looked up in the schema as
            // "Price".
            return token.Substring(1, token.Length - 2).Trim();
        }

        public static bool IsQuoted(string token)
        {
            // The length check stops a single quote character from counting as both the opening
            // and the closing quote.
            return token.Length >= 2 && token.StartsWith(STR_QUOTE_MARK) && token.EndsWith(STR_QUOTE_MARK);
        }

        public static string ExtractQuoted(string token)
        {
            return token.Substring(1, token.Length - 2).Trim();
        }

        private static bool IsComparisonOperator(string op)
        {
            // Accepts both spellings of equality and inequality, although tokens coming from
            // Tokenize only carry "=" and "<>".
            return op == OPERATOR_LT || op == OPERATOR_GT || op == OPERATOR_LE || op == OPERATOR_GE || 
                   op == OPERATOR_EQ || op == OPERATOR_EQ2 || op == OPERATOR_NEQ || op == OPERATOR_NEQ2;
        }

        public static bool IsNumericOperator(string op)
        {
            // These are the ordering operators that ValidateTokens refuses for String columns.
            return op == OPERATOR_LT || op == OPERATOR_GT || op == OPERATOR_LE || op == OPERATOR_GE;
        }
    }
}
