using System.ComponentModel;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Defines the InProc flag for Silverlight part.
    /// </summary>
    [Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum InprocFlag
    {
        /// <summary>
        /// In process.
        /// </summary>
        [Description("In Process")]
        InProcess,

        /// <summary>
        /// Out of process.
        /// </summary>
        [Description("Out Of Process")]
        OutOfProcess,

        /// <summary>
        /// Pooled.
        /// </summary>
        [Description("Pooled")]
        Pooled
    }
}
