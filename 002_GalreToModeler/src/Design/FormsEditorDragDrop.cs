/*
 * Provides a borderless, topmost, see-through window that does not take focus and lets mouse input
 * pass through. TransparencyKey set to BackColor makes every pixel painted in the back color
 * transparent, so only content drawn in other colors shows.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    internal class FormsEditorDragDrop : Form
    {
        /// <summary>
        /// WS_EX_TOOLWINDOW keeps the window off the taskbar and out of the Alt+Tab list.
        /// </summary>
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        public FormsEditorDragDrop()
        {
            InitializeComponent();

            TransparencyKey = BackColor;

            ShowInTaskbar = false;
            TopMost = true;
            Icon = ImageLibrary.GalreToIcon;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= WS_EX_TOOLWINDOW;
                return cp;
            }
        }

        /// <summary>
        /// Showing the window leaves the currently active window active.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Answering WM_NCHITTEST with HTTRANSPARENT makes the system route the mouse message to
        /// the window beneath it in the same thread, so the overlay does not block clicks under it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // WM_NCHITTEST gets -1 and never reaches the base handler; all other messages do.
            if (m.Msg == TreeViewListNativeMethods.WM_NCHITTEST)
            {
                m.Result = (IntPtr)(-1);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormsEditorDragDrop
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FormsEditorDragDrop";
            this.Text = "FormsEditorDragDrop";
            this.ResumeLayout(false);

        }
    }
}
