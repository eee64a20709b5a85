namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// Kind of a stored routine; None matches any kind in lookups.
    /// </summary>
    public enum ProcedureType
    {
        None = 0,
        Unspecified = 1,
        Procedure = 2,
        Function = 3,
    }
}
