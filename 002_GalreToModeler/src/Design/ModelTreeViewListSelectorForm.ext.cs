/*
 * Dialog that edits a selector's description and XPath expression. Assigning Selector before
 * showing it pre-fills both boxes, and OK is enabled only while both have text. Closing with OK
 * replaces Selector with a new, non-system selector built from the trimmed text.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
	public partial class ModelTreeViewListSelectorForm : Form
	{
		public ModelTreeViewListSelectorForm()
		{
			InitializeComponent();

			this.Icon = ImageLibrary.GalreToIcon;
		}

		public ModelTreeViewListSelector Selector { get; set; }

		protected override void OnLayout(LayoutEventArgs levent)
		{
			// Copies the assigned selector into the boxes whenever layout runs.
			if (this.Selector != null)
			{
				this.textBoxPath.Text = this.Selector.XPathExpression;
				this.textBoxDescription.Text = this.Selector.Description;
			}

			base.OnLayout(levent);
		}

		private void TextBoxPathTextChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void UpdateControls()
		{
			// Whitespace-only text still enables OK even though trimming leaves it empty.
			this.buttonOK.Enabled = !string.IsNullOrEmpty(this.textBoxPath.Text) && !string.IsNullOrEmpty(this.textBoxDescription.Text);
		}

		private void TextBox1TextChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void ModelTreeViewListPathChooserFormClosing(object sender, FormClosingEventArgs e)
		{
			// Only user or unspecified closes with an OK result build a new selector; cancelling
			// leaves Selector unchanged.
			if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
			{
				if (this.DialogResult == DialogResult.OK)
				{
					this.Selector = new ModelTreeViewListSelector();
					this.Selector.Description = this.textBoxDescription.Text.Trim();
					this.Selector.XPathExpression = this.textBoxPath.Text.Trim();
					this.Selector.IsSystem = false;
				}
			}
		}
	}
}
