/*
 * Dialog that adds a named value to an Enumeration. The name box is checked on every change, and
 * the value box is a nested TextBox that filters typed and pasted input to integers, pre-filled
 * with the enumeration's default value text. Closing with OK checks the trimmed name again,
 * creates the EnumerationValue, adds it to the enumeration's Values and exposes it through Value.
 * A rejected name cancels the close so the dialog stays open.
 */
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Message = System.Windows.Forms.Message;
namespace GalreTo.Modeler.Design
{
	public class NewEnumerationValue : Form
	{
		Enumeration _enumeration;
		bool _valueChanged;
		IntegerTextBox _textBoxValue;
		ToolTip _errorToolTip;
		private IContainer components;
		private Label label1;
		private TextBox textBoxName;
		private Button buttonOK;
		private Button buttonCancel;
		private Label label2;

		public NewEnumerationValue(Enumeration enumeration)
		{
			if (enumeration == null)
				throw new ArgumentNullException("enumeration");

			// The value box is built in code and added before InitializeComponent adds the
			// designer controls; its TextChanged handler sets _valueChanged.
			this._textBoxValue = new IntegerTextBox();
			this._textBoxValue.Location = new System.Drawing.Point(17, 75);
			this._textBoxValue.Name = "textBoxValue";
			this._textBoxValue.Size = new System.Drawing.Size(205, 20);
			this._textBoxValue.TabIndex = 3;
			this._textBoxValue.TextChanged += new System.EventHandler(this.OnTextBoxValueTextChanged);
			Controls.Add(this._textBoxValue);

			InitializeComponent();

			// The error balloon appears almost at once (1 ms) and stays until its text is cleared.
			this._errorToolTip = new ToolTip();
			_errorToolTip.ShowAlways = true;
			_errorToolTip.InitialDelay = 1;
			_errorToolTip.AutoPopDelay = Int32.MaxValue;
			_errorToolTip.IsBalloon = true;

			Icon = ImageLibrary.CodeFluentIcon;

			_enumeration = enumeration;

			_textBoxValue.Text = _enumeration.GetDefaultValueText();

			UpdateControls();
		}

		public EnumerationValue Value
		{
			get;
			set;
		}

		void UpdateControls()
		{
			// The value box is refreshed from the enumeration only while _valueChanged is false.
			// Any TextChanged on that box sets the flag, including one raised by setting the text
			// from code.
			if (!_valueChanged)
				_textBoxValue.Text = _enumeration.GetDefaultValueText();

			// OK is enabled only for a non-empty valid identifier not yet in Values. For example,
			// typing "Red" when Red exists disables OK and shows the second message.
			buttonOK.Enabled = !String.IsNullOrEmpty(textBoxName.Text) && ConvertUtilities.IsValidIdentifier(textBoxName.Text);

			bool nameExists = (textBoxName.Text != null && _enumeration.Values[textBoxName.Text] != null);

			if (nameExists)
				buttonOK.Enabled = false;

			string error = null;

			if (!buttonOK.Enabled && !String.IsNullOrEmpty(textBoxName.Text))
			{
				if (!ConvertUtilities.IsValidIdentifier(textBoxName.Text))
					error = "This name is not a valid identifier.";
				else if (nameExists)
					error = "There is already a value with this name in the enumeration.";
			}

			// A null error clears the balloon, so a fixed name removes the previous message.
			_errorToolTip.SetToolTip(this.textBoxName, error);
		}

		private void NewEnumerationValue_FormClosing(object sender, FormClosingEventArgs e)
		{
			// DialogResult is OK here when the AcceptButton or OK button closed the form.
			if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
			{
				if (DialogResult == DialogResult.OK)
				{
					// The check is repeated on the trimmed name because UpdateControls tests the
					// raw text: "Red " passes there when Red exists but is caught here.
					string name = this.textBoxName.Text.Trim();

					if (String.IsNullOrEmpty(name))
					{
						MessageBox.Show(this, "Name '" + name + "' is invalid", Resources.SR.ApplicationName);
						e.Cancel = true;
						return;
					}
					if (_enumeration.Values[name] != null)
					{
						MessageBox.Show(this, "Enumeration value '" + name + "' already exists in the enumeration", Resources.SR.ApplicationName);
						e.Cancel = true;
						return;
					}

					EnumerationValue enumValue = new EnumerationValue();
					enumValue.Name = name;

					// An empty value box leaves Value unset on the new EnumerationValue.
					if (!String.IsNullOrEmpty(_textBoxValue.Text))
						enumValue.Value = _textBoxValue.Text;

					_enumeration.Values.Add(enumValue);
					Value = enumValue;
				}
			}
		}

		private void textBoxName_TextChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void OnTextBoxValueTextChanged(object sender, EventArgs e)
		{
			_valueChanged = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(38, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Name:";
			// 
			// textBoxName
			// 
			this.textBoxName.AccessibleName = "Name";
			this.textBoxName.Location = new System.Drawing.Point(15, 25);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(207, 20);
			this.textBoxName.TabIndex = 1;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.AccessibleName = "OK";
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Enabled = false;
			this.buttonOK.Location = new System.Drawing.Point(41, 114);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.AccessibleName = "Cancel";
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(122, 114);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(14, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(37, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "&Value:";
			// 
			// NewEnumerationValue
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(238, 145);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewEnumerationValue";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add New Enumeration Value";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewEnumerationValue_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Typed characters other than digits are swallowed, except the culture's negative sign at
		/// the caret's first position, the two Control-key copy and paste characters, and
		/// backspace.
		/// </summary>
		class IntegerTextBox : TextBox
		{
			protected override void OnKeyPress(KeyPressEventArgs e)
			{
				base.OnKeyPress(e);

				NumberFormatInfo numformat = CultureInfo.CurrentCulture.NumberFormat;
				string chr = e.KeyChar.ToString();

				if (Char.IsDigit(chr, 0))
					return;

				if (SelectionStart == 0 && chr.Equals(numformat.NegativeSign))
					return; // for negative value

				if (e.KeyChar == 22 || e.KeyChar == 3)
				{
					if ((ModifierKeys & Keys.Control) == Keys.Control)
						return; // for CTRL-C or CTRL-V
				}

				if (e.KeyChar == 8)
					return; // for backspace

				e.Handled = true;
			}

			protected override void WndProc(ref Message m)
			{
				const int WM_PASTE = 0x0302;

				// A paste is dropped, never reaching the base handler, when the clipboard is
				// empty, contains '+' away from the start, does not parse as Int32, or is negative
				// with the caret not at the start. For example, "-5" at position 3 is dropped,
				// while "12" anywhere is pasted.
				if (m.Msg == WM_PASTE)
				{
					string clipboardText = Clipboard.GetText();

					if (String.IsNullOrEmpty(clipboardText))
						return;

					if (clipboardText.IndexOf('+') >= 0 && SelectionStart != 0)
						return;

					int result;

					if (!Int32.TryParse(clipboardText, out result))
						return; // not a numeric value

					if (result < 0 && SelectionStart != 0)
						return; // negative symbol can only be at first position
				}

				base.WndProc(ref m);
			}
		}
	}
}
