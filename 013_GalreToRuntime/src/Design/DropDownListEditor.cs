/*
 * Base drop-down list editor. EditValue stores the incoming value and lets a subclass fill a
 * single-selection list through FillListBoxItems, with the value passed through ConvertFrom. It
 * shows the list through the editor service and returns the selected item through ConvertTo. Enter
 * or a click closes the list and keeps the selection; Escape sets a flag that makes EditValue
 * return the original value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Runtime.Design
{
	public abstract class DropDownListEditor : UITypeEditor
	{
		/// <summary>
		/// Must add the items and may preselect the one matching value.
		/// </summary>
		protected abstract void FillListBoxItems(ListBox listBox, object value);

		protected virtual bool CloseOnSelect
		{
			get
			{
				return false;
			}
		}

		protected IWindowsFormsEditorService EditorService
		{
			get;
			private set;
		}

		protected ITypeDescriptorContext Context
		{
			get;
			private set;
		}

		protected IServiceProvider Provider
		{
			get;
			private set;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		/// <summary>
		/// The value passed to the latest EditValue call, set even when no provider is given.
		/// </summary>
		public object BaseValue
		{
			get;
			private set;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			BaseValue = value;

			// Without a provider or editor service, or after a reported exception, the base
			// UITypeEditor result is returned.
			if (provider == null)
				return base.EditValue(context, provider, value);

			Context = context;
			Provider = provider;

			try
			{
				EditorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (EditorService == null)
					return base.EditValue(context, provider, value);

				ListBox lb = new ListBox();

				lb.SelectedValueChanged += OnListBoxSelectedValueChanged;
				lb.KeyDown += OnListBoxKeyDown;
				lb.MouseClick += OnListBoxMouseClick;

				lb.SelectionMode = SelectionMode.One;

				FillListBoxItems(lb, ConvertFrom(value));

				EditorService.DropDownControl(lb);

				if (_cancelled)
				{
					_cancelled = false;
					return value;
				}

				// With nothing selected, the default ConvertTo returns null.
				return ConvertTo(lb.SelectedItem);
			}
			catch (Exception ex)
			{
				ExceptionHandler.Current.Report(ex);
				return base.EditValue(context, provider, value);
			}
		}

		private bool _cancelled;

		private void OnListBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (EditorService != null)
				{
					EditorService.CloseDropDown();
					return;
				}
			}
			else
			{
				if (e.KeyCode == Keys.Escape)
				{
					_cancelled = true;
					if (EditorService != null)
						EditorService.CloseDropDown();
				}
			}
		}

		/// <summary>
		/// Any click closes the list, even on empty space, and takes whatever is selected.
		/// </summary>
		private void OnListBoxMouseClick(object sender, MouseEventArgs e)
		{
			if (EditorService != null)
				EditorService.CloseDropDown();
		}

		protected virtual object ConvertFrom(object value)
		{
			return value;
		}

		protected virtual object ConvertTo(object value)
		{
			return value;
		}

		/// <summary>
		/// Closes as soon as the selection changes when CloseOnSelect is true; the default is
		/// false.
		/// </summary>
		protected virtual void OnListBoxSelectedValueChanged(object sender, EventArgs e)
		{
			if (EditorService != null)
				if (CloseOnSelect)
					EditorService.CloseDropDown();
		}
	}
}
