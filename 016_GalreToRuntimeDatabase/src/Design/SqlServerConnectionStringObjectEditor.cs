/*
 * Gives the design-time editor a SQL Server connection string object to edit, built from the
 * current value.
 */
using System;
using System.Windows.Forms;
using GalreTo.Runtime.Database.Management;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Database.Management.SqlServer;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Database.Utilities;

namespace GalreTo.Runtime.Database.Design
{
    public class SqlServerConnectionStringObjectEditor : ConnectionStringObjectEditor
	{
		protected override ConnectionStringObject CreateConnectionStringObject(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			string connectionString = value as string;
			// A null or non-string value falls back to the namespace-based default, so editing
			// starts from a filled-in string.
			if (connectionString == null)
			{
				connectionString = SqlServerConnectionStringObject.GetDefaultConnectionString(this.DefaultNamespace);
			}
			return new SqlServerConnectionStringObject(connectionString);
		}
	}
}
