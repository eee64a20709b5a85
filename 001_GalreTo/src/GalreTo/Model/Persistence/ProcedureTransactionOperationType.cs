namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Type of transaction operations in procedures
    /// </summary>
    public enum ProcedureTransactionOperationType
    {
        /// <summary>
        /// Begin a transaction
        /// </summary>
        Begin,
        /// <summary>
        /// Commit transaction
        /// </summary>
        Commit,
        /// <summary>
        /// Rollback transaction
        /// </summary>
        Rollback
    }
}
