using GalreTo.Model.Common;

/// <summary>
///  simple <see cref="T:System.Exception"/> manager for the model.
/// </summary>
internal class NodeModelException2 : CodeFluentException
{
    /// <summary>
    /// Creates a new instance of the <see cref="T:NodeModelException2"/> Class from a message.
    /// </summary>
    /// <param name="message">Exception message.</param>
    public NodeModelException2(string message) : 
            base(message)
    {
    }
    
    /// <summary>
    /// Creates a new instance of the <see cref="T:NodeModelException2"/> Class from a node info and a message.
    /// </summary>
    /// <param name="nodeInfo">The resource info.</param>
    /// <param name="message">The message.</param>
    public NodeModelException2(INodeInfo nodeInfo, string message) : 
            base(nodeInfo, message)
    {
    }
}
