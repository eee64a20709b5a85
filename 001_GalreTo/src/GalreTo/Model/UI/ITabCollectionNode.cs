namespace GalreTo.Model.UI
{
    /// <summary>
    /// Node that contains a tab collection.
    /// </summary>
    public interface ITabCollectionNode
    {
        /// <summary>
        /// Gets the tabs of this node.
        /// </summary>
        /// <value>A <see cref="TabCollection"/> instance.</value>
        TabCollection Tabs { get; }
        /// <summary>
        /// Gets the default tab.
        /// </summary>
        /// <value>A <see cref="Tab"/>.</value>
        Tab DefaultTab { get; }
    }
}
