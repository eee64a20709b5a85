/*
 * An internal exception whose two constructors pass a message, and optionally an INodeInfo, to
 * CodeFluentException.
 */
using GalreTo.Model.Common;

#pragma warning disable 1591

internal class ModelNodeException : CodeFluentException
{
    public ModelNodeException(string message)
        : base(message)
    {
    }

    public ModelNodeException(INodeInfo element, string message)
        : base(element, message)
    {
    }
}
