using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database;
using System.Data;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a Microsoft Access databse importer.
	/// </summary>
	[DisplayName(@"Microsoft Access 2000 or higher database")]
	public class AccessImporter : DatabaseImporter
	{
		/// <summary>
		/// When overriden in a derived class, returns the qualified database type.
		/// </summary>
		/// <value>The database assembly qualified type name.</value>
		public override string DatabaseTypeName
		{
			get
			{
				// The setter ignores any value, so this importer always reports the Access
				// management database type.
				return typeof(GalreTo.Runtime.Database.Management.Access.Database).AssemblyQualifiedName;
			}
			set
			{
				// ignore
			}
		}

		/// <summary>
		/// Determines whether to add a producer to the CodeFluent Entities project.
		/// </summary>
		/// <value><c>true</c> if add a producer to the CodeFluent Entities project; otherwise, <c>false</c>.</value>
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
		/// Imports a binary value.
		/// </summary>
		/// <param name="instance">Entity instance.</param>
		/// <param name="value">The meta data representing the entity value.</param>
		/// <param name="property">The property.</param>
		/// <param name="row">The data row.</param>
		/// <param name="column">The ADO.NET data column.</param>
		protected override void ImportBlobInstance(Instance instance, MetaDataInstanceValue value, GalreTo.Model.Property property, DataRow row, DataColumn column)
		{
			// The options object is created on demand so the OLE object flag can be set even when
			// no import options were configured.
			if (InstanceImportOptions == null)
				InstanceImportOptions = new GalreTo.Model.Import.InstanceImportOptions();
			// This is set before the base call so the base import runs with it on. It is never
			// reset, so it also stays on for later blob values.
			InstanceImportOptions.OleObjectFormat = true;

			base.ImportBlobInstance(instance, value, property, row, column);
		}
	}
}
