/*
 * Turns CFQL text into syntax nodes in two stages: the constructor splits the whole text into
 * tokens ending with an End token, and recursive-descent methods then read that list through the
 * shared `_index` cursor. `Parse` reads a method body: the statement keyword, an optional ONE, the
 * parameter list, FROM, WHERE and ORDER BY. `ParseView` either returns an unparsed snippet for
 * executable views or parses a filter and ordering that follow the result tag. Expressions go down
 * by precedence: OR, AND, NOT and EXISTS, comparisons and word operators, additive,
 * multiplicative, unary minus, then primaries. Every entry point must use up all tokens, and every
 * error carries a one-based character position and the whole text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Parsing;

/// <summary>
/// Recursive-descent parser of CFQL method bodies and view bodies:
/// <c>LOAD|SEARCH|DELETE|COUNT|RAW [ONE] [(params)] [FROM source [alias]] [WHERE expr] [ORDER BY name [ASC|DESC], ...]</c>.
/// Keywords are case-insensitive.
/// </summary>
internal sealed class QueryParser
{
    /// <summary>
    /// Word tokens start with a letter or underscore; Quoted tokens are bracketed names; String
    /// tokens are literals with doubled quotes undone; Parameter tokens hold the name without its
    /// '@'; End closes the list.
    /// </summary>
    private enum TokenKind
    {
        End,
        Word,
        Quoted,
        String,
        Number,
        Parameter,
        Symbol,
    }

    private struct Token
    {
        public TokenKind Kind;
        public string Text;
        /// <summary>
        /// Index in `_text` where the token starts; for parameters, strings and bracketed names
        /// this is the prefix or quote character. It is used to slice raw text and to place error
        /// messages.
        /// </summary>
        public int Position;
    }

    private readonly Entity _entity;
    private readonly string _text;
    /// <summary>
    /// Filled once by `Tokenize` and always ends with an End token, which `Peek` and `Next` rely on
    /// so they never step past the list.
    /// </summary>
    private readonly List<Token> _tokens = new List<Token>();
    /// <summary>
    /// Cursor shared by every parse method; each method advances it past the tokens it consumes, so
    /// call order matters. It is never reset, so each parser instance parses only once.
    /// </summary>
    private int _index;

    private QueryParser(Entity entity, string text)
    {
        _entity = entity;
        // Null text is read as empty, which tokenizes to the End token alone and then fails with
        // "statement keyword expected (end of text)".
        _text = text ?? string.Empty;
        // Tokenizing in the constructor means lexical errors, such as an unterminated string, are
        // thrown before any grammar rule runs.
        Tokenize();
    }

    /// <summary>
    /// Parses a method body. With <paramref name="parametersOptional"/> a missing parameter list is
    /// accepted (ambient WHERE clauses are parsed that way).
    /// </summary>
    internal static BodyNode Parse(Entity entity, string text, bool parametersOptional)
    {
        QueryParser parser = new QueryParser(entity, text);
        return parser.ParseStatement(parametersOptional);
    }

    /// <summary>
    /// Parses a view body: executable code (kept as a snippet), or a result expression that filters
    /// and orders the view's source.
    /// </summary>
    internal static BodyNode ParseView(Entity entity, string text, bool parametersOptional)
    {
        if (text == null)
            text = string.Empty;

        // Leading whitespace is ignored so the tag tests look at the first real text.
        string trimmed = text.TrimStart();
        // An executable view body is not parsed at all: the snippet has neither method nor body,
        // and the rest of the text is ignored.
        if (trimmed.StartsWith(ModelConstants.ViewCodeExecutableTag, StringComparison.CurrentCultureIgnoreCase))
            return new SnippetBodyNode(null, null);

        // Everything before the first occurrence of the result tag is dropped; without the tag the
        // whole trimmed text is parsed as a view body.
        int tag = trimmed.IndexOf(ModelConstants.ViewCodeResultTag, StringComparison.CurrentCultureIgnoreCase);
        if (tag >= 0)
            trimmed = trimmed.Substring(tag + ModelConstants.ViewCodeResultTag.Length);

        QueryParser parser = new QueryParser(entity, trimmed);
        return parser.ParseViewBody();
    }

    #region Statements

    private BodyNode ParseStatement(bool parametersOptional)
    {
        Token first = Peek();
        if (first.Kind != TokenKind.Word)
            throw Error("statement keyword expected", first);

        string keyword = first.Text.ToUpperInvariant();
        StatementNode statement;
        switch (keyword)
        {
            case "LOAD":
                statement = new LoadStatement();
                break;
            case "SEARCH":
                statement = new SearchStatement();
                break;
            case "DELETE":
                statement = new DeleteStatement();
                break;
            case "COUNT":
                statement = new CountStatement();
                break;
            case "RAW":
                statement = new StatementNode();
                statement.IsRaw = true;
                break;
            default:
                throw Error("LOAD, SEARCH, DELETE, COUNT or RAW expected", first);
        }
        // The keyword token is consumed only after it has been recognised, so an unknown keyword
        // is reported at its own position.
        _index++;
        statement.Owner = _entity;

        LoadStatement load = statement as LoadStatement;
        // ONE is accepted only after LOAD. After SEARCH, for example, "SEARCH ONE(...)" leaves ONE
        // in place and then fails on the missing '('.
        if (load != null && IsWord("ONE"))
        {
            _index++;
            load.IsSingle = true;
        }

        // The parameter list is required unless the caller allows it to be missing or the
        // statement is RAW.
        if (IsSymbol("("))
            ParseParameters(statement.Parameters);
        else if (!parametersOptional && !statement.IsRaw)
            throw Error("'(' expected", Peek());

        if (statement.IsRaw)
        {
            // The rest of a RAW statement is store code, kept as written.
            Token next = Peek();
            // The raw text is sliced from the original string at the next token's position, so
            // spacing, quotes and brackets stay as written. For example, "RAW(@a) SELECT x FROM T"
            // gives "SELECT x FROM T". The whole text was still tokenized, so the raw part can
            // hold only characters the tokenizer accepts.
            statement.RawText = next.Kind == TokenKind.End ? string.Empty : _text.Substring(next.Position).Trim();
            return statement;
        }

        // RAW has already returned, and the other four keywords all create SelectStatement
        // subclasses, so this cast always succeeds here.
        SelectStatement select = statement as SelectStatement;
        if (IsWord("FROM"))
        {
            _index++;
            // The source is one Word or Quoted token; a dotted source name is not joined, and its
            // '.' then fails later as unexpected text.
            Token source = Next();
            if (source.Kind != TokenKind.Word && source.Kind != TokenKind.Quoted)
                throw Error("source name expected", source);
            select.Sources.Add(new SourceNode(source.Text));

            Token alias = Peek();
            // A following word becomes the alias unless it is a keyword. So "FROM Customer c WHERE
            // ..." sets alias c, while in "FROM Customer WHERE ..." WHERE stays a clause.
            if (alias.Kind == TokenKind.Word && !IsKeyword(alias.Text))
            {
                _index++;
                statement.Alias = alias.Text;
            }
        }

        if (IsWord("WHERE"))
        {
            _index++;
            statement.Where = ParseExpression();
        }

        // `ParseOrderBy` consumes ORDER itself, so the cursor is left on it here.
        if (IsWord("ORDER"))
            ParseOrderBy(select.OrderByArguments);

        Token end = Peek();
        // Any token left over makes the body invalid; this is also where a chained comparison such
        // as "a = b = c" fails, on its second '='.
        if (end.Kind != TokenKind.End)
            throw Error("unexpected text", end);

        return statement;
    }

    /// <summary>
    /// Reads an optional LOAD or SEARCH with parameters, then an optional filter and an optional
    /// ORDER BY, into a partial select body owned by the entity.
    /// </summary>
    private BodyNode ParseViewBody()
    {
        // An optional statement keyword and parameter list are read and dropped: a view filters its
        // source, it takes no parameters.
        Token first = Peek();
        // Only LOAD and SEARCH are skipped here; any other leading word is read as the start of
        // the filter expression.
        if (first.Kind == TokenKind.Word && (IsWord("LOAD") || IsWord("SEARCH")))
        {
            _index++;
            if (IsSymbol("("))
                ParseParameters(new SyntaxNodeCollection());
        }

        QueryExpression where = null;
        if (IsWord("WHERE"))
        {
            _index++;
            where = ParseExpression();
        }
        else if (Peek().Kind != TokenKind.End && !IsWord("ORDER"))
        {
            where = ParseExpression();
        }

        // The body is created before ORDER BY is read because the order arguments are added to its
        // own list.
        SqlSelectPartialBody body = new SqlSelectPartialBody(false, this, where);
        body.Owner = _entity;
        if (IsWord("ORDER"))
            ParseOrderBy(body.OrderByArguments);

        Token end = Peek();
        if (end.Kind != TokenKind.End)
            throw Error("unexpected text", end);

        return body;
    }

    /// <summary>
    /// Accepts "()", "(*)", "(**)" or a comma-separated list of "name" or "type name" entries; the
    /// caller must leave the cursor on '('.
    /// </summary>
    private void ParseParameters(SyntaxNodeCollection parameters)
    {
        Expect("(");
        if (IsSymbol(")"))
        {
            _index++;
            return;
        }

        // A single '*' gives a ParameterNode built with false, a doubled '*' one built with true,
        // and either must be followed by ')'.
        if (IsSymbol("*"))
        {
            _index++;
            bool all = false;
            if (IsSymbol("*"))
            {
                _index++;
                all = true;
            }
            parameters.Add(new ParameterNode(all));
            Expect(")");
            return;
        }

        while (true)
        {
            QueryIdentifierExpression first = ParseName();
            QueryIdentifierExpression second = null;
            Token next = Peek();
            // A second name right after the first makes the first one the type. In "int Id" the
            // node gets Id as name and int as type; in "Id" alone the type is null.
            if (next.Kind == TokenKind.Word || next.Kind == TokenKind.Quoted)
                second = ParseName();

            // "type name" or "name".
            if (second != null)
                parameters.Add(new ParameterNode(second, first));
            else
                parameters.Add(new ParameterNode(first, null));

            if (IsSymbol(","))
            {
                _index++;
                continue;
            }
            Expect(")");
            return;
        }
    }

    /// <summary>
    /// Reads one Word or Quoted token, then any ".part" segments, an optional generic argument list
    /// and an optional trailing '?'. The quoted flag comes from the first token only.
    /// </summary>
    private QueryIdentifierExpression ParseName()
    {
        Token token = Next();
        if (token.Kind != TokenKind.Word && token.Kind != TokenKind.Quoted)
            throw Error("name expected", token);

        StringBuilder name = new StringBuilder(token.Text);
        bool quoted = token.Kind == TokenKind.Quoted;

        // Dotted names (type names, property paths).
        while (IsSymbol("."))
        {
            _index++;
            Token part = Next();
            if (part.Kind != TokenKind.Word && part.Kind != TokenKind.Quoted)
                throw Error("name expected after '.'", part);
            name.Append('.').Append(part.Text);
        }

        // Generic type arguments, e.g. Nullable<int>.
        if (IsSymbol("<") && _index + 1 < _tokens.Count && _tokens[_index + 1].Kind == TokenKind.Word)
        {
            int start = Peek().Position;
            int depth = 0;
            while (Peek().Kind != TokenKind.End)
            {
                Token t = Next();
                if (t.Text == "<") depth++;
                else if (t.Text == ">") depth--;
                else if (t.Text == ">>") depth -= 2;
                if (depth <= 0)
                {
                    // The text from '<' to the closing '>' is copied from the source with spaces
                    // removed. For example, "Nullable< int >" gains "<int>" and becomes
                    // "Nullable<int>".
                    name.Append(_text.Substring(start, t.Position + t.Text.Length - start).Replace(" ", string.Empty));
                    break;
                }
            }
        }

        QueryIdentifierExpression identifier = new QueryIdentifierExpression(name.ToString(), quoted);
        // A trailing '?' marks the name as nullable, as in the parameter type "int?".
        if (IsSymbol("?"))
        {
            _index++;
            identifier.IsNullable = true;
        }
        return identifier;
    }

    /// <summary>
    /// Must be called with the cursor on ORDER; it consumes ORDER BY and then comma-separated
    /// names, each defaulting to ascending unless ASC or DESC follows.
    /// </summary>
    private void ParseOrderBy(List<OrderByArgument> arguments)
    {
        _index++;
        if (!IsWord("BY"))
            throw Error("BY expected", Peek());
        _index++;

        while (true)
        {
            QueryIdentifierExpression name = ParseName();
            GalreTo.Model.Persistence.OrderByDirection direction = GalreTo.Model.Persistence.OrderByDirection.Ascending;
            if (IsWord("ASC"))
                _index++;
            else if (IsWord("DESC"))
            {
                _index++;
                direction = GalreTo.Model.Persistence.OrderByDirection.Descending;
            }
            arguments.Add(new OrderByArgument(name, direction));

            if (!IsSymbol(","))
                return;
            _index++;
        }
    }

    #endregion

    #region Expressions

    /// <summary>
    /// Lowest precedence and left-associative: "a OR b OR c" becomes ((a OR b) OR c). '||' is read
    /// the same as OR.
    /// </summary>
    private QueryExpression ParseExpression()
    {
        QueryExpression left = ParseAnd();
        while (IsWord("OR") || IsSymbol("||"))
        {
            _index++;
            left = new QueryExpression(left, ExpressionType.Or, ParseAnd());
        }
        return left;
    }

    /// <summary>
    /// AND binds tighter than OR, so "a OR b AND c" groups as a OR (b AND c); '&amp;&amp;' is read
    /// the same as AND.
    /// </summary>
    private QueryExpression ParseAnd()
    {
        QueryExpression left = ParseNot();
        while (IsWord("AND") || IsSymbol("&&"))
        {
            _index++;
            left = new QueryExpression(left, ExpressionType.And, ParseNot());
        }
        return left;
    }

    private QueryExpression ParseNot()
    {
        // NOT recurses on itself and binds tighter than AND, so "NOT a AND b" is (NOT a) AND b.
        if (IsWord("NOT") || IsSymbol("!"))
        {
            _index++;
            return new QueryExpression(ParseNot(), ExpressionType.Not, null);
        }
        if (IsWord("EXISTS"))
        {
            _index++;
            // EXISTS takes an additive operand, not a comparison, so "EXISTS x = 1" applies EXISTS
            // to x and then fails on the leftover "= 1".
            return new QueryExpression(ParseAdditive(), ExpressionType.Exists, null);
        }
        return ParseComparison();
    }

    /// <summary>
    /// Reads at most one comparison or word operator after an additive operand; a symbol that is
    /// not an operator, such as ')' or ',', ends the expression and is left for the caller.
    /// </summary>
    private QueryExpression ParseComparison()
    {
        QueryExpression left = ParseAdditive();
        Token op = Peek();

        if (op.Kind == TokenKind.Symbol)
        {
            ExpressionType type;
            switch (op.Text)
            {
                case "=":
                case "==":
                    type = ExpressionType.Equals;
                    break;
                case "<>":
                case "!=":
                    type = ExpressionType.NotEquals;
                    break;
                case ">":
                    type = ExpressionType.IsGreaterThan;
                    break;
                case ">=":
                    type = ExpressionType.IsGreaterThanOrEqualTo;
                    break;
                case "<":
                    type = ExpressionType.IsLesserThan;
                    break;
                case "<=":
                    type = ExpressionType.IsLesserThanOrEqualTo;
                    break;
                default:
                    return left;
            }
            _index++;
            return new QueryExpression(left, type, ParseAdditive());
        }

        if (op.Kind != TokenKind.Word)
            return left;

        bool negate = false;
        // NOT counts as negation here only when the next word is one of these operators; FREETEXT
        // is not among them.
        if (IsWord("NOT") && _index + 1 < _tokens.Count && _tokens[_index + 1].Kind == TokenKind.Word)
        {
            string after = _tokens[_index + 1].Text.ToUpperInvariant();
            if (after == "IN" || after == "LIKE" || after == "CONTAINS" || after == "STARTSWITH" || after == "ENDSWITH" || after == "BETWEEN")
            {
                _index++;
                negate = true;
            }
        }

        QueryExpression result;
        switch (Peek().Text.ToUpperInvariant())
        {
            case "IS":
                _index++;
                bool not = false;
                if (IsWord("NOT"))
                {
                    _index++;
                    not = true;
                }
                if (!IsWord("NULL"))
                    throw Error("NULL expected", Peek());
                _index++;
                // x IS NOT NULL is the existence test; x IS NULL its negation.
                result = new QueryExpression(left, ExpressionType.Exists, null);
                return not ? result : new QueryExpression(result, ExpressionType.Not, null);

            case "IN":
                _index++;
                // IN takes either a parenthesized list or a single primary.
                result = new QueryExpression(left, ExpressionType.In, ParseTupleOrPrimary());
                break;

            case "LIKE":
                _index++;
                result = new QueryExpression(left, ExpressionType.Like, ParseAdditive());
                break;

            case "CONTAINS":
                _index++;
                result = new QueryExpression(left, ExpressionType.Contains, ParseAdditive());
                break;

            case "STARTSWITH":
                _index++;
                result = new QueryExpression(left, ExpressionType.StartsWith, ParseAdditive());
                break;

            case "ENDSWITH":
                _index++;
                result = new QueryExpression(left, ExpressionType.EndsWith, ParseAdditive());
                break;

            case "FREETEXT":
                _index++;
                result = new QueryExpression(left, ExpressionType.FreeText, ParseAdditive());
                break;

            case "BETWEEN":
                _index++;
                QueryExpression low = ParseAdditive();
                // The AND after the low bound is consumed here, before ParseAnd could see it,
                // because additive parsing never consumes words.
                if (!IsWord("AND"))
                    throw Error("AND expected", Peek());
                _index++;
                QueryExpression high = ParseAdditive();
                // "x BETWEEN 1 AND 10" becomes (x >= 1) And (x <= 10), with the same left node
                // object used as the operand of both comparisons.
                result = new QueryExpression(
                    new QueryExpression(left, ExpressionType.IsGreaterThanOrEqualTo, low),
                    ExpressionType.And,
                    new QueryExpression(left, ExpressionType.IsLesserThanOrEqualTo, high));
                break;

            default:
                return left;
        }

        // A NOT that was taken before IN, LIKE, CONTAINS, STARTSWITH, ENDSWITH or BETWEEN wraps
        // the whole result.
        return negate ? new QueryExpression(result, ExpressionType.Not, null) : result;
    }

    private QueryExpression ParseTupleOrPrimary()
    {
        if (!IsSymbol("("))
            return ParsePrimary();

        _index++;
        QueryTupleExpression tuple = new QueryTupleExpression();
        // "()" gives an empty tuple. Elements are additive expressions, so comparisons are not
        // allowed inside the list.
        if (!IsSymbol(")"))
        {
            while (true)
            {
                tuple.Expressions.Add(ParseAdditive());
                if (!IsSymbol(","))
                    break;
                _index++;
            }
        }
        Expect(")");
        return tuple;
    }

    /// <summary>
    /// '+', '-', '|' and '&amp;' share one level and are left-associative: "a - b + c" becomes ((a
    /// - b) + c).
    /// </summary>
    private QueryExpression ParseAdditive()
    {
        QueryExpression left = ParseMultiplicative();
        while (true)
        {
            ExpressionType type;
            if (IsSymbol("+")) type = ExpressionType.Add;
            else if (IsSymbol("-")) type = ExpressionType.Substract;
            else if (IsSymbol("|")) type = ExpressionType.BitwiseOr;
            else if (IsSymbol("&")) type = ExpressionType.BitwiseAnd;
            else return left;
            _index++;
            left = new QueryExpression(left, type, ParseMultiplicative());
        }
    }

    /// <summary>
    /// '*' and '/' bind tighter than the additive level, so "a + b * c" groups as a + (b * c).
    /// </summary>
    private QueryExpression ParseMultiplicative()
    {
        QueryExpression left = ParseUnary();
        while (true)
        {
            ExpressionType type;
            if (IsSymbol("*")) type = ExpressionType.Multiply;
            else if (IsSymbol("/")) type = ExpressionType.Divide;
            else return left;
            _index++;
            left = new QueryExpression(left, type, ParseUnary());
        }
    }

    private QueryExpression ParseUnary()
    {
        // Unary minus is right-recursive: "--x" becomes Negate(Negate(x)). Number tokens are never
        // signed, so "-5" becomes Negate(5).
        if (IsSymbol("-"))
        {
            _index++;
            return new QueryExpression(ParseUnary(), ExpressionType.Negate, null);
        }
        return ParsePrimary();
    }

    private QueryExpression ParsePrimary()
    {
        Token token = Peek();
        switch (token.Kind)
        {
            case TokenKind.Symbol:
                if (token.Text == "(")
                {
                    _index++;
                    // A parenthesized group restarts at the OR level, so any full expression can
                    // be nested.
                    QueryExpression inner = ParseExpression();
                    Expect(")");
                    return inner;
                }
                if (token.Text == "$")
                {
                    // Built-in functions keep their prefix: the persistence layer recognises them by it.
                    _index++;
                    Token name = Next();
                    if (name.Kind != TokenKind.Word)
                        throw Error("function name expected", name);
                    // The '$' itself is dropped and replaced by the prefix constant in front of
                    // the function name.
                    return new QueryIdentifierExpression(ModelConstants.CrudFunctionPrefix + name.Text, false);
                }
                throw Error("expression expected", token);

            case TokenKind.Parameter:
                _index++;
                // The parameter name has no '@', since the tokenizer has already removed it.
                return new QueryParameterExpression(new QueryIdentifierExpression(token.Text));

            case TokenKind.String:
                _index++;
                return new QueryValueExpression(token.Text);

            case TokenKind.Number:
                _index++;
                // A number with a decimal point becomes a decimal. Otherwise it is parsed as a
                // long and narrowed to int when it fits: "42" gives int, "3000000000" gives long.
                // A value beyond the range of long throws from long.Parse, not as a parser error.
                if (token.Text.IndexOf('.') >= 0)
                    return new QueryValueExpression(decimal.Parse(token.Text, CultureInfo.InvariantCulture));
                long number = long.Parse(token.Text, CultureInfo.InvariantCulture);
                if (number >= int.MinValue && number <= int.MaxValue)
                    return new QueryValueExpression((int)number);
                return new QueryValueExpression(number);

            case TokenKind.Word:
                string upper = token.Text.ToUpperInvariant();
                // TRUE, FALSE and NULL are case-insensitive literals; any other word is read as a
                // possibly dotted name.
                if (upper == "TRUE" || upper == "FALSE")
                {
                    _index++;
                    return new QueryValueExpression(upper == "TRUE");
                }
                if (upper == "NULL")
                {
                    _index++;
                    return new QueryValueExpression(null);
                }
                return ParseName();

            case TokenKind.Quoted:
                return ParseName();

            default:
                throw Error("expression expected", token);
        }
    }

    #endregion

    #region Tokens

    /// <summary>
    /// Consulted only by `IsKeyword`, which stops one of these words from being taken as a FROM
    /// alias.
    /// </summary>
    private static readonly string[] Keywords = { "LOAD", "ONE", "SEARCH", "DELETE", "COUNT", "RAW", "FROM", "WHERE", "ORDER", "BY", "ASC", "DESC", "AND", "OR", "NOT", "IN", "IS", "NULL", "LIKE", "EXISTS", "BETWEEN", "CONTAINS", "STARTSWITH", "ENDSWITH", "FREETEXT", "TRUE", "FALSE" };

    private static bool IsKeyword(string text)
    {
        return Array.IndexOf(Keywords, text.ToUpperInvariant()) >= 0;
    }

    private void Tokenize()
    {
        int i = 0;
        while (i < _text.Length)
        {
            char c = _text[i];
            if (char.IsWhiteSpace(c))
            {
                i++;
                continue;
            }

            int start = i;
            // Words continue over letters, digits and underscores. '.' is a separate symbol, so
            // dotted names are joined later by `ParseName`.
            if (char.IsLetter(c) || c == '_')
            {
                while (i < _text.Length && (char.IsLetterOrDigit(_text[i]) || _text[i] == '_'))
                    i++;
                Add(TokenKind.Word, _text.Substring(start, i - start), start);
            }
            else if (char.IsDigit(c))
            {
                while (i < _text.Length && char.IsDigit(_text[i]))
                    i++;
                // A point is part of a number only when a digit follows, so "1." tokenizes as the
                // number 1 and then the symbol '.'. There are no exponents or signs.
                if (i + 1 < _text.Length && _text[i] == '.' && char.IsDigit(_text[i + 1]))
                {
                    i++;
                    while (i < _text.Length && char.IsDigit(_text[i]))
                        i++;
                }
                Add(TokenKind.Number, _text.Substring(start, i - start), start);
            }
            else if (c == '@')
            {
                i++;
                while (i < _text.Length && (char.IsLetterOrDigit(_text[i]) || _text[i] == '_'))
                    i++;
                // A lone '@' with no name character after it is an error reported at the '@'.
                if (i == start + 1)
                    throw Fail("parameter name expected", start);
                Add(TokenKind.Parameter, _text.Substring(start + 1, i - start - 1), start);
            }
            else if (c == '\'' || c == '"')
            {
                // Quotes are doubled inside a string.
                StringBuilder sb = new StringBuilder();
                i++;
                while (true)
                {
                    if (i >= _text.Length)
                        throw Fail("unterminated string", start);
                    // Either quote character opens a string, and only the same character closes
                    // it. Doubling it inserts one quote: 'O''Neil' gives O'Neil. Double-quoted
                    // text is a string literal, not a name.
                    if (_text[i] == c)
                    {
                        if (i + 1 < _text.Length && _text[i + 1] == c)
                        {
                            sb.Append(c);
                            i += 2;
                            continue;
                        }
                        i++;
                        break;
                    }
                    sb.Append(_text[i++]);
                }
                Add(TokenKind.String, sb.ToString(), start);
            }
            else if (c == '[')
            {
                // The first ']' always ends a bracketed name, with no escaping: "[Order Date]"
                // gives the Quoted token "Order Date".
                int close = _text.IndexOf(']', i + 1);
                if (close < 0)
                    throw Fail("']' expected", start);
                Add(TokenKind.Quoted, _text.Substring(i + 1, close - i - 1), start);
                i = close + 1;
            }
            else
            {
                string two = i + 1 < _text.Length ? _text.Substring(i, 2) : null;
                // Two-character operators are tried first so that "<=" or "&&" is not split into
                // two symbols.
                if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "==" || two == "&&" || two == "||")
                {
                    Add(TokenKind.Symbol, two, start);
                    i += 2;
                }
                else if ("()=<>,.+-*/%&|!?$".IndexOf(c) >= 0)
                {
                    Add(TokenKind.Symbol, c.ToString(), start);
                    i++;
                }
                else
                    throw Fail("unexpected character '" + c + "'", start);
            }
        }
        // The End sentinel sits at the text length, so errors at the end of the text report the
        // position just past the last character.
        Add(TokenKind.End, string.Empty, _text.Length);
    }

    private void Add(TokenKind kind, string text, int position)
    {
        Token token = new Token();
        token.Kind = kind;
        token.Text = text;
        token.Position = position;
        _tokens.Add(token);
    }

    private Token Peek()
    {
        // Reading past the end keeps returning the End token instead of throwing.
        return _tokens[Math.Min(_index, _tokens.Count - 1)];
    }

    private Token Next()
    {
        Token token = Peek();
        // `Next` never moves the cursor beyond End, so loops that call it stop safely on End.
        if (_index < _tokens.Count - 1)
            _index++;
        return token;
    }

    private bool IsWord(string keyword)
    {
        Token token = Peek();
        // Case-insensitive match on Word tokens only, so a bracketed [WHERE] is always a name and
        // never a keyword.
        return token.Kind == TokenKind.Word && string.Equals(token.Text, keyword, StringComparison.OrdinalIgnoreCase);
    }

    private bool IsSymbol(string symbol)
    {
        Token token = Peek();
        return token.Kind == TokenKind.Symbol && token.Text == symbol;
    }

    private void Expect(string symbol)
    {
        if (!IsSymbol(symbol))
            throw Error("'" + symbol + "' expected", Peek());
        _index++;
    }

    private string Message(string what, int position)
    {
        // Positions are shown one-based, so an error at index 0 reads "at position 1".
        return string.Format(CultureInfo.CurrentCulture, "{0} at position {1} in '{2}'", what, position + 1, _text);
    }

    private CodeFluentParserException Error(string what, Token token)
    {
        // An error on the End token gains an "(end of text)" suffix, since its position points
        // past the text.
        return Fail(token.Kind == TokenKind.End ? what + " (end of text)" : what, token.Position);
    }

    private CodeFluentParserException Fail(string what, int position)
    {
        return new CodeFluentParserException(Message(what, position), 1, position + 1, null);
    }

    #endregion
}
