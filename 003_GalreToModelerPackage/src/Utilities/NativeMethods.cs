/*
 * Win32 user32 interop declarations, with the COM IUnknown interface id and the property page
 * status flags.
 */
using System;
using System.Runtime.InteropServices;

namespace GalreTo.Modeler.Package.Utilities
{
    internal static class NativeMethods
    {
        /// <summary>
        /// The standard COM interface id of IUnknown.
        /// </summary>
        public static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        /// <summary>
        /// Status a property page reports to its page site (PROPPAGESTATUS).
        /// </summary>
        [Flags]
        public enum PropPageStatus
        {
            /// <summary>
            /// Values are single bits, so they combine with a bitwise or; for example Dirty |
            /// Validate is 0x3.
            /// </summary>
            Dirty = 0x1,
            Validate = 0x2,
            Clean = 0x4,
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);
    }
}
