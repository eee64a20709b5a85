/*
 * Exception type that forwards an error message, optionally with an INodeInfo node, to
 * CodeFluentException.
 */
using GalreTo.Model.Common;

class ModelNodeException2 : CodeFluentException
{
    public ModelNodeException2(string error)
    : base(error)
    {
    }

    public ModelNodeException2(INodeInfo node, string error)
    : base(node, error)
    {
    }
}
