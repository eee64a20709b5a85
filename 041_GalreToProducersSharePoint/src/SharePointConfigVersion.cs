namespace GalreTo.Producers.SharePoint
{
    /// <summary>
    /// Default aliases Wss2007 and has the same value 1, so the two cannot be told apart at
    /// runtime.
    /// </summary>
    [System.ComponentModel.Editor(typeof(GalreTo.Runtime.Design.EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum SharePointConfigVersion
    {
        /// <summary>
        /// The WSS 2007 platform.
        /// </summary>
        Wss2007 = 1,

        /// <summary>
        /// The WSS 2010 platform.
        /// </summary>
        Wss2010 = 2,

        /// <summary>
        /// The WSS 2007 platform (default).
        /// </summary>
        Default = Wss2007

    }
}
