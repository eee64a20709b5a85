using System;
using System.Drawing.Design;
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
	/// Supported web site types
	/// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    [Flags]
    public enum WebSiteType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Internet Information Service 5
        /// </summary>
        [Description("Internet Information Service 5")]
        IIS5 = 1,

        /// <summary>
        /// Internet Information Service 6
        /// </summary>
        [Description("Internet Information Service 6")]
        IIS6 = 2,

        /// <summary>
        /// Internet Information Service 7
        /// </summary>
        [Description("Internet Information Service 7")]
        IIS7 = 4,

        /// <summary>
        /// Visual Studio Web Server
        /// </summary>
        [Description("Visual Studio Web Server")]
        VisualStudio = 8
    }
}
