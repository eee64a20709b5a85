namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Types of functions
    /// </summary>
    public enum ProcedureFunctionType
    {
        /// <summary>
        /// Undefined function
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Null
        /// </summary>
        Null = 1,
        /// <summary>
        /// Row count
        /// </summary>
        RowCount = 2,
        /// <summary>
        /// Last inserted id
        /// </summary>
        Identity = 3,
        /// <summary>
        /// Current username
        /// </summary>
        User = 4,         
        /// <summary>
        /// Current date
        /// </summary>
        GetDate = 5,
        /// <summary>
        /// Current UTC date
        /// </summary>
        GetUtcDate = 9,
        /// <summary>
        /// Last error
        /// </summary>
        Error = 6,
        /// <summary>
        /// SQL Assert
        /// </summary>
        Snippet = 7,
        /// <summary>
        /// default as defined in the <see cref="ProcedureOperationNode"/> instance.
        /// </summary>
        Default = 8,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        DateTimeUtcNow = 11,
        // Other names the tree uses for these members, and members only the tree names.
        SnippetExpression = Snippet,
        DotNet = 12,
    }
}
