using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalreTo.Model.Code;
using GalreTo.Model.Persistence;

/// <summary>
/// A method body as the persistence layer builds procedures from it: the method, the body and its
/// parsed statement.
/// </summary>
internal interface IMethodBody
{
    Method Method { get; }
    Body Body { get; }
    string RawText { get; }
    bool IsExplicit { get; }
    string DisplayName { get; }
}

/// <summary>
/// A method body with its parsed statement (the statement is the query configuration the procedure
/// builder reads).
/// </summary>
internal class MethodNamedBody : IMethodBody
{
    private readonly Method _method;
    private readonly Body _body;
    private readonly BodyNode _node;

    internal MethodNamedBody(Method method, Body body, BodyNode node)
    {
        _method = method;
        _body = body;
        _node = node;
    }

    public Method Method
    {
        get { return _method; }
    }

    public Body Body
    {
        get { return _body; }
    }

    public BodyNode Node
    {
        get { return _node; }
    }

    /// <summary>
    /// Gets the parsed statement, or null for snippets.
    /// </summary>
    public QueryConfiguration Configuration
    {
        get { return _node as QueryConfiguration; }
    }

    public string DisplayName
    {
        get { return _method != null ? _method.DisplayName : null; }
    }

    public string RawText
    {
        get { return _body != null ? _body.RawText : null; }
    }

    /// <summary>
    /// Gets a value indicating whether the body is given as store code (a raw body or a snippet)
    /// rather than built from the statement.
    /// </summary>
    public bool IsExplicit
    {
        get { return (_body != null && _body.IsRaw) || Configuration == null; }
    }

    private readonly ColumnPersistenceOptionsCollection _persistenceColumns = new ColumnPersistenceOptionsCollection();
    private readonly List<MethodBodyPersistence> _persistences = new List<MethodBodyPersistence>();

    /// <summary>
    /// Gets the columns the result of the body is mapped to when they differ from the entity table
    /// (empty: the result maps to the entity table or view).
    /// </summary>
    public ColumnPersistenceOptionsCollection PersistenceColumns
    {
        get { return _persistenceColumns; }
    }

    /// <summary>
    /// Gets the persistences the body is bound to (empty: the project's persistence).
    /// </summary>
    public List<MethodBodyPersistence> Persistences
    {
        get { return _persistences; }
    }

    /// <summary>
    /// Creates the body object that matches the method type.
    /// </summary>
    internal static MethodNamedBody Create(Method method, Body body, BodyNode node)
    {
        switch (method.MethodType)
        {
            case MethodType.Count:
                return new MethodCountableBody(method, body, node);
            case MethodType.Delete:
                return new MethodDeletableBody(method, body, node);
            case MethodType.Search:
                return new MethodSearchableBody(method, body, node);
            case MethodType.Load:
            case MethodType.SetLoad:
                return new MethodMultistoreableBody(method, body, node);
            default:
                return new MethodExplicitBody(method, body, node);
        }
    }
}

/// <summary>A body given as store code (raw methods).</summary>
internal class MethodExplicitBody : MethodNamedBody
{
    internal MethodExplicitBody(Method method, Body body, BodyNode node) : base(method, body, node) { }
}

/// <summary>A LOAD body.</summary>
internal class MethodMultistoreableBody : MethodNamedBody
{
    internal MethodMultistoreableBody(Method method, Body body, BodyNode node) : base(method, body, node) { }
}

/// <summary>A SEARCH body.</summary>
internal class MethodSearchableBody : MethodNamedBody
{
    internal MethodSearchableBody(Method method, Body body, BodyNode node) : base(method, body, node) { }
}

/// <summary>A COUNT body.</summary>
internal class MethodCountableBody : MethodNamedBody
{
    internal MethodCountableBody(Method method, Body body, BodyNode node) : base(method, body, node) { }
}

/// <summary>A DELETE body.</summary>
internal class MethodDeletableBody : MethodNamedBody
{
    internal MethodDeletableBody(Method method, Body body, BodyNode node) : base(method, body, node) { }
}

/// <summary>
/// The columns a body's result is mapped to.
/// </summary>
internal class ColumnPersistenceOptionsCollection : Collection<Column>
{
}

/// <summary>
/// A persistence a body is bound to; <see cref="UsesEntityMapping"/> tells whether search filters
/// go through the entity mapping.
/// </summary>
internal class MethodBodyPersistence
{
    public bool UsesEntityMapping { get; set; }
}
