using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GalreTo.Model.Code;

/// <summary>
/// A node of a parsed CFQL expression (WHERE clauses, view filters): an operator with its operands,
/// or a leaf (identifier, value, parameter reference, tuple).
/// </summary>
internal class QueryExpression : SyntaxNode
{
    private QueryExpression _left;
    private QueryExpression _right;
    private ExpressionType _expressionType;

    internal QueryExpression(QueryExpression left, ExpressionType expressionType, QueryExpression right)
    {
        _left = left;
        _expressionType = expressionType;
        _right = right;
    }

    public QueryExpression Left
    {
        get { return _left; }
        internal set { _left = value; }
    }

    public QueryExpression Right
    {
        get { return _right; }
        internal set { _right = value; }
    }

    public ExpressionType ExpressionType
    {
        get { return _expressionType; }
        internal set { _expressionType = value; }
    }

    public override string DisplayName
    {
        get
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('(');
            if (Left != null)
            {
                sb.Append(Left.DisplayName);
                sb.Append(' ');
            }
            sb.Append(ExpressionType);
            if (Right != null)
            {
                sb.Append(' ');
                sb.Append(Right.DisplayName);
            }
            sb.Append(')');
            return sb.ToString();
        }
    }
}

/// <summary>
/// A name in a query: a property, a dotted property path, a column or a built-in function.
/// </summary>
internal class QueryIdentifierExpression : QueryExpression
{
    private readonly string _name;
    private readonly bool _isQuoted;
    private bool _isNullable;

    internal QueryIdentifierExpression(string name)
        : this(name, false)
    {
    }

    internal QueryIdentifierExpression(string name, bool isQuoted)
        : base(null, ExpressionType.Identifier, null)
    {
        _name = name;
        _isQuoted = isQuoted;
    }

    public string Name
    {
        get { return _name; }
    }

    /// <summary>
    /// Gets a value indicating whether the name was written between brackets or quotes, which turns
    /// off the built-in function prefix.
    /// </summary>
    public bool IsQuoted
    {
        get { return _isQuoted; }
    }

    /// <summary>
    /// Gets a value indicating whether the name was followed by the nullable marker ('?').
    /// </summary>
    public bool IsNullable
    {
        get { return _isNullable; }
        internal set { _isNullable = value; }
    }

    public override string DisplayName
    {
        get { return IsQuoted ? "[" + Name + "]" : Name; }
    }
}

/// <summary>
/// A literal value in a query (string, number, boolean or null).
/// </summary>
internal class QueryValueExpression : QueryExpression
{
    private readonly object _value;

    internal QueryValueExpression(object value)
        : base(null, ExpressionType.Value, null)
    {
        _value = value;
    }

    public object Value
    {
        get { return _value; }
    }

    public override string DisplayName
    {
        get
        {
            if (Value == null)
                return "null";
            if (Value is string)
                return "'" + Value + "'";
            return string.Format(CultureInfo.InvariantCulture, "{0}", Value);
        }
    }
}

/// <summary>
/// A parenthesized list of expressions, the right operand of IN.
/// </summary>
internal class QueryTupleExpression : QueryExpression
{
    private readonly List<QueryExpression> _expressions = new List<QueryExpression>();

    internal QueryTupleExpression()
        : base(null, ExpressionType.Tuple, null)
    {
    }

    public List<QueryExpression> Expressions
    {
        get { return _expressions; }
    }

    public override string DisplayName
    {
        get
        {
            StringBuilder sb = new StringBuilder("(");
            for (int i = 0; i < Expressions.Count; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                sb.Append(Expressions[i].DisplayName);
            }
            sb.Append(')');
            return sb.ToString();
        }
    }
}

/// <summary>
/// One ORDER BY item: a property or column name and its direction.
/// </summary>
internal class OrderByArgument : SyntaxNode
{
    private readonly QueryIdentifierExpression _identifier;
    private readonly GalreTo.Model.Persistence.OrderByDirection _direction;

    internal OrderByArgument(QueryIdentifierExpression identifier, GalreTo.Model.Persistence.OrderByDirection direction)
    {
        _identifier = identifier;
        _direction = direction;
    }

    public QueryIdentifierExpression Identifier
    {
        get { return _identifier; }
    }

    public GalreTo.Model.Persistence.OrderByDirection Direction
    {
        get { return _direction; }
    }

    public override string DisplayName
    {
        get { return Identifier.DisplayName + (Direction == GalreTo.Model.Persistence.OrderByDirection.Descending ? " DESC" : string.Empty); }
    }
}

/// <summary>
/// The source a query reads from (FROM clause): an entity, a view of the entity, a table or a view.
/// </summary>
internal class SourceNode : SyntaxNode
{
    private readonly string _name;

    internal SourceNode(string name)
    {
        _name = name;
    }

    public string Name
    {
        get { return _name; }
    }

    public override string DisplayName
    {
        get { return Name; }
    }
}
