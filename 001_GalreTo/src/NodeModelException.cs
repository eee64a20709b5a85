using GalreTo.Model.Common;

/// <summary>
/// ModelException.
/// </summary>
internal class NodeModelException : CodeFluentException
{
    /// <summary>
    /// Default constructor.
    /// </summary>
    /// <param name="message">Error message.</param>
    public NodeModelException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="nodeInfo">Node info of the node where the error occurs.</param>
    /// <param name="message">Error message.</param>
    public NodeModelException(INodeInfo nodeInfo, string message)
        : base(nodeInfo, message)
    {
    }
}
