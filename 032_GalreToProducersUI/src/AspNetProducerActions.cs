namespace GalreTo.Producers.UI
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Defines the produce actions to take on an ASP.NET Web Site.
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum AspNetProducerActions
    {
        /// <summary>
        /// No action.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Update web.config.
        /// </summary>
        [Description("Update web.config")]
        UpdateWebConfig = 0x1,

        /// <summary>
        /// Copy Templates Files.
        /// </summary>
        [Description("Copy Templates Files")]
        CopyTemplatesFiles = 0x2,

        /// <summary>
        /// Generate Type Images.
        /// </summary>
        [Description("Generate Type Images")]
        GenerateTypeImages = 0x4,

        /// <summary>
        /// Do everything.
        /// </summary>
        Default = UpdateWebConfig | CopyTemplatesFiles | GenerateTypeImages
    }
}
