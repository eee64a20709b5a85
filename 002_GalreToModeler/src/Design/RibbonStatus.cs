/*
 * Draws the bottom strip of a ribbon at a fixed 22 pixels high: a rounded gradient panel with its
 * text in the ribbon's font and colour, and a link icon at the right edge. Pointer input is split
 * by position. The rightmost 24 pixels form a link zone that shows a tooltip on hover and raises
 * LinksClick when clicked, and a click anywhere else raises LayoutClick.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Modeler.Design
{
    internal class RibbonStatus : Control
    {
        RibbonControl _ribbon;
        bool _mouseOnLinkButton;

        public RibbonStatus(RibbonControl ribbon)
        {
            _ribbon = ribbon;

            // Resize redraw is needed because the panel shape and the icon position depend on the
            // current width.
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            Dock = DockStyle.Bottom;
        }

        /// <summary>
        /// The setter ignores its value, and a width of 0 leaves width unconstrained, so only the
        /// height is pinned at 22; MinimumSize matches it.
        /// </summary>
        public override Size MaximumSize
        {
            set
            {
            }
            get
            {
                return new Size(0, 22);
            }
        }

        public override Size MinimumSize
        {
            set
            {
            }
            get
            {
                return new Size(0, 22);
            }
        }

        public event EventHandler<MouseEventArgs> LayoutClick;
        public event EventHandler<MouseEventArgs> LinksClick;

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Subscriber code runs inside the current exception handler, with the owning form
            // passed along. For a strip 300 pixels wide the threshold is 276, so a click at X 280
            // raises LinksClick.
            ExceptionHandler.Current.HandleException(
                delegate
                {
                    Rectangle rc = ClientRectangle;

                    if (e.X > rc.Width - 20 - 4)
                    {
                        EventHandler<MouseEventArgs> eh = LinksClick;

                        if (null != eh)
                        {
                            eh(this, e);
                        }
                    }
                    else
                    {
                        EventHandler<MouseEventArgs> eh = LayoutClick;

                        if (null != eh)
                        {
                            eh(this, e);
                        }
                    }
                }, FindForm(), false, new KeyValuePair<string, object>[0]);
        }

        ToolTip _tooltip = new ToolTip();

        private bool MouseOnLinkButton
        {
            get
            {
                return _mouseOnLinkButton;
            }
            set
            {
                // Returning early when nothing changed keeps the tooltip from being reset on every
                // mouse move; passing null clears it when the pointer leaves the zone.
                if (_mouseOnLinkButton == value)
                    return;

                _mouseOnLinkButton = value;

                _tooltip.SetToolTip(this, _mouseOnLinkButton ? "Toggle links on/off" : null);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            MouseOnLinkButton = e.X > Width - 20 - 4;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            Rectangle rc = ClientRectangle;
            // Moves the panel to start at (1,1) and makes it 3 pixels narrower and shorter,
            // keeping the gray outline inside the control; on a 22-pixel strip the panel is 19
            // pixels high.
            rc.X += 1;
            rc.Height -= 1;
            rc.Y += 1;
            rc.Width -= 3;
            rc.Height -= 2;

            using (System.Drawing.Drawing2D.GraphicsPath path = RibbonUtilities.GetRoundedRectanglePath(rc, 4))
            {
                using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rc, Color.White, Color.FromArgb(229, 233, 238), 90))
                {
                    e.Graphics.FillPath(brush, path);
                }

                using (Pen p = new Pen(Color.Gray, 1))
                {
                    e.Graphics.DrawPath(p, path);
                }
            }

            TextRenderer.DrawText(e.Graphics, this.Text, _ribbon.Font, new Point(2, 3), _ribbon.ForeColor);

            // The icon sits 20 pixels left of the panel's right edge, which places it inside the
            // 24-pixel zone that the mouse handlers test.
            e.Graphics.DrawImage(GalreTo.Model.Design.ImageLibrary.GetImage(GalreTo.Model.Design.ImageLibraryIndex.Link2), new Point(rc.Right - 20, 3));
        }
    }
}
