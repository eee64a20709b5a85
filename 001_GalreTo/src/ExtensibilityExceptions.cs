using GalreTo.Model.Common;

/// <summary>
/// Model-level error; shares CodeFluentException's constructors, so callers may omit or supply the
/// node where it was found.
/// </summary>
internal class GalreToModelException : CodeFluentException
{
    public GalreToModelException(string message) : base(message) { }
    public GalreToModelException(INodeInfo info, string message) : base(info, message) { }
}

/// <summary>
/// Node-level error; the INodeInfo overload ties the message to the node in the model source.
/// </summary>
internal class GalreToNodeException : CodeFluentException
{
    public GalreToNodeException(string message) : base(message) { }
    public GalreToNodeException(INodeInfo info, string message) : base(info, message) { }
}
