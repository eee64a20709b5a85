/*
 * Hosts a UITypeEditor's drop-down control in a borderless popup form placed under or above the
 * grid's current cell, and blocks in a local message loop until the popup is hidden. SetUp docks
 * the hosted control, sizes and places the form inside the screen working area, makes the grid its
 * owner, shows it and then pumps messages while Visible is true. When ResizableMode is on, a grip
 * band is kept free on the edge away from the cell, and mouse drags there resize the form. The
 * _updating flag is shared by layout, drag resizing and the hosted control's Resize handler, so
 * size changes the form makes itself are not echoed back.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{
    partial class PropertyGridView : DataGridView
    {
        private class DropDownControl : Form
        {
            #region constants
            /// <summary>
            /// Standard Win32 message, style and flag values used by the P/Invoke calls and by
            /// CreateParams below.
            /// </summary>
            private const int WM_CLOSE = 0x10;
            private const int GWL_HWNDPARENT = -8;
            private const int WS_EX_TOOLWINDOW = 0x80;
            private const int WS_BORDER = 0x800000;
            private const int WS_POPUP = unchecked((int)0x80000000);
            private const int CS_DROPSHADOW = 0x20000;
            private const int MWMO_INPUTAVAILABLE = 4;
            #endregion 
            #region fields
            /// <summary>
            /// Cached grip bitmap, drawn mirrored for the current OnTop value; the OnTop setter
            /// clears it so the next paint rebuilds it.
            /// </summary>
            private Bitmap _gripImage;
            private bool _onTop;
            /// <summary>
            /// True while the form itself is changing size or laying out, so c_Resize ignores the
            /// hosted control's resize events that those changes cause.
            /// </summary>
            private bool _updating;
            private Control _hostedControl;
            /// <summary>
            /// Current drag mode from GetHit: bit 1 moves the bottom edge, bit 4 the top edge, bit
            /// 2 the left edge; 0 means no drag is in progress.
            /// </summary>
            private int _hitMode;
            /// <summary>
            /// Together with _startBounds this is captured at mouse down; each move computes the
            /// new bounds from these starting values, not from the previous move, so rounding does
            /// not build up.
            /// </summary>
            private Point _mouseStart;
            private Rectangle _startBounds;
            private readonly PropertyGridView _gridView;
            private bool _resizableMode;
            #endregion
            #region dll
            /// <summary>
            /// Used by RunMessageLoop to sleep until input arrives instead of spinning.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "MsgWaitForMultipleObjectsEx")]
            private static extern int MsgWaitForMultipleObjectsEx(int nCount, IntPtr pHandles, int dwMilliseconds, int dwWakeMask, int dwFlags);
            /// <summary>
            /// SetWindowLong is the 32-bit entry point and SetWindowLongPtr the 64-bit one; the
            /// SetWindowLong wrapper below picks one by IntPtr.Size.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
            private static extern IntPtr SetWindowLong32(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
            [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
            private static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
            /// <summary>
            /// Public so the grid's ShowDialog can save the focused window before a modal dialog
            /// and restore it afterwards.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "GetFocus")]
            public static extern IntPtr GetFocus();
            [DllImport("user32.dll", EntryPoint = "SetFocus")]
            public static extern IntPtr SetFocus(IntPtr hWnd);
            #endregion 
            #region ctor
            /// <summary>
            /// Initializes a new instance of <see cref="DropDownControl"/>.
            /// </summary>
            public DropDownControl(PropertyGridView view)
            {
                // The grid supplies the owner handle, the back color and the screen used for
                // placement.
                _gridView = view;

                ShowInTaskbar = false;
                ControlBox = false;
                MinimizeBox = false;
                MaximizeBox = false;
                Text = string.Empty;
                AutoScaleMode = AutoScaleMode.None;
                BackColor = view.BackColor;
                // No Windows Forms frame; the thin border comes from WS_BORDER in CreateParams.
                FormBorderStyle = FormBorderStyle.None;
            }
            #endregion
            #region properties

            /// <summary>
            /// Smallest size a drag can reach: four scroll-bar widths wide and four scroll-bar
            /// heights high.
            /// </summary>
            private static Size _minimumSize = new Size(SystemInformation.VerticalScrollBarWidth * 4, SystemInformation.HorizontalScrollBarHeight * 4);
            private static readonly int _gripSize = SystemInformation.HorizontalScrollBarHeight;
            /// <summary>
            /// The grip band is one pixel taller than the grip so the separator line from OnPaint
            /// fits; if the scroll-bar height were 17 this gives 18, and _halfGripBorder would be
            /// 9, the tolerance GetHit allows around the outer edge.
            /// </summary>
            private static readonly int _gripBorder = _gripSize + 1;
            private static readonly int _halfGripBorder = _gripBorder / 2;

            /// <summary>
            /// Paints the window.
            /// </summary>
            /// <param name="e">The <see cref="System.Windows.Forms.PaintEventArgs"/> instance containing the event data.</param>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (ResizableMode)
                {
                    // The grip sits in the left corner on the side away from the cell: at the top
                    // when the popup opens above the cell, at the bottom otherwise.
                    var location = new Rectangle(0, OnTop ? 0 : Height - _gripSize, _gripSize, _gripSize);
                    e.Graphics.DrawImage(GetGripImage(e.Graphics), location);

                    // Separator between the grip band and the hosted control: row _gripBorder-1
                    // when on top, Height-_gripBorder when below.
                    int shift = OnTop ? (_gripBorder - 1) : (Height - _gripBorder);
                    Pen p = new Pen(SystemColors.ControlDark, (float)0.5);
                    p.DashStyle = DashStyle.Solid;
                    e.Graphics.DrawLine(p, 0, shift, Width, shift);
                    p.Dispose();
                }
            }

            /// <summary>
            /// Gets the size grip image.
            /// </summary>
            /// <param name="gr">The <see cref="System.Drawing.Graphics"/> instance.</param>
            /// <returns>The image.</returns>
            private Bitmap GetGripImage(Graphics gr)
            {
                if (_gripImage == null)
                {
                    // Built once per side and sized to one grip, compatible with the paint
                    // Graphics.
                    _gripImage = new Bitmap(_gripSize, _gripSize, gr);
                    using (Graphics temporary = Graphics.FromImage(_gripImage))
                    {
                        Matrix translateTransform = new Matrix();
                        // Scaling x by -1 mirrors the system size grip so it faces the left
                        // corner, and y is also flipped when on top; the translation by
                        // _gripSize+1 brings the mirrored drawing back inside the bitmap.
                        translateTransform.Translate(_gripSize + 1, OnTop ? _gripSize + 1 : 0);
                        translateTransform.Scale((float)-1, OnTop ? -1 : 1);
                        temporary.Transform = translateTransform;

                        ControlPaint.DrawSizeGrip(temporary, this.BackColor, 0, 0, _gripSize, _gripSize);
                        temporary.ResetTransform();
                    }
                    // The back color becomes transparent so only the grip marks are drawn over the
                    // form.
                    _gripImage.MakeTransparent(this.BackColor);
                }
                return _gripImage;
            }

            /// <summary>
            /// When overridden in a derived class, gets the required creation parameters when the control handle is created.
            /// </summary>
            /// <value></value>
            /// <returns>A <see cref="T:System.Windows.Forms.CreateParams"/> that contains the required creation parameters when the handle to the control is created.</returns>
            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams createParams = base.CreateParams;
                    // A tool-window popup with a thin border; a drop shadow is added only when the
                    // system reports support for it.
                    createParams.ExStyle |= WS_EX_TOOLWINDOW;
                    createParams.Style |= WS_POPUP | WS_BORDER;

                    if (OSFeature.IsPresent(SystemParameter.DropShadow))
                        createParams.ClassStyle |= CS_DROPSHADOW;

                    // _gridView can be null if CreateParams is read before the constructor body
                    // has stored the grid.
                    if (_gridView != null)
                        createParams.Parent = _gridView.Handle;
                    return createParams;
                }
            }
            #endregion 
            #region methods
            /// <summary>
            /// Sets the bounds and displays the window.
            /// </summary>
            /// <param name="c"></param>
            /// <param name="font"></param>
            /// <param name="r"></param>
            public void SetUp(Control c, Font font, Rectangle r)
            {
                Font = font;
                _hostedControl = c;
                // Kept hidden while contents and bounds change, and shown again once placed.
                Visible = false;

                DockPadding.All = 0;
                // Only one hosted control at a time: the previous editor's control is removed.
                Controls.Clear();
                Controls.Add(c);

                // Two pixels of border on each axis, plus the grip band height in resizable mode,
                // which the dock padding keeps free of the docked control.
                Size size = new Size(2 + c.Width, 2 + c.Height);
                if (ResizableMode)
                {
                    size.Height += _gripBorder;
                    if (OnTop)
                        DockPadding.Top = _gripBorder;
                    else
                        DockPadding.Bottom = _gripBorder;
                }
                c.Dock = DockStyle.Fill;
                c.Visible = true;

                // Lets the popup follow size changes the hosted control makes on its own; see
                // c_Resize.
                c.Resize += new EventHandler(c_Resize);

                // Never narrower than the cell plus one pixel.
                size.Width = Math.Max(r.Width + 1, size.Width);

                Rectangle screen = Screen.FromControl(_gridView).WorkingArea;

                Point p = _gridView.PointToScreen(new Point());
                // Right-aligns the popup with the cell, then clamps it into the working area: grid
                // at screen x 500, cell x 100 width 150, popup width 300, working area 0..1920
                // gives min(1620, max(0, 450)) = 450.
                p.X = Math.Min(((screen.X + screen.Width) - size.Width), Math.Max(screen.X, ((p.X + r.X) + r.Width) - size.Width));
                p.Y += r.Y;

                // If the popup plus one cell height would pass the bottom of the working area, it
                // opens above the cell (p.Y is the cell top minus the popup height); otherwise
                // just below the cell. Setting OnTop also moves the grip band.
                if ((screen.Y + screen.Height) < ((size.Height + p.Y) + _gridView.CurrentCellExtended.Size.Height))
                {
                    p.Y -= size.Height;
                    OnTop = true;
                }
                else
                {
                    p.Y += r.Height;
                    OnTop = false;
                }

                // Makes the grid's window the owner so the popup stays above it.
                SetWindowLong(Handle, GWL_HWNDPARENT, _gridView.Handle);

                SetBounds(p.X, p.Y, size.Width, size.Height);
                Visible = true;

                c.Focus();
                // Does not return until Visible becomes false, so the editor service's
                // DropDownControl call waits for the drop-down to close.
                RunMessageLoop();
            }

            private void RunMessageLoop()
            {
                // Ends once CloseDropDown, a click outside the grip zones or WM_CLOSE sets Visible
                // to false.
                while (Visible)
                {
                    // Calls a static Application method, named by a resource string, through
                    // reflection to process pending messages.
                    typeof(Application).InvokeMember(DesignResources.Application_DoEvents, BindingFlags.InvokeMethod, null, null, null);
                    // Then sleeps until input is available or 100000 ms pass, so an idle popup
                    // does not spin.
                    MsgWaitForMultipleObjectsEx(0, IntPtr.Zero, 100000, 0xff, MWMO_INPUTAVAILABLE);
                }
            }

            private static IntPtr SetWindowLong(IntPtr handle, int index, IntPtr value)
            {
                if (IntPtr.Size == 4)
                    return SetWindowLong32(handle, index, value);
                else
                    return SetWindowLongPtr64(handle, index, value);
            }

            /// <summary>
            /// Only the edge away from the cell is active: the bottom-left grip returns 3 (bottom
            /// and left bits), the top-left grip 6 (top and left), a point within _halfGripBorder
            /// of the bottom edge 1, of the top edge 4, anything else 0. Grips are tested first so
            /// a corner press resizes in both directions.
            /// </summary>
            private int GetHit(int x, int y)
            {
                Rectangle bottomGrip = new Rectangle(0, Height - _gripSize, _gripSize, _gripSize);
                Rectangle topGrip = new Rectangle(0, 0, _gripSize, _gripSize);

                if (!OnTop && bottomGrip.Contains(x, y))
                {
                    return 3;
                }
                if (OnTop && topGrip.Contains(x, y))
                {
                    return 6;
                }
                if (!OnTop && (Math.Abs(Height - y) < _halfGripBorder))
                {
                    return 1;
                }
                if (OnTop && (Math.Abs(y) < _halfGripBorder))
                {
                    return 4;
                }
                return 0;
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                base.OnMouseUp(e);
                if (e.Button == MouseButtons.Left)
                {
                    // Ends the drag and releases the capture taken in OnMouseDown.
                    _hitMode = 0;
                    _mouseStart = Point.Empty;
                    _startBounds = Rectangle.Empty;
                    Capture = false;
                }
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // A press on a grip or edge starts a drag; a press anywhere else on the form's
                    // own surface closes the drop-down through the grid's editor service.
                    _hitMode = GetHit(e.X, e.Y);
                    if (_hitMode != 0)
                    {
                        _mouseStart = PointToScreen(new Point(e.X, e.Y));
                        _startBounds = Bounds;
                        // Capture keeps mouse moves arriving when the pointer leaves the small
                        // popup during a drag.
                        Capture = true;
                    }
                    else
                    {
                        ((IWindowsFormsEditorService)_gridView).CloseDropDown();
                    }
                }
                base.OnMouseDown(e);
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                Cursor = null;
                base.OnMouseLeave(e);
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                if (_hitMode != 0)
                {
                    Point point = PointToScreen(new Point(e.X, e.Y));
                    Rectangle rectangle = Bounds;

                    // Bottom edge: height follows the vertical mouse offset but not below the
                    // minimum; Y is unchanged.
                    if ((_hitMode & 1) == 1)
                        rectangle.Height = Math.Max(_minimumSize.Height, _startBounds.Height + (point.Y - _mouseStart.Y));

                    if ((_hitMode & 4) == 4)
                    {
                        // Top edge moves with the mouse while the bottom stays put: start Y 400,
                        // height 200, mouse up 50 px gives dy -50, so Y 350 and height 250. The
                        // move is skipped once the height would not stay above the minimum.
                        int dy = point.Y - _mouseStart.Y;
                        if ((_startBounds.Height - dy) > _minimumSize.Height)
                        {
                            rectangle.Y = _startBounds.Top + dy;
                            rectangle.Height = _startBounds.Height - dy;
                        }
                    }

                    if ((_hitMode & 2) == 2)
                    {
                        // Left edge moves the same way while the right edge stays put.
                        int dx = point.X - _mouseStart.X;
                        if ((_startBounds.Width - dx) > _minimumSize.Width)
                        {
                            rectangle.X = _startBounds.Left + dx;
                            rectangle.Width = _startBounds.Width - dx;
                        }
                    }

                    if (rectangle != Bounds)
                    {
                        try
                        {
                            // Setting Bounds resizes the docked control; the flag stops c_Resize
                            // from resizing the form back.
                            _updating = true;
                            Bounds = rectangle;
                        }
                        finally
                        {
                            _updating = false;
                        }
                    }
                    // Repaint so the grip and separator follow the new size.
                    Invalidate();
                }
                else
                {
                    // Without a drag, shows the resize cursor matching the zone under the pointer.
                    switch (GetHit(e.X, e.Y))
                    {
                        case 1:
                        case 4:
                            Cursor = Cursors.SizeNS;
                            base.OnMouseMove(e);
                            break;
                        case 3:
                            Cursor = Cursors.SizeNESW;
                            base.OnMouseMove(e);
                            break;
                        case 6:
                            Cursor = Cursors.SizeNWSE;
                            base.OnMouseMove(e);
                            break;
                    }
                    Cursor = null;
                }
            }

            protected override void OnLayout(LayoutEventArgs levent)
            {
                try
                {
                    // Layout of the docked control also fires its Resize, which the flag marks as
                    // our own.
                    _updating = true;
                    base.OnLayout(levent);
                }
                finally
                {
                    _updating = false;
                }
            }

            private void c_Resize(object sender, EventArgs e)
            {
                if (_updating) // do not handle our own updates
                {
                    return;
                }
                int oldWidth = this.Width;
                // Recomputes the form size from the hosted control plus border and grip band, as
                // SetUp does.
                Size size = new Size(2 + _hostedControl.Width, 2 + _hostedControl.Height);
                if (ResizableMode)
                {
                    size.Height += _gripBorder;
                }
                try
                {
                    _updating = true;
                    // Layout is suspended so setting Size does not re-dock the control midway.
                    SuspendLayout();
                    Size = size;
                }
                finally
                {
                    _updating = false;
                    ResumeLayout(false);
                }
                // Keeps the right edge fixed: if the width grows from 200 to 260, Left moves 60 px
                // to the left.
                Left -= this.Width - oldWidth;
            }

            [System.Diagnostics.DebuggerNonUserCode]
            protected override void WndProc(ref System.Windows.Forms.Message message)
            {
                // Hiding first ends RunMessageLoop; the message is still passed to the base.
                if (message.Msg == WM_CLOSE && Visible)
                {
                    Visible = false;
                }

                base.WndProc(ref message);
            }
            #endregion
            #region reste


            /// <summary>
            /// Set by the grid from the editor's IsDropDownResizable before each drop-down; SetUp
            /// and OnTop read it to reserve the grip band.
            /// </summary>
            public bool ResizableMode
            {
                get
                {
                    return _resizableMode;
                }
                set
                {
                    _resizableMode = value;
                }
            }


            internal bool OnTop
            {
                get
                {
                    return _onTop;
                }
                set
                {
                    // Changing side drops the cached grip image, drawn mirrored per side, and in
                    // resizable mode moves the padding so the grip band stays on the edge away
                    // from the cell.
                    if (value != _onTop)
                    {
                        _gripImage = null;
                        _onTop = value;
                        if (ResizableMode)
                        {
                            DockPadding.Bottom = 0;
                            DockPadding.Top = 0;
                            if (value)
                            {
                                DockPadding.Top = _gripBorder;
                            }
                            else
                            {
                                DockPadding.Bottom = _gripBorder;
                            }
                        }
                    }
                }
            }
            #endregion
        }
    }
}
