/*
 * Shows a modal dialog that lists the language strings passed in by the caller and lets the user
 * pick one with OK, Enter or a double-click. The OK button stays disabled until an item is
 * selected. When the dialog closes with OK, onClosing stores the chosen entry in SelectedLanguage.
 * Before storing it, the entry is cut at the first occurrence of a separator character supplied by
 * Handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using SytaRa.License;
using System.Reflection;
using System.Drawing;

namespace GalreTo.Model.Design
{
	public class ChoosePersistenceLanguage : Form
	{
		private IContainer components;
		private Label label1;
		private Button okButton;
		private Button cancelButton;
		private ListBox languagesListBox;
		private string language;

		public ChoosePersistenceLanguage(IEnumerable<string> languages)
		{
			if (languages == null)
				throw new ArgumentNullException("languages");

			this.InitializeComponent();

			this.Icon = ImageLibrary.CodeFluentIcon;

			foreach (string language in languages)
				this.languagesListBox.Items.Add(language);
		}

		public string SelectedLanguage
		{
			get
			{
				return this.language;
			}
			private set
			{
				this.language = value;
			}
		}


		private void languagesListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected, so the button turns off again if the
			// selection is cleared.
			this.okButton.Enabled = (this.languagesListBox.SelectedIndex >= 0);
		}

		private void onClosing(object sender, FormClosingEventArgs e)
		{
			// Other close reasons, such as application shutdown, leave SelectedLanguage unset.
			if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
			{
				if (this.DialogResult == DialogResult.OK)
				{
					string language = (string)this.languagesListBox.SelectedItem;
					if (string.IsNullOrEmpty(language))
					{
						// Cancelling keeps the dialog open when OK was reached without an item.
						e.Cancel = true;
						return;
					}

					// For example, if the separator sits at index 5 the first five characters are
					// kept; if it is absent (-1) the whole entry is kept.
					int k = language.IndexOf((char)Handler.GetValue<int>(749, Assembly.GetExecutingAssembly()));
					this.SelectedLanguage = k >= 0 ? language.Substring(0, k) : language;
				}
			}
		}

		private void languagesListBox_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Setting DialogResult before Close makes onClosing take the OK branch. A double-click
			// on empty space therefore lands in the cancel-close check above.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.languagesListBox = new ListBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(Handler.GetValue<int>(749, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(749, Assembly.GetExecutingAssembly()));
			this.label1.Name = Handler.GetValue<string>(664, Assembly.GetExecutingAssembly());
			this.label1.Size = new Size(Handler.GetValue<int>(919, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(2314, Assembly.GetExecutingAssembly()));
			this.label1.TabIndex = 0;
			this.label1.Text = Handler.GetValue<string>(944, Assembly.GetExecutingAssembly());
			// 
			// okButton
			// 
			this.okButton.AccessibleName = Handler.GetValue<string>(245, Assembly.GetExecutingAssembly());
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Enabled = false;
			this.okButton.Location = new Point(Handler.GetValue<int>(3049, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(2040, Assembly.GetExecutingAssembly()));
			this.okButton.Name = Handler.GetValue<string>(1799, Assembly.GetExecutingAssembly());
			this.okButton.Size = new Size(Handler.GetValue<int>(3375, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()));
			this.okButton.TabIndex = 2;
			this.okButton.Text = Handler.GetValue<string>(245, Assembly.GetExecutingAssembly());
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.AccessibleName = Handler.GetValue<string>(131, Assembly.GetExecutingAssembly());
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(Handler.GetValue<int>(3260, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(2040, Assembly.GetExecutingAssembly()));
			this.cancelButton.Name = Handler.GetValue<string>(1247, Assembly.GetExecutingAssembly());
			this.cancelButton.Size = new Size(Handler.GetValue<int>(3375, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()));
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = Handler.GetValue<string>(1316, Assembly.GetExecutingAssembly());
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// languagesListBox
			// 
			this.languagesListBox.AccessibleName = Handler.GetValue<string>(3058, Assembly.GetExecutingAssembly());
			this.languagesListBox.FormattingEnabled = true;
			this.languagesListBox.Location = new Point(Handler.GetValue<int>(2944, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(475, Assembly.GetExecutingAssembly()));
			this.languagesListBox.MultiColumn = true;
			this.languagesListBox.Name = Handler.GetValue<string>(1357, Assembly.GetExecutingAssembly());
			this.languagesListBox.Size = new Size(Handler.GetValue<int>(1648, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(3442, Assembly.GetExecutingAssembly()));
			this.languagesListBox.TabIndex = 1;
			this.languagesListBox.MouseDoubleClick += new MouseEventHandler(languagesListBox_MouseDoubleClick);
			this.languagesListBox.SelectedIndexChanged += new EventHandler(this.languagesListBox_SelectedIndexChanged);
			// 
			// ChoosePersistenceLanguage
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(Handler.GetValue<float>(3405, Assembly.GetExecutingAssembly()), Handler.GetValue<float>(802, Assembly.GetExecutingAssembly()));
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new Size(Handler.GetValue<int>(2415, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1811, Assembly.GetExecutingAssembly()));
			this.Controls.Add(this.languagesListBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = Handler.GetValue<string>(1323, Assembly.GetExecutingAssembly());
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Handler.GetValue<string>(940, Assembly.GetExecutingAssembly());
			this.FormClosing += new FormClosingEventHandler(this.onClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
