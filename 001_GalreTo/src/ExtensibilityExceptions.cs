using GalreTo.Model.Common;

/// <summary>
/// Model-level error; shares GalreToException's constructors, so callers may omit or supply the
/// node where it was found.
/// </summary>
internal class GalreToModelException : GalreToException
{
    public GalreToModelException(string message) : base(message) { }
    public GalreToModelException(INodeInfo info, string message) : base(info, message) { }
}

/// <summary>
/// Node-level error; the INodeInfo overload ties the message to the node in the model source.
/// </summary>
internal class GalreToNodeException : GalreToException
{
    public GalreToNodeException(string message) : base(message) { }
    public GalreToNodeException(INodeInfo info, string message) : base(info, message) { }
}
