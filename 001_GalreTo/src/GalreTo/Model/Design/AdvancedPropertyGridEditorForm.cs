/*
 * A modal dialog that shows an object in an AdvancedPropertyGrid with OK and Cancel buttons, and
 * keeps OK enabled only while the grid says the selected object is valid. The grid is created in
 * the constructor but is only placed in the layout, bound to Value and wired to the validation
 * handler when the form loads, so Value has to be set before the form is shown. Context and
 * Provider are plain holders for callers. Initialize does nothing here and is left for subclasses.
 */
using System;
using GalreTo.Runtime.Diagnostics;

using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// advancedPropertyGridEditorForm class.
	/// </summary>
	public class AdvancedPropertyGridEditorForm : Form, GalreTo.Runtime.Design.IEditorForm
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		public System.Windows.Forms.Button ButtonOK;
		public System.Windows.Forms.Button ButtonCancel;
		private AdvancedPropertyGrid _Grid;

		private ITypeDescriptorContext _Context;
		private IServiceProvider _Provider;
		private object _Value;

		/// <summary>
		/// Initializes a new instance of the AdvancedPropertyGridEditorForm class.
		/// </summary>
		public AdvancedPropertyGridEditorForm() : this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the AdvancedPropertyGridEditorForm class.
		/// </summary>
		/// <param name="value"/>
		public AdvancedPropertyGridEditorForm(object value)
		{
			// The grid is created here but not added to any control until OnLoad, so callers can
			// configure Grid between construction and showing the form.
			this.Grid = new AdvancedPropertyGrid();
			this.InitializeComponent();
			this.Value = value;
			this.Icon = ImageLibrary.CodeFluentIcon;
		}

		public AdvancedPropertyGrid Grid
		{
			get
			{
				return this._Grid;
			}
			private set
			{
				this._Grid = value;
			}
		}

        /// <summary>
        /// Raises the Load event.
        /// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            try
            {
                // This is subscribed on every load, and from then on each property edit re-runs
                // the OK-button validation.
                this.Grid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.OnGridPropertyValueChanged);

                this.tableLayoutPanel1.Controls.Add(this.Grid, 0, 0);
                // The grid spans all three columns so it sits above both the OK and Cancel cells
                // of row 1.
                this.tableLayoutPanel1.SetColumnSpan(this.Grid, 3);
                this.Grid.Dock = DockStyle.Fill;
                this.Grid.SelectedObject = this.Value;
                // The validation is run once by hand so that OK starts in the right state before
                // any edit occurs.
                this.OnGridPropertyValueChanged(null, null);
            }
            catch(Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                // The error is reported and then rethrown, so a failing load still aborts showing
                // the form.
                throw;
            }
        }

		protected virtual void OnGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
            // OK follows the grid's validation result; the handler ignores its arguments, which is
            // what lets OnLoad call it with nulls.
            this.ButtonOK.Enabled = this.Grid.ValidateSelectedObject();
		}

		/// <summary>
		/// Gets the Context.
		/// </summary>
		public ITypeDescriptorContext Context
		{
			get
			{
				return this._Context;
			}
			set
			{
				this._Context = value;
			}
		}

		/// <summary>
		/// Gets the Provider.
		/// </summary>
		public IServiceProvider Provider
		{
			get
			{
				return this._Provider;
			}
			set
			{
				this._Provider = value;
			}
		}

		/// <summary>
		/// Gets the Value.
		/// </summary>
		public virtual object Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				this._Value = value;
			}
		}

		/// <summary>
		/// Initialize the Editor Form.
		/// </summary>
		public virtual void Initialize()
		{
		}

        /// <summary>
        /// Removes the designer's components.
        /// </summary>
        /// <param name="disposing"></param>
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

			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();

			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, SytaRa.License.Handler.GetValue<float>(2998, System.Reflection.Assembly.GetExecutingAssembly())));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, SytaRa.License.Handler.GetValue<float>(895, System.Reflection.Assembly.GetExecutingAssembly())));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, SytaRa.License.Handler.GetValue<float>(895, System.Reflection.Assembly.GetExecutingAssembly())));
			this.tableLayoutPanel1.Controls.Add(this.ButtonCancel, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.ButtonOK, 1, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = SytaRa.License.Handler.GetValue<string>(96, System.Reflection.Assembly.GetExecutingAssembly());
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, SytaRa.License.Handler.GetValue<float>(2998, System.Reflection.Assembly.GetExecutingAssembly())));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, SytaRa.License.Handler.GetValue<float>(693, System.Reflection.Assembly.GetExecutingAssembly())));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(2296, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(185, System.Reflection.Assembly.GetExecutingAssembly()));
			this.tableLayoutPanel1.TabIndex = 0;

			//
			// ButtonCancel
			//
			this.ButtonCancel.AccessibleName = SytaRa.License.Handler.GetValue<string>(131, System.Reflection.Assembly.GetExecutingAssembly());
			this.ButtonCancel.DialogResult = DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2880, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2813, System.Reflection.Assembly.GetExecutingAssembly()));
			this.ButtonCancel.Name = SytaRa.License.Handler.GetValue<string>(796, System.Reflection.Assembly.GetExecutingAssembly());
			this.ButtonCancel.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(3375, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly()));
			this.ButtonCancel.TabIndex = 0;
			this.ButtonCancel.Text = SytaRa.License.Handler.GetValue<string>(1316, System.Reflection.Assembly.GetExecutingAssembly());
			this.ButtonCancel.UseVisualStyleBackColor = true;

			//
			// ButtonOK
			//
			this.ButtonOK.AccessibleName = SytaRa.License.Handler.GetValue<string>(245, System.Reflection.Assembly.GetExecutingAssembly());
			this.ButtonOK.DialogResult = DialogResult.OK;
			this.ButtonOK.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(3141, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2813, System.Reflection.Assembly.GetExecutingAssembly()));
			this.ButtonOK.Name = SytaRa.License.Handler.GetValue<string>(2927, System.Reflection.Assembly.GetExecutingAssembly());
			this.ButtonOK.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(967, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly()));
			this.ButtonOK.TabIndex = 1;
			this.ButtonOK.Text = SytaRa.License.Handler.GetValue<string>(1000, System.Reflection.Assembly.GetExecutingAssembly());
			this.ButtonOK.UseVisualStyleBackColor = true;

            // 
            // AdvancedPropertyGridEditorForm
            // 
            this.AcceptButton = ButtonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(SytaRa.License.Handler.GetValue<float>(3405, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<float>(802, System.Reflection.Assembly.GetExecutingAssembly()));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = ButtonCancel;
            this.ClientSize = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(2296, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(185, System.Reflection.Assembly.GetExecutingAssembly()));
			this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = SytaRa.License.Handler.GetValue<string>(1208, System.Reflection.Assembly.GetExecutingAssembly());
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = SytaRa.License.Handler.GetValue<string>(1314, System.Reflection.Assembly.GetExecutingAssembly());

            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
	}
}
