namespace GalreTo.Producers.UI
{
    using System;
    using GalreTo.Model;

    /// <summary>
    /// RenderTemplateSearchModes.
    /// </summary>
    [Flags]
    public enum RendererTemplateSearchModes
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// NeedCategoryMatch.
        /// </summary>
        NeedCategoryMatch = 0x1,

        /// <summary>
        /// NeedRendererTypeMatch.
        /// </summary>
        NeedRendererTypeMatch = 0x2,

        /// <summary>
        /// Default.
        /// </summary>
        Default = None
    }
}
