/*
 * Draws and drives the caption strip of a docked window: the title, a border on three sides, and
 * up to three 16-pixel buttons at the right edge. It also handles hover highlighting, tooltips,
 * and a context menu that the owner's panel builds. A left press away from the buttons only
 * records a point. Once the pointer moves more than 4 pixels from it, OnMouseMove creates a drop
 * form from the panel, captures the mouse and streams moves to it; OnMouseUp then hands it the
 * final drop and discards it. Button positions come only from GetButtonBounds, which returns an
 * empty rectangle for any button hidden by CanClose or CanAutoHide, so hit tests, highlighting and
 * painting skip hidden buttons without separate checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace GalreTo.Runtime.Design
{
    public class DockCaption : Control
    {
        /// <summary>
        /// Throws on a null owner because the handlers read Owner without checks. The styles make
        /// all painting happen in OnPaint through a double buffer and repaint the whole strip on
        /// resize, which keeps the right-anchored buttons drawn in place.
        /// </summary>
        public DockCaption(IDockCaptionOwner owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            Owner = owner;

            Dock = DockStyle.Fill;
            Margin = new Padding(0);

            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        /// <summary>
        /// Non-null only between the start of a caption drag and the mouse-up that ends it.
        /// </summary>
        private DockDropForm _dropForm = null;
        /// <summary>
        /// One hover flag per caption button, indexed by the button's enum value cast to int; its
        /// length of 3 also sets how many buttons every loop visits and how slots are counted in
        /// GetButtonBounds.
        /// </summary>
        private readonly bool[] _buttonHighlight = new bool[3];
        private readonly ToolTip _tooltip = new ToolTip();
        /// <summary>
        /// Client point of a left press that may become a drag; Point.Empty means no drag is
        /// pending.
        /// </summary>
        private Point _tentativeCapture = Point.Empty;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Right)
            {
                ShowContextMenu(e.Location);
            }
            else
            {
                if (e.Button == MouseButtons.Left)
                {
                    // A press on a visible button must not start a drag; the button action itself
                    // runs from OnMouseClick.
                    for (int i = 0; i < _buttonHighlight.Length; i++)
                    {
                        Rectangle buttonBounds = GetButtonBounds((DockCaptionButton)i);
                        if (buttonBounds.Contains(e.Location))
                        {
                            return;
                        }
                    }

                    // Auto-hidden windows are never dragged from the caption.
                    if (Owner.Mode == DockWindowMode.AutoHide)
                    {
                        return;
                    }

                    _tentativeCapture = e.Location;
                }
            }
        }
        /// <summary>
        /// With no item attached, the close and auto-hide buttons stay available.
        /// </summary>
        public virtual bool CanClose
        {
            get 
            {
                DockItem item = Owner.Item;
                return item == null || item.CanClose;
            }
        }
        public virtual bool CanAutoHide
        {
            get
            {
                DockItem item = Owner.Item;
                return item == null || item.CanAutoHide;
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Clears any pending press, so a click that never left the 4-pixel dead zone starts
            // nothing.
            _tentativeCapture = Point.Empty;
            // Capture is only set once a drag has started in OnMouseMove; repainting after release
            // switches the caption fill back from the captured brush.
            if (Capture)
            {
                Capture = false;
                Invalidate();

                if (_dropForm != null)
                {
                    DockWindow wnd = Owner as DockWindow;
                    // The owner is passed as the only moved window, or null when it is not a
                    // DockWindow; the drop form is then discarded so the next drag creates a new
                    // one.
                    _dropForm.HandleMouseUp(this, e.Location, wnd == null ? null : new DockWindow[] { wnd}, null);
                    _dropForm = null;
                }
            }
        }
        protected virtual void ShowContextMenu(Point location)
        {
            ContextMenuStrip strip = Owner.Panel.CreateContextMenu(OnContextMenuClick);
            // Enabled states are set in Opening, just before the menu appears, so they match the
            // owner's mode at that moment.
            strip.Opening += this.OnContextMenuOpening;
            strip.Show(this, location);
        }
        protected virtual void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            var strip = (ContextMenuStrip)sender;
            foreach (ToolStripItem item in strip.Items)
            {
                // Every item's Tag must hold a DockWindowMenuItem because the cast unboxes; any
                // value other than Float, AutoHide and Dock is handled as the close entry.
                DockWindowMenuItem menuItem = (DockWindowMenuItem)item.Tag;
                switch (menuItem)
                {
                    case DockWindowMenuItem.Float:
                        // Only a DockWindow can be moved into a float window, matching what
                        // OnContextMenuClick does.
                        item.Enabled = Owner is DockWindow;
                        break;
                    case DockWindowMenuItem.AutoHide:
                        item.Enabled = Owner.Mode != DockWindowMode.AutoHide && this.CanAutoHide;
                        break;
                    case DockWindowMenuItem.Dock:
                        item.Enabled = Owner.Mode != DockWindowMode.Dock;
                        break;

                    default:
                        item.Enabled = this.CanClose;
                        break;
                }
            }
        }
        protected virtual void OnContextMenuClick(object sender, EventArgs e)
        {
            // Menu actions need an item; with none, every entry does nothing.
            if (Owner.Item == null)
            {
                return;
            }

            ToolStripItem item = (ToolStripItem)sender;
            switch ((DockWindowMenuItem)item.Tag)
            {
                case DockWindowMenuItem.Float:
                    DockWindow dockWindow = Owner as DockWindow;
                    if (dockWindow != null)
                    {
                        // The float window opens at the cursor's screen position, is registered
                        // with the panel before the window is moved into it, and is laid out at
                        // once.
                        DockFloatWindow floatWindow = Owner.Panel.CreateFloatWindow();
                        floatWindow.Location = Cursor.Position;
                        Owner.Panel.FloatWindows.Add(floatWindow);
                        floatWindow.Windows.Add(dockWindow);
                        floatWindow.PerformLayout();
                    }
                    break;
                case DockWindowMenuItem.AutoHide:
                    Owner.Mode = DockWindowMode.AutoHide;
                    break;
                case DockWindowMenuItem.Dock:
                    Owner.Mode = DockWindowMode.Dock;
                    break;
                default:
                    CloseItem();
                    break;
            }
        }
        public IDockCaptionOwner Owner
        {
            get;
            private set;
        }
        protected virtual Rectangle GetButtonBounds(DockCaptionButton button)
        {
            // A hidden button gets an empty rectangle, which contains no point and is skipped when
            // painting.
            if (button == DockCaptionButton.Close && !CanClose)
            {
                return Rectangle.Empty;
            }

            if (button == DockCaptionButton.AutoHideToggle && !this.CanAutoHide)
            {
                return Rectangle.Empty;
            }

            // buttonCount is the number of 16-pixel slots from the right edge to this button's
            // left side, starting at 3 minus the button's value; for example, a value of 0 on a
            // 200-pixel caption gives x = 200 - 48 = 152.
            int buttonCount = _buttonHighlight.Length - (int)button;
            switch (button)
            {
                // Each hidden button to the right removes one slot, so with Close hidden this
                // button moves 16 pixels right, to x = 168 in the example above.
                case DockCaptionButton.WindowPosition:
                    if (!this.CanClose)
                    {
                        buttonCount--;
                    }
                    if (!this.CanAutoHide)
                    {
                        buttonCount--;
                    }
                    break;
                case DockCaptionButton.AutoHideToggle:
                    if (!this.CanAutoHide)
                    {
                        return Rectangle.Empty;
                    }
                    if (!this.CanClose)
                    {
                        buttonCount--;
                    }
                    break;
                default:
                    if (!this.CanClose)
                    {
                        return Rectangle.Empty;
                    }
                    break;
            }
            // Buttons sit 2 pixels below the top and are 16 by 16 pixels.
            return new Rectangle(Width - buttonCount * 16, 2, 16, 16);
        }
        private void HighlightButton(DockCaptionButton button, bool value)
        {
            // An unchanged state returns early, so moves over the same button neither repaint nor
            // reset the tooltip.
            if (_buttonHighlight[(int)button] == value)
            {
                return;
            }

            _buttonHighlight[(int)button] = value;
            // Only the button's own rectangle is repainted.
            Invalidate(GetButtonBounds(button));

            if (value)
            {
                string text;
                switch (button)
                {
                    case DockCaptionButton.WindowPosition:
                        text = "Window Position";
                        break;
                    case DockCaptionButton.AutoHideToggle:
                        text = "Auto Hide";
                        break;
                    default:
                        text = "Close";
                        break;
                }
                // Tooltip text is set only when a button gains the highlight and is left as it is
                // when the highlight is lost.
                _tooltip.SetToolTip(this, text);
            }
        }
        protected virtual void CloseItem()
        {
            if (Owner.Item == null)
            {
                return;
            }

            // The auto-hide strip is looked up before Close, while the item's window still reports
            // its mode and position; strips are indexed by that position cast to int.
            DockAutoHidePanel panel = null;
            if (Owner.Item.Window.Mode == DockWindowMode.AutoHide)
            {
                panel = Owner.Panel.AutoHidePanels[(int)Owner.Item.Window.Position];
            }

            Owner.Item.Close();

            if (panel != null)
            {
                Owner.Panel.AutoHideWindow.Hide();
                List<DockItem> autoHidedItems = new List<DockItem>(panel.Items);
                // When the strip has no items left, the whole dock panel is laid out again;
                // otherwise only the strip is relaid and repainted.
                if (autoHidedItems.Count == 0)
                {
                    Owner.Panel.PerformLayout();
                }
                else
                {
                    panel.PerformLayout();
                    panel.Invalidate();
                }
            }
        }
        protected virtual void OnButtonDown(MouseEventArgs e, DockCaptionButton button)
        {
            switch (button)
            {
                case DockCaptionButton.WindowPosition:
                    ShowContextMenu(e.Location);
                    break;
                case DockCaptionButton.AutoHideToggle:
                    // Toggles between AutoHide and Dock; any mode other than AutoHide becomes
                    // AutoHide.
                    Owner.Mode = Owner.Mode == DockWindowMode.AutoHide ? DockWindowMode.Dock : DockWindowMode.AutoHide;
                    break;
                case DockCaptionButton.Close:
                    CloseItem();
                    break;
            }
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Only the first button whose bounds contain the click is acted on.
            for (int i = 0; i < _buttonHighlight.Length; i++)
            {
                if (GetButtonBounds((DockCaptionButton)i).Contains(e.Location))
                {
                    OnButtonDown(e, (DockCaptionButton)i);
                    break;
                }
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Inflating the zero-size rectangle by 4 gives an 8 by 8 dead zone. For a press at
            // (50, 10) it spans x 46 to 53 and y 6 to 13, so a move to (54, 10) starts the drag.
            Rectangle frame = new Rectangle(_tentativeCapture, new Size());
            frame.Inflate(4, 4);

            if (!_tentativeCapture.IsEmpty && !frame.Contains(e.Location))
            {
                _tentativeCapture = Point.Empty;
                // The drop form is created once per drag and placed at the dock panel's screen
                // origin. The mouse is then captured so moves and the release keep arriving here
                // even outside the caption.
                _dropForm = Owner.Panel.CreateDropForm(e.Location);
                _dropForm.Show();
                _dropForm.Location = Owner.Panel.PointToScreen(Point.Empty);

                if (Owner.Item != null)
                {
                    Rectangle floatBounds = Owner.Item.FloatBounds;
                    // An item with no float bounds yet gets its window's current size at the
                    // origin, so the drag has a size to show.
                    if (floatBounds.IsEmpty)
                    {
                        Owner.Item.FloatBounds = new Rectangle(new Point(), Owner.Item.Window.Size);
                    }
                }

                Capture = true;
            }

            if (Capture && _dropForm != null)
            {
                Size offset;
                // The size sent to the drop form is the item's float size, else the owner window's
                // size, else empty.
                if (Owner.Item != null)
                {
                    Rectangle floatBounds = Owner.Item.FloatBounds;
                    offset = floatBounds.Size;
                }
                else
                {
                    DockWindow window = Owner as DockWindow;
                    if (window != null)
                    {
                        offset = window.Size;
                    }
                    else
                    {
                        offset = Size.Empty;
                    }
                }
                _dropForm.HandleMouseMove(this, e.Location, Owner as DockWindow, null, offset);
            }
            else
            {
                // Without a drag, moves only update which button is hovered.
                for (int i = 0; i < _buttonHighlight.Length; i++)
                {
                    Rectangle r = GetButtonBounds((DockCaptionButton)i);
                    HighlightButton((DockCaptionButton)i, r.Contains(e.Location));
                }
            }
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            for (int i = 0; i < _buttonHighlight.Length; i++)
            {
                HighlightButton((DockCaptionButton)i, false);
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Pens and brushes all come from the panel, so nothing is drawn without one.
            if (Owner.Panel == null)
            {
                return;
            }

            // Borders are drawn on the left, top and right edges only; the fill uses the captured
            // brush while a drag holds the mouse.
            e.Graphics.DrawLine(Owner.Panel.WindowBorderPen, 0, 0, 0, Height - 1);
            e.Graphics.DrawLine(Owner.Panel.WindowBorderPen, 0, 0, Width - 1, 0);
            e.Graphics.DrawLine(Owner.Panel.WindowBorderPen, Width - 1, 0, Width - 1, Height - 1);
            e.Graphics.FillRectangle(Capture ? Owner.Panel.CapturedWindowCaption : Owner.Panel.WindowCaption, 1, 1, Width - 2, Height - 1);

            if (!string.IsNullOrEmpty(Owner.Title))
            {
                // The title starts at x 0 and is centered vertically using the font height.
                e.Graphics.DrawString(Owner.Title, Font, this.Owner.Panel.WindowCaptionText, 0f, (Height - Font.GetHeight()) / 2f);
            }
            for (int i = 0; i < _buttonHighlight.Length; i++)
            {
                Rectangle rect = GetButtonBounds((DockCaptionButton)i);

                if (rect.IsEmpty)
                {
                    continue;
                }

                {
                    e.Graphics.FillRectangle(
                        _buttonHighlight[i]
                            ? Brushes.AliceBlue
                            : Capture ? Owner.Panel.CapturedWindowCaption : Owner.Panel.WindowCaption, rect);

                    // In auto-hide mode the button at index 1 draws the fourth caption image
                    // instead of its own.
                    if (Owner.Mode == DockWindowMode.AutoHide && i == 1)
                    {
                        e.Graphics.DrawImage(DockPanel.CaptionImages.Images[3], rect.Location);
                    }
                    else
                    {
                        e.Graphics.DrawImage(DockPanel.CaptionImages.Images[i], rect.Location);
                    }

                }
            }
        }
    }
}
