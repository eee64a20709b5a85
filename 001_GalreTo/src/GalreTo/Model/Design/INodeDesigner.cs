namespace GalreTo.Model.Design
{
    /// <summary>
    /// A designer bound to a node.
    /// </summary>
    public interface INodeDesigner
    {
        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>A <see cref="Node"/> instance.</value>
        Node Node { get; }
    }
}
