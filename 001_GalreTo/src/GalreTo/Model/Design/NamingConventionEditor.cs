/*
 * Property grid drop-down editor for picking a naming convention. The chosen convention's
 * assembly-qualified type name becomes the new value. EditValue fills a list box with a default
 * entry and six convention entries, shows it through the Windows Forms editor service, and closes
 * the drop-down as soon as the selection changes. With no editor service, with no selection when
 * the drop-down closes, or after an exception (which is reported), the base editor's result is
 * returned instead.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using GalreTo.Model.Naming;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Design
{
	public class NamingConventionEditor : UITypeEditor
	{
		/// <summary>
		/// Pairs the label shown in the list (bound through DisplayMember "Name") with the type
		/// name returned when that entry is picked.
		/// </summary>
		private class ListItem
		{
			public ListItem(string name, string typeName)
			{
				Name = name;
				TypeName = typeName;
			}

			public string Name
			{
				get { return _name; }
				private set { _name = value; }
			}
			private string _name;
        
			public string TypeName
			{
				get { return _typeName; }
				private set { _typeName = value; }
			}
			private string _typeName;
		}

		/// <summary>
		/// Kept from EditValue so OnSelectedValueChanged can close the drop-down that EditValue
		/// opened.
		/// </summary>
		private IWindowsFormsEditorService _editorService;

		public NamingConventionEditor()
		{
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		private void OnSelectedValueChanged(object sender, EventArgs e)
		{
			this._editorService.CloseDropDown();
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			try
			{
				this._editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (this._editorService == null)
				{
					return base.EditValue(context, provider, value);
				}

				ListBox listBox = new ListBox();
				listBox.IntegralHeight = true;
				listBox.DisplayMember = "Name";
				listBox.SelectionMode = SelectionMode.One;
				// Closing on the first selection change makes a single click both choose and
				// dismiss.
				listBox.SelectedValueChanged += new EventHandler(this.OnSelectedValueChanged);

                // The default entry's type name is null, so picking it sets the value to null.
                ListItem item = new ListItem(DesignResources.DefaultListItem, null);
                listBox.Items.Add(item);
                item = new ListItem(DesignResources.Decamelize, typeof(DecamelizeNamingConvention).AssemblyQualifiedName);
                listBox.Items.Add(item);
                item = new ListItem(DesignResources.Format, typeof(FormatNamingConvention).AssemblyQualifiedName);
                listBox.Items.Add(item);
                item = new ListItem(DesignResources.UpperCaseList, typeof(UpperCaseNamingConvention).AssemblyQualifiedName);
                listBox.Items.Add(item);
                item = new ListItem(DesignResources.LowerCaseList, typeof(LowerCaseNamingConvention).AssemblyQualifiedName);
                listBox.Items.Add(item);
                item = new ListItem(DesignResources.DecamelizeUpperCase, typeof(DecamelizeUpperCaseNamingConvention).AssemblyQualifiedName);
                listBox.Items.Add(item);
                item = new ListItem(DesignResources.DecamelizeLowerCase, typeof(DecamelizeLowerCaseNamingConvention).AssemblyQualifiedName);
                listBox.Items.Add(item);

				// Blocks until the drop-down closes, either through a selection or by the user
				// dismissing it.
				this._editorService.DropDownControl(listBox);
				if (listBox.SelectedItem == null)
				{
					return base.EditValue(context, provider, value);
				}

				return ((ListItem)listBox.SelectedItem).TypeName;
			}
			catch (Exception ex)
			{
				ExceptionHandler.Current.Report(ex);
				return base.EditValue(context, provider, value);
			}
		}
	}
}
