namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Provides data about context menu click.
    /// </summary>
    public class TreeViewListContextEventArgs : TreeViewListNodeEventArgs
    {
        /// <summary>
        /// The base is built from the node alone, so Action is Unknown and MouseEvent is null.
        /// </summary>
        public TreeViewListContextEventArgs(ITreeViewListNode node, TreeViewListContext context)
            : base(node)
        {
            this.Context = context;
        }

        /// <summary>
        /// Settable after construction, unlike the inherited properties.
        /// </summary>
        public TreeViewListContext Context { get; set; }
    }
}
