namespace GalreTo.Model.Design.Rules
{
    using System;
    using System.ComponentModel;
    using GalreTo.Runtime.Design;
    using System.Drawing.Design;

    /// <summary>
    /// Enum Custom Method Option
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum RuleDescriptorTargets
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Entity
        /// </summary>
        [Description("Entity")]
        Entity = 0x1,
        /// <summary>
        /// Project
        /// </summary>
        [Description("Project")]
        Project = 0x2,
        /// <summary>
        /// Property
        /// </summary>
        [Description("Property")]
        Property = 0x4,
        /// <summary>
        /// Collection
        /// </summary>
        [Description("Collection")]
        Collection = 0x8,
        /// <summary>
        /// Method
        /// </summary>
        [Description("Method")]
        Method = 0x10,
        /// <summary>
        /// Default option
        /// </summary>
        All = Entity | Project | Property | Collection | Method
    }
}
