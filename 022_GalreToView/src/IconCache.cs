/*
 * Lets the user type a file extension, previews the icon FileExtensionIcon returns for it, and
 * writes that icon as PNG, either straight into the folder returned by
 * BinaryLargeObjectHttpHandler.GetAspNetDefaultIconsCache or to a file picked in a save dialog.
 * Each edit of the text box refreshes the preview and re-runs EnableButtons. Saved files are named
 * "l" or "s" plus the extension plus ".png", so ".pdf" gives "l.pdf.png" and "s.pdf.png".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Web.UI;

using GalreTo.Model.Design;

namespace GalreTo.View
{
	/// <summary>
	/// Dialog that manages file extension icons in the ASP.NET icons cache.
	/// </summary>
	public class IconCache : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxExtension;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button buttonSaveASPNet;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonSaveAs;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Button buttonSaveLargeAs;

		public IconCache()
		{
			//
			// Required for Windows Form Designer support.
			//
			InitializeComponent();
			this.Icon = ImageLibrary.CodeFluentIcon;
			this.EnableButtons();
		}

		/// <summary>
		/// The three save buttons need text that starts with a dot and has at least one more
		/// character. ".txt" enables them, while "." or "txt" disables them. Browse is never
		/// disabled here.
		/// </summary>
		private void EnableButtons()
		{
			bool isExtension = (this.textBoxExtension.Text.StartsWith(".") && this.textBoxExtension.Text.Length > 1);

			this.buttonSaveAs.Enabled = isExtension;
			this.buttonSaveLargeAs.Enabled = isExtension;
			this.buttonSaveASPNet.Enabled = isExtension;
		}

		private void textBoxExtension_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// If the lookup or the conversion throws, the error is swallowed and the picture
				// box keeps its previous image. The button state is still updated below.
				this.pictureBox1.Image = FileExtensionIcon.GetFromExtension(this.textBoxExtension.Text, false).ToBitmap();
			}
			catch
			{
			}

			this.EnableButtons();
		}

		/// <summary>
		/// Writes both sizes into the icons cache folder with no prompt, so files of the same name
		/// are replaced. Passing false gives the large icon, saved with the "l" prefix, and true
		/// gives the small one with the "s" prefix.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			string s = Path.Combine(BinaryLargeObjectHttpHandler.GetAspNetDefaultIconsCache(), "l" + this.textBoxExtension.Text + ".png");

			FileExtensionIcon.GetFromExtension(this.textBoxExtension.Text, false).ToBitmap().Save(s, System.Drawing.Imaging.ImageFormat.Png);

			s = Path.Combine(BinaryLargeObjectHttpHandler.GetAspNetDefaultIconsCache(), "s" + this.textBoxExtension.Text + ".png");

			FileExtensionIcon.GetFromExtension(this.textBoxExtension.Text, true).ToBitmap().Save(s, System.Drawing.Imaging.ImageFormat.Png);

			MessageBox.Show(this, "Images successfully saved.");
		}

		private void buttonSaveAs_Click(object sender, EventArgs e)
		{
			this.Save(true);
		}

		/// <summary>
		/// The small flag picks both the icon size and the "s" or "l" prefix of the suggested name.
		/// With the suggested folder and name kept, this writes the same file as the cache button.
		/// </summary>
		private void Save(bool small)
		{
			SaveFileDialog ofd = new SaveFileDialog();
			ofd.AddExtension = true;
			ofd.CheckFileExists = false;
			ofd.CheckPathExists = true;
			ofd.DefaultExt = ".png";
			ofd.OverwritePrompt = true;
			ofd.ValidateNames = true;
			ofd.InitialDirectory = BinaryLargeObjectHttpHandler.GetAspNetDefaultIconsCache();
			ofd.Filter = "PNG files (*.png)|*.png|All files (*.*)|*.*";

			if (small)
			{
				ofd.FileName = "s" + this.textBoxExtension.Text + ".png";
			}
			else
			{
				ofd.FileName = "l" + this.textBoxExtension.Text + ".png";
			}

			// Cancelling the dialog saves nothing.
			if (ofd.ShowDialog(this) != DialogResult.OK)
				return;

			FileExtensionIcon.GetFromExtension(this.textBoxExtension.Text, small).ToBitmap().Save(ofd.FileName, System.Drawing.Imaging.ImageFormat.Png);
			MessageBox.Show(this, "Image successfully saved.");
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			// With UseShellExecute set, starting a folder path opens it in the shell's file
			// browser instead of running a program.
			ProcessStartInfo psi = new ProcessStartInfo(BinaryLargeObjectHttpHandler.GetAspNetDefaultIconsCache());
			psi.WindowStyle = ProcessWindowStyle.Normal;
			psi.UseShellExecute = true;
			Process.Start(psi);
		}

		private void buttonSaveLargeAs_Click(object sender, EventArgs e)
		{
			this.Save(false);
		}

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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxExtension = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonSaveASPNet = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonSaveAs = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.buttonSaveLargeAs = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Extension:";
            // 
            // textBoxExtension
            // 
            this.textBoxExtension.Location = new System.Drawing.Point(86, 9);
            this.textBoxExtension.Name = "textBoxExtension";
            this.textBoxExtension.Size = new System.Drawing.Size(100, 20);
            this.textBoxExtension.TabIndex = 1;
            this.textBoxExtension.TextChanged += new System.EventHandler(this.textBoxExtension_TextChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Location = new System.Drawing.Point(86, 48);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // buttonSaveASPNet
            // 
            this.buttonSaveASPNet.Location = new System.Drawing.Point(27, 98);
            this.buttonSaveASPNet.Name = "buttonSaveASPNet";
            this.buttonSaveASPNet.Size = new System.Drawing.Size(159, 23);
            this.buttonSaveASPNet.TabIndex = 3;
            this.buttonSaveASPNet.Text = "Save To ASP.NET Cache";
            this.buttonSaveASPNet.UseVisualStyleBackColor = true;
            this.buttonSaveASPNet.Click += new System.EventHandler(this.button1_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(48, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(31, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Icon:";
            // 
            // buttonSaveAs
            // 
            this.buttonSaveAs.Location = new System.Drawing.Point(27, 160);
            this.buttonSaveAs.Name = "buttonSaveAs";
            this.buttonSaveAs.Size = new System.Drawing.Size(159, 23);
            this.buttonSaveAs.TabIndex = 5;
            this.buttonSaveAs.Text = "Save Small As...";
            this.buttonSaveAs.UseVisualStyleBackColor = true;
            this.buttonSaveAs.Click += new System.EventHandler(this.buttonSaveAs_Click);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(27, 129);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(159, 23);
            this.buttonBrowse.TabIndex = 6;
            this.buttonBrowse.Text = "Browse ASP.NET Cache";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // buttonSaveLargeAs
            // 
            this.buttonSaveLargeAs.Location = new System.Drawing.Point(27, 191);
            this.buttonSaveLargeAs.Name = "buttonSaveLargeAs";
            this.buttonSaveLargeAs.Size = new System.Drawing.Size(159, 23);
            this.buttonSaveLargeAs.TabIndex = 7;
            this.buttonSaveLargeAs.Text = "Save Large As...";
            this.buttonSaveLargeAs.UseVisualStyleBackColor = true;
            this.buttonSaveLargeAs.Click += new System.EventHandler(this.buttonSaveLargeAs_Click);
            // 
            // IconCache
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(210, 234);
            this.Controls.Add(this.buttonSaveLargeAs);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.buttonSaveAs);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonSaveASPNet);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.textBoxExtension);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IconCache";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Icon Cache Management";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
