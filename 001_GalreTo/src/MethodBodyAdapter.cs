using GalreTo.Model.Code;

/// <summary>
/// Associates a method with one of its bodies.
/// </summary>
internal class MethodBodyAdapter : SyntaxNode
{
    Body body;
    Method method;

    /// <summary>
    /// Initializes a new instance of the <see cref="MethodBodyAdapter"/> class.
    /// </summary>
    internal MethodBodyAdapter(Method method, Body body)
    {
        this.Method = method;
        this.Body = body;
    }

    /// <summary>
    /// Gets the body.
    /// </summary>
    /// <value>The body.</value>
    public Body Body
    {
        get { return this.body; }
        private set { this.body = value; }
    }

    /// <summary>
    /// Gets a reference to the method that contains the body.
    /// </summary>
    public Method Method
    {
        get { return this.method; }
        private set { this.method = value; }
    }

    /// <summary>
    /// Shows the body's name, so two adapters over bodies with the same name look alike.
    /// </summary>
    public override string DisplayName
    {
        get { return this.Body.DisplayName; }
    }
}
