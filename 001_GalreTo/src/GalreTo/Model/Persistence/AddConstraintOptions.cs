namespace GalreTo.Model.Persistence
{
    using System;

    /// <summary>
    /// Options for AddConstraint method of ProjectNode
    /// </summary>
    [Flags()]
    public enum AddConstraintOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Deep projection (if a table belong to a view, adds a foreign key between the table and that view)
        /// </summary>
        Deep = 0x01,
        /// <summary>
        /// No throw (return null instead of throwing an expception if the view is not valid, path is invalid or invalid gratter)
        /// </summary>
        NoThrow = 0x02,
        /// <summary>
        /// Allow reverse (allows up to (x,1) relation to find reverse path after a primary key -> ... -> start path).
        /// </summary>
        AllowReverse = 0x04,
        /// <summary>
        /// Allow reuse (and share foreign keys and primary keys instance. That is user responsability)
        /// </summary>
        Reuse = 0x08,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        ExcludeSafeRelations = 0x10,
        FromDirectSource = 0x20
    }
}
