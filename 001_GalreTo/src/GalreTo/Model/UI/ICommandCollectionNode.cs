namespace GalreTo.Model.UI
{
    /// <summary>
    /// Node that contains default command collection.
    /// </summary>
    public interface ICommandCollectionNode
    {
        /// <summary>
        /// Gets the commands of this node.
        /// </summary>
        /// <value>A <see cref="CommandCollection"/> instance.</value>
        CommandCollection Commands { get; }
    }
}
