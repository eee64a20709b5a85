namespace GalreTo.Model.Design
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Enum Custom Method Option
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum SurfaceOptions
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Include Related Entities
        /// </summary>
        [Description("Include Related Entities")]
        IncludeRelatedEntities = 1,
        /// <summary>
        /// Default option
        /// </summary>
        Default = None
    }
}
