/*
 * Internal exception whose constructors pass a message, and optionally node info, unchanged to the
 * base exception.
 */
using GalreTo.Model.Common;


internal class ModelNodeException3 : CodeFluentException
{
    public ModelNodeException3(string message) : base(message)
    {
    }

    public ModelNodeException3(INodeInfo nodeInfo, string message) : base(nodeInfo, message)
    {
    }
}
