using System.ComponentModel;
using GalreTo.Modeler.Design;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// Represents a UserControl used to edit properties of <see cref="CodeFluent.Modeler.Design.Options"/> object.
    /// </summary>
    public class OptionsControl : System.Windows.Forms.UserControl
    {
        private readonly AdvancedPropertyGrid _grid;
            
        private Options _options;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsControl"/> class.
        /// </summary>
        public OptionsControl()
        {
            InitializeComponent();
            // The grid is built by hand instead of in InitializeComponent. It is added after the
            // designer setup and docked to fill the whole control.
            _grid = new AdvancedPropertyGrid(ModelLevel.Global, false);
            _grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Controls.Add(_grid);
            // Binds the grid to the shared Options.Current instance, so grid edits change that
            // object directly, not a copy.
            Options = Options.Current;
        }

        internal Options Options
        {
            get { return _options; }
            set
            {
                // Assigning the instance already shown is ignored, so the grid is not reset. A
                // null value is handed to the grid like any other.
                if (value == _options)
                    return;

                _options = value;
                _grid.SelectedObject = _options;
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the control and optionally releases the managed resources. 
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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

        #endregion
    }
}
