namespace GalreTo.Model.Design
{
    using System;

    /// <summary>
    /// Folder Name Editor Options
    /// </summary>
    [Flags]
    public enum FolderNameEditorOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Path browser
        /// </summary>
        PathBrowser = 1,
        /// <summary>
        /// Projects browser
        /// </summary>
        ProjectsBrowser = 2,
        /// <summary>
        /// Templates browser
        /// </summary>
        TemplatesBrowser = 4,
        /// <summary>
        /// CodeFluent browser
        /// </summary>
        CodeFluentBrowser = 8,
    }
}
