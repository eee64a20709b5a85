namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Enumeration file action type.
    /// </summary>
    public enum FileActionType
    {
        /// <summary>
        /// File to copy.
        /// </summary>
        Copy,

        /// <summary>
        /// File to skip.
        /// </summary>
        Skip,

        /// <summary>
        /// File to run as template.
        /// </summary>
        TemplateRun,

        /// <summary>
        /// File to loop on cultures.
        /// </summary>
        CulturesLoop
    }
}
