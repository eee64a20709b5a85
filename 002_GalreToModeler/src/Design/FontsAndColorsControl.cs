/*
 * Lets the user pick, create, delete and save named fonts-and-colors sets, and edits the selected
 * set in an embedded property grid. All state lives in the shared FontsAndColorsOptions.Current
 * instance, and the combo box holds the same set objects that AllSets returns. Each selection
 * change writes CurrentSetName and persists the configuration at once. System sets are shown
 * read-only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
	public partial class FontsAndColorsControl : UserControl
	{
		public FontsAndColorsControl()
		{
			InitializeComponent();

			// Holding Shift while the control is created discards the cached options, so Current
			// reloads them from configuration.
			if ((ModifierKeys & Keys.Shift) == Keys.Shift)
			{
				FontsAndColorsOptions._current = null;
			}

			_grid = new AdvancedPropertyGrid(ModelLevel.Conceptual, false);
			_grid.ToolbarVisible = false;
			_grid.Dock = DockStyle.Fill;
			panelPropertyGrid.Controls.Add(_grid);

			comboBoxPresets.DisplayMember = "DisplayName";
			comboBoxPresets.ValueMember = "Name";

			foreach (var set in FontsAndColorsOptions.Current.AllSets)
			{
				comboBoxPresets.Items.Add(set);
			}

			// This selection normally raises SelectedIndexChanged, which also writes the selection
			// back to configuration.
			comboBoxPresets.SelectedItem = FontsAndColorsOptions.Current.CurrentSet;

			UpdateControls();
		}

		private AdvancedPropertyGrid _grid;

		public override void Refresh()
		{
			_grid.Refresh();
			base.Refresh();
		}

		public bool ShowSave
		{
			get
			{
				return buttonSave.Visible;
			}
			set
			{
				buttonSave.Visible = value;
			}
		}

		public void SerializeToConfiguration()
		{
			FontsAndColorsOptions.Current.SerializeToConfiguration();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);

			// A font change resizes the combo box, so each button is moved to the combo's top and
			// given its height to stay in line.
			buttonNew.Location = new Point(buttonNew.Location.X, comboBoxPresets.Location.Y);
			buttonSave.Location = new Point(buttonSave.Location.X, comboBoxPresets.Location.Y);
			buttonDelete.Location = new Point(buttonDelete.Location.X, comboBoxPresets.Location.Y);

			buttonNew.ClientSize = new Size(buttonNew.ClientSize.Width, comboBoxPresets.Height);
			buttonSave.ClientSize = new Size(buttonSave.ClientSize.Width, comboBoxPresets.Height);
			buttonDelete.ClientSize = new Size(buttonDelete.ClientSize.Width, comboBoxPresets.Height);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);

			// Fills the height below the combo box, leaving a 3-pixel gap. At the designer size of
			// 191, with the combo's bottom at 37, this gives 151.
			panelPropertyGrid.Height = Height - comboBoxPresets.Bottom - 3;
		}

		private void UpdateControls()
		{
			_grid.SelectedObject = comboBoxPresets.SelectedItem;

			var set = (FontsAndColorsSet)comboBoxPresets.SelectedItem;
			// System sets can't be deleted or edited, so both the Delete button and the grid are
			// disabled for them.
			buttonDelete.Enabled = !set.IsSystem;
			_grid.Enabled = !set.IsSystem;
		}

		private void comboBoxPresets_SelectedIndexChanged(object sender, EventArgs e)
		{
			var set = (FontsAndColorsSet)comboBoxPresets.SelectedItem;
			FontsAndColorsOptions.Current.CurrentSetName = set.Name;
			FontsAndColorsOptions.Current.SerializeToConfiguration();

			UpdateControls();
		}

		private void buttonNew_Click(object sender, EventArgs e)
		{
			var dialog = new NewFontsAndColorsSet();
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				// The new set is a copy of whichever set is selected. AddSet throws if any set
				// already uses that name (ignoring case), and it does so before the combo box is
				// changed.
				var newSet = ((FontsAndColorsSet)comboBoxPresets.SelectedItem).Clone();
				newSet.Name = dialog.SetName;

				FontsAndColorsOptions.Current.AddSet(newSet);

				comboBoxPresets.Items.Add(newSet);

				// Selecting the new item also runs SelectedIndexChanged.
				comboBoxPresets.SelectedItem = newSet;
				FontsAndColorsOptions.Current.CurrentSetName = newSet.Name;
				FontsAndColorsOptions.Current.SerializeToConfiguration();
			}
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, "Are you sure you want to delete this set?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
			{
				return;
			}

			var set = (FontsAndColorsSet)comboBoxPresets.SelectedItem;

			FontsAndColorsOptions.Current.RemoveSet(set);

			comboBoxPresets.Items.Remove(set);
			// Reselects the first item, then clears CurrentSetName so the next CurrentSet read
			// falls back to the host-dependent default set.
			comboBoxPresets.SelectedIndex = 0;

			FontsAndColorsOptions.Current.CurrentSetName = null;
			FontsAndColorsOptions.Current.SerializeToConfiguration();
		}

		private void buttonSave_Click(object sender, EventArgs e)
		{
			FontsAndColorsOptions.Current.SerializeToConfiguration();
		}
	}
}
