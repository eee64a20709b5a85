/*
 * Internal exception whose two constructors pass a message, and optionally an INodeInfo node,
 * straight to CodeFluentException.
 */
using GalreTo.Model.Common;

internal class ModelNodeException : CodeFluentException
{
    public ModelNodeException(string message)
        : base(message)
    {

    }

    public ModelNodeException(INodeInfo node, string message)
        : base(node, message)
    {

    }
}
