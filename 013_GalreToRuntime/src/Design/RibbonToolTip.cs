/*
 * Shows a borderless, non-activating tooltip window for the items of a ribbon control. A
 * one-second timer polls the cursor. When the cursor rests on a ribbon item that has tooltip text,
 * Show sizes the form to the wrapped text and places it below the ribbon; otherwise the form is
 * hidden. Every size change rebuilds the background brush from the ribbon style and both rounded
 * GDI regions. The outer region gives the window its shape, and the inner one is filled on
 * WM_PAINT before OnPaint draws the title and text.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// The form holds native region handles and GDI+ objects, which Dispose and DisposeRegions
    /// release.
    /// </summary>
    internal class RibbonToolTip : Form
    {
        private const Int32 WM_PAINT = 0x0F;

        /// <summary>
        /// Used with SetWindowLong on a top-level window, this index sets the owner window, not a
        /// child parent.
        /// </summary>
        internal const int GWL_HWNDPARENT = -8;

        private readonly RibbonControl _ribbon;
        private Timer _timer;
        /// <summary>
        /// _outerRegion stays nonzero only when SetWindowRgn failed. _innerRegion is kept for
        /// painting and is deleted on the next rebuild or on dispose.
        /// </summary>
        private IntPtr _outerRegion;
        private IntPtr _innerRegion;

        /// <summary>
        /// Bold font at 95% of the body font size, recreated each time Font is set; Show and
        /// OnPaint read its Height.
        /// </summary>
        private Font _titleFont;
        /// <summary>
        /// Brush laid out over the current form bounds and replaced by ResetBrushes on each resize.
        /// </summary>
        private Brush _regionBrush;

        /// <summary>
        /// Title and body of the last Show call, read by OnPaint.
        /// </summary>
        private string _title;
        private string _text;

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(POINT p);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);

        [DllImport("user32.dll")]
        private static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

        [DllImport("gdi32.dll")]
        private static extern int DeleteObject(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        public RibbonToolTip(RibbonControl ribbon)
        {
            _ribbon = ribbon;
            // Hides at once when the cursor leaves the ribbon, without waiting for the next timer
            // tick.
            _ribbon.MouseLeave += OnRibbonMouseLeave;

            ForeColor = Color.Gray;
            BackColor = ForeColor;
            AutoScaleDimensions = new SizeF(6, 13);
            AutoScaleMode = AutoScaleMode.Font;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            Visible = false;

            BorderSize = new Size(1, 1);
            Padding = new Padding(4, 4, 4, 4);

            // Making the ribbon window the owner keeps the tooltip above it in z-order. Reading
            // Handle here creates the window while it is still hidden.
            SetWindowLong(Handle, GWL_HWNDPARENT, _ribbon.Handle);

            // The overridden Font setter also builds _titleFont, so this must run before any Show
            // call dereferences it.
            Font = _ribbon.Font;
            MaximumWidth = 200;

            // This is a Windows Forms timer, so ticks run on the UI thread. It is started here and
            // runs for the lifetime of the form.
            _timer = new Timer();
            _timer.Interval = 1000;
            _timer.Tick += OnTooltipTimerTick;
            _timer.Start();
        }

        private void OnRibbonMouseLeave(object sender, EventArgs e)
        {
            Hide();
        }

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);

            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
            if (_regionBrush != null)
            {
                _regionBrush.Dispose();
                _regionBrush = null;
            }
            if (_titleFont != null)
            {
                _titleFont.Dispose();
                _titleFont = null;
            }
            DisposeRegions();
        }

        private void OnTooltipTimerTick(Object sender, EventArgs e)
        {
            Point screenLocation = Cursor.Position;
            Point clientLocation = _ribbon.PointToClient(screenLocation);
            RibbonItem item;

            // All checks must pass, in this order: the cursor is inside the ribbon client area, a
            // window of this process is in the foreground, and the ribbon's own window is directly
            // under the cursor, so overlapping windows suppress the tooltip. An item must also be
            // hit and have tooltip text. The item is assigned only after the earlier checks
            // succeed.
            if (_ribbon.ClientRectangle.Contains(clientLocation) && IsAppActive && WindowFromPoint(screenLocation) == _ribbon.Handle && (item = _ribbon.GetItemAt(clientLocation)) != null && !String.IsNullOrEmpty(item.TooltipText))
            {
                Rectangle itemRectangle = item.Bounds;
                // Aligns the tooltip with the item's left edge, two pixels below
                // _ribbon.Bounds.Bottom, and converts that point to screen coordinates through the
                // ribbon.
                clientLocation = new Point(itemRectangle.Left, _ribbon.Bounds.Bottom + 2);
                Show(item.Title, item.TooltipText, _ribbon.PointToScreen(clientLocation));
            }
            else
            {
                // Runs on every tick where a check fails, so the tooltip disappears within about a
                // second of the cursor leaving an item.
                Hide();
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // WS_EX_TOOLWINDOW keeps the window out of the taskbar and the Alt+Tab list.
                // WS_EX_NOACTIVATE keeps clicks from taking activation.
                createParams.ExStyle |= (Int32)WindowExStyles.WS_EX_TOOLWINDOW | (Int32)WindowExStyles.WS_EX_NOACTIVATE;

                // The drop-shadow class style is added only when the system reports the feature.
                if (OSFeature.IsPresent(SystemParameter.DropShadow))
                {
                    createParams.ClassStyle |= (Int32)ClassStyles.CS_DROPSHADOW;
                }

                return createParams;
            }
        }

        protected override Boolean ShowWithoutActivation
        {
            get
            {
                // Together with WS_EX_NOACTIVATE, this lets Show() display the form without taking
                // activation from the window that holds the ribbon.
                return true;
            }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;

                if (_titleFont != null)
                {
                    _titleFont.Dispose();
                    _titleFont = null;
                }

                // Example: a 9pt body font gives an 8.55pt bold title font.
                _titleFont = new Font(base.Font.FontFamily, base.Font.Size * 0.95F, FontStyle.Bold);
            }
        }

        /// <summary>
        /// Wrap width in pixels that Show passes to MeasureText; the constructor sets it to 200.
        /// </summary>
        public Int32 MaximumWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Inset of the inner region from the outer one on each side.
        /// </summary>
        public Size BorderSize
        {
            get;
            set;
        }

        /// <summary>
        /// Deletes only nonzero handles and zeroes each one, so repeated calls do nothing more.
        /// </summary>
        private void DisposeRegions()
        {
            if (_outerRegion != IntPtr.Zero)
            {
                DeleteObject(_outerRegion);
                _outerRegion = IntPtr.Zero;
            }
            if (_innerRegion != IntPtr.Zero)
            {
                DeleteObject(_innerRegion);
                _innerRegion = IntPtr.Zero;
            }
        }

        internal void ResetBrushes()
        {
            if (_regionBrush != null)
            {
                _regionBrush.Dispose();
                _regionBrush = null;
            }

            // The rectangle starts at 0,0 with the current size, so the style's brush is laid out
            // over the whole form.
            _regionBrush = _ribbon.Style.GetTooltipBackgroundBrush(new Rectangle(0, 0, Width, Height));
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // The brush is replaced before the invalidate and region rebuild, because the next
            // WM_PAINT reads both the brush and the inner region.
            ResetBrushes();
            Invalidate();

            SetupRegions();
        }

        private void SetupRegions()
        {
            // Old handles are released before new ones are made. A zero or negative size leaves no
            // regions, and DrawInnerRegion then skips the fill.
            DisposeRegions();

            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            // The outer region is handed to SetWindowRgn, and after that the system owns it. It is
            // then cleared from _outerRegion so it is never passed to DeleteObject.
            _outerRegion = CreateRoundRectRgn(0, 0, Width, Height, _ribbon.Style.TooltipEllipseSize, _ribbon.Style.TooltipEllipseSize);
            // Example: a 120×60 form with a 1×1 border gives an inner region from 1,1 to 119,59.
            _innerRegion = CreateRoundRectRgn(BorderSize.Width, BorderSize.Height, Width - BorderSize.Width, Height - BorderSize.Height, _ribbon.Style.TooltipEllipseSize, _ribbon.Style.TooltipEllipseSize);

            if (SetWindowRgn(Handle, _outerRegion, true) != 0)
            {
                _outerRegion = IntPtr.Zero;
            }
        }

        [DebuggerNonUserCode]
        protected override void WndProc(ref Message m)
        {
            // The inner fill is drawn before the base handler processes WM_PAINT and raises
            // OnPaint.
            if (m.Msg == WM_PAINT)
            {
                using (Graphics graphics = Graphics.FromHwnd(Handle))
                {
                    DrawInnerRegion(graphics);
                }
            }

            base.WndProc(ref m);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (!String.IsNullOrEmpty(_title))
            {
                // The title is drawn at the padding corner in the bold title font, in the same
                // dark gray as the body.
                TextRenderer.DrawText(e.Graphics, _title, _titleFont, new Point(Padding.Left, Padding.Top), Color.FromArgb(59, 59, 59));
            }
            if (!String.IsNullOrEmpty(_text))
            {
                // The body starts at twice the left and top padding, below the title's height, and
                // wraps within the remaining width. With padding 4 it starts at x=8, y=8+title
                // height, and is Width-12 wide.
                TextRenderer.DrawText(e.Graphics, _text, Font, new Rectangle(Padding.Left * 2, Padding.Top * 2 + _titleFont.Height, Width - Padding.Horizontal - Padding.Left, Height - Padding.Vertical - Padding.Top), Color.FromArgb(59, 59, 59), TextFormatFlags.WordBreak);
            }
        }

        private void DrawInnerRegion(Graphics graphics)
        {
            // No fill is drawn when there is no brush or no inner region.
            if (_innerRegion == IntPtr.Zero && _regionBrush != null)
            {
                return;
            }

            if (_regionBrush == null)
            {
                return;
            }

            using (Region region = Region.FromHrgn(_innerRegion))
            {
                graphics.FillRegion(_regionBrush, region);
            }
        }

        public void Show(String title, String text, Point screenLocation)
        {
            // Does nothing at all while the ribbon suspends tooltips, leaving position and text
            // unchanged.
            if (_ribbon.SuspendTooltips)
            {
                return;
            }

            Location = screenLocation;
            _title = title;
            _text = text;

            // compute tooltip dimensions
            Size size = TextRenderer.MeasureText(text, Font, new Size(MaximumWidth, Int32.MaxValue), TextFormatFlags.WordBreak);

            // Setting Width and Height raises OnSizeChanged, so brush and regions are rebuilt
            // before the form is shown.
            Width = size.Width + Padding.Horizontal * 2;
            Height = size.Height + Padding.Vertical * 2 + _titleFont.Height;

            Show();
        }

        internal static IntPtr WindowFromPoint(Point point)
        {
            // Packs the managed Point into the POINT struct that the native WindowFromPoint takes
            // by value.
            POINT p = new POINT() { x = point.X, y = point.Y };
            return WindowFromPoint(p);
        }

        internal static Boolean IsAppActive
        {
            get
            {
                // With no foreground window the result is false. Otherwise it is true only when
                // that window's process id equals this process's id.
                IntPtr foregroundWindow = GetForegroundWindow();
                if (foregroundWindow == IntPtr.Zero)
                {
                    return false;
                }

                Int32 processId;
                GetWindowThreadProcessId(foregroundWindow, out processId);
                return Process.GetCurrentProcess().Id == processId;
            }
        }

        [Flags]
        internal enum ClassStyles
        {
            CS_DROPSHADOW = 0x00020000,
        }

        private struct POINT
        {
            /// <summary>
            /// Two 32-bit fields in declaration order, matching the native POINT layout.
            /// </summary>
            public Int32 x;
            public Int32 y;
        }

        [Flags]
        internal enum WindowExStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_NOACTIVATE = 0x08000000,
        }
    }
}
