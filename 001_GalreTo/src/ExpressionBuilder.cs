/*
 * Turns expression text into a tree of semantic nodes by driving a table-driven token parser over
 * a grammar loaded from an embedded assembly resource. The grammar table and a rule-name-to-index
 * map are static, built lazily on first use, and shared by every parse. ParseExpression runs the
 * parser loop: token events set a semantic value for certain terminals, reduction events go to
 * Reduce, which folds the child values of a rule into one value, and acceptance returns the root.
 * Error outcomes become CodeFluentParserException, either thrown or passed to Project.Throw.
 * IsWellFormed runs the same loop only to see whether either of two particular rules gets reduced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Parsing;
using GalreTo.Runtime.Utilities;

/// <summary>
/// Holds only static members and static caches, so every caller in the process shares the same
/// grammar table and rule map.
/// </summary>
internal class ExpressionBuilder
{
    #region Internal

    /// <summary>
    /// Stays null until GetGrammarTable has read the resource successfully; after that every parser
    /// built here reuses this one instance.
    /// </summary>
    private static GrammarTable InternalGrammarTable;

    /// <summary>
    /// Maps each reduced rule name (without its first and last characters) to the case number used
    /// in the switch in Reduce. It is filled on the first reduction and never rebuilt.
    /// </summary>
    private static Dictionary<string, int> RuleIndexes;

    /// <summary>
    /// Text ids whose looked-up strings are rule names. The position of an id in this array is the
    /// case number it gets in Reduce: the first entry maps to case 0 and the last of the 61 entries
    /// to case 60. Inserting, removing or reordering an entry therefore moves every later rule to
    /// different handling code. Two ids that resolve to the same text would make Dictionary.Add
    /// throw while the map is being built.
    /// </summary>
    private static readonly int[] RuleNameIds =
    {
        688, 1507, 142, 400, 2207, 1418, 3310, 566, 2209, 2590,
        1348, 1531, 3144, 2780, 343, 240, 1522, 138, 3141, 310,
        3116, 1904, 2010, 1124, 2905, 207, 2570, 269, 2005, 3140,
        336, 1984, 544, 228, 374, 1065, 2100, 1438, 1122, 430,
        1461, 1916, 300, 1005, 1619, 1324, 1929, 2837, 293, 1405,
        702, 1398, 1301, 2199, 1331, 3360, 267, 366, 1927, 1605,
        2730
    };

    /// <summary>
    /// Every literal string in this class, including resource names, symbol names, rule names and
    /// message keys, comes from this lookup by numeric id against the executing assembly.
    /// </summary>
    private static string GetText(int id)
    {
        return SytaRa.License.Handler.GetValue<string>(id, Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// Double-checked lazy load: the unlocked null test skips the lock once the table exists, and
    /// the second test inside the lock keeps a thread that waited from loading the table again.
    /// </summary>
    private static GrammarTable GetGrammarTable()
    {
        if (ExpressionBuilder.InternalGrammarTable == null)
        {
            lock (typeof(ExpressionBuilder))
            {
                if (ExpressionBuilder.InternalGrammarTable == null)
                {
                    // The resource name is the assembly's simple name plus one of two suffixes.
                    // Project.CfqlAllowsNonLatinCharacters is read only here, during the first
                    // load, so changing it after the table is cached has no effect on later
                    // parses.
                    string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
                    string name = Project.CfqlAllowsNonLatinCharacters
                        ? assemblyName + ExpressionBuilder.GetText(1453)
                        : assemblyName + ExpressionBuilder.GetText(3347);

                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
                    {
                        // A missing resource fails with an exception that gives both the resource
                        // name that was tried and the assembly's full name.
                        if (stream == null)
                            throw new CodeFluentException(ErrorMessages.Format(ExpressionBuilder.GetText(281), name, Assembly.GetExecutingAssembly().FullName));

                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // The field is set only after the GrammarTable constructor has
                            // finished reading. If reading throws, the field stays null and the
                            // next call tries the load again.
                            ExpressionBuilder.InternalGrammarTable = new GrammarTable(reader);
                        }
                    }
                }
            }
        }
        return ExpressionBuilder.InternalGrammarTable;
    }

    /// <summary>
    /// Collects the string form of each symbol reported by TraceSymbols. These strings are attached
    /// to parser exceptions as extra detail.
    /// </summary>
    internal static string[] GetParseErrors(TokenParser p)
    {
        List<string> traces = new List<string>();

        // Any exception during tracing is swallowed, so the result can be partial or empty. The
        // caller is already building an error and must not fail again here.
        try
        {
            foreach (GrammarSymbol symbol in p.TraceSymbols())
            {
                traces.Add(symbol.ToString());
            }
        }
        catch
        {
        }

        return traces.ToArray();
    }

    /// <summary>
    /// Null or empty text returns false without creating a parser.
    /// </summary>
    internal static bool IsWellFormed(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;

        using (TextReader reader = new StringReader(text))
        {
            // The table is fetched through GetGrammarTable, which loads it on the first call.
            TokenParser p = new TokenParser(reader, ExpressionBuilder.GetGrammarTable());
            // IgnoreUnknownRules is set as in ParseExpression, so this check sees the same stream
            // of parse results that a real parse would.
            p.IgnoreUnknownRules = true;
            Precedence ok;

            while (true)
            {
                ok = p.Parse();
                switch (ok)
                {
                    // This outcome only advances the parser, and no semantic values are built
                    // here.
                    case Precedence.Or:
                        continue;
                    case Precedence.And:
                        {
                            // Reduction names carry one extra character at each end, which is
                            // stripped the same way as in Reduce. A 7-character name yields its
                            // inner 5 characters, and a name shorter than 2 characters would make
                            // Substring throw.
                            string name = p.CurrentReduction.Name.Substring(1, p.CurrentReduction.Name.Length - 2);
                            // These two ids are entries 50 and 57 of RuleNameIds, so this succeeds
                            // as soon as the rule handled by case 50 or case 57 of Reduce is
                            // reduced.
                            if (name == ExpressionBuilder.GetText(702) || name == ExpressionBuilder.GetText(366))
                                return true;
                            continue;
                        }
                    case Precedence.None:
                    // Accept is counted as failure here: input that parses completely without
                    // reducing either rule above is reported as not well formed.
                    case Precedence.Accept:
                    case Precedence.Equal:
                    case Precedence.NotEqual:
                    case Precedence.Less:
                    case Precedence.LessOrEqual:
                    case Precedence.InternalError:
                        return false;
                    // Any outcome not listed above just lets the loop pull the next result.
                    default:
                        continue;
                }
            }
        }
    }

    /// <summary>
    /// With throwOnError false, syntax errors go to Project.Throw for the entity's project, and
    /// null is returned if that call comes back. Outcomes treated as internal errors throw in both
    /// modes.
    /// </summary>
    internal static DisplayElement ParseExpression(Entity entity, string text, bool throwOnError)
    {
        if (text == null)
            throw new System.ArgumentNullException(ExpressionBuilder.GetText(1904));

        if (entity == null)
            throw new System.ArgumentNullException(ExpressionBuilder.GetText(1415));

        // Shared by the three error branches. Each branch builds its own exception and then either
        // throws it or hands it to the project.
        CodeFluentException ex;

        using (StringReader reader = new StringReader(text))
        {
            TokenParser p = new TokenParser(reader, ExpressionBuilder.GetGrammarTable());
            p.IgnoreUnknownRules = true;
            Precedence ok;

            while (true)
            {
                ok = p.Parse();
                switch (ok)
                {
                    // These outcomes mean the parser or its table is in a state this loop does not
                    // handle, so they become an internal exception whatever throwOnError says.
                    case Precedence.None:
                    case Precedence.Equal:
                    case Precedence.InternalError:
                        throw new CodeFluentInternalException();

                    // A token was read. Only tokens whose Kind is SortMode.Manual get a semantic
                    // value. Other tokens leave CurrentSemanticToken as it was, and the loop
                    // simply continues.
                    case Precedence.Or:
                        {
                            if (p.CurrentToken.Kind != SortMode.Manual)
                                continue;

                            string symbolName = p.CurrentToken.Name;
                            // A token with this symbol name becomes a NameNode holding the raw
                            // token text.
                            if (symbolName == ExpressionBuilder.GetText(3124))
                            {
                                p.CurrentSemanticToken = new NameNode(p.TokenText);
                                continue;
                            }

                            // For these two symbols the text is parsed as ulong when possible.
                            // Text that does not fit, for example a value above ulong.MaxValue or
                            // a negative one, is kept as a string literal instead of failing.
                            if (symbolName == ExpressionBuilder.GetText(2300) || symbolName == ExpressionBuilder.GetText(3173))
                            {
                                ulong ulongValue;
                                if (ConvertUtilities.TryParse(p.TokenText, out ulongValue))
                                {
                                    p.CurrentSemanticToken = new LiteralNode(ulongValue);
                                }
                                else
                                {
                                    p.CurrentSemanticToken = new LiteralNode(p.TokenText);
                                }
                                continue;
                            }

                            // The first and last characters of the token text are dropped, so a
                            // 5-character token becomes a literal of its inner 3 characters.
                            if (symbolName == ExpressionBuilder.GetText(574))
                            {
                                p.CurrentSemanticToken = new LiteralNode(p.TokenText.Substring(1, p.TokenText.Length - 2));
                                continue;
                            }

                            // Same fallback pattern as the integer case: the literal holds a
                            // double when parsing succeeds, otherwise the original text.
                            if (symbolName == ExpressionBuilder.GetText(1366))
                            {
                                double doubleValue;
                                if (ConvertUtilities.TryParse(p.TokenText, out doubleValue))
                                {
                                    p.CurrentSemanticToken = new LiteralNode(doubleValue);
                                }
                                else
                                {
                                    p.CurrentSemanticToken = new LiteralNode(p.TokenText);
                                }
                                continue;
                            }

                            // Same fallback for date and time text: the literal holds a DateTime
                            // when parsing succeeds, otherwise the raw string.
                            if (symbolName == ExpressionBuilder.GetText(246))
                            {
                                DateTime dateTimeValue;
                                if (ConvertUtilities.TryParse(p.TokenText, out dateTimeValue))
                                {
                                    p.CurrentSemanticToken = new LiteralNode(dateTimeValue);
                                }
                                else
                                {
                                    p.CurrentSemanticToken = new LiteralNode(p.TokenText);
                                }
                                continue;
                            }

                            // Any other terminal keeps its symbol name as a plain string. Reduce
                            // relies on this when it compares (string)GetToken(1) with operator
                            // texts in cases 31, 38 and 39, and when it compares ToString() values
                            // in cases 6 and 18.
                            p.CurrentSemanticToken = symbolName;
                            continue;
                        }

                    case Precedence.And:
                        // A rule was reduced. Reduce replaces CurrentSemanticToken with the value
                        // built from that rule's children.
                        ExpressionBuilder.Reduce(entity, p, ok);
                        continue;

                    case Precedence.Accept:
                        // The accepted root must be a DisplayElement; any other semantic value
                        // makes this cast throw InvalidCastException.
                        return (DisplayElement)p.CurrentSemanticToken;

                    case Precedence.LessOrEqual:
                        // This error carries only a fixed message plus the position and the trace
                        // symbols.
                        ex = new CodeFluentParserException(ErrorMessages.GetMessage(ExpressionBuilder.GetText(2984)), p.LineNumber, p.LinePosition, ExpressionBuilder.GetParseErrors(p));
                        if (throwOnError)
                            throw ex;

                        Project.Throw(entity.Project, ex);
                        return null;

                    case Precedence.NotEqual:
                        // The message includes the line number and the text the parser did not
                        // expect.
                        ex = new CodeFluentParserException(ErrorMessages.Format(ExpressionBuilder.GetText(2662), p.LineNumber, p.UnexpectedText), p.LineNumber, p.LinePosition, ExpressionBuilder.GetParseErrors(p));
                        if (throwOnError)
                            throw ex;

                        Project.Throw(entity.Project, ex);
                        return null;

                    case Precedence.Less:
                        {
                            // Builds the list of expected symbols for the message. Each symbol is
                            // wrapped on both sides by the text with id 2650, and the entries are
                            // separated by the text with id 1630. For symbols A, B and C this
                            // gives wAw s wBw s wCw, where w is the wrapper and s the separator.
                            StringBuilder expectedSymbols = new StringBuilder();
                            bool first = true;
                            // Unlike GetParseErrors, this loop does not catch exceptions from
                            // TraceSymbols, so an exception thrown while tracing propagates from
                            // ParseExpression.
                            foreach (GrammarSymbol sym in p.TraceSymbols())
                            {
                                if (!first)
                                {
                                    expectedSymbols.Append(ExpressionBuilder.GetText(1630));
                                }
                                else
                                {
                                    first = false;
                                }
                                expectedSymbols.Append(ExpressionBuilder.GetText(2650));
                                expectedSymbols.Append(sym.ToString());
                                expectedSymbols.Append(ExpressionBuilder.GetText(2650));
                            }

                            // Unlike the other two errors, this one is tied to the entity, and its
                            // details include the whole input text along with the position and the
                            // expected symbols.
                            ex = new CodeFluentParserException(entity, ErrorMessages.FormatDetails(ExpressionBuilder.GetText(1250), p.LineNumber, p.LinePosition, text, expectedSymbols.ToString()), p.LineNumber, p.LinePosition, ExpressionBuilder.GetParseErrors(p));
                            if (throwOnError)
                                throw ex;

                            Project.Throw(entity.Project, ex);
                            return null;
                        }

                    // Outcomes not listed above need no action, and parsing simply continues.
                    default:
                        continue;
                }
            }
        }
    }

    /// <summary>
    /// Returns the text of a NameNode. It returns null for null or for any other kind of token,
    /// which lets optional name slots be read without a type check.
    /// </summary>
    private static string GetNodeName(object token)
    {
        NameNode node = token as NameNode;

        if (node == null)
            return null;

        return node.Text;
    }

    /// <summary>
    /// Normalizes a child value into a NodeCollection. A single DisplayItem becomes a one-item
    /// collection, and an existing collection is returned unchanged. Null stays null.
    /// </summary>
    private static NodeCollection ToDisplayItems(object token)
    {
        DisplayItem item = token as DisplayItem;
        if (item != null)
        {
            NodeCollection items = new NodeCollection();
            items.Add(item);
            return items;
        }

        NodeCollection collection = token as NodeCollection;
        // Any other non-null value becomes a DisplayItem pairing its ToString text with its type's
        // full name. For the string token "x", that gives DisplayItem(NameNode("x"),
        // NameNode("System.String")).
        if (collection == null && token != null)
        {
            collection = new NodeCollection();
            collection.Add(new DisplayItem(new NameNode(token.ToString()), new NameNode(token.GetType().FullName)));
        }
        return collection;
    }

    /// <summary>
    /// Folds the children of the rule just reduced into one semantic value. GetToken(i) is the
    /// value of the rule's i-th child, and TokenCount is how many children there are. A case that
    /// returns without assigning leaves CurrentSemanticToken as the parser already had it.
    /// </summary>
    private static void Reduce(Entity entity, TokenParser parser, Precedence result)
    {
        // The first and last characters are stripped so the name matches the texts behind
        // RuleNameIds. A name shorter than two characters would make Substring throw.
        string ruleName = parser.CurrentReduction.Name.Substring(1, parser.CurrentReduction.Name.Length - 2);

        // The map is built without a lock. Concurrent first calls may each build one, but it is
        // assigned only after it is complete, so the map that is read is always whole.
        if (ExpressionBuilder.RuleIndexes == null)
        {
            Dictionary<string, int> indexes = new Dictionary<string, int>(ExpressionBuilder.RuleNameIds.Length);
            for (int i = 0; i < ExpressionBuilder.RuleNameIds.Length; i++)
            {
                indexes.Add(ExpressionBuilder.GetText(ExpressionBuilder.RuleNameIds[i]), i);
            }
            ExpressionBuilder.RuleIndexes = indexes;
        }

        int index;
        // All 61 indexes have a case, and each case returns, so the exception at the end is
        // reached only for rule names that are not in the map.
        if (ExpressionBuilder.RuleIndexes.TryGetValue(ruleName, out index))
        {
            switch (index)
            {
                case 0:
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    return;

                // Passes the NameNode through and marks it IsExtended when the rule has more than
                // one child. Token 0 must be a NameNode, or the cast throws.
                case 1:
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    if (parser.TokenCount > 1)
                    {
                        ((NameNode)parser.CurrentSemanticToken).IsExtended = true;
                    }
                    return;

                case 2:
                case 3:
                    {
                        DisplayItem item;
                        // With one child the name is the first constructor argument and the second
                        // is null. With two or more, the order is swapped: token 1 goes first and
                        // token 0 second.
                        if (parser.TokenCount == 1)
                        {
                            item = new DisplayItem((NameNode)parser.GetToken(0), null);
                        }
                        else
                        {
                            item = new DisplayItem((NameNode)parser.GetToken(1), (NameNode)parser.GetToken(0));
                        }
                        parser.CurrentSemanticToken = item;
                        return;
                    }

                case 4:
                    // Prefers the second child. A single child is passed through, and with no
                    // children the current value is left as it is.
                    if (parser.TokenCount > 1)
                    {
                        parser.CurrentSemanticToken = parser.GetToken(1);
                        return;
                    }
                    if (parser.TokenCount == 1)
                    {
                        parser.CurrentSemanticToken = parser.GetToken(0);
                    }
                    return;

                case 5:
                    {
                        // Flattens a list rule by keeping DisplayItems and splicing in nested
                        // collections, while other children such as separator strings are dropped.
                        // Children [A, ",", [B, C]] become [A, B, C].
                        NodeCollection items = new NodeCollection();
                        for (int i = 0; i < parser.TokenCount; i++)
                        {
                            DisplayItem item = parser.GetToken(i) as DisplayItem;
                            if (item != null)
                            {
                                items.Add(item);
                            }
                            else
                            {
                                NodeCollection others = parser.GetToken(i) as NodeCollection;
                                if (others != null)
                                {
                                    items.AddRange(others);
                                }
                            }
                        }
                        parser.CurrentSemanticToken = items;
                        return;
                    }

                case 6:
                    // An empty rule yields true. Otherwise the result is whether token 0's text
                    // equals the text with id 1806. Case 7 reads this value as a boxed bool.
                    if (parser.TokenCount == 0)
                    {
                        parser.CurrentSemanticToken = true;
                        return;
                    }
                    parser.CurrentSemanticToken = parser.GetToken(0).ToString() == ExpressionBuilder.GetText(1806);
                    return;

                case 7:
                    {
                        NodeCollection orderBy = new NodeCollection();
                        // Token 0 must be a NameNode and token 1 a boxed bool, as case 6 produces,
                        // or the casts throw. Later entries from token 3 are appended after this
                        // clause, so the order of the source is kept.
                        OrderByClause clause = new OrderByClause((NameNode)parser.GetToken(0), (bool)parser.GetToken(1));
                        orderBy.Add(clause);
                        if (parser.TokenCount > 3)
                        {
                            NodeCollection others = parser.GetToken(3) as NodeCollection;
                            if (others != null)
                            {
                                orderBy.AddRange(others);
                            }
                        }
                        parser.CurrentSemanticToken = orderBy;
                        return;
                    }

                case 8:
                    // Takes the third child only when at least three exist, and otherwise keeps
                    // the current value.
                    if (parser.TokenCount > 2)
                    {
                        parser.CurrentSemanticToken = parser.GetToken(2);
                    }
                    return;

                case 9:
                    // Takes the second child only when at least two exist.
                    if (parser.TokenCount > 1)
                    {
                        parser.CurrentSemanticToken = parser.GetToken(1);
                    }
                    return;

                case 10:
                    {
                        NodeCollection names = new NodeCollection();
                        // Token 0 must be a NameNode. A collection at token 2 is appended, so a
                        // right-recursive list turns into one flat list of names.
                        NameNode name = (NameNode)parser.GetToken(0);
                        names.Add(name);
                        if (parser.TokenCount > 2)
                        {
                            NodeCollection others = parser.GetToken(2) as NodeCollection;
                            if (others != null)
                            {
                                names.AddRange(others);
                            }
                        }
                        parser.CurrentSemanticToken = names;
                        return;
                    }

                case 11:
                case 12:
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    return;

                case 13:
                    {
                        // Wraps an OperationExpression into an ExpressionItem. Any other child
                        // type makes the cast throw.
                        OperationExpression expression = (OperationExpression)parser.GetToken(0);
                        parser.CurrentSemanticToken = new ExpressionItem(expression);
                        return;
                    }

                case 14:
                    {
                        // Same flattening as case 5, but it keeps ExpressionItems.
                        NodeCollection items = new NodeCollection();
                        for (int i = 0; i < parser.TokenCount; i++)
                        {
                            ExpressionItem item = parser.GetToken(i) as ExpressionItem;
                            if (item != null)
                            {
                                items.Add(item);
                            }
                            else
                            {
                                NodeCollection others = parser.GetToken(i) as NodeCollection;
                                if (others != null)
                                {
                                    items.AddRange(others);
                                }
                            }
                        }
                        parser.CurrentSemanticToken = items;
                        return;
                    }

                case 15:
                    {
                        // Same flattening as case 5, but it keeps SectionDisplayItems.
                        NodeCollection sections = new NodeCollection();
                        for (int i = 0; i < parser.TokenCount; i++)
                        {
                            SectionDisplayItem section = parser.GetToken(i) as SectionDisplayItem;
                            if (section != null)
                            {
                                sections.Add(section);
                            }
                            else
                            {
                                NodeCollection others = parser.GetToken(i) as NodeCollection;
                                if (others != null)
                                {
                                    sections.AddRange(others);
                                }
                            }
                        }
                        parser.CurrentSemanticToken = sections;
                        return;
                    }

                case 16:
                    {
                        // The condition is token 1, the then-part token 3 and the else-part token
                        // 5. A then- or else-part that is a single element rather than a
                        // collection is wrapped in a one-item collection.
                        NodeCollection thenItems = parser.GetToken(3) as NodeCollection;
                        if (thenItems == null)
                        {
                            thenItems = new NodeCollection();
                            thenItems.Add((DisplayElement)parser.GetToken(3));
                        }

                        SectionDisplayItem section;
                        // More than four children means an else-part is present. Without one, the
                        // section gets a null else collection.
                        if (parser.TokenCount > 4)
                        {
                            NodeCollection elseItems = parser.GetToken(5) as NodeCollection;
                            if (elseItems == null)
                            {
                                elseItems = new NodeCollection();
                                elseItems.Add((DisplayElement)parser.GetToken(5));
                            }
                            section = new SectionDisplayItem((OperationExpression)parser.GetToken(1), thenItems, elseItems);
                        }
                        else
                        {
                            section = new SectionDisplayItem((OperationExpression)parser.GetToken(1), thenItems, null);
                        }
                        parser.CurrentSemanticToken = section;
                        return;
                    }

                case 17:
                    {
                        // Token 1 is normalized by ToDisplayItems, so a single item, a collection
                        // or any other value is accepted. Token 2 must be a NodeCollection, and a
                        // null value passes the cast.
                        NodeCollection items = ExpressionBuilder.ToDisplayItems(parser.GetToken(1));
                        parser.CurrentSemanticToken = new SelectionClause(items, (NodeCollection)parser.GetToken(2));
                        return;
                    }

                case 18:
                    {
                        // The distinct flag comes from comparing token 0's text with the text with
                        // id 1412.
                        bool distinct = parser.GetToken(0).ToString() == ExpressionBuilder.GetText(1412);
                        NodeCollection items = ExpressionBuilder.ToDisplayItems(parser.GetToken(1));

                        bool all = false;
                        if (parser.TokenCount > 2)
                        {
                            // An All operation at token 2, which case 50 produces, selects the
                            // short form. Then only an optional name at token 3 is read.
                            OperationExpression operation = parser.GetToken(2) as OperationExpression;
                            all = operation != null && operation.Operator == ExpressionType.All;
                        }

                        SelectQuery query;
                        if (!all)
                        {
                            // In the full form tokens 2 to 5 are read by position as collection,
                            // condition, collection and name. GetNodeName turns a token 5 that is
                            // not a name into null.
                            query = new SelectQuery(distinct, items, (NodeCollection)parser.GetToken(2), (OperationExpression)parser.GetToken(3), (NodeCollection)parser.GetToken(4), ExpressionBuilder.GetNodeName(parser.GetToken(5)));
                        }
                        else
                        {
                            string name = null;
                            if (parser.TokenCount > 3)
                            {
                                NameNode node = parser.GetToken(3) as NameNode;
                                if (node != null)
                                {
                                    name = node.Text;
                                }
                            }
                            query = new SelectQuery(distinct, items, name);
                        }
                        parser.CurrentSemanticToken = query;
                        return;
                    }

                case 19:
                    // With two children the result is Not applied to token 1, with a null left
                    // operand. With one child that child is passed through as an
                    // OperationExpression.
                    if (parser.TokenCount > 1)
                    {
                        parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.Not, (OperationExpression)parser.GetToken(1));
                    }
                    else
                    {
                        parser.CurrentSemanticToken = (OperationExpression)parser.GetToken(0);
                    }
                    return;

                case 20:
                    // A binary And of tokens 0 and 2. The operator symbol at token 1 is not looked
                    // at, and a single child is passed through.
                    if (parser.TokenCount > 1)
                    {
                        parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.And, (OperationExpression)parser.GetToken(2));
                    }
                    else
                    {
                        parser.CurrentSemanticToken = (OperationExpression)parser.GetToken(0);
                    }
                    return;

                case 21:
                    // A binary Or of tokens 0 and 2, built in the same way as And.
                    if (parser.TokenCount > 1)
                    {
                        parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Or, (OperationExpression)parser.GetToken(2));
                    }
                    else
                    {
                        parser.CurrentSemanticToken = (OperationExpression)parser.GetToken(0);
                    }
                    return;

                case 22:
                    // Returns the middle child of the rule, for example token 1 of three.
                    parser.CurrentSemanticToken = parser.GetToken(1);
                    return;

                case 23:
                    {
                        // Gathers OperationExpression children and splices in nested collections.
                        // Other children are skipped.
                        CompositeNode composite = new CompositeNode();
                        for (int i = 0; i < parser.TokenCount; i++)
                        {
                            OperationExpression operand = parser.GetToken(i) as OperationExpression;
                            if (operand != null)
                            {
                                composite.children.Add(operand);
                            }
                            else
                            {
                                NodeCollection others = parser.GetToken(i) as NodeCollection;
                                if (others != null)
                                {
                                    composite.children.AddRange(others);
                                }
                            }
                        }
                        parser.CurrentSemanticToken = composite;
                        return;
                    }

                case 24:
                    // Builds an In expression with token 0 on the left and token 2 on the right.
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.In, (OperationExpression)parser.GetToken(2));
                    return;

                case 25:
                    // Passes the first child through without any cast.
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    return;

                case 26:
                    // Builds a StartsWith expression from tokens 0 and 2. The next three cases
                    // follow the same shape for EndsWith, Contains and Matches.
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.StartsWith, (OperationExpression)parser.GetToken(2));
                    return;

                case 27:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.EndsWith, (OperationExpression)parser.GetToken(2));
                    return;

                case 28:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Contains, (OperationExpression)parser.GetToken(2));
                    return;

                case 29:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Matches, (OperationExpression)parser.GetToken(2));
                    return;

                case 30:
                    // Builds a unary Exists that has only a left operand, token 0.
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Exists, null);
                    return;

                case 31:
                    {
                        // Token 1 must be the operator's string, as set by the token handler, or
                        // the cast throws. Its prefix, compared case-insensitively, decides where
                        // the right operand is read from.
                        string operatorValue = (string)parser.GetToken(1);
                        OperationExpression exprLike;

                        if (operatorValue.StartsWith(ExpressionBuilder.GetText(741), StringComparison.InvariantCultureIgnoreCase))
                        {
                            OperationExpression secondOperand;
                            object o = parser.GetToken(2);

                            // A string at token 2 means an extra symbol follows the operator, so
                            // the operand moves to token 3.
                            if (o is string)
                                secondOperand = (OperationExpression)parser.GetToken(3);
                            else
                                secondOperand = (OperationExpression)o;

                            // The text with id 350 is appended to the right operand. A NameNode or
                            // a VariableReference becomes an Addition with a literal of that text.
                            // A string literal is replaced by one concatenated literal, so "ab"
                            // becomes "ab" followed by that text. Non-string literals and other
                            // expressions are left unchanged.
                            if (secondOperand is NameNode)
                            {
                                secondOperand = new OperationExpression(secondOperand, ExpressionType.Addition, new LiteralNode(ExpressionBuilder.GetText(350)));
                            }
                            else
                            {
                                LiteralNode constant = secondOperand as LiteralNode;
                                if (constant != null)
                                {
                                    string value = constant.Value as string;
                                    if (value != null)
                                    {
                                        secondOperand = new LiteralNode(value + ExpressionBuilder.GetText(350));
                                    }
                                }
                                else if (secondOperand is VariableReference)
                                {
                                    secondOperand = new OperationExpression(secondOperand, ExpressionType.Addition, new LiteralNode(ExpressionBuilder.GetText(350)));
                                }
                            }

                            exprLike = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Like, secondOperand);
                        }
                        else if (operatorValue.StartsWith(ExpressionBuilder.GetText(542), StringComparison.InvariantCultureIgnoreCase))
                        {
                            exprLike = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Like, (OperationExpression)parser.GetToken(3));
                        }
                        else
                        {
                            // With any other operator text the right operand is token 2,
                            // unchanged.
                            exprLike = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Like, (OperationExpression)parser.GetToken(2));
                        }

                        parser.CurrentSemanticToken = exprLike;
                        return;
                    }

                case 32:
                    // Comparison cases 32 to 37 read the right operand from the last child, so a
                    // rule with extra symbols between the operands still works. With four children
                    // the right operand is token 3.
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.Equals, (OperationExpression)parser.GetToken(parser.TokenCount - 1));
                    return;

                case 33:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.NotEquals, (OperationExpression)parser.GetToken(parser.TokenCount - 1));
                    return;

                case 34:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.IsGreaterThan, (OperationExpression)parser.GetToken(parser.TokenCount - 1));
                    return;

                case 35:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.IsGreaterThanOrEqualTo, (OperationExpression)parser.GetToken(parser.TokenCount - 1));
                    return;

                case 36:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.IsLesserThan, (OperationExpression)parser.GetToken(parser.TokenCount - 1));
                    return;

                case 37:
                    parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), ExpressionType.IsLesserThanOrEqualTo, (OperationExpression)parser.GetToken(parser.TokenCount - 1));
                    return;

                case 38:
                    if (parser.TokenCount > 1)
                    {
                        ExpressionType type;
                        // Addition only when token 1 equals the text with id 1825. Any other
                        // operator text becomes Subtraction.
                        if ((string)parser.GetToken(1) == ExpressionBuilder.GetText(1825))
                            type = ExpressionType.Addition;
                        else
                            type = ExpressionType.Subtraction;

                        parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), type, (OperationExpression)parser.GetToken(2));
                    }
                    else
                    {
                        parser.CurrentSemanticToken = (OperationExpression)parser.GetToken(0);
                    }
                    return;

                case 39:
                    if (parser.TokenCount > 1)
                    {
                        ExpressionType type;
                        // Multiplication only when token 1 equals the text with id 3081. Any other
                        // operator text becomes Division.
                        if ((string)parser.GetToken(1) == ExpressionBuilder.GetText(3081))
                            type = ExpressionType.Multiplication;
                        else
                            type = ExpressionType.Division;

                        parser.CurrentSemanticToken = new OperationExpression((OperationExpression)parser.GetToken(0), type, (OperationExpression)parser.GetToken(2));
                    }
                    else
                    {
                        parser.CurrentSemanticToken = (OperationExpression)parser.GetToken(0);
                    }
                    return;

                case 40:
                    if (parser.TokenCount > 1)
                    {
                        // Builds a unary Negation of token 1 with a null left operand. A single
                        // child is passed through.
                        parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.Negation, (OperationExpression)parser.GetToken(1));
                    }
                    else
                    {
                        parser.CurrentSemanticToken = (OperationExpression)parser.GetToken(0);
                    }
                    return;

                case 41:
                    // Token 1 must be a NameNode, which becomes the referenced variable.
                    parser.CurrentSemanticToken = new VariableReference((NameNode)parser.GetToken(1));
                    return;

                case 42:
                    // Token 0 must be a string, for example a terminal's symbol name, or the cast
                    // throws.
                    parser.CurrentSemanticToken = new LiteralNode((string)parser.GetToken(0));
                    return;

                case 43:
                    // Passes the child through, but throws InvalidCastException if it is not an
                    // OperationExpression.
                    parser.CurrentSemanticToken = (OperationExpression)parser.GetToken(0);
                    return;

                case 44:
                    // Takes the second child when there is one, and otherwise keeps the current
                    // value.
                    if (parser.TokenCount > 1)
                    {
                        parser.CurrentSemanticToken = parser.GetToken(1);
                    }
                    return;

                case 45:
                    // Cases 45 to 49 each wrap token 1 in a unary aggregate, namely Count, Sum,
                    // Min, Max or Average, with a null left operand.
                    parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.Count, (OperationExpression)parser.GetToken(1));
                    return;

                case 46:
                    parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.Sum, (OperationExpression)parser.GetToken(1));
                    return;

                case 47:
                    parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.Min, (OperationExpression)parser.GetToken(1));
                    return;

                case 48:
                    parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.Max, (OperationExpression)parser.GetToken(1));
                    return;

                case 49:
                    parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.Average, (OperationExpression)parser.GetToken(1));
                    return;

                case 50:
                    // An All marker with no operands. Cases 18, 52, 54 and 56 look for it at token
                    // 2 to choose their short form.
                    parser.CurrentSemanticToken = new OperationExpression(null, ExpressionType.All, null);
                    return;

                case 51:
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    return;

                case 52:
                    {
                        NodeCollection items = ExpressionBuilder.ToDisplayItems(parser.GetToken(1));
                        SortClause clause;
                        // Follows the same short-form and full-form pattern as case 18. In the
                        // full form tokens 2 to 4 are collection, condition and name. With only
                        // two children every optional part is null.
                        if (parser.TokenCount > 2)
                        {
                            OperationExpression operation = parser.GetToken(2) as OperationExpression;
                            if (operation != null && operation.Operator == ExpressionType.All)
                            {
                                string name = null;
                                if (parser.TokenCount > 3)
                                {
                                    NameNode node = parser.GetToken(3) as NameNode;
                                    if (node != null)
                                    {
                                        name = node.Text;
                                    }
                                }
                                clause = new SortClause(items, name);
                            }
                            else
                            {
                                clause = new SortClause(items, (NodeCollection)parser.GetToken(2), (OperationExpression)parser.GetToken(3), ExpressionBuilder.GetNodeName(parser.GetToken(4)));
                            }
                        }
                        else
                        {
                            clause = new SortClause(items, null, null, null);
                        }
                        parser.CurrentSemanticToken = clause;
                        return;
                    }

                case 53:
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    return;

                case 54:
                    {
                        NodeCollection items = ExpressionBuilder.ToDisplayItems(parser.GetToken(1));
                        FunctionCall call;
                        // Same pattern as case 18, with the full form reading tokens 2 to 5 as
                        // collection, condition, collection and name.
                        if (parser.TokenCount > 2)
                        {
                            OperationExpression operation = parser.GetToken(2) as OperationExpression;
                            if (operation != null && operation.Operator == ExpressionType.All)
                            {
                                string name = null;
                                if (parser.TokenCount > 3)
                                {
                                    NameNode node = parser.GetToken(3) as NameNode;
                                    if (node != null)
                                    {
                                        name = node.Text;
                                    }
                                }
                                call = new FunctionCall(items, name);
                            }
                            else
                            {
                                call = new FunctionCall(items, (NodeCollection)parser.GetToken(2), (OperationExpression)parser.GetToken(3), (NodeCollection)parser.GetToken(4), ExpressionBuilder.GetNodeName(parser.GetToken(5)));
                            }
                        }
                        else
                        {
                            call = new FunctionCall(items, null, null, null, null);
                        }
                        parser.CurrentSemanticToken = call;
                        return;
                    }

                case 55:
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    return;

                case 56:
                    {
                        NodeCollection items = ExpressionBuilder.ToDisplayItems(parser.GetToken(1));
                        AggregateCall call;
                        // Same pattern again, with the full form reading tokens 2 to 4 as
                        // collection, condition and name.
                        if (parser.TokenCount > 2)
                        {
                            OperationExpression operation = parser.GetToken(2) as OperationExpression;
                            if (operation != null && operation.Operator == ExpressionType.All)
                            {
                                string name = null;
                                if (parser.TokenCount > 3)
                                {
                                    NameNode node = parser.GetToken(3) as NameNode;
                                    if (node != null)
                                    {
                                        name = node.Text;
                                    }
                                }
                                call = new AggregateCall(items, name);
                            }
                            else
                            {
                                call = new AggregateCall(items, (NodeCollection)parser.GetToken(2), (OperationExpression)parser.GetToken(3), ExpressionBuilder.GetNodeName(parser.GetToken(4)));
                            }
                        }
                        else
                        {
                            call = new AggregateCall(items, null, null, null);
                        }
                        parser.CurrentSemanticToken = call;
                        return;
                    }

                case 57:
                    parser.CurrentSemanticToken = parser.GetToken(0);
                    return;

                case 58:
                    {
                        // Normalizes token 1 into items and uses the text of a NameNode at token 2
                        // as an optional name. Any other value leaves the name null.
                        NodeCollection items = ExpressionBuilder.ToDisplayItems(parser.GetToken(1));
                        string name = null;
                        if (parser.TokenCount > 2)
                        {
                            NameNode node = parser.GetToken(2) as NameNode;
                            if (node != null)
                            {
                                name = node.Text;
                            }
                        }
                        parser.CurrentSemanticToken = new CollectionDisplayItem(items, name);
                        return;
                    }

                case 59:
                case 60:
                    // Passes the first child through when there is one. An empty rule keeps the
                    // current value.
                    if (parser.TokenCount > 0)
                    {
                        parser.CurrentSemanticToken = parser.GetToken(0);
                    }
                    return;
            }
        }

        // The message is the looked-up prefix followed by the stripped rule name. It is thrown
        // even though the parser was told to ignore unknown rules.
        throw new CodeFluentInternalException(ExpressionBuilder.GetText(1409) + ruleName);
    }

    #endregion
}
