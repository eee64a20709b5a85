/*
 * Builds display text for the parts of a parsed query and a grammar model. Each DisplayElement
 * subclass overrides DisplayName by joining its children's DisplayName with fixed texts fetched
 * from Handler.GetValue by numeric key. A SelectQuery's text is therefore assembled recursively
 * from its columns, sources, condition expression tree and ordering items. QueryElement holds link
 * data (body, view, view column, owner method) that is set through internal setters after
 * construction, and resolves a target entity from it. ProductionRule stands apart: it stores one
 * grammar rule and renders it as head ::= symbols.
 */
using System.Text;

using GalreTo.Model;
using GalreTo.Model.Code;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model
{
    #region MethodBodyElement

    /// <summary>
    /// Pairs a Method with a Body. Only the Body contributes to the displayed text; Method is
    /// stored but DisplayName does not use it.
    /// </summary>
    internal class MethodBodyElement : DisplayElement
    {
        private GalreTo.Model.Code.Body body;
        private GalreTo.Model.Code.Method custommethod;

        internal MethodBodyElement(GalreTo.Model.Code.Method customMethod, GalreTo.Model.Code.Body body)
        {
            this.Method = customMethod;
            this.Body = body;
        }

        public GalreTo.Model.Code.Body Body
        {
            get { return this.body; }
            private set { this.body = value; }
        }

        public GalreTo.Model.Code.Method Method
        {
            get { return this.custommethod; }
            private set { this.custommethod = value; }
        }

        // BASE
        public override string DisplayName
        {
            get
            {
                // Delegates entirely to the body, so a null body passed to the constructor only
                // shows up here, as a NullReferenceException.
                return this.Body.DisplayName;
            }
        }
    }

	#endregion

    #region OperationExpression

    /// <summary>
    /// Node of an expression tree whose Left and Right are themselves OperationExpression nodes, so
    /// DisplayName recurses down both sides. The tree must be acyclic, or the recursion never ends.
    /// </summary>
    internal class OperationExpression : DisplayElement
    {
        private OperationExpression right;

        private OperationExpression left;

        private GalreTo.Model.Code.ExpressionType expressionType;

        /// <summary>
        /// Arguments are taken as left operand, operator, right operand. Either operand may be
        /// null, and DisplayName then omits that side.
        /// </summary>
        internal OperationExpression(OperationExpression operand1, GalreTo.Model.Code.ExpressionType existSimple, OperationExpression operand2)
        {
            this.Operator = existSimple;
            this.Left = operand1;
            this.Right = operand2;
        }

        public OperationExpression Right
        {
            get { return this.right; }
            private set { this.right = value; }
        }

        public OperationExpression Left
        {
            get { return this.left; }
            private set { this.left = value; }
        }

        public GalreTo.Model.Code.ExpressionType Operator
        {
            get { return this.expressionType; }
            private set { this.expressionType = value; }
        }

        // BASE
        public override string DisplayName
        {
            get
            {
                StringBuilder text = new StringBuilder();

                // The whole expression is wrapped between the texts stored under keys 2503 and
                // 2145, the same pair SelectQuery puts around its column list. Nested operands get
                // their own wrapping at each level.
                text.Append(Handler.GetValue<string>(2503, Assembly.GetExecutingAssembly()));

                // Spaces are added only next to an operand that is present. With only Right set,
                // the result is the opening text, operator, space, right, closing text, with no
                // space before the operator.
                if (this.Left != null)
                {
                    text.Append(this.Left.DisplayName);
                    text.Append(" ");
                }

                // Append(object) writes the operator value's ToString text.
                text.Append(this.Operator);

                if (this.Right != null)
                {
                    text.Append(" ");
                    text.Append(this.Right.DisplayName);
                }

                text.Append(Handler.GetValue<string>(2145, Assembly.GetExecutingAssembly()));

                return text.ToString();
            }
        }
    }

	#endregion

    #region QueryElement

    /// <summary>
    /// Base for query parts that can be tied to a view, a view column, an owner method and a body.
    /// The constructor sets none of these links, so they stay null until assigned through the
    /// internal setters.
    /// </summary>
    internal abstract class QueryElement : DisplayElement
    {
        private GalreTo.Model.Code.Body body;

        private GalreTo.Model.ViewProperty viewproperty;

        private GalreTo.Model.Code.Method method;

        private GalreTo.Model.View view;

        private bool isWildcard;

        private string alias;

        private string suffix;

        /// <summary>
        /// The bool sets IsWildcard, the first string sets Alias and the second sets Suffix,
        /// whatever the parameter names suggest.
        /// </summary>
        protected QueryElement(bool ascending, string expressionBefore, string expressionAfter)
        {
            this.IsWildcard = ascending;
            this.Alias = expressionBefore;
            this.Suffix = expressionAfter;
        }

        public GalreTo.Model.Code.Body Body
        {
            get { return this.body; }
            internal set { this.body = value; }
        }

        public GalreTo.Model.Entity TargetEntity
        {
            // Resolution order is SourceView, then ViewColumn's view, then OwnerMethod. For
            // example, an element with both a view column and an owner method reports the column's
            // view entity. With all three unset, the final line throws NullReferenceException.
            get
            {
                if (this.SourceView != null)
                    return this.SourceView.Entity;

                if (this.ViewColumn != null)
                    return this.ViewColumn.View.Entity;

                return this.OwnerMethod.Entity;
            }
        }

        public GalreTo.Model.ViewProperty ViewColumn
        {
            get { return this.viewproperty; }
            internal set { this.viewproperty = value; }
        }

        public GalreTo.Model.Code.Method OwnerMethod
        {
            get { return this.method; }
            internal set { this.method = value; }
        }

        public GalreTo.Model.View SourceView
        {
            get { return this.view; }
            internal set { this.view = value; }
        }

        public bool IsWildcard
        {
            get { return this.isWildcard; }
            private set { this.isWildcard = value; }
        }

        public string Alias
        {
            get { return this.alias; }
            private set { this.alias = value; }
        }

        public string Suffix
        {
            get { return this.suffix; }
            private set { this.suffix = value; }
        }

        protected void AppendAlias(StringBuilder builder)
        {
            // Null and empty aliases both add nothing. Otherwise the alias is placed between the
            // texts from keys 2155 and 439.
            if (!string.IsNullOrEmpty(this.Alias))
            {
                builder.Append(Handler.GetValue<string>(2155, Assembly.GetExecutingAssembly()));
                builder.Append(this.Alias);
                builder.Append(Handler.GetValue<string>(439, Assembly.GetExecutingAssembly()));
            }
        }
    }

    #endregion

    #region SelectQuery

    /// <summary>
    /// Renders a select clause in a fixed order: leading text, optional distinct text, bracketed
    /// column list, source list, then either the wildcard branch with alias or the condition and
    /// ordering list, and finally an optional suffix.
    /// </summary>
    internal class SelectQuery : ClauseBase, IOrderedArguments
    {
        private NodeCollection columns;

        private NodeCollection orderByArguments;

        private bool isDistinct;

        /// <summary>
        /// This form stores no ordering arguments, so OrderByArguments later supplies an empty
        /// collection.
        /// </summary>
        internal SelectQuery(bool isField, NodeCollection args, string literal) :
            base(null, null, true, literal, null)
        {
            this.IsDistinct = isField;
            this.columns = args;
        }

        /// <summary>
        /// The discriminator collection is stored as the ordering list, while operand and direction
        /// are passed to the base constructor.
        /// </summary>
        internal SelectQuery(bool isField, NodeCollection args, NodeCollection direction, OperationExpression operand, NodeCollection discriminator, string suffix) :
            base(operand, direction, false, null, suffix)
        {
            this.IsDistinct = isField;
            this.columns = args;
            this.orderByArguments = discriminator;
        }

        public NodeCollection OrderByArguments
        {
            // The collection is created on first read, so callers can add to it and DisplayName
            // can test Count without null checks. Reading this property therefore writes the
            // field.
            get
            {
                if (this.orderByArguments == null)
                    this.orderByArguments = new NodeCollection();

                return this.orderByArguments;
            }
        }

        public NodeCollection Columns
        {
            get
            {
                // Uses the same lazy creation as OrderByArguments, so a null args collection from
                // the constructor becomes an empty one here.
                if (this.columns == null)
                    this.columns = new NodeCollection();

                return this.columns;
            }
        }

        public bool IsDistinct
        {
            get { return this.isDistinct; }
            private set { this.isDistinct = value; }
        }

        public override string DisplayName
        {
            get
            {
                StringBuilder text = new StringBuilder();

                text.Append(Handler.GetValue<string>(2737, Assembly.GetExecutingAssembly()));

                if (this.IsDistinct)
                {
                    text.Append(Handler.GetValue<string>(2484, Assembly.GetExecutingAssembly()));
                }

                bool first = true;

                // With no columns, the bracketing texts are skipped entirely rather than written
                // around nothing.
                if (this.Columns.Count > 0)
                {
                    text.Append(Handler.GetValue<string>(2503, Assembly.GetExecutingAssembly()));

                    // foreach casts every column to DisplayItem, so each entry must be of that
                    // type.
                    foreach (DisplayItem type in this.Columns)
                    {
                        // The first flag puts the separator from key 1630 only between items:
                        // columns A, B, C give A sep B sep C.
                        if (first == false)
                        {
                            text.Append(Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));
                        }
                        else
                        {
                            first = false;
                        }

                        text.Append(type.DisplayName);
                    }

                    text.Append(Handler.GetValue<string>(2145, Assembly.GetExecutingAssembly()));
                }

                // Sources is checked for null because it is not created lazily here. j counts the
                // items written so the same separator goes only between them.
                if (this.Sources != null && this.Sources.Count > 0)
                {
                    int j = 0;

                    text.Append(Handler.GetValue<string>(2815, Assembly.GetExecutingAssembly()));

                    foreach (DisplayElement argument in this.Sources)
                    {
                        if (j > 0)
                            text.Append(Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));

                        text.Append(argument.DisplayName);

                        j++;
                    }
                }

                // In the wildcard branch, Condition and OrderByArguments are not written at all,
                // even when set.
                if (this.IsWildcard)
                {
                    text.Append(Handler.GetValue<string>(3182, Assembly.GetExecutingAssembly()));

                    this.AppendAlias(text);
                }
                else
                {
                    if (this.Condition != null)
                    {
                        text.Append(Handler.GetValue<string>(2016, Assembly.GetExecutingAssembly()));
                        text.Append(this.Condition.DisplayName);
                    }

                    // The flag is reset because the column loop left it false.
                    first = true;

                    if (this.OrderByArguments.Count > 0)
                    {
                        text.Append(Handler.GetValue<string>(450, Assembly.GetExecutingAssembly()));

                        // Each ordering item must be an OrderByClause for the foreach cast to
                        // succeed.
                        foreach (OrderByClause compareArgument in this.OrderByArguments)
                        {
                            if (first == false)
                            {
                                text.Append(Handler.GetValue<string>(1630, Assembly.GetExecutingAssembly()));
                            }
                            else
                            {
                                first = false;
                            }

                            text.Append(compareArgument.DisplayName);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(this.Suffix))
                {
                    // The suffix is wrapped by two single characters, read as ints from keys 1961
                    // and 2017 and cast to char, unlike Alias, which uses string texts.
                    text.Append((char)Handler.GetValue<int>(1961, Assembly.GetExecutingAssembly()));
                    text.Append(this.Suffix);
                    text.Append((char)Handler.GetValue<int>(2017, Assembly.GetExecutingAssembly()));
                }

                return text.ToString();
            }
        }
    }

    #endregion

    #region ProductionRule

    /// <summary>
    /// One numbered grammar production: a head symbol and the ordered symbols it expands to. The
    /// fields are internal and writable, so isEpsilon is computed once and does not follow later
    /// changes to symbols.
    /// </summary>
    internal class ProductionRule
    {
        private int id;

        internal GrammarSymbol head;

        internal GrammarSymbol[] symbols;

        internal bool isEpsilon;

        public ProductionRule(int optional, GrammarSymbol name, GrammarSymbol[] operators)
        {
            this.id = optional;
            this.head = name;
            this.symbols = operators;
            // The rule counts as epsilon only when its body is exactly one symbol in Epsilon mode.
            // An empty array gives false because the length test short-circuits before
            // operators[0] is read, while a null array throws here.
            this.isEpsilon = operators.Length == 1 && operators[0].Mode == SortMode.Epsilon;
        }

        public int Id
        {
            get { return this.id; }
        }

        public GrammarSymbol Head
        {
            get { return this.head; }
        }

        public string HeadName
        {
            // For a head named Expr, this gives <Expr>.
            get { return string.Concat('<', this.head.Name, '>'); }
        }

        public int SymbolCount
        {
            get { return this.symbols.Length; }
        }

        [System.Runtime.CompilerServices.IndexerName("Symbol")]
        public GrammarSymbol this[int index]
        {
            get { return this.symbols[index]; }
        }

        public bool IsEpsilon
        {
            get { return this.isEpsilon; }
        }

        public string SymbolsText
        {
            get
            {
                StringBuilder text = new StringBuilder();

                // Symbols are joined with a single character from key 2490, placed only between
                // them: three symbols yield two separators and none trailing.
                for (int j = 0; j < this.symbols.Length; j++)
                {
                    text.Append(this.symbols[j].ToString());

                    if (j < this.symbols.Length - 1)
                    {
                        text.Append((char)Handler.GetValue<int>(2490, Assembly.GetExecutingAssembly()));
                    }
                }

                return text.ToString();
            }
        }

        public override string ToString()
        {
            // Produces, for example, <Expr> ::= followed by the joined symbols. An epsilon rule
            // shows its one Epsilon symbol's own text.
            return this.HeadName + " ::= " + this.SymbolsText;
        }
    }

    #endregion

    #region ExpressionItem

    /// <summary>
    /// Wraps an optional expression tree so it can be used as a single display item.
    /// </summary>
    internal class ExpressionItem : DisplayElement
    {
        private OperationExpression expression;

        internal ExpressionItem(OperationExpression operand)
        {
            this.Expression = operand;
        }

        public OperationExpression Expression
        {
            get { return this.expression; }
            private set { this.expression = value; }
        }

        public override string DisplayName
        {
            get
            {
                // A missing expression yields an empty string instead of throwing.
                if (this.Expression != null)
                    return this.Expression.DisplayName;

                return string.Empty;
            }
        }
    }

	#endregion
}
