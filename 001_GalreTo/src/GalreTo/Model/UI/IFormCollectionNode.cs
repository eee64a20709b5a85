namespace GalreTo.Model.UI
{
    /// <summary>
    /// Node that contains default form.
    /// </summary>
    public interface IFormCollectionNode
    {
        /// <summary>
        /// Gets the forms collection of this node.
        /// </summary>
        /// <value>A <see cref="FormCollection"/> instance.</value>
        FormCollection Forms { get; }
        /// <summary>
        /// Gets the default form.
        /// </summary>
        /// <value>A <see cref="Form"/>.</value>
        Form DefaultForm { get; }
    }
}
