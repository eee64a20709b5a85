namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Type of direction
    /// </summary>
    public enum OrderByDirection
    {
        /// <summary>
        /// Ascending
        /// </summary>
        Ascending,
        /// <summary>
        /// Descending
        /// </summary>
        Descending,
        /// <summary>
        /// Dynamic
        /// </summary>
        Dynamic,
        // Other names the tree uses for these members, and members only the tree names.
        None = 3,
        NotSpecified = None,
        Ignore = None,
    }
}
