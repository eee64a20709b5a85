namespace GalreTo.Model.Design
{
	partial class DeleteRelation
	{
		#region Code généré par le Concepteur Windows Form

		/// <summary>
		/// Cette méthode est requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			_okButton = new System.Windows.Forms.Button();
			_cancelButton = new System.Windows.Forms.Button();
			_onlyRelationRadioButton = new System.Windows.Forms.RadioButton();
			_messageLabel = new System.Windows.Forms.Label();
			_parentAndRelationRadioButton = new System.Windows.Forms.RadioButton();
			_parentRadioButton = new System.Windows.Forms.RadioButton();
			_relationRadioButton = new System.Windows.Forms.RadioButton();
			_noneRadioButton = new System.Windows.Forms.RadioButton();
			SuspendLayout();
			// 
			// _okButton
			// 
			_okButton.AccessibleName = SytaRa.License.Handler.GetValue<string>(245, System.Reflection.Assembly.GetExecutingAssembly());
			_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			_okButton.Enabled = false;
			_okButton.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2903, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1592, System.Reflection.Assembly.GetExecutingAssembly()));
			_okButton.Name = SytaRa.License.Handler.GetValue<string>(1799, System.Reflection.Assembly.GetExecutingAssembly());
			_okButton.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(3375, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly()));
			_okButton.TabIndex = 6;
			_okButton.Text = SytaRa.License.Handler.GetValue<string>(245, System.Reflection.Assembly.GetExecutingAssembly());
			_okButton.UseVisualStyleBackColor = true;
			_okButton.Click += OnOKButton;
			// 
			// _cancelButton
			// 
			_cancelButton.AccessibleName = SytaRa.License.Handler.GetValue<string>(131, System.Reflection.Assembly.GetExecutingAssembly());
			_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			_cancelButton.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2090, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1592, System.Reflection.Assembly.GetExecutingAssembly()));
			_cancelButton.Name = SytaRa.License.Handler.GetValue<string>(1247, System.Reflection.Assembly.GetExecutingAssembly());
			_cancelButton.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(3375, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly()));
			_cancelButton.TabIndex = 7;
			_cancelButton.Text = SytaRa.License.Handler.GetValue<string>(1316, System.Reflection.Assembly.GetExecutingAssembly());
			_cancelButton.UseVisualStyleBackColor = true;
			// 
			// _onlyRelationRadioButton
			// 
			_onlyRelationRadioButton.AccessibleName = SytaRa.License.Handler.GetValue<string>(2993, System.Reflection.Assembly.GetExecutingAssembly());
			_onlyRelationRadioButton.AutoSize = true;
			_onlyRelationRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			_onlyRelationRadioButton.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1395, System.Reflection.Assembly.GetExecutingAssembly()));
			_onlyRelationRadioButton.Name = SytaRa.License.Handler.GetValue<string>(2237, System.Reflection.Assembly.GetExecutingAssembly());
			_onlyRelationRadioButton.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(846, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2907, System.Reflection.Assembly.GetExecutingAssembly()));
			_onlyRelationRadioButton.TabIndex = 4;
			_onlyRelationRadioButton.TabStop = true;
			_onlyRelationRadioButton.Text = SytaRa.License.Handler.GetValue<string>(1972, System.Reflection.Assembly.GetExecutingAssembly());
			_onlyRelationRadioButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			_onlyRelationRadioButton.UseVisualStyleBackColor = true;
			_onlyRelationRadioButton.CheckedChanged += OnOnlyRelationRadioButton;
			// 
			// _messageLabel
			// 
			_messageLabel.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(749, System.Reflection.Assembly.GetExecutingAssembly()));
			_messageLabel.Name = SytaRa.License.Handler.GetValue<string>(2915, System.Reflection.Assembly.GetExecutingAssembly());
			_messageLabel.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(2904, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2276, System.Reflection.Assembly.GetExecutingAssembly()));
			_messageLabel.TabIndex = 0;
			_messageLabel.Text = SytaRa.License.Handler.GetValue<string>(45, System.Reflection.Assembly.GetExecutingAssembly());
			// 
			// _parentAndRelationRadioButton
			// 
			_parentAndRelationRadioButton.AccessibleName = SytaRa.License.Handler.GetValue<string>(2469, System.Reflection.Assembly.GetExecutingAssembly());
			_parentAndRelationRadioButton.AutoSize = true;
			_parentAndRelationRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			_parentAndRelationRadioButton.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2363, System.Reflection.Assembly.GetExecutingAssembly()));
			_parentAndRelationRadioButton.Name = SytaRa.License.Handler.GetValue<string>(928, System.Reflection.Assembly.GetExecutingAssembly());
			_parentAndRelationRadioButton.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(1824, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(774, System.Reflection.Assembly.GetExecutingAssembly()));
			_parentAndRelationRadioButton.TabIndex = 2;
			_parentAndRelationRadioButton.TabStop = true;
			_parentAndRelationRadioButton.Text = SytaRa.License.Handler.GetValue<string>(2969, System.Reflection.Assembly.GetExecutingAssembly());
			_parentAndRelationRadioButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			_parentAndRelationRadioButton.UseVisualStyleBackColor = true;
			_parentAndRelationRadioButton.CheckedChanged += OnParentAndRelationRadioButton;
			// 
			// _parentRadioButton
			// 
			_parentRadioButton.AccessibleName = SytaRa.License.Handler.GetValue<string>(3129, System.Reflection.Assembly.GetExecutingAssembly());
			_parentRadioButton.AutoSize = true;
			_parentRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			_parentRadioButton.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(727, System.Reflection.Assembly.GetExecutingAssembly()));
			_parentRadioButton.Name = SytaRa.License.Handler.GetValue<string>(2662, System.Reflection.Assembly.GetExecutingAssembly());
			_parentRadioButton.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(2034, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(774, System.Reflection.Assembly.GetExecutingAssembly()));
			_parentRadioButton.TabIndex = 3;
			_parentRadioButton.TabStop = true;
			_parentRadioButton.Text = SytaRa.License.Handler.GetValue<string>(1499, System.Reflection.Assembly.GetExecutingAssembly());
			_parentRadioButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			_parentRadioButton.UseVisualStyleBackColor = true;
			_parentRadioButton.CheckedChanged += OnParentRadioButton;
			// 
			// _relationRadioButton
			// 
			_relationRadioButton.AccessibleName = SytaRa.License.Handler.GetValue<string>(1382, System.Reflection.Assembly.GetExecutingAssembly());
			_relationRadioButton.AutoSize = true;
			_relationRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			_relationRadioButton.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2961, System.Reflection.Assembly.GetExecutingAssembly()));
			_relationRadioButton.Name = SytaRa.License.Handler.GetValue<string>(2061, System.Reflection.Assembly.GetExecutingAssembly());
			_relationRadioButton.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(1348, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(774, System.Reflection.Assembly.GetExecutingAssembly()));
			_relationRadioButton.TabIndex = 1;
			_relationRadioButton.TabStop = true;
			_relationRadioButton.Text = SytaRa.License.Handler.GetValue<string>(2894, System.Reflection.Assembly.GetExecutingAssembly());
			_relationRadioButton.UseVisualStyleBackColor = true;
			_relationRadioButton.CheckedChanged += OnRelationRadioButton;
			// 
			// _noneRadioButton
			// 
			_noneRadioButton.AccessibleName = SytaRa.License.Handler.GetValue<string>(226, System.Reflection.Assembly.GetExecutingAssembly());
			_noneRadioButton.AutoSize = true;
			_noneRadioButton.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
			_noneRadioButton.Location = new System.Drawing.Point(SytaRa.License.Handler.GetValue<int>(2944, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1215, System.Reflection.Assembly.GetExecutingAssembly()));
			_noneRadioButton.Name = SytaRa.License.Handler.GetValue<string>(3032, System.Reflection.Assembly.GetExecutingAssembly());
			_noneRadioButton.Size = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(1348, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1549, System.Reflection.Assembly.GetExecutingAssembly()));
			_noneRadioButton.TabIndex = 5;
			_noneRadioButton.TabStop = true;
			_noneRadioButton.Text = SytaRa.License.Handler.GetValue<string>(278, System.Reflection.Assembly.GetExecutingAssembly());
			_noneRadioButton.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			_noneRadioButton.UseVisualStyleBackColor = true;
			_noneRadioButton.CheckedChanged += OnNoneRadioButton;
			// 
			// DeleteRelation
			// 
			AcceptButton = _okButton;
			AutoScaleDimensions = new System.Drawing.SizeF(SytaRa.License.Handler.GetValue<float>(3405, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<float>(802, System.Reflection.Assembly.GetExecutingAssembly()));
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = _cancelButton;
			ClientSize = new System.Drawing.Size(SytaRa.License.Handler.GetValue<int>(2719, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2415, System.Reflection.Assembly.GetExecutingAssembly()));
			Controls.Add(_noneRadioButton);
			Controls.Add(_relationRadioButton);
			Controls.Add(_parentRadioButton);
			Controls.Add(_parentAndRelationRadioButton);
			Controls.Add(_messageLabel);
			Controls.Add(_onlyRelationRadioButton);
			Controls.Add(_cancelButton);
			Controls.Add(_okButton);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = SytaRa.License.Handler.GetValue<string>(2343, System.Reflection.Assembly.GetExecutingAssembly());
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = SytaRa.License.Handler.GetValue<string>(2143, System.Reflection.Assembly.GetExecutingAssembly());
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.RadioButton _onlyRelationRadioButton;
		private System.Windows.Forms.Label _messageLabel;
		private System.Windows.Forms.RadioButton _parentAndRelationRadioButton;
		private System.Windows.Forms.RadioButton _parentRadioButton;
		private System.Windows.Forms.RadioButton _relationRadioButton;
		private System.Windows.Forms.RadioButton _noneRadioButton;

	}

}
