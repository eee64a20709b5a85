namespace GalreTo.Producers.UI
{
    using GalreTo.Runtime.Design;
    using System.ComponentModel;
    using System.Drawing.Design;

    /// <summary>
    /// HTTP content disposition.
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum ContentDisposition
    {
        /// <summary>
        /// The content is displayed.
        /// </summary>
        Inline,

        /// <summary>
        /// The content is downloaded.
        /// </summary>
        Attachment
    }
}
