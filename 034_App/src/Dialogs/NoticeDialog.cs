/*
 * Builds a fixed-size notice form with one OK button and a message label inside a group box. The
 * heading and message depend on the activation mode in freshly loaded proxy settings. The
 * constructor calls Prepare, registers the form, and builds the controls. It then replaces the
 * designer texts: one pair when the mode is Disabled, and another pair for any other mode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.Settings;
using b;

namespace Dialogs
{
	internal partial class NoticeDialog : Form
	{
		private IContainer components;

		private Button okButton;

		private GroupBox messageGroupBox;

		private Label messageLabel;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public NoticeDialog()
		{
			Prepare();
			x.Bootstrapper.RegisterInstance(this);
			// This must run before the text assignments below, because it creates messageGroupBox
			// and messageLabel.
			InitializeComponent();
			// CreateActivation hands back the loaded ProxySettings as object, and
			// GetActivationMode casts it back to read ActivationMode.
			ActivationMode activationMode = GetActivationMode(CreateActivation());
			if (activationMode == ActivationMode.Disabled)
			{
				messageGroupBox.Text = w.StringTable.GetString(3420);
				messageLabel.Text = w.StringTable.GetString(3472);
			}
			else
			{
				messageGroupBox.Text = w.StringTable.GetString(3862);
				messageLabel.Text = w.StringTable.GetString(3934);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeComponent()
		{
			if (w.StringTable.GetFlag(172))
			{
				return;
			}
			ComponentResourceManager resources = new ComponentResourceManager(ToType(GetTypeHandle(33554446)));
			okButton = new Button();
			messageGroupBox = new GroupBox();
			messageLabel = new Label();
			messageGroupBox.SuspendLayout();
			SuspendLayout();
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(155, 130);
			okButton.Name = w.StringTable.GetString(4354);
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 1;
			okButton.Text = w.StringTable.GetString(4374);
			okButton.UseVisualStyleBackColor = true;
			messageGroupBox.Controls.Add(messageLabel);
			messageGroupBox.Location = new Point(12, 12);
			messageGroupBox.Name = w.StringTable.GetString(4384);
			messageGroupBox.Size = new Size(359, 112);
			messageGroupBox.TabIndex = 0;
			messageGroupBox.TabStop = false;
			messageGroupBox.Text = w.StringTable.GetString(4406);
			messageLabel.Location = new Point(6, 26);
			messageLabel.Name = w.StringTable.GetString(4460);
			messageLabel.Size = new Size(347, 75);
			messageLabel.TabIndex = 1;
			messageLabel.Text = w.StringTable.GetString(4476);
			AcceptButton = okButton;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(384, 162);
			Controls.Add(okButton);
			Controls.Add(messageGroupBox);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (Icon)resources.GetObject(w.StringTable.GetString(4878));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = w.StringTable.GetString(4902);
			StartPosition = FormStartPosition.CenterParent;
			Text = w.StringTable.GetString(4932);
			messageGroupBox.ResumeLayout(false);
			ResumeLayout(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Prepare()
		{
			x.Bootstrapper.Execute();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateActivation()
		{
			return ProxySettings.LoadSettings();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ActivationMode GetActivationMode(object settings)
		{
			return ((ProxySettings)settings).ActivationMode;
		}

		/// <summary>
		/// Together with ToType, this turns a numeric token into the Type whose resources supply
		/// the form icon in InitializeComponent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeTypeHandle GetTypeHandle(int token)
		{
			return y.TokenResolver.bsx(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Type ToType(RuntimeTypeHandle handle)
		{
			return Type.GetTypeFromHandle(handle);
		}
	}
}
