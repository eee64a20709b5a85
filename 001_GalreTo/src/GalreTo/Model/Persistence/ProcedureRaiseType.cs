namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Type of RAISE in procedure.
    /// </summary>
    public enum ProcedureRaiseType
    {
        /// <summary>
        /// Raise concurrency error
        /// </summary>
        ConcurrencyError
    }
}
