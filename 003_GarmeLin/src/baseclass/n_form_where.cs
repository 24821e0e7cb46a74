/*
 * Splits query text into the parts held in selectPart, fromPart, wherePart, groupByPart,
 * havingPart and orderByPart, then rebuilds it with extra named conditions and an optional row
 * limit. of_SetSQL must be called first: Tokenize cuts the text into tokens with NextToken,
 * CheckSql validates the leading keyword and the keyword that ends the select list, and
 * SplitClauses walks the tokens to fill the parts. of_add_ons registers named conditions that
 * of_GetSQLselect_bypart later joins onto the stored where part before it reassembles the
 * statement. The parsed parts and the add-on list live in instance fields, and of_SetSQL does not
 * clear the add-ons.
 */
using System;
using System.Text.RegularExpressions;

namespace baseclass
{
    public class n_form_where
    {
        /// <summary>
        /// Database type that of_GetSQLselect_bypart uses to choose where the row limit goes; an
        /// empty value is replaced there by a fixed default.
        /// </summary>
        private string dbType = string.Empty;
        private string sqlText;
        /// <summary>
        /// Parallel arrays indexed by add-on slot: the name (trimmed, lower-case), the where text,
        /// and whether the slot is enabled; the first addOnCount slots are in use.
        /// </summary>
        private string[] addOnNames;
        private string[] addOnWheres;
        private bool[] addOnEnabled;
        private int addOnCount;
        /// <summary>
        /// Row limit used when of_GetSQLselect_bypart gets ai_top 0; a value of 0 or less adds no
        /// limit.
        /// </summary>
        private int defaultTop;
        /// <summary>
        /// tokenStarts[i] is the sqlText offset where the scan for tokens[i] began, which is just
        /// after the character that ended the previous token; Tokenize grows both arrays together.
        /// </summary>
        private int[] tokenStarts;
        private string[] tokens;
        /// <summary>
        /// Column texts and aliases are written at columnCount - 1, so up to 255 entries fit.
        /// </summary>
        private string[] columnAliases = new string[255];
        private string[] columns = new string[255];
        private int tokenCount;
        private short columnCount;
        /// <summary>
        /// Tables are written after tableCount is incremented, so they start at index 1 and these
        /// 21 slots hold 20 entries; ApplyTableFilter also looks at slot 0.
        /// </summary>
        private string[] tables = new string[21];
        private string[] tableAliases = new string[21];
        private int tableCount;
        /// <summary>
        /// Last of the fixed select modifiers seen before the select list, stored lower-case.
        /// </summary>
        private string selectModifier;
        /// <summary>
        /// Raw text from token 1 up to the start of the select list.
        /// </summary>
        private string selectPrefix;
        /// <summary>
        /// Clause texts cut from sqlText by SplitClauses, each without its leading keyword;
        /// of_SetSQL resets them to empty.
        /// </summary>
        private string selectPart;
        private string fromPart;
        private string wherePart;
        private string groupByPart;
        private string orderByPart;
        private string havingPart;
        /// <summary>
        /// Combined where text of the last statement built with a non-empty condition.
        /// </summary>
        private string lastWhere;
        /// <summary>
        /// These suppress the group-by and having parts (ignoreGroupBy) or the order-by part
        /// (ignoreOrderBy) when rebuilding; of_SetSQL clears both.
        /// </summary>
        private bool ignoreGroupBy;
        private bool ignoreOrderBy;

        public string is_dbtype
        {
            get { return this.dbType; }
            set { this.dbType = value; }
        }

        /// <summary>
        /// Parses as_SQL into the clause fields and must run before of_GetSQLselect_bypart; a null
        /// argument throws at Trim.
        /// </summary>
        public void of_SetSQL(string as_SQL)
        {

            as_SQL = as_SQL.Trim();

            this.ignoreGroupBy = false;
            this.ignoreOrderBy = false;
            this.sqlText = as_SQL.Trim();
            // Clearing the parts first means a statement that fails CheckSql leaves every part
            // empty, since ParseSql then skips SplitClauses.
            this.selectPart = string.Empty;
            this.fromPart = string.Empty;
            this.wherePart = string.Empty;
            this.groupByPart = string.Empty;
            this.orderByPart = string.Empty;
            this.havingPart = string.Empty;

            // Tokenize must run before ParseSql, which reads tokens, tokenStarts and tokenCount.
            this.Tokenize();
            this.ParseSql();
            // If a fixed marker appears inside the where part after its first character (k > 0),
            // the text from 9 characters past the match start becomes the order-by part and the
            // where part is cut at the match. Example: k = 20 keeps the first 20 characters as
            // wherePart and moves the text from offset 29 on to orderByPart.
            int k = this.wherePart.IndexOf(p.a(-2072447451));
            if (k > 0)
            {
                string orderBy = this.wherePart.Substring(k + 9);
                this.orderByPart = orderBy;
                this.wherePart = this.wherePart.Substring(0, k);
            }
        }

        /// <summary>
        /// Returns -1 without splitting when CheckSql gives any non-blank message, otherwise splits
        /// and returns 1; of_SetSQL ignores the result.
        /// </summary>
        private short ParseSql()
        {
            if (this.CheckSql().Trim().Length > 0)
            {
                return -1;
            }
            this.SplitClauses();
            return 1;
        }

        /// <summary>
        /// Returns a non-empty message if the first token, lower-cased, is not the expected leading
        /// keyword, or if the keyword that ends the select list is absent from tokens 1 to
        /// tokenCount - 1; returns an empty string when both checks pass.
        /// </summary>
        private string CheckSql()
        {
            if (this.tokens[0].ToLower() != p.a(-2072456636))
            {
                return p.a(-2072447409);
            }
            bool found = false;
            found = false;
            int i = 0;
            i = 1;
            while (i <= this.tokenCount - 1)
            {
                if (this.tokens[i].ToLower() == p.a(-2072445136))
                {
                    found = true;
                    break;
                }
                i++;
            }
            if (!found)
            {
                return p.a(-2072447358);
            }
            return string.Empty;
        }

        /// <summary>
        /// State machine over tokens 1 to tokenCount, where state names the clause being read. Each
        /// clause keyword moves to the next state, and the text between two keywords is cut from
        /// sqlText by offsets, so the spacing inside a clause is kept. Keywords are accepted only
        /// in a fixed order: the state that fills fromPart can move to the states that fill
        /// wherePart, groupByPart or orderByPart; wherePart's state to groupByPart's or
        /// orderByPart's; groupByPart's to havingPart's or orderByPart's; havingPart's to
        /// orderByPart's.
        /// </summary>
        private string SplitClauses()
        {
            int index;
            int clauseStart;
            // Starting state: leading modifiers are skipped before the select list begins.
            string state = p.a(-2072447261);
            bool clauseEnded = false;
            int itemStart = 0;
            string lower;
            string token;
            // skip is 1 for keywords that count only when followed by a fixed second token, so
            // that token is left out of the next clause.
            int skip = 0;
            string columnText = string.Empty;
            string tableText = string.Empty;
            // clauseStart is the sqlText offset where the current clause's text begins; it starts
            // at token 1 because token 0 is the leading keyword checked by CheckSql.
            clauseStart = this.tokenStarts[1];
            index = 0;
            while (true)
            {
                index++;
                if (index > this.tokenCount)
                {
                    break;
                }
                token = this.tokens[index];
                // Null or blank tokens are skipped without changing state.
                if (token == null || token.Trim().Length == 0)
                {
                    continue;
                }
                // clauseEnded is set again for each token and becomes true when the current clause
                // finishes at this token.
                clauseEnded = false;
                if (state == p.a(-2072447261))
                {
                    lower = token.ToLower();
                    // Any of four fixed modifiers is remembered and skipped.
                    if (lower == p.a(-2072475305) || lower == p.a(-2072475319) || lower == p.a(-2072475266) || lower == p.a(-2072475280))
                    {
                        this.selectModifier = token.ToLower();
                        continue;
                    }
                    string value = null;
                    value = token;
                    try
                    {
                        // A token equal to a fixed value is skipped when the last modifier was the
                        // first or the fourth one and the token converts to an Int32; if the
                        // conversion throws, the catch falls through and the token starts the
                        // select list.
                        if ((value == p.a(-2072458950)) && ((this.selectModifier == p.a(-2072475305)) | (this.selectModifier == p.a(-2072475280))))
                        {
                            global::System.Convert.ToInt32(value);
                            continue;
                        }
                    }
                    catch
                    {
                    }
                    // The first other token starts the select list, and itemStart marks that
                    // token.
                    state = p.a(-2072475375);
                    clauseEnded = true;
                    itemStart = index;
                    if (index > 1)
                    {
                        // The -1 drops the character that ended the previous token. Example: with
                        // clauseStart 7 and tokenStarts[index] 12, selectPrefix is the 4
                        // characters at offsets 7 to 10.
                        this.selectPrefix = this.sqlText.Substring(clauseStart, (this.tokenStarts[index] - clauseStart) - 1);
                    }
                    clauseStart = this.tokenStarts[index];
                }
                else if (state == p.a(-2072475375))
                {
                    // A token ending in the separator character, or the keyword that ends the
                    // select list, closes one column made of tokens itemStart to index - 1.
                    if ((token.Substring(token.Length - 1, 1) == p.a(-2072458763)) | (token.ToLower() == p.a(-2072445136)))
                    {
                        this.columnCount++;
                        for (int item = itemStart; item <= index - 1; item++)
                        {
                            // Each token is added with a fixed joining string placed before it.
                            columnText = string.Concat(columnText, p.a(-2072459227), this.tokens[item]);
                        }
                        this.columns[this.columnCount - 1] = columnText;
                        // Looks at up to the first two characters of the following token; when the
                        // test passes, that token is stored as this column's alias and index
                        // advances past it.
                        int prefixLength = this.tokens[index + 1].Length;
                        if (prefixLength > 2)
                        {
                            prefixLength = 2;
                        }
                        string prefix = null;
                        prefix = this.tokens[index + 1].Substring(0, prefixLength);
                        if ((null == p.a(-2072458698)) | (prefix == p.a(-2072449568)))
                        {
                            this.columnAliases[this.columnCount - 1] = this.tokens[index + 1];
                            index++;
                        }
                        // The next column starts after the current token, or after the alias when
                        // one was taken.
                        itemStart = index + 1;
                    }
                    // Only the keyword that ends the select list moves on: selectPart becomes the
                    // text before it, and the next clause starts at the token after it.
                    if (token.ToLower() != p.a(-2072445136))
                    {
                        continue;
                    }
                    state = p.a(-2072445136);
                    itemStart = index + 1;
                    this.selectPart = this.sqlText.Substring(clauseStart, (this.tokenStarts[index] - clauseStart) - 1);
                    clauseStart = this.tokenStarts[itemStart];
                }
                else if (state == p.a(-2072445136))
                {
                    // A token ending in the separator character, or the last token, closes one
                    // table entry built from tokens itemStart to index, with a trailing separator
                    // character removed from each token.
                    if ((token.Substring(token.Length - 1) == p.a(-2072458763)) | ((index + 1) == this.tokenCount))
                    {
                        this.tableCount++;
                        for (int item = itemStart; item <= index; item++)
                        {
                            if (this.tokens[item].Substring(this.tokens[item].Length - 1, 1) == p.a(-2072458763))
                            {
                                tableText = string.Concat(tableText, p.a(-2072459227), this.tokens[item].Substring(0, this.tokens[item].Length - 1));
                            }
                            else
                            {
                                tableText = string.Concat(tableText, p.a(-2072459227), this.tokens[item]);
                            }
                        }
                        this.tables[this.tableCount] = tableText;
                        itemStart = index + 1;
                    }
                    lower = token.ToLower();
                    // Clause keywords end the from part; two of them count only when the next
                    // token matches a fixed second word, and those set skip to 1.
                    if (lower == p.a(-2072475388))
                    {
                        clauseEnded = true;
                        state = p.a(-2072475388);
                        skip = 0;
                    }
                    else if (lower == p.a(-2072475336))
                    {
                        if (this.tokens[index + 1].ToLower() == p.a(-2072475290))
                        {
                            clauseEnded = true;
                            state = p.a(-2072475336);
                            skip = 1;
                        }
                    }
                    else if (lower == p.a(-2072475357))
                    {
                        if (this.tokens[index + 1].ToLower() == p.a(-2072475290))
                        {
                            clauseEnded = true;
                            state = p.a(-2072475357);
                            skip = 1;
                        }
                    }
                    // Reaching the last token (index tokenCount - 1) also ends the clause, so the
                    // part runs to the end of sqlText.
                    if ((index + 1) == this.tokenCount)
                    {
                        clauseEnded = true;
                    }
                    if (!clauseEnded)
                    {
                        continue;
                    }
                    // Records the tokens from itemStart up to the keyword as another tables entry,
                    // joined with the fixed joining string.
                    this.tableCount++;
                    this.tables[this.tableCount] = this.tokens[itemStart];
                    for (int item = itemStart + 1; item <= index - 1; item++)
                    {
                        this.tables[this.tableCount] = string.Concat(this.tables[this.tableCount], p.a(-2072459227), this.tokens[item]);
                    }
                    if ((index + 1) == this.tokenCount)
                    {
                        // At the last token the part is the rest of sqlText including that token;
                        // continue then lets the loop run out.
                        this.fromPart = this.sqlText.Substring(clauseStart, this.sqlText.Length - clauseStart);
                        continue;
                    }
                    // Otherwise the part stops before the keyword, and the next clause starts
                    // after the keyword, and after its second word too when skip is 1.
                    this.fromPart = this.sqlText.Substring(clauseStart, (this.tokenStarts[index] - clauseStart) - 1);
                    itemStart = (index + 1) + skip;
                    clauseStart = this.tokenStarts[itemStart];
                }
                else if (state == p.a(-2072475388))
                {
                    // The state that fills wherePart can move only to groupByPart's or
                    // orderByPart's state, and its text is cut by the same rules as the from part.
                    lower = this.tokens[index].ToLower();
                    if (lower == p.a(-2072475336))
                    {
                        if (this.tokens[index + 1].ToLower() == p.a(-2072475290))
                        {
                            clauseEnded = true;
                            state = p.a(-2072475336);
                            skip = 1;
                        }
                    }
                    else if (lower == p.a(-2072475357))
                    {
                        if (this.tokens[index + 1].ToLower() == p.a(-2072475290))
                        {
                            clauseEnded = true;
                            state = p.a(-2072475357);
                            skip = 1;
                        }
                    }
                    if ((index + 1) == this.tokenCount)
                    {
                        clauseEnded = true;
                    }
                    if (!clauseEnded)
                    {
                        continue;
                    }
                    // itemStart skips the keyword and, when skip is 1, its second word.
                    itemStart = (index + 1) + skip;
                    if ((index + 1) == this.tokenCount)
                    {
                        this.wherePart = this.sqlText.Substring(clauseStart, this.sqlText.Length - clauseStart);
                        continue;
                    }
                    this.wherePart = this.sqlText.Substring(clauseStart, (this.tokenStarts[index] - clauseStart) - 1);
                    clauseStart = this.tokenStarts[itemStart];
                }
                else if (state == p.a(-2072475336))
                {
                    // From groupByPart's state, havingPart's keyword is a single token (skip 0),
                    // while orderByPart's keyword needs the fixed second word.
                    lower = this.tokens[index].ToLower();
                    if (lower == p.a(-2072475348))
                    {
                        clauseEnded = true;
                        state = p.a(-2072475348);
                        skip = 0;
                    }
                    else if (lower == p.a(-2072475357))
                    {
                        if (this.tokens[index + 1].ToLower() == p.a(-2072475290))
                        {
                            clauseEnded = true;
                            state = p.a(-2072475357);
                            skip = 1;
                        }
                    }
                    if ((index + 1) == this.tokenCount)
                    {
                        clauseEnded = true;
                    }
                    if (!clauseEnded)
                    {
                        continue;
                    }
                    itemStart = (index + 1) + skip;
                    if ((index + 1) == this.tokenCount)
                    {
                        this.groupByPart = this.sqlText.Substring(clauseStart, this.sqlText.Length - clauseStart);
                        continue;
                    }
                    this.groupByPart = this.sqlText.Substring(clauseStart, (this.tokenStarts[index] - clauseStart) - 1);
                    clauseStart = this.tokenStarts[itemStart];
                }
                else if (state == p.a(-2072475348))
                {
                    // From havingPart's state, only orderByPart's two-token keyword is accepted.
                    if ((this.tokens[index].ToLower() == p.a(-2072475357)) && (this.tokens[index + 1].ToLower() == p.a(-2072475290)))
                    {
                        clauseEnded = true;
                        state = p.a(-2072475357);
                        skip = 1;
                    }
                    if ((index + 1) == this.tokenCount)
                    {
                        clauseEnded = true;
                    }
                    if (!clauseEnded)
                    {
                        continue;
                    }
                    itemStart = (index + 1) + skip;
                    if ((index + 1) == this.tokenCount)
                    {
                        this.havingPart = this.sqlText.Substring(clauseStart, this.sqlText.Length - clauseStart);
                        continue;
                    }
                    this.havingPart = this.sqlText.Substring(clauseStart, (this.tokenStarts[index] - clauseStart) - 1);
                    clauseStart = this.tokenStarts[itemStart];
                }
                else if (state == p.a(-2072475357))
                {
                    // orderByPart is the last clause: nothing is cut until the last token, and
                    // then the rest of sqlText is taken.
                    if ((index + 1) == this.tokenCount)
                    {
                        this.orderByPart = this.sqlText.Substring(clauseStart, this.sqlText.Length - clauseStart);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Splits sqlText by calling NextToken repeatedly from offset 0 until the returned offset
        /// reaches the end. Both arrays grow by 10 when full and keep one spare slot: for 15 tokens
        /// they go from no capacity to 10 (length 11) at the first token and to 20 (length 21) at
        /// the eleventh. Capacity is read from the existing tokens array, so space from an earlier
        /// call is reused without clearing.
        /// </summary>
        private short Tokenize()
        {
            this.tokenCount = 0;
            int length = this.sqlText.Length;
            int position = 0;
            string token = null;
            token = string.Empty;
            int capacity;
            if (this.tokens == null)
            {
                capacity = 0;
            }
            else
            {
                capacity = this.tokens.Length;
            }
            while (position < length)
            {
                if (this.tokenCount >= capacity)
                {
                    capacity += 10;
                    global::System.Array.Resize<int>(ref this.tokenStarts, capacity + 1);
                    global::System.Array.Resize<string>(ref this.tokens, capacity + 1);
                }
                this.tokenStarts[this.tokenCount] = position;
                position = this.NextToken(position, ref token);
                this.tokens[this.tokenCount] = token;
                this.tokenCount++;
            }
            return 1;
        }

        /// <summary>
        /// Returns the offset where the next scan should start and puts the token text in token.
        /// Leading whitespace is skipped but start stays at the original offset, so
        /// GYstring.of_trim and Trim are applied to the slice. Nested and quoted spans are consumed
        /// whole, so a separator or whitespace inside them does not end the token.
        /// </summary>
        private int NextToken(int position, ref string token)
        {
            string str;
            int length = this.sqlText.Length;
            string next;
            int start = 0;
            start = position;
            for (; position < length; position++)
            {
                str = this.sqlText.Substring(position, 1);
                if (!GYstring.of_IsWhiteSpace(str))
                {
                    break;
                }
            }
            for (; position < length; position++)
            {
                str = this.sqlText.Substring(position, 1);
                // An opening marker starts a depth count that runs until the matching closing
                // marker, so nested pairs stay inside one token.
                if (str == p.a(-2072458992))
                {
                    int depth = 1;
                    while ((position <= length) & (depth > 0))
                    {
                        position++;
                        next = this.sqlText.Substring(position, 1);
                        if (next == p.a(-2072458992))
                        {
                            depth++;
                        }
                        else if (next == p.a(-2072458403))
                        {
                            depth--;
                        }
                    }
                    continue;
                }
                // When this character is followed by a fixed second character, the scan jumps
                // ahead to a fixed two-character terminator; otherwise scanning goes on past both
                // characters.
                if (str == p.a(-2072458309))
                {
                    position++;
                    next = this.sqlText.Substring(position, 1);
                    if (next != p.a(-2072458365))
                    {
                        continue;
                    }
                    while (position < (length - 2))
                    {
                        position++;
                        if (this.sqlText.Substring(position, 2) == p.a(-2072450374))
                        {
                            break;
                        }
                    }
                    continue;
                }
                // A doubled fixed character makes the scan consume everything up to a fixed end
                // character.
                if (str == p.a(-2072458317))
                {
                    position++;
                    next = this.sqlText.Substring(position, 1);
                    if (next == p.a(-2072458317))
                    {
                        while (position < length - 1)
                        {
                            position++;
                            next = this.sqlText.Substring(position, 1);
                            if (next == p.a(-2072459219))
                            {
                                break;
                            }
                        }
                    }
                    continue;
                }
                // A quote character makes the scan consume everything up to the matching quote. If
                // the text ends first, Substring throws, next becomes empty, the loop stops at the
                // end, and the for increment leaves position at length + 1.
                if (str == p.a(-2072458777))
                {
                    while (position < length)
                    {
                        position++;
                        try
                        {
                            next = this.sqlText.Substring(position, 1);
                        }
                        catch
                        {
                            next = string.Empty;
                        }
                        if (next == p.a(-2072458777))
                        {
                            break;
                        }
                    }
                    continue;
                }
                // The separator character or whitespace ends the token; position moves past it so
                // that the next scan starts after it.
                if (str == p.a(-2072458763))
                {
                    position++;
                    break;
                }
                if (GYstring.of_IsWhiteSpace(str))
                {
                    position++;
                    break;
                }
            }
            // A position past the end follows an unterminated quoted span; the slice is clipped to
            // the end of the text.
            if ((position > this.sqlText.Length))
            {
                token = GYstring.of_trim(this.sqlText.Substring(start, (position - 1) - start)).Trim();
            }
            else if (position == this.sqlText.Length)
            {
                // At the end of the text the slice keeps every character up to the end.
                token = GYstring.of_trim(this.sqlText.Substring(start, position - start)).Trim();
            }
            else
            {
                // Otherwise the character that ended the token (the separator or whitespace) is
                // dropped.
                token = GYstring.of_trim(this.sqlText.Substring(start, (position - start) - 1)).Trim();
            }
            return position;
        }

        /// <summary>
        /// Registers or replaces a named extra condition and returns its slot index, or -1 when
        /// GYstring.of_length reports fewer than 3 for as_where. Names are trimmed and lower-cased.
        /// An enabled entry with the same name is overwritten; otherwise a new slot is appended, so
        /// a disabled entry with that name is not reused. A where text that passes the length check
        /// but trims to empty is stored disabled.
        /// </summary>
        public int of_add_ons(string as_name, string as_where)
        {
            if (GYstring.of_length(as_where) < 3)
            {
                return -1;
            }
            int length = 0;
            if (this.addOnNames == null)
            {
                length = 0;
            }
            else
            {
                length = this.addOnNames.Length;
            }
            // All three arrays grow together by 10 with one spare slot, as in Tokenize, so they
            // keep the same length.
            if (this.addOnCount >= length)
            {
                length += 10;
                global::System.Array.Resize<string>(ref this.addOnNames, length + 1);
                global::System.Array.Resize<string>(ref this.addOnWheres, length + 1);
                global::System.Array.Resize<bool>(ref this.addOnEnabled, length + 1);
            }
            as_name = as_name.Trim().ToLower();
            int index = 0;
            index = this.FindAddOn(as_name);
            if (index < 0)
            {
                index = this.addOnCount;
                this.addOnCount++;
            }
            this.addOnNames[index] = as_name;
            this.addOnWheres[index] = as_where;
            if (as_where.Trim().Length == 0)
            {
                this.addOnEnabled[index] = false;
            }
            else
            {
                this.addOnEnabled[index] = true;
            }
            return index;
        }

        /// <summary>
        /// Linear search over the used slots that returns the index only for an enabled entry with
        /// the given name, and -1 otherwise.
        /// </summary>
        private short FindAddOn(string name)
        {
            name = name.Trim().ToLower();
            if (this.addOnCount < 1)
            {
                return -1;
            }
            short num = 0;
            num = 0;
            while (num <= (this.addOnCount - 1))
            {
                if (this.addOnNames[num] == name)
                {
                    if (this.addOnEnabled[num])
                    {
                        return num;
                    }
                }
                num = (short)(num + 1);
            }
            return -1;
        }

        /// <summary>
        /// Rebuilds the statement from the parsed parts: an empty as_partSelect uses the parsed
        /// selectPart, and ai_top 0 uses defaultTop. Enabled add-ons are joined onto the where
        /// part, then the group-by, having and order-by parts are appended unless ignored, each
        /// after a fixed clause string.
        /// </summary>
        public string of_GetSQLselect_bypart(string as_partSelect = "", int ai_top = 0)
        {
            if (string.IsNullOrEmpty(as_partSelect))
            {
                as_partSelect = this.selectPart;
            }
            if (ai_top == 0)
            {
                ai_top = this.defaultTop;
            }
            // ApplyTableFilter runs first so that any add-on it registers is included below.
            this.ApplyTableFilter();
            // These parts are still null if of_SetSQL was never called; making them empty keeps
            // the Trim calls below from throwing.
            if (this.groupByPart == null)
            {
                this.groupByPart = string.Empty;
            }
            if (this.wherePart == null)
            {
                this.wherePart = string.Empty;
            }
            if (this.havingPart == null)
            {
                this.havingPart = string.Empty;
            }
            if (this.orderByPart == null)
            {
                this.orderByPart = string.Empty;
            }
            string str = null;
            str = this.wherePart;
            for (short i = 0; i <= (this.addOnCount - 1); i = (short)(i + 1))
            {
                if (this.addOnEnabled[i])
                {
                    short num = i;
                    // With no where text yet, the add-on alone becomes the condition, wrapped in
                    // the nesting markers.
                    if (str.Trim().Length == 0)
                    {
                        str = p.a(-2072458992) + this.addOnWheres[num] + p.a(-2072458403);
                        continue;
                    }
                    // When the original where part contains a standalone "or" in any case, it is
                    // wrapped once in the nesting markers before the first add-on is joined; after
                    // that str no longer equals wherePart, so later add-ons are appended directly.
                    // Example: with two add-ons, the original is wrapped and the first add-on
                    // appended, then the second is appended.
                    if (str == this.wherePart && Regex.IsMatch(str, @"\bor\b", RegexOptions.IgnoreCase))
                    {
                        str = p.a(-2072458992) + str + p.a(-2072458983) + p.a(-2072458403);
                    }
                    // Each add-on is appended with fixed connecting strings before it and a fixed
                    // closing string after it.
                    str = str + p.a(-2072458983) + p.a(-2072475246) + this.addOnWheres[num] + p.a(-2072444982);
                }
            }
            if (str == null)
            {
                str = string.Empty;
            }
            string str2 = string.Empty;
            if (str.Trim().Length > 0)
            {
                // A fixed clause string is prefixed only when a condition exists, and lastWhere
                // keeps that condition.
                str2 = str2 + p.a(-2072475262) + str;
                this.lastWhere = str;
            }
            if ((this.groupByPart.Trim().Length > 0) & !this.ignoreGroupBy)
            {
                str2 = str2 + p.a(-2072475214) + this.groupByPart;
            }
            if ((this.havingPart.Trim().Length > 0) & !this.ignoreGroupBy)
            {
                str2 = str2 + p.a(-2072475169) + this.havingPart;
            }
            if ((this.orderByPart.Trim().Length > 0) & !this.ignoreOrderBy)
            {
                str2 = str2 + p.a(-2072475186) + this.orderByPart;
            }
            // An empty is_dbtype is set to a fixed default here, and the change persists for later
            // calls.
            if (string.IsNullOrEmpty(this.is_dbtype))
            {
                this.is_dbtype = p.a(-2072475141);
            }
            // For the default type the limit goes right after a fixed leading string, before the
            // select list; for any other type a fixed string and the limit are appended at the
            // end. Example: ai_top 50 puts 50 before the select list for the default type and
            // after the whole statement otherwise.
            if (this.is_dbtype == p.a(-2072475141))
            {
                if (ai_top > 0)
                {
                    return (p.a(-2072475153) + ai_top.ToString() + p.a(-2072458983) + as_partSelect + p.a(-2072475623) + this.fromPart + p.a(-2072458983) + str2);
                }
                return (p.a(-2072475634) + as_partSelect + p.a(-2072475623) + this.fromPart + p.a(-2072458983) + str2);
            }
            str2 = p.a(-2072475634) + as_partSelect + p.a(-2072475623) + this.fromPart + p.a(-2072458983) + str2;
            if (ai_top > 0)
            {
                str2 = str2 + p.a(-2072445037) + ai_top.ToString();
            }
            return str2;
        }

        /// <summary>
        /// Looks in slots 0 to tableCount for a table entry matching one of two fixed names
        /// (trimmed, lower-cased) and returns if none matches. Otherwise it takes the table's
        /// alias, or the table text when the alias is null or blank, builds an alias-prefixed
        /// condition from filter, and registers it through of_add_ons under a fixed name only when
        /// that condition is non-empty. Any exception is swallowed so that statement building goes
        /// on.
        /// </summary>
        private void ApplyTableFilter()
        {
            try
            {
                string filter = string.Empty;
                string tableName = null;
                bool found = false;
                int index = 0;
                index = 0;
                while (index <= this.tableCount)
                {
                    if (this.tables[index] != null)
                    {
                        tableName = this.tables[index].ToLower().Trim();
                        if ((tableName == p.a(-2072475586)) || (tableName == p.a(-2072475601)))
                        {
                            found = true;
                            break;
                        }
                    }
                    index++;
                }
                if (!found)
                {
                    return;
                }
                string alias = null;
                if (this.tableAliases[index] != null)
                {
                    if (this.tableAliases[index].Trim().Length > 0)
                    {
                        alias = this.tableAliases[index];
                    }
                    else
                    {
                        alias = this.tables[index];
                    }
                }
                else
                {
                    alias = this.tables[index];
                }
                string condition = string.Empty;
                if (filter.Trim().Length > 0)
                {
                    filter = filter.Trim();
                    condition = alias + p.a(-2072475559) + filter + p.a(-2072458777);
                }
                if (condition.Trim().Length > 0)
                {
                    this.of_add_ons(p.a(-2072475573), condition);
                }
            }
            catch
            {
            }
        }
    }
}
