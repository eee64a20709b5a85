namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Types of constraints
    /// </summary>
    public enum ConstraintType
    {
        /// <summary>
        /// Undefined constraint
        /// </summary>
        Undefined,
        /// <summary>
        /// Primary Key constraint
        /// </summary>
        PrimaryKey,
        /// <summary>
        /// Foreign Key constraint
        /// </summary>
        ForeignKey,
        /// <summary>
        /// Default constraint
        /// </summary>
        Default,
        /// <summary>
        /// General unique constraint.
        /// </summary>
        Unique,

        /// <summary>
        /// Unique constraint described by a type (in practice, usually a projection from one entity to another not given unique constraint).
        /// </summary>
        TypeUnique,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        UniqueMasterDetail = 7
    }
}
