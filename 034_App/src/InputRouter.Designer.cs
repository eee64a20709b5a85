using w;

partial class InputRouter
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = default(System.ComponentModel.IContainer);

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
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
        if (StringTable.GetFlag(228))
        {
            return;
        }
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputRouter));
        this.buttonOk = new System.Windows.Forms.Button();
        this.buttonCancel = new System.Windows.Forms.Button();
        this.groupBox1 = new System.Windows.Forms.GroupBox();
        this.labelLicenseString = new System.Windows.Forms.Label();
        this.labelInfo = new System.Windows.Forms.Label();
        this.labelLicenseExpirationDate = new System.Windows.Forms.Label();
        this.textBoxLicenseString = new System.Windows.Forms.TextBox();
        this.labelWarning = new System.Windows.Forms.Label();
        this.groupBox1.SuspendLayout();
        this.SuspendLayout();
        // 
        // buttonOk
        // 
        this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.buttonOk.Enabled = false;
        this.buttonOk.Location = new System.Drawing.Point(114, 187);
        this.buttonOk.Name = StringTable.GetString(8688);
        this.buttonOk.Size = new System.Drawing.Size(75, 23);
        this.buttonOk.TabIndex = 1;
        this.buttonOk.Text = StringTable.GetString(8708);
        this.buttonOk.UseVisualStyleBackColor = true;
        // 
        // buttonCancel
        // 
        this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.buttonCancel.Location = new System.Drawing.Point(195, 187);
        this.buttonCancel.Name = StringTable.GetString(8730);
        this.buttonCancel.Size = new System.Drawing.Size(75, 23);
        this.buttonCancel.TabIndex = 2;
        this.buttonCancel.Text = StringTable.GetString(8758);
        this.buttonCancel.UseVisualStyleBackColor = true;
        // 
        // groupBox1
        // 
        this.groupBox1.Controls.Add(this.labelLicenseString);
        this.groupBox1.Controls.Add(this.labelInfo);
        this.groupBox1.Controls.Add(this.labelLicenseExpirationDate);
        this.groupBox1.Controls.Add(this.textBoxLicenseString);
        this.groupBox1.Controls.Add(this.labelWarning);
        this.groupBox1.Location = new System.Drawing.Point(12, 12);
        this.groupBox1.Name = StringTable.GetString(8776);
        this.groupBox1.Size = new System.Drawing.Size(359, 169);
        this.groupBox1.TabIndex = 0;
        this.groupBox1.TabStop = false;
        this.groupBox1.Text = StringTable.GetString(8798);
        // 
        // labelLicenseString
        // 
        this.labelLicenseString.AutoSize = true;
        this.labelLicenseString.Location = new System.Drawing.Point(6, 82);
        this.labelLicenseString.Name = StringTable.GetString(8874);
        this.labelLicenseString.Size = new System.Drawing.Size(154, 13);
        this.labelLicenseString.TabIndex = 5;
        this.labelLicenseString.Text = StringTable.GetString(8890);
        // 
        // labelInfo
        // 
        this.labelInfo.Font = new System.Drawing.Font(StringTable.GetString(8958), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.labelInfo.Location = new System.Drawing.Point(6, 101);
        this.labelInfo.Name = StringTable.GetString(8972);
        this.labelInfo.Size = new System.Drawing.Size(339, 19);
        this.labelInfo.TabIndex = 2;
        this.labelInfo.Text = StringTable.GetString(8988);
        // 
        // labelLicenseExpirationDate
        // 
        this.labelLicenseExpirationDate.Location = new System.Drawing.Point(6, 26);
        this.labelLicenseExpirationDate.Name = StringTable.GetString(9060);
        this.labelLicenseExpirationDate.Size = new System.Drawing.Size(339, 56);
        this.labelLicenseExpirationDate.TabIndex = 1;
        this.labelLicenseExpirationDate.Text = StringTable.GetString(9076);
        // 
        // textBoxLicenseString
        // 
        this.textBoxLicenseString.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
        this.textBoxLicenseString.Font = new System.Drawing.Font(StringTable.GetString(9358), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.textBoxLicenseString.Location = new System.Drawing.Point(6, 143);
        this.textBoxLicenseString.Name = StringTable.GetString(9390);
        this.textBoxLicenseString.Size = new System.Drawing.Size(347, 18);
        this.textBoxLicenseString.TabIndex = 0;
        this.textBoxLicenseString.TextChanged += new System.EventHandler(this.textBoxLicenseString_TextChanged);
        this.textBoxLicenseString.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxLicenseString_KeyPress);
        // 
        // labelWarning
        // 
        this.labelWarning.AutoSize = true;
        this.labelWarning.Location = new System.Drawing.Point(6, 127);
        this.labelWarning.Name = StringTable.GetString(9414);
        this.labelWarning.Size = new System.Drawing.Size(239, 13);
        this.labelWarning.TabIndex = 3;
        this.labelWarning.Text = StringTable.GetString(9458);
        // 
        // InputRouter
        // 
        this.AcceptButton = this.buttonOk;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.buttonCancel;
        this.ClientSize = new System.Drawing.Size(384, 220);
        this.Controls.Add(this.buttonCancel);
        this.Controls.Add(this.buttonOk);
        this.Controls.Add(this.groupBox1);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringTable.GetString(9560))));
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = StringTable.GetString(9584);
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = StringTable.GetString(9608);
        this.TopMost = true;
        this.groupBox1.ResumeLayout(false);
        this.groupBox1.PerformLayout();
        this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Button buttonOk;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.GroupBox groupBox1;
    internal System.Windows.Forms.Label labelLicenseExpirationDate;
    private System.Windows.Forms.Label labelWarning;
    private System.Windows.Forms.Label labelLicenseString;
    private System.Windows.Forms.Label labelInfo;
    internal System.Windows.Forms.TextBox textBoxLicenseString;
}
