namespace GalreTo.Model.UI
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Presentation Layer
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum PresentationLayer
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// HTTP/HTML
        /// </summary>
        Html = 0x01,
        /// <summary>
        /// Silverlight
        /// </summary>
        Silverlight = 0x02,
        /// <summary>
        /// Windows Presentation Foundation (WPF)
        /// </summary>
        Wpf = 0x04,
        /// <summary>
        /// Windows Forms (WINFORMS)
        /// </summary>
        Winforms = 0x08,
        // Other names the tree uses for these members.
        WPF = Wpf,
        WinForms = Winforms,
    }
}
