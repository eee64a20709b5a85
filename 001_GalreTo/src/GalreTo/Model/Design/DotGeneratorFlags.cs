namespace GalreTo.Model.Design
{
    using System;
    using System.Drawing.Design;
    using System.ComponentModel;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Relation Graph Connection Options
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum DotGeneratorFlags
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x0,
        /// <summary>
        /// Default
        /// </summary>
        Default = DeclaredRelationsOnly | NoSymmetricRelation,
        /// <summary>
        /// Show only association that are declared without any reverse.
        /// </summary>
        DeclaredRelationsOnly = 0x1,
        /// <summary>
        /// Do not take in account one-to-one association that could be inherited through heritage.
        /// </summary>
        NoSymmetricRelation = 0x2,
    }
}
