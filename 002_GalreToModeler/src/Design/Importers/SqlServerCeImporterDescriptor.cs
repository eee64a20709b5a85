/*
 * Configures the SQL Server Compact descriptor so the property grid edits its connection string
 * with SqlCeConnectionStringEditor and hides AddProducerToProject.
 */
namespace GalreTo.Modeler.Design.Importers
{
	using System.ComponentModel;
	using GalreTo.Model.Design;
	using System.Drawing.Design;

	public class SqlServerCeImporterDescriptor : DatabaseImporterDescriptor
	{
		[Editor(typeof(SqlCeConnectionStringEditor), typeof(UITypeEditor))]
		public override string ConnectionString
		{
			get
			{
				return base.ConnectionString;
			}
			set
			{
				base.ConnectionString = value;
			}
		}
		
		/// <summary>
		/// Hidden from the property grid only; reads and writes still pass straight to the base.
		/// </summary>
		[Browsable(false)]
		public override bool AddProducerToProject
		{
			get
			{
				return base.AddProducerToProject;
			}
			set
			{
				base.AddProducerToProject = value;
			}
		}
	}
}
