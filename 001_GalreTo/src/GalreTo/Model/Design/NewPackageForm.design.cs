/*
 * Designer half of NewPackageForm: InitializeComponent creates the OK, Cancel and Browse buttons,
 * a label and the file name text box, taking their names, texts, positions and sizes from
 * SytaRa.License.Handler.GetValue keys. It wires TextChanged to OnValueChanged and the Browse
 * click to OnBrowse, and sets AcceptButton and CancelButton so Enter and Escape close the dialog
 * with OK or Cancel.
 */
#pragma warning disable 1591, 0078, 0108, 0162, 0168, 0219, 0414, 0649, 1574, 1580, 1581, 1584, 1591, 1601, 1717, 1720, 1724, 1723, 1720, 1723, 0618, 1718
namespace GalreTo.Model.Design
{

	partial class NewPackageForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// The container is disposed only on the explicit disposing path, not during
			// finalization.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// The base Form call also disposes the controls that InitializeComponent added to
			// Controls.
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelFileName = new System.Windows.Forms.Label();
			this.textBoxFileName = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//buttonOK
			//
			this.buttonOK.AccessibleName = (SytaRa.License.Handler.GetValue<string>(245, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonOK.DialogResult = (System.Windows.Forms.DialogResult.OK);
			this.buttonOK.Location = (new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2338, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(775, System.Reflection.Assembly.GetExecutingAssembly())));
			this.buttonOK.Name = (SytaRa.License.Handler.GetValue<string>(1799, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonOK.Size = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(3375, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly())));
			this.buttonOK.TabIndex = (1);
			this.buttonOK.Text = (SytaRa.License.Handler.GetValue<string>(245, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonOK.UseVisualStyleBackColor = true;
			//
			//buttonCancel
			//
			this.buttonCancel.AccessibleName = (SytaRa.License.Handler.GetValue<string>(131, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonCancel.DialogResult = (System.Windows.Forms.DialogResult.Cancel);
			this.buttonCancel.Location = (new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(134, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(775, System.Reflection.Assembly.GetExecutingAssembly())));
			this.buttonCancel.Name = (SytaRa.License.Handler.GetValue<string>(1247, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonCancel.Size = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(3375, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly())));
			this.buttonCancel.TabIndex = (2);
			this.buttonCancel.Text = (SytaRa.License.Handler.GetValue<string>(131, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonCancel.UseVisualStyleBackColor = true;
			//
			//labelFileName
			//
			this.labelFileName.AutoSize = true;
			this.labelFileName.Location = (new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(749, System.Reflection.Assembly.GetExecutingAssembly())));
			this.labelFileName.Name = (SytaRa.License.Handler.GetValue<string>(664, System.Reflection.Assembly.GetExecutingAssembly()));
			this.labelFileName.Size = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(171, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2314, System.Reflection.Assembly.GetExecutingAssembly())));
			this.labelFileName.TabIndex = (2);
			this.labelFileName.Text = (SytaRa.License.Handler.GetValue<string>(2737, System.Reflection.Assembly.GetExecutingAssembly()));
			//
			//textBoxFileName
			//
			this.textBoxFileName.AccessibleName = (SytaRa.License.Handler.GetValue<string>(1425, System.Reflection.Assembly.GetExecutingAssembly()));
			this.textBoxFileName.Location = (new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2728, System.Reflection.Assembly.GetExecutingAssembly()), 6));
			this.textBoxFileName.Name = (SytaRa.License.Handler.GetValue<string>(2627, System.Reflection.Assembly.GetExecutingAssembly()));
			this.textBoxFileName.Size = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(925, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2060, System.Reflection.Assembly.GetExecutingAssembly())));
			this.textBoxFileName.TabIndex = (0);
			this.textBoxFileName.TextChanged += new System.EventHandler(this.OnValueChanged);
			//
			//buttonBrowse
			//
			this.buttonBrowse.AccessibleName = (SytaRa.License.Handler.GetValue<string>(1813, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonBrowse.Location = (new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(3001, System.Reflection.Assembly.GetExecutingAssembly()), 4));
			this.buttonBrowse.Name = (SytaRa.License.Handler.GetValue<string>(2638, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonBrowse.Size = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(475, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly())));
			this.buttonBrowse.TabIndex = (6);
			this.buttonBrowse.Text = (SytaRa.License.Handler.GetValue<string>(1645, System.Reflection.Assembly.GetExecutingAssembly()));
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.OnBrowse);
			//
			//NewPackageForm
			//
			this.AcceptButton = (this.buttonOK);
			this.AutoScaleDimensions = (new System.Drawing.SizeF(SytaRa.License.Handler.GetValue<float>(3405, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<float>(802, System.Reflection.Assembly.GetExecutingAssembly())));
			this.AutoScaleMode = (System.Windows.Forms.AutoScaleMode.Font);
			this.CancelButton = (this.buttonCancel);
			this.ClientSize = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(913, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2950, System.Reflection.Assembly.GetExecutingAssembly())));
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.textBoxFileName);
			this.Controls.Add(this.labelFileName);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = (System.Windows.Forms.FormBorderStyle.FixedDialog);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = (SytaRa.License.Handler.GetValue<string>(3023, System.Reflection.Assembly.GetExecutingAssembly()));
			this.StartPosition = (System.Windows.Forms.FormStartPosition.CenterParent);
			this.Text = (SytaRa.License.Handler.GetValue<string>(799, System.Reflection.Assembly.GetExecutingAssembly()));
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		//InitializeComponent
		#endregion

		private System.Windows.Forms.Button buttonOK;
		/// <summary>
		/// Fields assigned once by InitializeComponent and read by the event handlers in the other
		/// half of the class.
		/// </summary>
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelFileName;
		private System.Windows.Forms.TextBox textBoxFileName;
		private System.Windows.Forms.Button buttonBrowse;

	}
	//class NewPackageForm
}
//namespace
