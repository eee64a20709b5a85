/*
 * Hosts the editor's tab control and, when the form has commands, a command bar, stacked in a
 * table layout. When the window handle is created, it also makes a real Windows form, embeds it as
 * a child window through SetParent, and keeps its client area the size of the table layout. The
 * control's padding is set to that form's frame thickness, so the form's caption and borders
 * surround the content like a running window. The embedded form reports itself transparent to
 * hit-testing, so mouse input goes to other windows instead. ReloadCommands must be called again
 * whenever the form's command list changes.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

using GalreTo.Model.UI;

namespace GalreTo.Modeler.Design
{
    public class FormsEditorFormControl : UserControl
    {

        private const int SWP_NOZORDER = 0x4;
        private const int WM_NCHITTEST = 0x84;
        private const int HTTRANSPARENT = (-1);

        private FormsEditorCommandsControl _commandsControl;
        private ShadowForm _shadow;
        private IContainer components;

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        private TableLayoutPanel tableLayoutPanel;

        public FormsEditorFormControl(FormsEditorControl formControl)
        {

            if (formControl == null)
            {
                throw new ArgumentNullException("formControl");
            }

            this.FormControl = formControl;

            this.InitializeComponent();

            this.tableLayoutPanel.ColumnCount = formControl.Form.Commands.Count + 1;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            this.ReloadCommands();

            this.TabsControl = new FormsEditorTabControl(this);
            this.TabsControl.Dock = DockStyle.Fill;

            this.tableLayoutPanel.Controls.Add(this.TabsControl, 0, 0);
        }

        internal void ReloadCommands()
        {
            // Removing an earlier command bar also drops the row style that the previous reload
            // added, so the style count does not grow with each reload.
            if (this._commandsControl != null)
            {
                this.tableLayoutPanel.Controls.Remove(this._commandsControl);
                this.tableLayoutPanel.RowCount = 1;
                this.tableLayoutPanel.RowStyles.RemoveAt(this.tableLayoutPanel.RowStyles.Count - 1);
            }

            this._commandsControl = null;

            // With no commands, the table keeps only the tab row, and the command lookups below
            // return null.
            if (this.Form.Commands.Count == 0)
            {
                return;
            }

            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // The command bar goes into row 1, below the tab control that the constructor places
            // at row 0.
            this._commandsControl = new FormsEditorCommandsControl(this.FormControl, this.Form);
            this._commandsControl.Dock = DockStyle.Fill;

            this.tableLayoutPanel.Controls.Add(this._commandsControl, 0, 1);
        }

        public FormsEditorCommandControl GetCommandControl(Command command)
        {
            if (this._commandsControl == null)
            {
                return null;
            }

            return this._commandsControl.GetCommandControl(command);
        }

        public FormsEditorCommandControl GetCommandControlAt(Point screenPoint)
        {
            if (this._commandsControl == null)
            {
                return null;
            }

            return this._commandsControl.GetCommandControlAt(screenPoint);
        }

        /// <summary>
        /// Clicking the control's own surface selects the form itself. The base handler is not
        /// called, so the MouseClick event is not raised.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            this.FormControl.SelectedObject = this.FormControl.Form;
        }

        protected override void CreateHandle()
        {
            base.CreateHandle();

            // The embedded form is created only here, so it exists once this control has a handle.
            // It takes the model form's name as its caption.
            this._shadow = new ShadowForm();
            this._shadow.Text = this.Form.Name;

            System.Windows.Forms.Form topForm = this.TopLevelControl as System.Windows.Forms.Form;

            if (topForm != null)
            {
                this._shadow.Icon = topForm.Icon;
            }

            // Client corners are mapped to screen points so they can be compared with the outer
            // bounds. For example, if the client top-left is at (108,131) and the bounds start at
            // (100,100), the left and top padding become 8 and 31.
            Point topLeft = this._shadow.PointToScreen(new Point(this._shadow.ClientRectangle.Left, this._shadow.ClientRectangle.Top));
            Point bottomRight = this._shadow.PointToScreen(new Point(this._shadow.ClientRectangle.Right, this._shadow.ClientRectangle.Bottom));
            Rectangle shadowBounds = this._shadow.Bounds;

            // shadow's padding
            this.Padding = new Padding(topLeft.X - shadowBounds.Left, topLeft.Y - shadowBounds.Top, shadowBounds.Right - bottomRight.X, shadowBounds.Bottom - bottomRight.Y);

            // SetParent turns the top-level form into a child window of this control, so it moves
            // and clips with the control.
            SetParent(this._shadow.Handle, this.Handle);
            // The call moves the embedded form to this control's origin without changing its
            // z-order. SetShadowSize then sets its final size.
            SetWindowPos(this._shadow.Handle, IntPtr.Zero, 0, 0, this.Height, this.Width, SWP_NOZORDER);

            this.SetShadowSize();

            this._shadow.Visible = true;
        }

        private void SetShadowSize()
        {
            if (this._shadow != null)
            {
                // Matching the client area to the table layout, combined with the frame-width
                // padding, lets the embedded form's frame line up around the content.
                this._shadow.ClientSize = this.tableLayoutPanel.Size;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            this.SetShadowSize();
        }

        public FormsEditorTabControl TabsControl
        {
            get;
            private set;
        }

        public GalreTo.Model.UI.Form Form
        {
            get
            {
                return this.FormControl.Form;
            }
        }

        public FormsEditorControl FormControl
        {
            get;
            private set;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel = new TableLayoutPanel();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(0, 0);
            this.tableLayoutPanel.Margin = new Padding(0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 1;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel.Size = new Size(470, 381);
            this.tableLayoutPanel.TabIndex = 0;
            // 
            // FormsEditorFormControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "FormsEditorFormControl";
            this.Size = new Size(470, 381);
            this.ResumeLayout(false);
        }

        #region Utilities

        private class ShadowForm : System.Windows.Forms.Form
        {
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_NCHITTEST)
                {
                    // HTTRANSPARENT makes Windows pass the hit-test on to windows underneath in
                    // the same thread, so this embedded form never takes mouse input itself.
                    m.Result = new IntPtr(HTTRANSPARENT);
                }
                else
                {
                    base.WndProc(ref m); // Passes the message onto the base form
                }
            }
        }

        #endregion
    }
}
