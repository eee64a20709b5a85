/*
 * Tool window that hosts a FontsAndColorsControl filling its whole client area, with that
 * control's save option turned on; the window is sizable, centred on its parent, and has no
 * minimize or maximize boxes.
 */
using System.Windows.Forms;
using System.Drawing;

using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    public class FontsAndColorsOptionsForm : Form
    {
        FontsAndColorsControl _control;
        private System.ComponentModel.IContainer components;

        public FontsAndColorsOptionsForm()
        {
            InitializeComponent();

            Icon = ImageLibrary.CodeFluentIcon;

            _control = new FontsAndColorsControl();
            _control.ShowSave = true;
            _control.Dock = DockStyle.Fill;
            Controls.Add(_control);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FontsAndColorsOptionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(557, 486);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FontsAndColorsOptionsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Surface Rendering Options";
            this.ResumeLayout(false);
        }
    }
}
