/*
 * Hosts docked windows in a separate tool window that floats above the dock panel's form, and
 * handles dragging, the caption menu and rebuilding its contents. Pressing the caption creates a
 * drop form from the panel, dims this window and captures the mouse. Later moves and the release
 * go to that drop form, which decides where the windows land. Windows emptied by the drop are then
 * removed, and the window closes when none remain. Each layout pass that is not caused only by a
 * bounds change rebuilds the contents through the panel, and closing removes the window from the
 * panel's float list.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a floating window that can contains <see cref="DockWindowCollection"/> items.
    /// </summary>
    public class DockFloatWindow : Form, IDockWindowOwner
    {
        /// <summary>
        /// Non-null only between a caption press and the mouse release; OnMouseMove and OnMouseUp
        /// forward to it only while it exists.
        /// </summary>
        private DockDropForm _dropForm;
        private DockPanel _panel;

        /// <summary>
        /// Initializes a new instance of the <see cref="DockFloatWindow"/> class.
        /// </summary>
        public DockFloatWindow()
        {
            // The collection is given this form as its owner, which also lets DockItemCollection
            // find it and trigger its layout.
            Windows = new DockWindowCollection(this);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Gets the windows.
        /// </summary>
        /// <value>The windows.</value>
        public DockWindowCollection Windows
        {
            get;
            private set;         
        }
            
        /// <summary>
        /// Gets the index of the window in the panel list of <see cref="DockPanel.FloatWindows"/> collection.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get;
            // Kept equal to this window's position by DockFloatWindowCollection.Renumber after
            // every insert, removal or replacement.
            internal set;
        }

        /// <summary>
        /// Gets the panel containing the <see cref="DockFloatWindow"/>.
        /// </summary>
        /// <value>The panel.</value>
        public DockPanel Panel
        {
            get
            {
                return _panel;
            }
            set
            {
                if (_panel == value)
                    return;

                _panel = value;
                // Owning the panel's form keeps this window above it; clearing Panel, as the
                // collection's Remove does, also drops the owner.
                Owner = _panel == null ? null : _panel.FindForm();
            }
        }

        private static ushort Loword(IntPtr l) { return (ushort)(((long)l) & 0xffff); }

        private static ushort Hiword(IntPtr l) { return (ushort)(((long)l >> 16) & 0xffff); }

        /// <summary>
        /// Casting to short sign-extends the 16-bit word, so a coordinate left of the primary
        /// screen stays negative: 0xFFF6 becomes -10.
        /// </summary>
        private static int GetXLparam(IntPtr lp) { return (short)Loword(lp); }

        private static int GetYLparam(IntPtr lp) { return (short)Hiword(lp); }

        /// <summary>
        /// Gets the <see cref="DockWindow"/> %base on a location.
        /// </summary>
        /// <param name="screenLocation">The location to search.</param>
        /// <returns></returns>
        public virtual DockWindow GetWindowFromPoint(Point screenLocation)
        {
            foreach (DockWindow w in Windows)
            {
                // Bounds are compared in screen coordinates, the first window containing the point
                // wins, and null means the point hit no window.
                Rectangle r = new Rectangle(w.PointToScreen(Point.Empty), w.Size);
                if (r.Contains(screenLocation))
                    return w;
            }

            return null;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Closed"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Panel must still be set here; the collection's Remove then clears Panel and
            // renumbers the remaining float windows.
            Panel.FloatWindows.Remove(this);
        }

        /// <summary>
        /// Raises the <see cref="E:ContextMenuClick"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected virtual void OnContextMenuClick(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            DockWindowMenuItem menuItem = (DockWindowMenuItem)(item.Tag);

            switch (menuItem)
            {
                case DockWindowMenuItem.AutoHide:
                    {
                        // Loops over a copy so Windows can change while windows move to the panel
                        // without breaking the enumeration.
                        foreach (DockWindow window in new List<DockWindow>(Windows))
                        {
                            Panel.Windows.Add(window);
                            // The mode is set only after the window has joined the panel's
                            // collection.
                            window.Mode = DockWindowMode.AutoHide;
                        }
                        Close();
                        break;
                    }
                case DockWindowMenuItem.Dock:
                    {
                        foreach (DockWindow window in new List<DockWindow>(Windows))
                        {
                            Panel.Windows.Add(window);
                        }
                        Close();
                        break;
                    }
                case DockWindowMenuItem.Float:
                    break;
                default:
                    // Menu entries whose tag is not handled here are hidden when clicked.
                    item.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:ContextMenuOpening"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A<see cref="T:System.ComponentModel.CancelEventArgs"/> that contains the event data.</param>
        protected virtual void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;

            foreach (ToolStripItem item in menu.Items)
            {
                // Every menu item's Tag must hold a DockWindowMenuItem, or this cast throws.
                DockWindowMenuItem menuItem = (DockWindowMenuItem)(item.Tag);
                switch (menuItem)
                {
                    case DockWindowMenuItem.Float:
                        // Float is disabled because this window already floats; every other entry
                        // stays enabled.
                        item.Enabled = false;
                        break;
                    case DockWindowMenuItem.AutoHide:
                        item.Enabled = true;
                        break;
                    case DockWindowMenuItem.Dock:
                        item.Enabled = true;
                        break;
                    default:
                        item.Enabled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            
            // Capture is true only if a caption press started a drag in WndProc.
            if (Capture)
            {
                Opacity = 1.0;
                Capture = false;
                
                // Remembers windows that were already empty before the drop, so the cleanup below
                // removes only windows the drop emptied.
                List<DockWindow> emptyWindows = new List<DockWindow>();

                foreach (DockWindow window in new List<DockWindow>(Windows))
                {
                    if (window.Items.Count == 0)
                        emptyWindows.Add(window);
                }

                if (_dropForm != null)
                {
                    _dropForm.HandleMouseUp(this, e.Location, Windows, null);

                    if (!_dropForm.Canceled)
                    {
                        // Moves the window so the point where the caption was grabbed stays under
                        // the cursor, by subtracting the drop form's offset from the release
                        // point.
                        this.Location = PointToScreen(new Point(e.Location.X - _dropForm.LocationOffset.X, e.Location.Y - _dropForm.LocationOffset.Y));
                    }

                    _dropForm = null;
                }

                foreach (DockWindow window in new List<DockWindow>(Windows))
                {
                    if (window.Items.Count == 0 && !emptyWindows.Contains(window))
                        Windows.Remove(window);
                }

                // Every window moved out during the drop, so the empty float window closes, which
                // also removes it from the panel.
                if (Windows.Count == 0)
                    Close();
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.MouseMove"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Capture && _dropForm != null)
            {
                _dropForm.HandleMouseMove(this, e.Location, null, this, this.Size);

                if (_dropForm.Canceled)
                {
                    // A cancelled drag restores full opacity right away instead of waiting for the
                    // release.
                    Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Processes Windows messages.
        /// </summary>
        /// <param name="m">The Windows <see cref="T:System.Windows.Forms.Message"/> to process.</param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case 0x00000086: //WM_NCACTIVATE
                    {
                        // A non-zero WParam means activation; instead of the default handling, the
                        // panel's form gets WM_NCACTIVATE with 1, so its frame is drawn active
                        // too.
                        if (m.WParam != IntPtr.Zero)
                        {
                            m.Result = IntPtr.Zero;

                            Form form = Panel == null ? null : Panel.FindForm();
                            if (form != null)
                            {
                                DockAutoHideWindow.SendMessage(form.Handle, 0x00000086, (IntPtr)1, m.LParam);
                            }

                            return;
                        }

                        break;
                    }
                case 0x000000a4: //WM_NCRBUTTONDOWN
                    {
                        if (Panel != null)
                        {
                            ContextMenuStrip menu = Panel.CreateContextMenu(OnContextMenuClick);
                            menu.Opening += OnContextMenuOpening;
                            // For this message LParam carries screen coordinates, so the menu
                            // opens at the clicked point.
                            menu.Show(new Point(GetXLparam(m.LParam), GetYLparam(m.LParam)));
                            m.Result = IntPtr.Zero;
                            return;
                        }

                        break;
                    }
                case 0x000000a1: //WM_NCLBUTTONDOWN
                    {
                        // Only a press on the caption (hit test 2) with a panel starts a custom
                        // drag; otherwise the default handling moves the window.
                        if (m.WParam == (IntPtr)0x00000002 && Panel != null) //HTCAPTION
                        {
                            this.BringToFront();

                            Point p = this.PointToClient(Cursor.Position);
                            Point clientLocation = this.PointToScreen(this.ClientRectangle.Location);

                            // Turns the client point into an offset from the window's outer
                            // corner: cursor (10,5), client origin (108,130) and Location
                            // (100,100) give (18,35).
                            p.X += clientLocation.X - this.Location.X;
                            p.Y += clientLocation.Y - this.Location.Y;

                            _dropForm = Panel.CreateDropForm(p);
                            _dropForm.Show();

                            // Half opacity marks the drag; OnMouseUp or a cancelled move restores
                            // it.
                            Opacity = 0.5;

                            // The drop form is placed at the panel's top-left corner in screen
                            // coordinates.
                            _dropForm.Location = Panel.PointToScreen(Point.Empty);
                            // Capturing sends later moves and the release to this form, and
                            // returning skips the system's own caption drag.
                            Capture = true;
                            return;
                        }

                        break;
                    }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Raises the Layout event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.Windows.Forms.LayoutEventArgs"/> that contains the event data.</param>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            // A layout caused only by a bounds change returns early, so moving the window does not
            // rebuild its contents.
            if (e.AffectedProperty == "Bounds")
                return;

            ComputeDockedWindows();
        }

        /// <summary>
        /// Computes the docked window.
        /// </summary>
        protected internal virtual void ComputeDockedWindows()
        {
            Text = string.Empty;
            // Contents are always rebuilt from scratch, so stale controls from an earlier layout
            // never remain.
            Controls.Clear();

            if (Windows.Count == 0)
                return;

            // Panel must be set whenever Windows is not empty; a null result leaves the window
            // blank.
            Control control = Panel.BuildSplitWindowsControl(Windows);

            if (control == null)
                return;

            Controls.Add(control);
            control.Size = new Size(ClientSize.Width, ClientSize.Height);

            DockWindow window = control as DockWindow;
            if (window != null && window.SelectedItem != null)
                Text = Windows[0].SelectedItem.Title;
        }

        void IDockWindowOwner.PerformLayout()
        {
            // Passing null as the affected property avoids the Bounds check in OnLayout, so the
            // contents are always rebuilt.
            PerformLayout(null, null);
        }
    }
}
