namespace GalreTo.Model.UI
{
    /// <summary>
    /// Node that contains a renderers collection.
    /// </summary>
    public interface IRendererCollectionNode : IProjectNode
    {
        /// <summary>
        /// Gets the renderers collection of this node.
        /// </summary>
        /// <value>A <see cref="RendererCollection"/> instance.</value>
        RendererCollection Renderers { get; }
    }
}
