/*
 * Borderless popup form that slides out from a DockAutoHidePanel to show one DockItem's control. A
 * caption sits in the top row and a splitter band lies on the side facing the panel's interior.
 * Show resets the form to zero thickness beside the strip, reserves the band with Padding, and
 * puts the item's control into row 1 of BackPanel. It then starts a 10 ms timer that grows the
 * form by a fifth of the target size per tick. Dragging in the band shows a hatched
 * DockSplitterForm while the mouse is captured. Releasing resizes the form and stores the result
 * in item.AutoHideSize for the next Show. WndProc keeps the owning form's title bar active and
 * hides the popup when focus leaves it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class DockAutoHideWindow : Form, IDockCaptionOwner
    {
        #region Private Constants

        // Top-level Window Messages
        internal const int WM_NCACTIVATE = 0x0086;
        internal const int WM_NCMOUSEMOVE = 0x00A0;
        internal const int WM_MOUSEMOVE = 0x0200;
        internal const int WM_SETCURSOR = 0x0020;
        internal const int WM_KILLFOCUS = 0x0008;
        internal const int WM_NCRBUTTONDOWN = 0x00A4;
        internal const int WM_NCLBUTTONDOWN = 0x00A1;
        /// <summary>
        /// The splitter band is twice this, 6 pixels, both for hit-testing and for the padding that
        /// keeps BackPanel off it.
        /// </summary>
        private const int SplitterSize = 3;

        #endregion

        #region Private Fields

        private Timer _showTimer;
        /// <summary>
        /// Target thickness of the current slide-out, taken from GetAutoHideSize.
        /// </summary>
        private int _showSize;
        /// <summary>
        /// Growth per timer tick: one fifth of _showSize, using integer division.
        /// </summary>
        private int _showInterval;
        /// <summary>
        /// Distance grown so far. Bottom and Right use it to pull the form's origin back toward the
        /// interior.
        /// </summary>
        private int _showIntervalSum;
        /// <summary>
        /// Preview line for a splitter drag. A new one is created in OnMouseDown and closed in
        /// OnMouseUp.
        /// </summary>
        private DockSplitterForm _splitter;

        #endregion

        #region Nested Class

        /// <summary>
        /// Borderless drag preview kept out of the taskbar and filled with a 50% black-and-white
        /// hatch. ShowWithoutActivation keeps it from taking activation when it appears.
        /// </summary>
        public class DockSplitterForm : Form
        {
            public DockSplitterForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                using (HatchBrush brush = new HatchBrush(HatchStyle.Percent50, Color.Black, Color.White))
                {
                    e.Graphics.FillRectangle(brush, 0, 0, Width, Height);
                }
            }

            protected override bool ShowWithoutActivation
            {
                get { return true; }
            }
        }

        #endregion

        #region P/Invokes

        /// <summary>
        /// Used in WndProc to forward WM_NCACTIVATE to the form that holds the panel.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(
            IntPtr hWnd,          // handle to window
            int Msg,              // message
            IntPtr wParam,  // first message parameter
            IntPtr lParam   // second message parameter
            );

        [DllImport("user32.dll")]
        internal static extern IntPtr SetParent(
            IntPtr hWnd,          // handle to window
            IntPtr hWndParent   // handle to parent or owner window
            );

        #endregion

        /// <summary>
        /// Throws on a null panel. BackPanel is a one-column table with a fixed 20-pixel row 0 for
        /// the caption and row 1 taking the rest. Show places the item's control in row 1.
        /// </summary>
        public DockAutoHideWindow(DockPanel panel)
        {
            if (panel == null)
            {
                throw new ArgumentNullException("panel");
            }


            FormBorderStyle = FormBorderStyle.None;

            Panel = panel;
            BackColor = panel.BackColor;

            _showTimer = new Timer();
            _showTimer.Interval = 10;
            _showTimer.Tick += OnShowTimerTick;

            BackPanel = new DockLayoutPanel();
            BackPanel.Dock = DockStyle.Fill;
            BackPanel.Padding = new Padding(0);
            BackPanel.Margin = new Padding(0);

            BackPanel.ColumnCount = 1;
            BackPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            BackPanel.RowCount = 2;
            BackPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));
            BackPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            Caption = CreateCaption();

            BackPanel.Controls.Add(Caption, 0, 0);

            Controls.Add(BackPanel);

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// This is called from the constructor, so an override runs before any derived class's
        /// constructor body.
        /// </summary>
        protected virtual DockCaption CreateCaption()
        {
            return new DockCaption(this);
        }

        /// <summary>
        /// Bottom and Right grow toward the interior, so each tick moves Location back by the
        /// running total while growing the size. Top and Left keep their origin and only grow.
        /// Example with _showSize 100 and interval 20: Bottom sets heights 0, 20, 40, 60, 80, then
        /// snaps to 100 and stops on the sixth tick.
        /// </summary>
        protected virtual void OnShowTimerTick(object sender, EventArgs e)
        {
            switch (AutoHidePanel.Position)
            {
                case DockWindowPosition.Bottom:
                    if (_showIntervalSum >= _showSize)
                    {
                        Location = new Point(AutoHidePanel.Left, AutoHidePanel.Top + ParentLocation.Y - _showSize);
                        Height = _showSize;
                        _showTimer.Stop();
                    }
                    else
                    {
                        Location = new Point(AutoHidePanel.Left, AutoHidePanel.Top + ParentLocation.Y - _showIntervalSum);
                        Height = _showIntervalSum;
                    }
                    break;
                case DockWindowPosition.Top:
                    // Top and Left test the current size plus one step. With a target of 100 and a
                    // step of 20, the fifth tick goes from 80 straight to 100 and stops.
                    if (Height + _showInterval >= _showSize)
                    {
                        Height = _showSize;
                        _showTimer.Stop();
                    }
                    else
                    {
                        Height += _showInterval;
                    }
                    break;
                case DockWindowPosition.Right:
                    if (_showIntervalSum >= _showSize)
                    {
                        Location = new Point(AutoHidePanel.Left - _showSize, ParentLocation.Y);
                        Width = _showSize;
                        _showTimer.Stop();
                    }
                    else
                    {
                        Location = new Point(AutoHidePanel.Left - _showIntervalSum, ParentLocation.Y);
                        Width = _showIntervalSum;
                    }
                    break;
                default:
                    if (Width + _showInterval >= _showSize)
                    {
                        Width = _showSize;
                        _showTimer.Stop();
                    }
                    else
                    {
                        Width += _showInterval;
                    }
                    break;
            }

            // The total is incremented after the switch, so Bottom and Right position from the
            // value before this tick.
            _showIntervalSum += _showInterval;
        }

        public DockPanel Panel { get; private set; }

        public DockAutoHidePanel AutoHidePanel { get; private set; }

        public DockItem Item { get; private set; }

        public TableLayoutPanel BackPanel { get; private set; }

        public DockCaption Caption { get; private set; }

        /// <summary>
        /// True when the point lies within 6 pixels of the edge facing the interior: the top rows
        /// for Bottom, the bottom rows for Top, the left columns for Right, and the right columns
        /// otherwise.
        /// </summary>
        protected virtual bool InSplitter(Point location)
        {
            switch (AutoHidePanel.Position)
            {
                case DockWindowPosition.Bottom:
                    return location.Y < SplitterSize + SplitterSize;
                case DockWindowPosition.Top:
                    return location.Y > Height - SplitterSize - SplitterSize;
                case DockWindowPosition.Right:
                    return location.X < SplitterSize + SplitterSize;
                default:
                    return location.X > Width - SplitterSize - SplitterSize;
            }
        }

        /// <summary>
        /// While captured, the preview follows the pointer, shifted back 2 pixels so its 4-pixel
        /// line centers on it, and the position is clamped so the popup cannot be dragged to
        /// nothing or past most of the panel. When not dragging, the cursor changes to a split
        /// cursor over the band. Vertical strips resize left-right, so they use VSplit.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Capture)
            {
                Point loc;
                switch (AutoHidePanel.Position)
                {
                    case DockWindowPosition.Bottom:
                        loc = new Point(0, e.Location.Y - 2);
                        loc.Y = Math.Min(
                            Math.Max(
                                loc.Y,
                                -(Panel.Height - Height - AutoHidePanel.Height * 3)),
                            Height - AutoHidePanel.Height);
                        _splitter.Location = PointToScreen(loc);
                        _splitter.Height = 4;
                        break;
                    case DockWindowPosition.Top:
                        loc = new Point(0, e.Location.Y - 2);
                        loc.Y = Math.Min(Math.Max(loc.Y, AutoHidePanel.Height * 2),
                            Panel.Height - AutoHidePanel.Height * 3);
                        _splitter.Location = PointToScreen(loc);
                        _splitter.Height = 4;
                        break;
                    case DockWindowPosition.Right:
                        loc = new Point(e.Location.X - 2, 0);
                        loc.X = Math.Min(
                            Math.Max(
                                loc.X,
                                -(Panel.Width - Width - AutoHidePanel.Width * 3)),
                            Width - AutoHidePanel.Width);
                        _splitter.Location = PointToScreen(loc);
                        _splitter.Width = 4;
                        break;
                    default:
                        loc = new Point(e.Location.X - 2, 0);
                        loc.X = Math.Min(Math.Max(loc.X, AutoHidePanel.Width),
                            Panel.Width - AutoHidePanel.Width * 3);
                        _splitter.Location = PointToScreen(loc);
                        _splitter.Width = 4;
                        break;
                }
            }
            else
            {
                if (InSplitter(e.Location))
                {
                    Cursor = AutoHidePanel.Vertical ? Cursors.VSplit : Cursors.HSplit;
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Returns the item's stored size when positive, otherwise a default of 100 pixels.
        /// </summary>
        protected virtual int GetAutoHideSize(DockItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (item.AutoHideSize > 0)
            {
                return item.AutoHideSize;
            }

            return 100;
        }

        /// <summary>
        /// Draws two lines parallel to the strip: one on the outer border and one marking the
        /// splitter band. For Bottom these fall at Y 0 and Y 5.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            switch (AutoHidePanel.Position)
            {
                case DockWindowPosition.Bottom:
                    e.Graphics.DrawLine(Panel.WindowBorderPen, 0, 0, Width, 0);
                    e.Graphics.DrawLine(Panel.WindowBorderPen, 0, SplitterSize + 2, Width, SplitterSize + 2);
                    break;
                case DockWindowPosition.Top:
                    e.Graphics.DrawLine(Panel.WindowBorderPen, 0,
                        Height - SplitterSize - SplitterSize, Width,
                        Height - SplitterSize - SplitterSize);
                    e.Graphics.DrawLine(Panel.WindowBorderPen, 0, Height - 1, Width,
                        Height - 1);
                    break;
                case DockWindowPosition.Right:
                    e.Graphics.DrawLine(Panel.WindowBorderPen, 0, 0, 0, Height);
                    e.Graphics.DrawLine(Panel.WindowBorderPen, SplitterSize + 2, 0, SplitterSize + 2, Height);
                    break;
                default:
                    e.Graphics.DrawLine(Panel.WindowBorderPen, Width - SplitterSize - SplitterSize, 0,
                        Width - SplitterSize - SplitterSize,
                        Height);
                    e.Graphics.DrawLine(Panel.WindowBorderPen, Width - 1, 0, Width - 1, Height);
                    break;
            }
        }

        /// <summary>
        /// Capture sends all mouse moves to this form during the drag. Because the preview is a
        /// separate top-level form, its position is converted to screen coordinates. It starts 3
        /// pixels thick across the full length of the popup.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (InSplitter(e.Location))
            {
                Capture = true;
                _splitter = new DockSplitterForm();
                if (AutoHidePanel.Horizontal)
                {
                    _splitter.Height = 3;
                    _splitter.Width = Width;
                    _splitter.Location = PointToScreen(new Point(0, e.Location.Y - 2));
                }
                else
                {
                    _splitter.Height = Height;
                    _splitter.Width = 3;
                    _splitter.Location = PointToScreen(new Point(e.Location.X - 2, 0));
                }
                _splitter.Show();
            }
        }

        /// <summary>
        /// Ends a drag by closing the preview and resizing. The thickness is clamped between one
        /// strip thickness and the panel size minus three strip thicknesses. Example for Top with
        /// SplitterSize 3: releasing at Y 150 gives a height of 153 if that lies within the limits.
        /// Bottom and Right also move Location so the edge next to the strip stays put.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (Capture)
            {
                _splitter.Close();
                Capture = false;

                int newWidth;

                switch (AutoHidePanel.Position)
                {
                    case DockWindowPosition.Bottom:
                        newWidth = Math.Min(Math.Max(AutoHidePanel.Height * 2, Panel.Height - Height - AutoHidePanel.Height + e.Location.Y - 3), Panel.Height - AutoHidePanel.Height * 2);
                        Location = new Point(AutoHidePanel.Left, newWidth + ParentLocation.Y);
                        Height = Math.Min(Math.Max(AutoHidePanel.Height, Height - e.Location.Y + SplitterSize), Panel.Height - AutoHidePanel.Height * 3);
                        break;
                    case DockWindowPosition.Top:
                        Height = Math.Min(Math.Max(AutoHidePanel.Height, e.Location.Y + SplitterSize), Panel.Height - AutoHidePanel.Height * 3);
                        break;
                    case DockWindowPosition.Right:
                        newWidth = Math.Min(Math.Max(AutoHidePanel.Width * 2, Panel.Width - Width - AutoHidePanel.Width + e.Location.X - 3), Panel.Width - AutoHidePanel.Width * 2);
                        Location = new Point(newWidth, ParentLocation.Y);
                        Width = Math.Min(Math.Max(AutoHidePanel.Width, Width - e.Location.X + SplitterSize), Panel.Width - AutoHidePanel.Width * 3);
                        break;
                    default:
                        Width = Math.Min(Math.Max(AutoHidePanel.Width, e.Location.X + SplitterSize), Panel.Width - AutoHidePanel.Width * 3);
                        break;
                }

                // Saves the thickness in the item, so the next Show of this item slides out to the
                // dragged size.
                Item.AutoHideSize = AutoHidePanel.Vertical ? Width : Height;

                Invalidate();
            }

            Cursor = Cursors.Default;
        }

        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // When the popup is being activated, the message is answered with zero and not
                // passed to the base. An activating WM_NCACTIVATE is sent to the panel's form
                // instead, so its title bar keeps looking active while the popup has focus.
                case WM_NCACTIVATE:
                    if (m.WParam != IntPtr.Zero)
                    {
                        m.Result = IntPtr.Zero;
                        Form parent = Panel.FindForm();
                        if (parent != null)
                        {
                            SendMessage(parent.Handle, WM_NCACTIVATE, new IntPtr(1), m.LParam);
                        }
                        return;
                    }
                    break;
                case WM_KILLFOCUS:
                    {
                        // For WM_KILLFOCUS, wParam is the window gaining focus. Focus moving to an
                        // unknown handle or to a control outside this form hides the popup. Focus
                        // moving within the form swallows the message.
                        Control wparam = Control.FromHandle(m.WParam);

                        if (wparam == null || wparam.FindForm() != this)
                        {
                            Visible = false;
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Offset added to positions in Show, the timer and the drag. It is the panel's own
        /// location when the panel has no parent or sits directly on a form, and the parent's
        /// location otherwise. It is empty without a panel.
        /// </summary>
        private Point ParentLocation
        {
            get
            {
                if (Panel == null)
                {
                    return Point.Empty;
                }
                else if (Panel.Parent == null || Panel.Parent is Form)
                {
                    return Panel.Location;
                }
                else
                {
                    return Panel.Parent.Location;
                }
            }
        }

        public virtual void Show(DockAutoHidePanel autoHidePanel, DockItem item)
        {
            if (autoHidePanel == null)
            {
                throw new ArgumentNullException("autoHidePanel");
            }
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Clicking the tab of the item that is already showing on this strip is ignored.
            if (Visible && autoHidePanel == AutoHidePanel && item == Item)
            {
                return;
            }

            // Retargeting to another item or strip reuses this form. Size and timer are reset so
            // the new item slides out from zero.
            Item = item;
            BackColor = item.Window.BackColor;

            AutoHidePanel = autoHidePanel;
            switch (AutoHidePanel.Position)
            {
                case DockWindowPosition.Top:
                    Size = new Size(AutoHidePanel.Width, 0);
                    Location = new Point(AutoHidePanel.Left, ParentLocation.Y + AutoHidePanel.Height);
                    // Padding reserves the splitter band on the interior side, so the fill-docked
                    // BackPanel does not cover it and mouse events there reach this form.
                    Padding = new Padding(0, 0, 0, SplitterSize + SplitterSize);
                    break;
                case DockWindowPosition.Bottom:
                    Size = new Size(AutoHidePanel.Width, 0);
                    Location = new Point(AutoHidePanel.Left, AutoHidePanel.Top + ParentLocation.Y);
                    Padding = new Padding(0, SplitterSize + SplitterSize, 0, 0);
                    break;
                case DockWindowPosition.Right:
                    Size = new Size(0, Panel.Height);
                    Location = new Point(AutoHidePanel.Left, ParentLocation.Y);
                    Padding = new Padding(SplitterSize + SplitterSize, 0, 0, 0);
                    break;
                default:
                    Size = new Size(0, Panel.Height);
                    // The Left case starts at the strip's right edge and grows rightward. The
                    // Right case starts at the strip's left edge, and the timer moves it left as
                    // it grows.
                    Location = new Point(AutoHidePanel.Right, ParentLocation.Y);
                    Padding = new Padding(0, 0, SplitterSize + SplitterSize, 0);
                    break;
            }

            _showSize = GetAutoHideSize(item);
            _showInterval = _showSize / 5;
            _showIntervalSum = 0;
            _showTimer.Start();

            // Removes whatever control the previous item placed in row 1. An item without a
            // control leaves that row empty.
            Control oldControl = BackPanel.GetControlFromPosition(0, 1);

            if (oldControl != null)
            {
                BackPanel.Controls.Remove(oldControl);
            }

            if (item.Control != null)
            {
                BackPanel.Controls.Add(item.Control, 0, 1);
            }

            // The form is shown with Panel as owner only when hidden. A visible popup just changes
            // content and animates again.
            if (!Visible)
            {
                base.Show(Panel);
            }
        }

        DockWindowMode IDockCaptionOwner.Mode
        {
            get { return DockWindowMode.AutoHide; }
            // Modes other than AutoHide are passed through to the window; AutoHide is already
            // the current mode and is ignored here.
            set
            {
                if (value != DockWindowMode.AutoHide)
                {
                    Item.Window.Mode = value;
                }
            }
        }

        string IDockCaptionOwner.Title
        {
            get { return Item.Title; }
        }

        /// <summary>
        /// Falls back to 0 when the item has no window.
        /// </summary>
        int IDockCaptionOwner.Index
        {
            get
            {
                if (Item.Window == null)
                {
                    return 0;
                }
                else
                {
                    return Item.Window.Index;
                }
            }
        }

        /// <summary>
        /// Falls back to Top when the item has no window.
        /// </summary>
        DockWindowPosition IDockCaptionOwner.Position
        {
            get
            {
                if (Item.Window == null)
                {
                    return DockWindowPosition.Top;
                }
                else
                {
                    return Item.Window.Position;
                }
            }
        }
    }
}
