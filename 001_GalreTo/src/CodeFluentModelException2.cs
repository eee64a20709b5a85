using GalreTo.Model.Common;

/// <summary>
/// Defines an exception raised while processing the model.
/// </summary>
internal class CodeFluentModelException2 : GalreTo.Model.Common.CodeFluentException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CodeFluentModelException2"/> class.
    /// </summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    public CodeFluentModelException2(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeFluentModelException2"/> class.
    /// </summary>
    /// <param name="nodeInfo">The node info.</param>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    public CodeFluentModelException2(INodeInfo nodeInfo, string message)
        : base(nodeInfo, message)
    {
    }
}
