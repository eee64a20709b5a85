/*
 * Reads and writes an OLE command text structure through a raw pointer. The fixed header is
 * marshaled into a managed copy to read cmdtextf, cwActual and cwBuf. The text itself sits inline
 * at the rgwz field, so it is copied straight to or from unmanaged memory at that field's offset
 * rather than through the managed copy. GetFlags reports whether the caller asked for a name or a
 * status string, and SetText fills the buffer the caller provided.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalreTo.Modeler.Package.Utilities
{
    internal static class OLECMDTEXT
    {
        #region Public Methods

        public static OLECMDTEXTF GetFlags(IntPtr pCmdTextInt)
        {
            // A null pointer means no text was requested.
            if (pCmdTextInt == IntPtr.Zero)
            {
                return OLECMDTEXTF.OLECMDTEXTF_NONE;
            }

            var pCmdText = (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT) Marshal.PtrToStructure(pCmdTextInt,
                typeof (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT));
            // The name bit is tested first, so if both bits are set the result is NAME.
            if ((pCmdText.cmdtextf & 1) != 0)
            {
                return OLECMDTEXTF.OLECMDTEXTF_NAME;
            }

            if ((pCmdText.cmdtextf & 2) != 0)
            {
                return OLECMDTEXTF.OLECMDTEXTF_STATUS;
            }

            return OLECMDTEXTF.OLECMDTEXTF_NONE;
        }

        public static string GetText(IntPtr pCmdTextInt)
        {
            var pCmdText = (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT) Marshal.PtrToStructure(pCmdTextInt,
                typeof (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT));

            IntPtr offset = Marshal.OffsetOf(typeof (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT), "rgwz");
            // cwActual counts the terminating null, so one less char is copied; for example,
            // cwActual 6 gives 5 chars.
            if (pCmdText.cwActual == 0)
                return string.Empty;
            var chars = new char[pCmdText.cwActual - 1];
            Marshal.Copy((IntPtr) pCmdTextInt + (int) offset, chars, 0, chars.Length);
            var sb = new StringBuilder(chars.Length);
            sb.Append(chars);

            return sb.ToString();
        }

        public static void SetText(IntPtr pCmdTextInt, string text)
        {
            var pCmdText = (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT) Marshal.PtrToStructure(pCmdTextInt,
                typeof (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT));

            char[] chars = text.ToCharArray();
            IntPtr offset = Marshal.OffsetOf(typeof (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT), "rgwz");
            IntPtr cwActual = Marshal.OffsetOf(typeof (Microsoft.VisualStudio.OLE.Interop.OLECMDTEXT), "cwActual");
            // One slot of cwBuf is kept for the terminator; for example, cwBuf 10 with a 12-char
            // text copies 9 chars, writes the null at char 9 and sets cwActual to 10.
            var copyLength = Math.Min((int) pCmdText.cwBuf - 1, chars.Length);
            Marshal.Copy(chars, 0, (IntPtr) pCmdTextInt + (int) offset, copyLength);
            // The chars are UTF-16, two bytes each, so the terminator goes copyLength*2 bytes past
            // rgwz.
            Marshal.WriteInt16((IntPtr) pCmdTextInt + (int) offset + copyLength*2, 0);
            // The stored count includes the terminator, which matches how GetText reads it back.
            Marshal.WriteInt32((IntPtr) pCmdTextInt + (int) cwActual, copyLength + 1);
        }

        #endregion

        #region Enums

        /// <summary>
        /// The values match the bits GetFlags tests in cmdtextf.
        /// </summary>
        public enum OLECMDTEXTF
        {
            OLECMDTEXTF_NONE = 0,

            OLECMDTEXTF_NAME = 1,

            OLECMDTEXTF_STATUS = 2
        }

        #endregion
    }
}
