using System.ComponentModel;
using GalreTo.Model.Design;
using System.Drawing.Design;

namespace GalreTo.Modeler.Design.Importers
{
	/// <summary>
	/// Gets or sets the SQL Server descriptor configuration.
	/// </summary>
	public class SqlServerImporterDescriptor : DatabaseImporterDescriptor
	{
		/// <summary>
		/// Gets or sets the database connection string.
		/// </summary>
		[Editor(typeof(GalreTo.Runtime.Database.Design.SqlServerConnectionStringObjectEditor), typeof(UITypeEditor))]
		public override string ConnectionString
		{
			// This override only attaches the SQL Server connection string editor; the value is
			// still stored by the base class.
			get
			{
				return base.ConnectionString;
			}
			set
			{
				base.ConnectionString = value;
			}
		}
	}
}
