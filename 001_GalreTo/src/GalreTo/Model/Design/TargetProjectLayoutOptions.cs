namespace GalreTo.Model.Design
{
    using System;
    using System.ComponentModel;
    using GalreTo.Runtime.Design;
    using System.Drawing.Design;
    using GalreTo.Model.Common;

    /// <summary>
    /// Targer project layout options.
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum TargetProjectLayoutOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Update references and items.
        /// </summary>
        [Description("Update All")]
        Update = UpdateItems | UpdateReferences,
        /// <summary>
        /// Update only references.
        /// </summary>
        [Description("Update References")]
        UpdateReferences = 0x1,
        /// <summary>
        /// Update only items.
        /// </summary>
        [Description("Update Items")]
        UpdateItems = 0x2,
        /// <summary>
        /// Do not remove existing references or items.
        /// </summary>
        [Description("Do Not Remove Existing Items")]
        DontRemove = 0x4,
        /// <summary>
        /// Default options.
        /// </summary>
        Default = UpdateReferences | UpdateItems,
        // Other names the tree uses for these members, and members only the tree names.
        AddOnly = DontRemove,
        AddReferences = UpdateReferences,
        IncludeProjectItems = UpdateItems,
        NoStaticFiles = 0x8,
        Partial = 0x10,
        OutputFileName = 0x20,
        SchemaOptions = 0x40,
        WinStore = 0x80,
    }
}
