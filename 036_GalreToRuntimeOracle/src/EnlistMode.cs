namespace GalreTo.Runtime.Oracle
{
    /// <summary>
    /// Defines the Oracle enlist mode.
    /// </summary>
    public enum EnlistMode
    {
        /// <summary>
        /// Enlist.
        /// </summary>
        True,

        /// <summary>
        /// No enlist.
        /// </summary>
        False,

        /// <summary>
        /// Dynamic enlist.
        /// </summary>
        Dynamic,
    }
}
