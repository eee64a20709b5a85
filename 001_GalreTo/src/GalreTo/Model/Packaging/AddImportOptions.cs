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
        EnableImport = 0x800
    }
}
