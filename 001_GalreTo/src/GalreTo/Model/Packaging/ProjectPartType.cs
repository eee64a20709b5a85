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
        Surface = 1,
        // Other names the tree uses for these members, and members only the tree names.
        Dependency = Surface,
        Root = 2,
        PostEvent = 3,
        Source = 4,
        CodeModel = 5,
    }
}
