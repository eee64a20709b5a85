/*
 * Shows a drop-down of SQL Server names found by SqlServerDiscovery and returns the chosen one,
 * converted to the property's type. EditValue fills a sorted list box, preselects the current
 * value, and blocks in DropDownControl until the selection handler closes the list through the
 * shared editor service field. With no provider, no editor service or no selection, and on any
 * exception, it returns the base editor's result.
 */
using System;
using System.Windows.Forms;
using GalreTo.Runtime.Database.Management;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Database.Management.SqlServer;
using System.Windows.Forms.Design;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Database.Utilities;

namespace GalreTo.Runtime.Database.Design
{
    public class SqlServerNameEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

        private IWindowsFormsEditorService _editorService;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Unlike the database-name editor, a null context is accepted; the type then comes
            // from the old value or defaults to string.
            if (provider == null)
                return base.EditValue(context, provider, value);
            
            try
            {
                this._editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                if (this._editorService == null)
                    return base.EditValue(context, provider, value);

				// get the value type
				Type type = typeof(String);
				if (context != null && context.PropertyDescriptor != null)
				{
					type = context.PropertyDescriptor.PropertyType;
				}
				else if (value != null)
				{
					type = value.GetType();
				}

                ListBox lbEnc = new ListBox();
                lbEnc.IntegralHeight = true;
                lbEnc.SelectionMode = SelectionMode.One;
                lbEnc.SelectedValueChanged += new EventHandler(this.OnListBoxSelectedValueChanged);

                var discoveryList = new List<string>();

                // Discovery runs each time the drop-down opens. An exception from it lands in the
                // catch below, which reports it and keeps the old value.
                var servers = SqlServerDiscovery.EnumerateAll(false);
                foreach (var server in servers)
                {
                    discoveryList.Add(server);
                }
                discoveryList.Sort();

                foreach (string sqlServer in discoveryList)
                {
                    lbEnc.Items.Add(sqlServer);
                    // The match is exact and case-sensitive, unlike the database editor, so a
                    // value in other casing is listed but not preselected.
                    if (sqlServer.Equals(value as string))
                    {
                        lbEnc.SelectedItem = sqlServer;

                    }
                }

                this._editorService.DropDownControl(lbEnc);

                if (lbEnc.SelectedItem == null)
                    return base.EditValue(context, provider, value);

                return ConvertUtilities.ChangeType(lbEnc.SelectedItem, type);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return base.EditValue(context, provider, value);
            }
        }

        private void OnListBoxSelectedValueChanged(object sender, EventArgs e)
        {
            this._editorService.CloseDropDown();
        }
    }
}
