namespace GalreTo.Model.Import
{
    /// <summary>
    /// Verbosity Level used in Import
    /// </summary>
    public enum VerbosityLevel
    {
        /// <summary>
        /// Only Errors
        /// </summary>
        Error = 0,
        /// <summary>
        /// Warnings and Errors
        /// </summary>
        Warning = 1,
        /// <summary>
        /// All Warning, Info and Errors
        /// </summary>
        Information = 2,
        // Other names the tree uses for these members, and members only the tree names.
        Normal = Information,
        High = 3,
        DetailedSchemaDescription = 4,
    }
}
