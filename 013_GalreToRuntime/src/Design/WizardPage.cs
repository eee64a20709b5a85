/*
 * Base page for the wizard: Form, NextPage and PreviousPage can only be set from inside this
 * assembly, while the empty virtual hooks and the null-returning page getters are there for
 * subclasses to override.
 */
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
	public class WizardPage : UserControl
	{
		private System.ComponentModel.IContainer components;

		public WizardPage()
		{
			InitializeComponent();
			// Pages ask for confirmation on close unless a subclass turns this off.
			ConfirmClose = true;
		}

		public WizardPage NextPage
		{
			get;
			internal set;
		}

		public WizardPage PreviousPage
		{
			get;
			internal set;
		}

		/// <summary>
		/// Throws a NullReferenceException if Form has not been set yet.
		/// </summary>
		protected void SetCurrentPage(WizardPage page)
		{
			Form.SetCurrentPage(page);
		}

		protected internal virtual void OnActivated()
		{
		}

		protected internal virtual void OnDeactivated()
		{
		}

		protected internal virtual void OnNext()
		{
		}

		protected internal virtual void OnPrevious()
		{
		}

		protected internal virtual void OnFinish()
		{
		}

		protected internal virtual void OnCancel()
		{
		}

		protected internal virtual void OnButtonsUpdated()
		{
		}

		/// <summary>
		/// Both page getters return null unless overridden.
		/// </summary>
		protected internal virtual WizardPage GetNextPage()
		{
			return null;
		}

		protected internal virtual WizardPage GetPreviousPage()
		{
			return null;
		}

		public string HeaderLabel
		{
			get;
			set;
		}

		public WizardForm Form
		{
			get;
			internal set;
		}

		public bool ConfirmClose
		{
			get;
			set;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "WizardPage";
			this.Size = new System.Drawing.Size(410, 250);
			this.ResumeLayout(false);
		}
	}
}
