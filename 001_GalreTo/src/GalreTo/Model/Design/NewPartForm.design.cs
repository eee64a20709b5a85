/*
 * Designer half of NewPartForm: InitializeComponent builds OK, Cancel, a label and the part name
 * text box from GetValue keys, wires TextChanged to OnValueChanged and FormClosing to
 * OnFormClosing, and maps Enter and Escape to OK and Cancel.
 */
#pragma warning disable 1591, 0078, 0108, 0162, 0168, 0219, 0414, 0649, 1574, 1580, 1581, 1584, 1591, 1601, 1717, 1720, 1724, 1723, 1720, 1723, 0618, 1718
namespace GalreTo.Model.Design
{

	partial class NewPartForm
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
			// Runs only when disposing explicitly, not from a finalizer.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// The base Form call also disposes the added child controls.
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
			this.labelPartName = new System.Windows.Forms.Label();
			this.textBoxPartName = new System.Windows.Forms.TextBox();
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
			//labelPartName
			//
			this.labelPartName.AutoSize = true;
			this.labelPartName.Location = (new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(749, System.Reflection.Assembly.GetExecutingAssembly())));
			this.labelPartName.Name = (SytaRa.License.Handler.GetValue<string>(664, System.Reflection.Assembly.GetExecutingAssembly()));
			this.labelPartName.Size = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(1336, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2314, System.Reflection.Assembly.GetExecutingAssembly())));
			this.labelPartName.TabIndex = (2);
			this.labelPartName.Text = (SytaRa.License.Handler.GetValue<string>(3045, System.Reflection.Assembly.GetExecutingAssembly()));
			//
			//textBoxPartName
			//
			this.textBoxPartName.AccessibleName = (SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly()));
			this.textBoxPartName.Location = (new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2728, System.Reflection.Assembly.GetExecutingAssembly()), 6));
			this.textBoxPartName.Name = (SytaRa.License.Handler.GetValue<string>(1957, System.Reflection.Assembly.GetExecutingAssembly()));
			this.textBoxPartName.Size = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(925, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2060, System.Reflection.Assembly.GetExecutingAssembly())));
			this.textBoxPartName.TabIndex = (0);
			this.textBoxPartName.TextChanged += new System.EventHandler(this.OnValueChanged);
			//
			//NewPartForm
			//
			this.AcceptButton = (this.buttonOK);
			this.AutoScaleDimensions = (new System.Drawing.SizeF(SytaRa.License.Handler.GetValue<float>(3405, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<float>(802, System.Reflection.Assembly.GetExecutingAssembly())));
			this.AutoScaleMode = (System.Windows.Forms.AutoScaleMode.Font);
			this.CancelButton = (this.buttonCancel);
			this.ClientSize = (new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(1045, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2950, System.Reflection.Assembly.GetExecutingAssembly())));
			this.Controls.Add(this.textBoxPartName);
			this.Controls.Add(this.labelPartName);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = (System.Windows.Forms.FormBorderStyle.FixedDialog);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = (SytaRa.License.Handler.GetValue<string>(57, System.Reflection.Assembly.GetExecutingAssembly()));
			this.StartPosition = (System.Windows.Forms.FormStartPosition.CenterParent);
			this.Text = (SytaRa.License.Handler.GetValue<string>(1607, System.Reflection.Assembly.GetExecutingAssembly()));
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		//InitializeComponent
		#endregion

		private System.Windows.Forms.Button buttonOK;
		/// <summary>
		/// Assigned in InitializeComponent; OnValueChanged reads textBoxPartName and enables
		/// buttonOK.
		/// </summary>
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelPartName;
		private System.Windows.Forms.TextBox textBoxPartName;

	}
	//class NewPartForm
}
//namespace
