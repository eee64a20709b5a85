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
        Dynamic
    }
}
