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
        Information = 2
    }
}
