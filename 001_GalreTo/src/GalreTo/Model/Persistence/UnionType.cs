namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Used to concat multiple client interrogation
    /// </summary>
    public enum UnionType
    {
        /// <summary>
        /// Undefined
        /// </summary>
        None,
        /// <summary>
        /// Like 'UNION'
        /// </summary>
        Distinct,
        /// <summary>
        /// Like 'UNION ALL'
        /// </summary>
        All
    }
}
