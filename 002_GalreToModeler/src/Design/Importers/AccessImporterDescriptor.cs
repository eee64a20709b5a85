using System.ComponentModel;
using GalreTo.Model.Design;
using System.Drawing.Design;

namespace GalreTo.Modeler.Design.Importers
{
	/// <summary>
	/// Gets or sets the Microsoft Access descriptor configuration.
	/// </summary>
	public class AccessImporterDescriptor : DatabaseImporterDescriptor
	{
		/// <summary>
		/// Overridden only to hide the option from the property grid; the value still goes to the
		/// base.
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

		/// <summary>
		/// Gets or sets the database connection string.
		/// </summary>
		[Editor(typeof(AccessConnectionStringEditor), typeof(UITypeEditor))]
		public override string ConnectionString
		{
			// Exists only to attach the Access connection string editor.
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
