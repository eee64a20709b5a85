using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Model.Code;

/// <summary>
/// The parsed form of a body: a CFQL statement, a view select body or a snippet kept as written.
/// </summary>
internal abstract class BodyNode : SyntaxNode
{
    private Body _body;
    private View _view;
    private ViewProperty _viewProperty;

    /// <summary>
    /// Gets or sets the body this node was parsed from.
    /// </summary>
    public Body Body
    {
        get { return _body; }
        internal set { _body = value; }
    }

    /// <summary>
    /// Gets or sets the view that owns the body (view bodies only).
    /// </summary>
    public View View
    {
        get { return _view; }
        internal set { _view = value; }
    }

    /// <summary>
    /// Gets or sets the view property whose persistence expression the body holds.
    /// </summary>
    public ViewProperty ViewProperty
    {
        get { return _viewProperty; }
        internal set { _viewProperty = value; }
    }
}

/// <summary>
/// A body that is not parsed: snippets of methods and executable view bodies.
/// </summary>
internal class SnippetBodyNode : BodyNode
{
    private readonly Method _method;

    internal SnippetBodyNode(Method method, Body body)
    {
        _method = method;
        Body = body;
    }

    public Method Method
    {
        get { return _method; }
    }

    public override string DisplayName
    {
        get { return Body != null ? Body.Text : null; }
    }
}

/// <summary>
/// What the persistence layer reads from a parsed query: the owner entity, the method, and the
/// WHERE expression.
/// </summary>
internal abstract class QueryConfiguration : BodyNode
{
    private Entity _owner;
    private QueryExpression _where;

    /// <summary>
    /// Gets or sets the entity the query was parsed against.
    /// </summary>
    public Entity Owner
    {
        get { return _owner; }
        internal set { _owner = value; }
    }

    /// <summary>
    /// Gets the method the query belongs to (null for view bodies).
    /// </summary>
    public virtual Method Method
    {
        get { return null; }
    }

    /// <summary>
    /// Gets or sets the WHERE expression, or null.
    /// </summary>
    public QueryExpression Where
    {
        get { return _where; }
        internal set { _where = value; }
    }

    /// <summary>
    /// Gets the name of the body the query comes from, if it has one.
    /// </summary>
    public string Name
    {
        get { return Body != null ? Body.Name : null; }
    }

    public bool HasName
    {
        get { return !string.IsNullOrEmpty(Name); }
    }

    /// <summary>
    /// Gets or sets the entity-typed property whose key columns a multi-column comparison stands
    /// for (the owner's first key property when none was set), for the messages about mismatched
    /// operands.
    /// </summary>
    public Property ItemProperty
    {
        get
        {
            if (_itemProperty == null && Owner != null && Owner.KeyProperties.Count > 0)
                return Owner.KeyProperties[0];
            return _itemProperty;
        }
        internal set { _itemProperty = value; }
    }

    /// <summary>
    /// Gets or sets the collection property a multi-column comparison stands for (else as
    /// <see cref="ItemProperty"/>).
    /// </summary>
    public Property CollectionProperty
    {
        get { return _collectionProperty ?? ItemProperty; }
        internal set { _collectionProperty = value; }
    }

    private Property _itemProperty;
    private Property _collectionProperty;

    public override string DisplayName
    {
        get { return Name; }
    }

    /// <summary>
    /// Combines an expression with the current WHERE expression: the WHERE is replaced when empty,
    /// else both become the operands of <paramref name="operatorType"/>. A null expression changes
    /// nothing.
    /// </summary>
    internal void AppendWhere(QueryExpression expression, ExpressionType operatorType)
    {
        if (expression == null)
            return;

        if (Where == null)
            Where = expression;
        else
            Where = new QueryExpression(Where, operatorType, expression);
    }
}

/// <summary>
/// A method body statement: its parameter list, its alias and whether the rest is raw text.
/// RAW statements are of this class itself.
/// </summary>
internal class StatementNode : QueryConfiguration
{
    private readonly SyntaxNodeCollection _parameters = new SyntaxNodeCollection();
    private Method _ownerMethod;
    private bool _isRaw;
    private string _alias;

    public SyntaxNodeCollection Parameters
    {
        get { return _parameters; }
    }

    public Method OwnerMethod
    {
        get { return _ownerMethod; }
        internal set { _ownerMethod = value; }
    }

    public override Method Method
    {
        get { return OwnerMethod; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the text after the parameter list is raw text passed
    /// to the store as written.
    /// </summary>
    public bool IsRaw
    {
        get { return _isRaw; }
        internal set { _isRaw = value; }
    }

    /// <summary>
    /// Gets or sets the table alias given after the source, or null.
    /// </summary>
    public string Alias
    {
        get { return _alias; }
        internal set { _alias = value; }
    }

    /// <summary>
    /// Gets or sets the raw text that follows the parameter list of a RAW statement.
    /// </summary>
    public string RawText { get; internal set; }
}

/// <summary>
/// A statement that may end with ORDER BY.
/// </summary>
internal class OrderedQueryConfiguration : StatementNode
{
    private readonly List<OrderByArgument> _orderByArguments = new List<OrderByArgument>();

    public List<OrderByArgument> OrderByArguments
    {
        get { return _orderByArguments; }
    }
}

/// <summary>
/// A statement that reads from sources (FROM clause).
/// </summary>
internal class SelectStatement : OrderedQueryConfiguration
{
    private readonly SyntaxNodeCollection _sources = new SyntaxNodeCollection();

    public SyntaxNodeCollection Sources
    {
        get { return _sources; }
    }
}

/// <summary>
/// LOAD [ONE] (...): loads a set of instances, or one with ONE.
/// </summary>
internal class LoadStatement : SelectStatement
{
    public bool IsSingle { get; internal set; }
}

/// <summary>
/// SEARCH (...): loads the instances that match the given (optional) parameters.
/// </summary>
internal class SearchStatement : SelectStatement
{
}

/// <summary>
/// COUNT (...): counts the instances that match.
/// </summary>
internal class CountStatement : SelectStatement
{
}

/// <summary>
/// DELETE (...): deletes the instances that match.
/// </summary>
internal class DeleteStatement : SelectStatement
{
}

/// <summary>
/// A rule method body: the method receives the instance the rule runs on.
/// </summary>
internal class RuleStatement : StatementNode
{
}

/// <summary>
/// A save-by-reference method body.
/// </summary>
internal class SaveByRefStatement : StatementNode
{
}

/// <summary>
/// A view body that selects from the view's source with a filter expression.
/// </summary>
internal class SqlSelectBody : QueryConfiguration
{
}

/// <summary>
/// A view body written as WHERE/ORDER BY parts only (or empty: everything from the source).
/// </summary>
internal class SqlSelectPartialBody : SqlSelectBody
{
    private readonly List<OrderByArgument> _orderByArguments = new List<OrderByArgument>();
    private readonly bool _isDistinct;

    internal SqlSelectPartialBody(bool isDistinct, QueryParser parser, QueryExpression where)
    {
        _isDistinct = isDistinct;
        Where = where;
    }

    public bool IsDistinct
    {
        get { return _isDistinct; }
    }

    public List<OrderByArgument> OrderByArguments
    {
        get { return _orderByArguments; }
    }
}
