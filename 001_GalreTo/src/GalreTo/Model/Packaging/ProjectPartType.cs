namespace GalreTo.Model.Packaging
{
    /// <summary>
    /// Type of project part
    /// </summary>
    public enum ProjectPartType
    {
        /// <summary>
        /// Multiuse part
        /// </summary>
        Multiuse = 0,
        /// <summary>
        /// Surface part
        /// </summary>
        Surface = 1
    }
}
