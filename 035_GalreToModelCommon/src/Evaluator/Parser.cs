/*
 * Turns conditional-expression text into a tree of ExpressionNode objects and can evaluate that
 * tree against a dictionary of named objects. Evaluate calls Parse and then evaluates the root
 * node it gets back. Parse drives a table-driven parser whose grammar is read once from an
 * embedded resource and cached in a static field shared by every caller. Each terminal token
 * becomes a leaf node, or a plain string naming the symbol, and each grammar reduction is passed
 * to Reduce, which combines the child nodes into operator nodes until the parser accepts.
 * ValueNode is the constant leaf: it returns its stored value and renders that value as display
 * text.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using GalreTo.Model.Common.Parsing;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Common.Evaluator
{
    /// <summary>
    /// Class used to parse conditional expressions.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Grammar built from the embedded resource, shared by all Parse calls on every thread; it
        /// stays null until the first GetGrammar call and is never replaced after that.
        /// </summary>
        private static Grammar _grammar;

        /// <summary>
        /// Loads the grammar at most once, using a check, then a lock, then a second check. The
        /// unlocked check keeps later calls from taking the lock. The second check stops two
        /// threads that both saw null from each building a grammar.
        /// </summary>
        private static Grammar GetGrammar()
        {
            // Load the grammar in a thread safe way.
            if (_grammar == null)
            {
                // The lock is taken on the Parser type object, so every thread that reaches this
                // point waits on the same monitor.
                lock (typeof(Parser))
                {
                    if (_grammar == null)
                    {
                        // The resource name is the executing assembly's simple name with a fixed
                        // suffix appended, so it changes if the assembly is renamed.
                        string resourceName = Assembly.GetExecutingAssembly().GetName().Name + ".Resources.CFEL.cgt";
                        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                        {
                            // GetManifestResourceStream returns null when no resource has that
                            // name. The name and the assembly's full name go into the exception
                            // message, and _grammar stays null so a later call will try again.
                            if (stream == null)
                            {
                                throw new CodeFluentInternalException(Resources.SR.GetString("cannotFindResource", resourceName, Assembly.GetExecutingAssembly().FullName));
                            }

                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                // The field is assigned only after the Grammar constructor
                                // returns. If that constructor throws, _grammar stays null and a
                                // later call retries the load.
                                _grammar = new Grammar(reader);
                            }
                        }
                    }
                }
            }

            return _grammar;
        }

        /// <summary>
        /// Evaluate conditional expression with the provided named objects.
        /// </summary>
        /// <param name="expression">Conditional expression.</param>
        /// <param name="namedObjects">Named objects list.</param>
        /// <returns>Evaluation result.</returns>
        public static object Evaluate(string expression, IDictionary namedObjects)
        {
            // The null check happens before any parsing. The expression is parsed again on every
            // call: only the grammar is cached, not the tree.
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // First, parse the expression to get an evaluation tree
            ExpressionNode node = Parse(expression);

            // Then, evaluate the tree to get an object result
            return node.Evaluate(namedObjects);
        }

        /// <summary>
        /// Parse a conditional expression.
        /// </summary>
        /// <param name="expression">Conditional expression.</param>
        /// <returns>Expression evaluation tree.</returns>
        public static ExpressionNode Parse(string expression)
        {
            // Builds the evaluation tree by looping on parser.Parse() and reacting to each message
            // it returns. The method ends only by returning the root node on Accept or by throwing
            // on one of the error messages.
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            using (StringReader reader = new StringReader(expression))
            {
                Parsing.Parser parser = new Parsing.Parser(reader, GetGrammar());
                // This property is set before the first Parse call, so it is in effect for every
                // reduction the loop handles.
                parser.TrimReductions = true;
                for (; ; )
                {
                    switch (parser.Parse())
                    {
                        // ParseMessage.Accept indicates that the source has been fully parsed ...
                        case ParseMessage.Accept:
                            // At acceptance, TokenSyntaxNode holds the node attached by the last
                            // reduction, which is the root of the whole expression.
                            return (ExpressionNode)parser.TokenSyntaxNode;

                        // Comments carry no meaning for the tree, so the loop just reads on.
                        case ParseMessage.CommentBlockRead:
                        case ParseMessage.CommentLineRead:
                            break;

                        case ParseMessage.TokenRead:
                            // Only terminals get a syntax node here. Nonterminals get theirs
                            // later, in Reduce.
                            if (parser.TokenSymbol.SymbolType == SymbolType.Terminal)
                            {
                                if (parser.TokenSymbol.Name == "Identifier")
                                {
                                    // Create an identifier node and attach to the token ...
                                    parser.TokenSyntaxNode = new IdentifierNode(parser.TokenString);
                                }
                                else if (parser.TokenSymbol.Name == "IntegerLiteral")
                                {
                                    // Create a value node for an integer and attach to the token ...
                                    parser.TokenSyntaxNode = new ValueNode(ConvertUtilities.ToInt32(parser.TokenString, 0));
                                }
                                else if (parser.TokenSymbol.Name == "StringLiteral")
                                {
                                    // Create a value node for a string and attach to the token ...
                                    parser.TokenSyntaxNode = new ValueNode(parser.TokenString.Substring(1, parser.TokenString.Length - 2));
                                }
                                else if (parser.TokenSymbol.Name == "RealLiteral")
                                {
                                    // Create a value node for a real and attach to the token ...
                                    parser.TokenSyntaxNode = new ValueNode(ConvertUtilities.ToDouble(parser.TokenString, 0));
                                }
                                else if (parser.TokenSymbol.Name == "HexLiteral")
                                {
                                    // Create a value node for a hexadecimal literal and attach to the token ...
                                    parser.TokenSyntaxNode = new ValueNode(Convert.ToInt32(parser.TokenString, 16));
                                }
                                else if (parser.TokenSymbol.Name == "DateLiteral")
                                {
                                    // Create a value node for a date and attach to the token ...
                                    parser.TokenSyntaxNode = new ValueNode(ConvertUtilities.ToDateTime(parser.TokenString, DateTime.MinValue));
                                }
                                else
                                {
                                    // Attach syntax node to the token ...
                                    parser.TokenSyntaxNode = parser.TokenSymbol.Name;
                                }
                            }
                            break;

                        // Reduce combines the children of the rule just reduced and attaches the
                        // result to the parser's current token, so the next reduction up the tree
                        // can pick it up as a child.
                        case ParseMessage.Reduction:
                            // Perform reductions ...
                            Reduce(parser);
                            break;

                        case ParseMessage.CommentError:
                            throw new CodeFluentRuntimeParserException(Resources.SR.GetString("parserCommentError"));

                        // These messages mean the parser itself failed rather than the input being
                        // wrong, so they raise the internal exception instead of the parser
                        // exception.
                        case ParseMessage.InternalError:
                        case ParseMessage.Empty:
                        case ParseMessage.NotLoadedError:
                            throw new CodeFluentInternalException(Resources.SR.GetString("internalParserError"));

                        case ParseMessage.LexicalError:
                            // The message gets the line number and the offending token text so the
                            // caller can find the bad character.
                            throw new CodeFluentRuntimeParserException(Resources.SR.GetString("parserLexicalError", parser.LineNumber, parser.TokenText));

                        case ParseMessage.SyntaxError:
                            // Joins the expected symbols into a quoted, comma-separated list. With
                            // two expected symbols X and Y, the first one skips the separator and
                            // the result is 'X', 'Y'.
                            StringBuilder expectedTokens = new StringBuilder();
                            bool first = true;
                            foreach (Symbol symbol in parser.GetExpectedTokens())
                            {
                                if (!first)
                                {
                                    expectedTokens.Append(", ");
                                }
                                else
                                {
                                    first = false;
                                }

                                expectedTokens.Append("'");
                                expectedTokens.Append(symbol.ToString());
                                expectedTokens.Append("'");
                            }

                            // Reports line, position, the whole expression text and the
                            // expected-symbol list.
                            throw new CodeFluentRuntimeParserException(Resources.SR.GetString("parserSyntaxError", parser.LineNumber, parser.LinePosition, expression, expectedTokens.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Turns the children of the reduced rule into one node and stores it in
        /// parser.TokenSyntaxNode. Cases that end in break share the final assignment, while cases
        /// that end in return set the node themselves.
        /// </summary>
        private static void Reduce(Parsing.Parser parser)
        {
            // Drops one character from each end of the rule name before it is matched against the
            // case labels below, so a delimiter on either side never appears in those labels.
            string ruleName = parser.ReductionRule.Name.Substring(1, parser.ReductionRule.Name.Length - 2);

            ExpressionNode node;
            switch (ruleName)
            {
                case "notExpression":
                    // A single child means the rule only passed its operand through, so that child
                    // is reused as it is. Otherwise the operand is child 1, after the operator
                    // symbol, and it becomes the right side of a Not node with no left side.
                    if (parser.ReductionCount <= 1)
                    {
                        node = (ExpressionNode)parser.GetReductionSyntaxNode(0);
                    }
                    else
                    {
                        node = new ExpressionNode(null, ExpressionType.Not, (ExpressionNode)parser.GetReductionSyntaxNode(1));
                    }
                    break;

                case "andExpression":
                    if (parser.ReductionCount <= 1)
                    {
                        node = (ExpressionNode)parser.GetReductionSyntaxNode(0);
                    }
                    else
                    {
                        // Binary rules take their operands from children 0 and 2. Child 1 is the
                        // operator symbol and is not used.
                        node = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.And, (ExpressionNode)parser.GetReductionSyntaxNode(2));
                    }
                    break;

                case "expression":
                    if (parser.ReductionCount <= 1)
                    {
                        node = (ExpressionNode)parser.GetReductionSyntaxNode(0);
                    }
                    else
                    {
                        node = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.Or, (ExpressionNode)parser.GetReductionSyntaxNode(2));
                    }
                    break;

                case "predicateExpression":
                    // Passes the child's node up unchanged, whatever type it is.
                    parser.TokenSyntaxNode = parser.GetReductionSyntaxNode(0);
                    return;

                case "bitwiseAndExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.BitwiseAnd, (ExpressionNode)parser.GetReductionSyntaxNode(2));
                    return;

                case "bitwiseOrExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.BitwiseOr, (ExpressionNode)parser.GetReductionSyntaxNode(2));
                    return;

                case "likeExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.StartsWith, (ExpressionNode)parser.GetReductionSyntaxNode(2));
                    return;

                case "equalsExpression":
                    // The right operand is the last child rather than child 2, so the rule still
                    // works when the operator spans more than one symbol. With three children,
                    // index 2 is used; with four, index 3 is used.
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.Equals, (ExpressionNode)parser.GetReductionSyntaxNode(parser.ReductionCount - 1));
                    return;

                case "notEqualsExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.NotEquals, (ExpressionNode)parser.GetReductionSyntaxNode(parser.ReductionCount - 1));
                    return;

                case "greaterThanExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.IsGreaterThan, (ExpressionNode)parser.GetReductionSyntaxNode(parser.ReductionCount - 1));
                    return;

                case "greaterThanOrEqualExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.IsGreaterThanOrEqualTo, (ExpressionNode)parser.GetReductionSyntaxNode(parser.ReductionCount - 1));
                    return;

                case "lesserThanExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.IsLesserThan, (ExpressionNode)parser.GetReductionSyntaxNode(parser.ReductionCount - 1));
                    return;

                case "lesserThanOrEqualExpression":
                    parser.TokenSyntaxNode = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), ExpressionType.IsLesserThanOrEqualTo, (ExpressionNode)parser.GetReductionSyntaxNode(parser.ReductionCount - 1));
                    return;

                case "addExpression":
                    if (parser.ReductionCount <= 1)
                    {
                        node = (ExpressionNode)parser.GetReductionSyntaxNode(0);
                    }
                    else
                    {
                        // The operator comes back as the symbol-name string that the TokenRead
                        // branch attached. Only "+" selects Add, and any other operator string
                        // selects Substract.
                        string op = (string)parser.GetReductionSyntaxNode(1);
                        ExpressionType et;
                        if (op == "+")
                        {
                            et = ExpressionType.Add;
                        }
                        else
                        {
                            et = ExpressionType.Substract;
                        }

                        node = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), et, (ExpressionNode)parser.GetReductionSyntaxNode(2));
                    }
                    break;

                case "multiplyExpression":
                    if (parser.ReductionCount <= 1)
                    {
                        node = (ExpressionNode)parser.GetReductionSyntaxNode(0);
                    }
                    else
                    {
                        string op = (string)parser.GetReductionSyntaxNode(1);
                        ExpressionType et;
                        // Only "*" selects Multiply, and any other operator symbol in this rule
                        // selects Divide.
                        if (op == "*")
                        {
                            et = ExpressionType.Multiply;
                        }
                        else
                        {
                            et = ExpressionType.Divide;
                        }

                        node = new ExpressionNode((ExpressionNode)parser.GetReductionSyntaxNode(0), et, (ExpressionNode)parser.GetReductionSyntaxNode(2));
                    }
                    break;

                case "negateExpression":
                    if (parser.ReductionCount <= 1)
                    {
                        node = (ExpressionNode)parser.GetReductionSyntaxNode(0);
                    }
                    else
                    {
                        // As with Not, the operand is child 1 and the left side is left null.
                        node = new ExpressionNode(null, ExpressionType.Negate, (ExpressionNode)parser.GetReductionSyntaxNode(1));
                    }
                    break;

                case "boolLiteral":
                    // The literal is true only when its symbol name is exactly "true". Any other
                    // text gives false.
                    parser.TokenSyntaxNode = new ValueNode(((string)parser.GetReductionSyntaxNode(0)) == "true");
                    return;

                case "value":
                    parser.TokenSyntaxNode = (ExpressionNode)parser.GetReductionSyntaxNode(0);
                    return;

                // Rules without a case leave TokenSyntaxNode as the parser already holds it.
                default:
                    return;
            }

            parser.TokenSyntaxNode = node;
        }
    }

    /// <summary>
    /// Leaf holding a constant that was produced while parsing.
    /// </summary>
    internal class ValueNode : ExpressionNode
    {
        /// <summary>
        /// Passes no operands to the base node, so a value leaf has no children.
        /// </summary>
        internal ValueNode(object value)
            : base(null, ExpressionType.Value, null)
        {
            this.Value = value;
        }

        public object Value { get; private set; }

        /// <summary>
        /// Returns the stored constant and never looks at namedObjects, so the same ValueNode gives
        /// the same result for every dictionary.
        /// </summary>
        public override object Evaluate(IDictionary namedObjects)
        {
            return this.Value;
        }

        /// <summary>
        /// Renders the constant roughly as it would be written in an expression. Numbers and
        /// booleans are appended as they are, chars and strings are wrapped in single quotes, dates
        /// are wrapped in # signs, and a Guid is written in braces. Quotes inside a string are not
        /// escaped.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                if (this.Value == null)
                {
                    return "null";
                }

                StringBuilder sb = new StringBuilder();
                // The switch works on the runtime type's TypeCode, so an enum value is grouped
                // with the integer type underneath it.
                TypeCode tc = Type.GetTypeCode(this.Value.GetType());
                switch (tc)
                {
                    case TypeCode.Boolean:
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        sb.Append(this.Value);
                        break;

                    case TypeCode.Char:
                        sb.Append('\'');
                        sb.Append(this.Value);
                        sb.Append('\'');
                        break;

                    case TypeCode.DateTime:
                        sb.Append('#');
                        sb.Append(this.Value);
                        sb.Append('#');
                        break;

                    case TypeCode.DBNull:
                        sb.Append("DBNull");
                        break;

                    case TypeCode.Empty:
                        sb.Append("Empty");
                        break;

                    case TypeCode.String:
                        sb.Append('\'');
                        sb.Append(this.Value);
                        sb.Append('\'');
                        break;

                    case TypeCode.Object:
                        if (this.Value is Guid)
                        {
                            // The "B" format writes the Guid as hyphenated hex digits wrapped in
                            // braces.
                            sb.Append(((Guid)this.Value).ToString("B"));
                        }
                        else
                        {
                            // Any other object type falls back to its own ToString through
                            // StringBuilder.Append.
                            sb.Append(this.Value);
                        }
                        break;
                }

                return sb.ToString();
            }
        }
    }
}
