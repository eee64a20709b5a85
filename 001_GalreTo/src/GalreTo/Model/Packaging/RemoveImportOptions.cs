namespace GalreTo.Model.Packaging
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Remove import options
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum RemoveImportOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Save all model document
        /// </summary>
        SaveModelDocument = 1,
        /// <summary>
        /// Save Part
        /// </summary>
        SavePart = 2,
        /// <summary>
        /// Default
        /// </summary>
        Default = None
    }
}
