namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Win32 message numbers the surface host handles.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Sent by UI Automation and accessibility clients to get a window's provider.
        /// </summary>
        public const int WM_GETOBJECT = 0x003D;
    }
}
