/*
 * Internal exception type whose two constructors forward a message, optionally with node info,
 * unchanged to the base constructors.
 */
using GalreTo.Model.Common;

internal class ModelException : CodeFluentException
{
    public ModelException(string message) : base(message) { }

    public ModelException(INodeInfo nodeInfo, string message) : base(nodeInfo, message) { }
}
