/*
 * Edits a ConnectionStringObject in two places at once: a property grid bound to Value and a text
 * box showing its masked string. Grid edits rewrite the text box, and typing in the text box calls
 * Reset on Value. Both paths run UpdateControls, which enables OK from the grid's validation and
 * Test from EnableConnectionTest. Value must be assigned before the form loads, because OnLoad
 * binds the grid to it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Runtime.Database.Design
{
    public class ConnectionStringObjectForm : Form, IEditorForm
    {
        /// <summary>
        /// The grid is created here but is placed into the layout only in OnLoad, once Value is
        /// known.
        /// </summary>
        public ConnectionStringObjectForm()
        {
            Grid = new DesignPropertyGrid();
            Icon = GalreToConfiguration.GalreToIcon;

            InitializeComponent();

            Grid.TabIndex = 0;
            Grid.TabStop = true;
        }

        public DesignPropertyGrid Grid
        {
            get;
            private set;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            try
            {
                Grid.PropertyValueChanged += OnGridPropertyValueChanged;

                tableLayoutPanel1.Controls.Add(Grid, 0, 0);
                tableLayoutPanel1.SetColumnSpan(Grid, 3);

                Grid.Dock = DockStyle.Fill;
                Grid.SelectedObject = Value;

                // Called once directly so the text box and buttons reflect the initial Value
                // before any edit; it calls Value.ToString, so Value must be set by now.
                OnGridPropertyValueChanged(null, null);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        private void OnGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            UpdateControls();
            // Setting Text raises textBoxConnection_TextChanged, so the masked string is parsed
            // back into Value through Reset.
            textBoxConnection.Text = Value.ToString(false);
        }

        public ITypeDescriptorContext Context
        {
            get;
            set;
        }

        public IServiceProvider Provider
        {
            get;
            set;
        }

        public virtual ConnectionStringObject Value
        {
            get;
            set;
        }

        public virtual void Initialize()
        {
        }

        private void buttonTest_Click(object sender, EventArgs e)
        {
            if (Value != null)
            {
                try
                {
                    Value.TestConnection(this);
                }
                catch (Exception ex)
                {
                    // A failed test is shown in a message box and the dialog stays open.
                    MessageBox.Show(this, GalreToRuntimeException.GetInterestingExceptionMessage(ex), "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void textBoxConnection_TextChanged(object sender, EventArgs e)
        {
            if (Value != null)
            {
                // The trimmed text is parsed on every change; keys that drop out of the text keep
                // their old property values, because Reset assigns only the keys it finds.
                Value.Reset(textBoxConnection.Text.Trim());
            }

            UpdateControls();
        }

        private void UpdateControls()
        {
            buttonTest.Enabled = Value != null && Value.EnableConnectionTest;
            buttonOK.Enabled = Grid.ValidateSelectedObject();
        }

        #region IEditorForm Members

        object IEditorForm.Value
        {
            get
            {
                return Value;
            }
            set
            {
                // The cast throws InvalidCastException for a value that is not a
                // ConnectionStringObject; null passes through.
                Value = (ConnectionStringObject)value;
            }
        }

        #endregion

        #region WinForms Designer

        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.buttonTest = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.textBoxConnection = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 86F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 86F));
            this.tableLayoutPanel1.Controls.Add(this.buttonTest, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonCancel, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonOK, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.textBoxConnection, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(360, 307);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // buttonTest
            // 
            this.buttonTest.AccessibleName = "OK";
            this.buttonTest.Location = new System.Drawing.Point(3, 280);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(101, 23);
            this.buttonTest.TabIndex = 2;
            this.buttonTest.Text = "&Test Connection";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(277, 280);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(191, 280);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(69, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "&OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // textBoxConnection
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.textBoxConnection, 3);
            this.textBoxConnection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxConnection.Location = new System.Drawing.Point(3, 220);
            this.textBoxConnection.Multiline = true;
            this.textBoxConnection.Name = "textBoxConnection";
            this.textBoxConnection.Size = new System.Drawing.Size(354, 54);
            this.textBoxConnection.TabIndex = 1;
            this.textBoxConnection.TextChanged += new System.EventHandler(this.textBoxConnection_TextChanged);
            // 
            // ConnectionStringObjectForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(360, 307);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectionStringObjectForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connection String Editor";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// The grid fills row 0 across three columns, the text box fills row 1, and Test, OK and
        /// Cancel sit in row 2.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel1;
        public Button buttonCancel;
        public Button buttonOK;
        public Button buttonTest;
        private System.Windows.Forms.TextBox textBoxConnection;
        #endregion
    }
}
