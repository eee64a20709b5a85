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
        // the options the folder editors and the producers' attributes name
        Default = None,
        Absolute = 0x10,
        AllProjects = 0x20,
        AllowChangeValue = 0x40,
        AllowCodeFluentProject = 0x80,
        BrowseForFolder = 0x100,
        CreateNew = 0x200,
        EditBox = 0x400,
        Editable = 0x800,
        IncludeCodeFluentTemplatePath = 0x1000,
        IncludeProjectOutputFolder = 0x2000,
        NewDialogStyle = 0x4000,
        NewFolderButton = 0x8000,
        PathEditable = 0x10000,
        ReadOnlySettable = 0x20000,
        Relative = 0x40000,
        ShowCodeFluentTemplatesFolder = 0x80000,
        ShowFiles = 0x100000,
        ShowFolders = 0x200000,
        ShowFullPath = 0x400000,
        ShowFullPathInEditor = 0x800000,
        ShowLabelInEditor = 0x1000000,
        ShowProductPath = 0x2000000,
        ShowProjectNameOnly = 0x4000000,
        ShowProjectPath = 0x8000000,
    }
}
