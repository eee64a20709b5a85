namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Type of join between tables or views
    /// </summary>
    public enum ProcedureJoinType
    {
        /// <summary>
        /// Inner Join
        /// </summary>
        Inner,
        /// <summary>
        /// Outer Join
        /// </summary>
        LeftOuter,
        /// <summary>
        /// Right Outer
        /// </summary>
        RightOuter,
        /// <summary>
        /// Full Join
        /// </summary>
        FullOuter,
        // Other names the tree uses for these members.
        Default = Inner,
    }
}
