/*
 * Modal options dialog that shows Options.Current in a property grid created in the constructor.
 * After each edit the OK button is enabled only while the grid validates the edited object. When
 * the user closes the dialog with OK, the options are written to configuration.
 */
namespace GalreTo.Modeler.Design
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using GalreTo.Model.Design;

    public class OptionsForm : Form
    {
        private AdvancedPropertyGrid _grid;
        private Options _options;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;

        public OptionsForm()
        {
            InitializeComponent();

            // icon
            Icon = ImageLibrary.CodeFluentIcon;

            // grid
            _grid = new AdvancedPropertyGrid();
            _grid.Location = new System.Drawing.Point(12, 12);
            // The grid fills the client area inside a 12-pixel margin and stops 7 pixels above the
            // buttons; with the 316 by 305 client size and 23-pixel buttons it is 292 by 251,
            // ending at y 263 above the buttons at y 270.
            _grid.Size = new System.Drawing.Size(this.ClientSize.Width - (_grid.Location.X * 2), this.ClientSize.Height - (_grid.Location.Y * 2) - this.buttonOK.Height - 7);
            _grid.PropertyValueChanged += new PropertyValueChangedEventHandler(OnPropertyGridPropertyValueChanged);
            this.Controls.Add(_grid);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The grid is bound to the current Options object in OnLoad, after the constructor has
            // set up the controls.
            _options = Options.Current;

            _grid.SelectedObject = _options;
        }

        private void OnPropertyGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            UpdateControls();
        }

        private void UpdateControls()
        {
            this.buttonOK.Enabled = _grid.ValidateSelectedObject();
        }

        private void OptionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Options are saved only for a user close or an unspecified reason, and only when the
            // OK button has set DialogResult to OK.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    _options.SerializeToConfiguration();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(161, 270);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(80, 270);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(316, 305);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OptionsForm_FormClosing);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
