/*
 * User control that edits a modeler Options object in an AdvancedPropertyGrid filling the control.
 * Assigning the Options property rebinds the grid to the new object. The constructor starts with
 * Options.Current.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class OptionsControl : System.Windows.Forms.UserControl
    {
        private readonly AdvancedPropertyGrid _grid;
        private Options _options;
        private System.ComponentModel.IContainer components;

        public OptionsControl()
        {
            this.InitializeComponent();

            // The grid is created and added in code after InitializeComponent, so the designer
            // layout does not include it.
            this._grid = new AdvancedPropertyGrid(ModelLevel.Design, false);
            this._grid.Dock = DockStyle.Fill;
            this.Controls.Add(this._grid);

            this.Options = Options.Current;
        }

        internal Options Options
        {
            get
            {
                return this._options;
            }
            set
            {
                // Assigning the same instance is ignored and the grid is not rebound; a different
                // instance replaces the grid's selected object.
                if (value == this._options)
                {
                    return;
                }
                this._options = value;
                this._grid.SelectedObject = this._options;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // OptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "OptionsControl";
            this.Size = new System.Drawing.Size(237, 191);
            this.ResumeLayout(false);
        }
    }
}
