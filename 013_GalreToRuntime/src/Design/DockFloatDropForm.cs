/*
 * Draws only the center drop indicator over a floating window's dock window during a drag. It
 * answers the center and arm hit tests by passing its own DropCenterBounds to DockDropForm's
 * static methods. The magenta back color doubles as the transparency key, so everything except the
 * indicator image is see-through. DockDropForm.HandleMouseMove sets this form's location, size and
 * DropCenterBounds before asking which region the cursor is in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class DockFloatDropForm : Form
    {
        public DockFloatDropForm(DockPanel panel)
        {
            if (panel == null)
                throw new ArgumentNullException("panel");

            this.Panel = panel;

            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;

            //// FF00FF (magenta)
            this.TransparencyKey = Color.Magenta;
            this.BackColor = Color.Magenta;
        }

        /// <summary>
        /// Showing this form does not activate it, so the drag form stays active for Escape.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }

        #region Events

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle clipBounds = this.DropCenterBounds;

            if (!clipBounds.IsEmpty)
            {
                int left = clipBounds.Left + (clipBounds.Width - DockPanel.DockDropCenterImage.Width) / 2;
                int top = clipBounds.Top + (clipBounds.Height - DockPanel.DockDropCenterImage.Height) / 2;
                e.Graphics.DrawImage(DockPanel.DockDropCenterImage, left, top);
            }
        }

        #endregion

        /// <summary>
        /// The tests run in this form's client coordinates. HandleMouseMove sets DropCenterBounds
        /// at zero with the window's size, which centres the regions in that window.
        /// </summary>
        public virtual bool OnDropCenter(Point screenLocation)
        {
            return DockDropForm.OnDropCenter(this, this.DropCenterBounds, screenLocation);
        }

        public virtual bool OnDropBottom(Point screenLocation)
        {
            return DockDropForm.OnDropBottom(this, this.DropCenterBounds, screenLocation);
        }

        public virtual bool OnDropTop(Point screenLocation)
        {
            return DockDropForm.OnDropTop(this, this.DropCenterBounds, screenLocation);
        }

        public virtual bool OnDropRight(Point screenLocation)
        {
            return DockDropForm.OnDropRight(this, this.DropCenterBounds, screenLocation);
        }
        public virtual bool OnDropLeft(Point screenLocation)
        {
            return DockDropForm.OnDropLeft(this, this.DropCenterBounds, screenLocation);
        }

        #region Properties

        public DockPanel Panel { get; private set; }

        private Rectangle _dropCenterBounds;

        public virtual Rectangle DropCenterBounds
        {
            get
            {
                return this._dropCenterBounds;
            }
            set
            {
                // Equal values skip the repaint. A change invalidates the form so OnPaint redraws
                // the indicator at the new bounds.
                if (this._dropCenterBounds == value)
                {
                    return;
                }

                this._dropCenterBounds = value;
                this.Invalidate();
            }
        }

        #endregion
    }
}
