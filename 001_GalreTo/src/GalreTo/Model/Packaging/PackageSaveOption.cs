namespace GalreTo.Model.Packaging
{
    using GalreTo.Runtime.Design;
    using System.Drawing.Design;
    using System.ComponentModel;

    /// <summary>
    /// Package Save Option
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum PackageSaveOption
    {
        /// <summary>
        /// Unspecified
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// Free
        /// </summary>
        Free = 1,
        /// <summary>
        /// Normalized
        /// </summary>
        Normalized = 2,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        Explicit = 4,
        Old = 5,
        MixAttributesAndElements = 6
    }
}
