/*
 * Shows a drop-down of the databases on the server that the edited connection string points at,
 * and returns the chosen name. EditValue strips the database keys from the owner object's string
 * and asks that server for its database names. It lists the names sorted, then blocks in
 * DropDownControl until the selection handler closes the list through the shared editor service
 * field. Every early exit and failure returns the base editor's result, which keeps the old value.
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

namespace GalreTo.Runtime.Database.Design
{
    public class SqlServerDatabaseNameEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

        /// <summary>
        /// Set on each EditValue call and read by OnListBoxSelectedValueChanged to close the
        /// drop-down.
        /// </summary>
        private IWindowsFormsEditorService _editorService;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null || context == null)
                return base.EditValue(context, provider, value);

            SqlServerConnectionStringObject so = context.Instance as SqlServerConnectionStringObject;
            if (so == null)
                return base.EditValue(context, provider, value);

            // Removing both catalog keys means the query connection does not name the database
            // that is being chosen.
            IDictionary<string, string> dictionary = so.ToDictionary(true);
            dictionary.Remove("Database");
            dictionary.Remove("Initial Catalog");

            string connectionString = Management.Database.BuildConnectionString(dictionary);
            if (string.IsNullOrEmpty(connectionString))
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

                List<string> allDatabases = new List<string>();

                // Any error while listing databases is swallowed, leaving an empty list instead of
                // ending the edit.
                try
                {
                    Management.SqlServer.Database db = new Management.SqlServer.Database(connectionString);
                    foreach (string database in db.AllDatabasesNames)
                    {
                        allDatabases.Add(database);
                    }
                }
                catch 
                {
                }
                allDatabases.Sort();

                foreach (string name in allDatabases)
                {
                    lbEnc.Items.Add(name);
                    // The match is case-insensitive, so "sales" preselects "Sales".
                    if (name.Equals(value as string, StringComparison.OrdinalIgnoreCase))
                    {
                        lbEnc.SelectedItem = name;
                    }
                }

                this._editorService.DropDownControl(lbEnc);

                // With no selection, as with an empty list, the old value is kept.
                if (lbEnc.SelectedItem == null)
                    return base.EditValue(context, provider, value);

                // Converts the chosen name to the property type found above from the descriptor,
                // or else from the old value's runtime type.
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
