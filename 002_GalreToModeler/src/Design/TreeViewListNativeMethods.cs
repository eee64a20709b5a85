/*
 * Win32 messages, notification codes, flag enums and interop structures used by the tree-view-list
 * control to read tree-view, header and custom-draw notifications and to drive windows, scroll
 * bars and focus through user32. Nested structs and classes mirror the native layouts, so a
 * notification pointer can be read as NMHDR first and then as the larger structure its code names.
 * SetWindowLong hides the 32/64-bit export difference, and DecodeMessage turns a Message into text
 * by reflection.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    internal class TreeViewListNativeMethods
    {
        /// <summary>
        /// The private constructor prevents instances, since every member is a constant, a nested
        /// type or a static method.
        /// </summary>
        private TreeViewListNativeMethods()
        {
        }

        /// <summary>
        /// The two 0xF000 entries share bits 12-15, which hold the state image index, and
        /// TVIS_OVERLAYMASK covers bits 8-11, which hold the overlay index, so these masks are
        /// tested with AND rather than compared for equality.
        /// </summary>
        [Flags]
        public enum TreeViewItemStates
        {
            TVIS_SELECTED    = 0x0002,
            TVIS_CUT         = 0x0004,
            TVIS_DROPHILITED = 0x0008,
            TVIS_BOLD        = 0x0010,
            TVIS_EXPANDED    = 0x0020,
            TVIS_EXPANDEDONCE= 0x0040,
            TVIS_EXPANDPARTIAL=0x0080,
            TVIS_OVERLAYMASK = 0x0F00,
            TVIS_STATEIMAGEMASK = 0xF000,
            TVIS_USERMASK    = 0xF000,
        }

        [Flags]
        public enum TreeViewActions
        {
            TVC_UNKNOWN    = 0,
            TVC_BYMOUSE    = 1,
            TVC_BYKEYBOARD = 2,
            TVC_BYFOCUS    = 0x1000, //4096
        }

        /// <summary>
        /// Set in TV_ITEM.mask to say which fields of that item are valid or should be filled in.
        /// </summary>
        [Flags]
        public enum TreeViewMask
        {
            TVIF_TEXT           = 0x0001,
            TVIF_IMAGE          = 0x0002,
            TVIF_PARAM          = 0x0004,
            TVIF_STATE          = 0x0008,
            TVIF_HANDLE         = 0x0010,
            TVIF_SELECTEDIMAGE  = 0x0020,
            TVIF_CHILDREN       = 0x0040,
            TVIF_INTEGRAL       = 0x0080,
        }

        /// <summary>
        /// Field order must stay as in the native TVITEM because the structure is marshalled by
        /// position; stateMask limits which state bits are read or written.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct TV_ITEM
        {
            public TreeViewMask  mask;
            public IntPtr        hItem;
            public TreeViewItemStates        state;
            public TreeViewItemStates        stateMask;
            public IntPtr        pszText;
            public int           cchTextMax;
            public int           iImage;
            public int           iSelectedImage;
            public int           cChildren;
            public IntPtr        lParam;
        }

        /// <summary>
        /// idFrom is pointer-sized, matching UINT_PTR, and code is a signed int because
        /// notification codes such as -451 are negative.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public int code;
        }

        /// <summary>
        /// Begins with NMHDR, so the same lParam can first be read as NMHDR to check the code; the
        /// drag point is two ints laid out like a native POINT.
        /// </summary>
        public struct NMTREEVIEW
        {
            public NMHDR   nmhdr;
            public TreeViewActions      action;
            public TV_ITEM itemOld;
            public TV_ITEM itemNew;
            public int     ptDrag_X;
            public int     ptDrag_Y;
        }

        // Notifications
        //
        public const int WM_NOTIFY   = 0x004e;
        // Messages
        //
        public const int WM_REFLECT  = 0x2000;
        // NMCUSTOMDRAW constants
        //
        public const int NM_CUSTOMDRAW= -12;
        public const int WM_QUERYUISTATE = 0x0129;
        // Windows messages
        //
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_COMMAND    = 0x0111;
        public const int WM_KEYUP      = 0x0101;
        public const int WM_GETDLGCODE = 0x0087;
        public const int WM_SETFOCUS = 0x0007;
        public const int WM_KEYDOWN = 0x100;
        public const int WM_CHAR = 0x0102;
        public const int WM_SYSKEYDOWN = 0x0104;
        // Global constants
        //
        public const int CS_DROPSHADOW = 0x00020000;
        //
        // WINDOWS Extended STYLES
        //
        public const int WS_BORDER = 0x00800000;
        /// <summary>
        /// 0x80000000 does not fit in a positive int, so unchecked keeps the bit pattern and the
        /// constant's value is -2147483648.
        /// </summary>
        public const int WS_POPUP = unchecked((int)0x80000000);
        public const int WS_EX_TOOLWINDOW = 0x00000080;
        public const int WS_EX_CLIENTEDGE = 0x00000200;
        // TVN_SELCHANGEDW
        //
        public const int TVN_SELCHANGEDW = -400 - 51;
        /// <summary>
        /// Tree-view notifications count down from -400, so this is -450 and the selection-changed
        /// code above is -451.
        /// </summary>
        public const int TVN_SELCHANGINGW = -400 - 50;
        /// <summary>
        /// These WA_ values appear in the low word of WM_ACTIVATE's wParam.
        /// </summary>
        public const int WA_INACTIVE = 0;
        public const int WA_ACTIVE = 1;
        public const int WA_CLICKACTIVE = 2;
        // repaint
        //
        public const int WM_WINDOWPOSCHANGED = 0x47;
        // Messages
        //
        public const int WM_ERASEBKGND = 0x0014;
        public const int WM_SIZE       = 0x0005;

        /// <summary>
        /// Four ints in declaration order match the native RECT, which lets it be passed by ref to
        /// SendMessage.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            /// <summary>
            /// Produces text such as "L:0 T:0 R:10 B:20" for debugging output.
            /// </summary>
            public override string ToString()
            {
                return "L:" + left + " T:" + top + " R:" + right + " B:" + bottom;
            }
        }

        /// <summary>
        /// Looks up a type by name in the Windows Forms assembly and invokes its public static
        /// ToString with the message, returning that method's string; GetType is called with
        /// throwOnError true, so a missing type raises an exception instead of returning null.
        /// </summary>
        internal static string DecodeMessage(Message m)
        {
            Type messageDecoderType = typeof (Message).Assembly.GetType("System.Windows.Forms.MessageDecoder", true);
            return (string) messageDecoderType.InvokeMember("ToString",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, null, new object[] {m});
        }

        // Custom Draw draw stages
        //
        [Flags]
        public enum CustomDrawStage
        {
            /// <summary>
            /// The low values 1 to 4 are stage numbers rather than independent bits (3 contains the
            /// bits of 1 and 2), so compare them by equality; CDDS_ITEM is a separate bit, giving
            /// 0x00010001 for CDDS_ITEMPREPAINT.
            /// </summary>
            CDDS_PREPAINT             = 0x00000001,
            CDDS_POSTPAINT            = 0x00000002,
            CDDS_PREERASE             = 0x00000003,
            CDDS_POSTERASE            = 0x00000004,
            CDDS_ITEM                 = 0x00010000,
            CDDS_ITEMPREPAINT         = (CDDS_ITEM | CDDS_PREPAINT),
            CDDS_ITEMPOSTPAINT        = (CDDS_ITEM | CDDS_POSTPAINT),
            CDDS_ITEMPREERASE         = (CDDS_ITEM | CDDS_PREERASE),
            CDDS_ITEMPOSTERASE        = (CDDS_ITEM | CDDS_POSTERASE),
            CDDS_SUBITEM              = 0x00020000
        }

        // Custom draw return flags
        //
        [Flags]
        public enum CustomReturnFlags
        {
            /// <summary>
            /// Zero means no flags, so it cannot be detected with a bit test and is the value
            /// returned when nothing is requested.
            /// </summary>
            CDRF_DODEFAULT           = 0x00000000,
            CDRF_NEWFONT             = 0x00000002,
            CDRF_SKIPDEFAULT         = 0x00000004,
            CDRF_NOTIFYPOSTPAINT     = 0x00000010,
            CDRF_NOTIFYITEMDRAW      = 0x00000020,
            /// <summary>
            /// Shares 0x20 with CDRF_NOTIFYITEMDRAW, so returning either asks for the same per-item
            /// notification.
            /// </summary>
            CDRF_NOTIFYSUBITEMDRAW   = 0x00000020,
            CDRF_NOTIFYPOSTERASE     = 0x00000040,
            CDRF_SKIPPOSTPAINT       = 0x00000100
        }

        /// <summary>
        /// Sequential layout starting with NMCUSTOMDRAW lets the NM_CUSTOMDRAW lParam of a tree
        /// view be read as this class.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NMTVCUSTOMDRAW
        {
            /// <summary>
            /// NMCUSTOMDRAW structure that contains the common information for custom draw operations
            /// </summary>
            public NMCUSTOMDRAW nmcd;
            /// <summary>
            /// Colours here are native COLORREF values in 0x00BBGGRR order, not ARGB.
            /// </summary>
            public int clrText;
            public int clrTextBk;
            public int iLevel;
        }

        [Flags]
        public enum QueryUiState
        {
            /// <summary>
            /// Flags reported by WM_QUERYUISTATE, telling whether focus rectangles and keyboard
            /// accelerators should be hidden.
            /// </summary>
            UISF_HIDEFOCUS = 0x1,
            UISF_HIDEACCEL = 0x2,
            UISF_ACTIVE    = 0x4 //if set, means the UI is 'active'
        }

        /// <summary>
        /// Because it is embedded by value in NMTVCUSTOMDRAW, its fields and their order fix the
        /// offsets of the tree-specific fields that follow.
        /// </summary>
        public struct NMCUSTOMDRAW
        {
            public NMHDR nmcd;
            public CustomDrawStage dwDrawStage;
            public IntPtr hdc;
            public RECT rc;
            public IntPtr dwItemSpec;
            /// <summary>
            /// The native item-state bits are read directly as the Windows Forms TreeNodeStates
            /// enum.
            /// </summary>
            public TreeNodeStates uItemState;
            public IntPtr lItemlParam;
        }

        [Flags]
        public enum DlgCodes
        {
            DLGC_WANTARROWS     = 0x0001,      /* Control wants arrow keys         */
            DLGC_WANTTAB        = 0x0002,      /* Control wants tab keys           */
            DLGC_WANTALLKEYS    = 0x0004,      /* Control wants all keys           */
            /// <summary>
            /// Has the same value as DLGC_WANTALLKEYS, so returning either from WM_GETDLGCODE sets
            /// the same bit.
            /// </summary>
            DLGC_WANTMESSAGE    = 0x0004,      /* Pass message to control          */
            DLGC_HASSETSEL      = 0x0008,      /* Understands EM_SETSEL message    */
            DLGC_DEFPUSHBUTTON  = 0x0010,      /* Default pushbutton               */
            DLGC_UNDEFPUSHBUTTON= 0x0020,      /* Non-default pushbutton           */
            DLGC_RADIOBUTTON    = 0x0040,      /* Radio button                     */
            DLGC_WANTCHARS      = 0x0080,      /* Want WM_CHAR messages            */
            DLGC_STATIC         = 0x0100,      /* Static item: don't include       */
            DLGC_BUTTON         = 0x2000,      /* Button item: can be checked      */
        }

        /// <summary>
        /// Header notification data; pItem points to a native header item that is not marshalled
        /// here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NMHEADER
        {
            public NMHDR nmhdr;
            public int   iItem;
            public int   iButton;
            public IntPtr pItem;
        }

        // Constants
        //
        public const int HTNOWHERE = 0;
        /// <summary>
        /// Values returned from WM_NCHITTEST; HTCLIENT treats the point as client area.
        /// </summary>
        public const int HTCLIENT  = 1;

        public const int WM_CLOSE      = 0x0010;
        public const int WM_ACTIVATE   = 0x0006;
        public const int WM_NCCALCSIZE = 0x0083;
        public const int WM_NCHITTEST  = 0x0084;
        public const int WM_NCLBUTTONDOWN = 0xa1;
        // Edit messages
        //
        public const int EM_SETRECT = 0x00b3;

        // TreeView column divider constants, used to intercept double-clicks on the dividers
        //
        public const int HDM_GETITEMRECT = (0x1200+7);
        /// <summary>
        /// Header notifications count down from -300, so this is the 25th one after the base.
        /// </summary>
        public const int HDN_DIVIDERDBLCLICKW = -325;
        // To get the TreeView column header, so we can check if the double-click is on the dividers
        //
        public const int LVM_GETHEADER = (0x1000) +     31;
        // PInvokes
        //

        public const int WM_MOUSEWHEEL = 0x020A;

        /// <summary>
        /// IntPtr.Size is 4 in a 32-bit process, where user32 exports only SetWindowLong; in a
        /// 64-bit process the pointer-sized SetWindowLongPtr export is used, so the same call works
        /// in both.
        /// </summary>
        public static IntPtr SetWindowLong(HandleRef hWnd, int nIndex, HandleRef dwNewLong)
        {
            if (IntPtr.Size == 4) return SetWindowLongPtr32(hWnd, nIndex, dwNewLong);
            else return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
        }

        /// <summary>
        /// The entry point names differ while both managed signatures stay pointer-sized, letting
        /// the wrapper above return the previous value as IntPtr.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="SetWindowLong", CharSet=CharSet.Auto)]
        private static extern IntPtr SetWindowLongPtr32(HandleRef hWnd,
            int nIndex, HandleRef dwNewLong);
        [DllImport("user32.dll", EntryPoint="SetWindowLongPtr", CharSet=CharSet.Auto)]
        private static extern IntPtr SetWindowLongPtr64(HandleRef hWnd,
            int nIndex, HandleRef dwNewLong);

        /// <summary>
        /// The RECT is marshalled in and out, so messages that fill a rectangle (such as
        /// HDM_GETITEMRECT) write the result into the caller's variable.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int Msg, int wParam, [In, Out] ref RECT lParam);

        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// With SetWindowLong this index sets a top-level window's owner rather than its child
        /// parent.
        /// </summary>
        public const int GWL_HWNDPARENT = -8;

        // Scroll bar identifiers (passed in w/Get/SetScrollInfo)
        //
        [Flags]
        public enum ScrollBarTypes
        {
            /// <summary>
            /// These are selector values rather than bits: SB_HORZ is 0, so SB_BOTH (3) is not the
            /// OR of the other two.
            /// </summary>
            SB_HORZ = 0,
            SB_VERT = 1,
            SB_CTL  = 2,
            SB_BOTH = 3
        };

        // ScrollBar info constants
        //
        [Flags]
        public enum ScrollBarInfo
        {
            SIF_RANGE           = 0x0001,
            SIF_PAGE            = 0x0002,
            SIF_POS             = 0x0004,
            SIF_DISABLENOSCROLL = 0x0008,
            SIF_TRACKPOS        = 0x0010,
            /// <summary>
            /// Combines to 0x17 and leaves out SIF_DISABLENOSCROLL, which must be added separately
            /// when wanted.
            /// </summary>
            SIF_ALL             = (SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS),
        };

        public const int WM_MOUSEMOVE = 0x0200;

        /// <summary>
        /// SCROLLINFO is a class, so it is passed by reference and filled in place; fMask selects
        /// which fields are returned.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling=true)]
        public static extern bool GetScrollInfo(HandleRef hWnd, int fnBar, SCROLLINFO si);

        /// <summary>
        /// cbSize must be set to the marshalled size, seven ints or 28 bytes, before the structure
        /// is passed to GetScrollInfo or SetScrollInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SCROLLINFO
        {
            public int cbSize;
            public ScrollBarInfo fMask;
            public int nMin;
            public int nMax;
            public int nPage;
            public int nPos;
            public int nTrackPos;
        }

        /// <summary>
        /// The HandleRef overload keeps the wrapping object alive for the duration of the call; the
        /// IntPtr overload takes a raw handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool ShowScrollBar(HandleRef hWnd, ScrollBarTypes wBar, bool show);
        [DllImport("user32.dll")]
        public static extern bool ShowScrollBar(IntPtr hWnd, ScrollBarTypes wBar, bool show);

        /// <summary>
        /// Only the fields named in fMask are applied; redraw true repaints the scroll bar after
        /// the change.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling=true)]
        public static extern int SetScrollInfo(HandleRef hWnd, ScrollBarTypes fnBar, SCROLLINFO si, bool redraw);

        // To check for Focus
        //
        [DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling=true)]
        public static extern IntPtr GetFocus();

        // To set Focus
        //
        [DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling=true)]
        public static extern IntPtr SetFocus(HandleRef hWnd);

        [Flags]
        public enum MsgWaitForMultipleObjectsExFlags
        {
            /// <summary>
            /// MWMO_INPUTAVAILABLE makes the wait return if matching input is already queued, even
            /// input seen before.
            /// </summary>
            MWMO_NONE           = 0,
            MWMO_WAITALL        = 0x1,
            MWMO_ALERTABLE      = 0x2,
            MWMO_INPUTAVAILABLE = 0x4,
        }

        [Flags]
        public enum QueueStatusFlags
        {
            QS_KEY              = 0x0001,
            QS_MOUSEMOVE        = 0x0002,
            QS_MOUSEBUTTON      = 0x0004,
            QS_POSTMESSAGE      = 0x0008,
            QS_TIMER            = 0x0010,
            QS_PAINT            = 0x0020,
            QS_SENDMESSAGE      = 0x0040,
            QS_HOTKEY           = 0x0080,
            QS_ALLPOSTMESSAGE   = 0x0100,
            QS_RAWINPUT         = 0x0400,
            QS_MOUSE            = (QS_MOUSEMOVE | QS_MOUSEBUTTON),
            QS_INPUT            = (QS_MOUSE | QS_KEY | QS_RAWINPUT),
            QS_ALLEVENTS        = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT | QS_HOTKEY),
            /// <summary>
            /// Adds QS_SENDMESSAGE to QS_ALLEVENTS, giving 0x4FF.
            /// </summary>
            QS_ALLINPUT         = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT | QS_HOTKEY | QS_SENDMESSAGE),
        };

        /// <summary>
        /// With nCount 0 and a zero handle pointer the call waits only for queue input matching
        /// dwWakeMask or for the timeout in milliseconds.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling=true)]
        public static extern int MsgWaitForMultipleObjectsEx(int nCount, IntPtr pHandles, int dwMilliseconds, QueueStatusFlags dwWakeMask, MsgWaitForMultipleObjectsExFlags dwFlags);
    }
}
