namespace GalreTo.Model.Packaging
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Package Save Options
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum AddImportOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Save Model Document
        /// </summary>
        SaveModelDocument = 1,
        /// <summary>
        /// Save Part
        /// </summary>
        SavePart = 2,
        /// <summary>
        /// Append
        /// </summary>
        Append = 4,
        /// <summary>
        /// Prepend
        /// </summary>
        Prepend = 8,
        /// <summary>
        /// Fix Absolute Path
        /// </summary>
        FixAbsolutePath = 16,
        /// <summary>
        /// Import Overwrite
        /// </summary>
        ImportOverwrite = 32,
        /// <summary>
        /// Not a model document
        /// </summary>
        NotModel = 64,
        /// <summary>
        /// Default
        /// </summary>
        Default = Append | FixAbsolutePath,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        RemoveConcepts = 0x80,
        RemoveNamespace = 0x100,
        RemoveFilePath = 0x200,
        RemoveType = 0x400,
        EnableImport = 0x800,
        // Other names the tree uses for these members, and members only the tree names.
        Nothing = None,
        AddDependency = 0x1000,
        AddToBuild = 0x2000,
        CopyFile = 0x4000,
        DoLoad = 0x8000,
        DoNotAllowImportEvenForExistentResources = 0x10000,
        DoRead = 0x20000,
        DoSave = 0x40000,
        DoWrite = 0x80000,
        NotifyAspects = 0x100000,
        ProjectAndReferences = 0x200000,
        RefreshMembers = 0x400000,
        RefreshParts = 0x800000,
        Schema = 0x1000000,
        ShowInSolutionExplorer = 0x2000000,
        SkipIfDuplicate = 0x4000000,
        SkipIfOverlap = 0x8000000,
        Visible = 0x10000000,
        WriteToReferenceList = 0x20000000,
    }
}
