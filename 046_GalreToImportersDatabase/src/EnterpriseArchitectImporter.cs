using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database;
using GalreTo.Model.Common;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a Sparx System Enterprise Architect model importer.
	/// </summary>
	[DisplayName(@"Sparx Systems Enterprise Architect model")]
	public class EnterpriseArchitectImporter : DatabaseImporter
	{
		/// <summary>
		/// When overriden in a derived class, returns the qualified database type.
		/// </summary>
		/// <value>The database assembly qualified type name.</value>
		public override string DatabaseTypeName
		{
			get
			{
				// The setter ignores any value, so this importer always reports the Enterprise
				// Architect management database type.
				return typeof(GalreTo.Runtime.Database.Management.EnterpriseArchitect.Database).AssemblyQualifiedName;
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
			// This is overridden only to carry Browsable(false), which hides the option from the
			// property grid; behaviour is the base one.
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
