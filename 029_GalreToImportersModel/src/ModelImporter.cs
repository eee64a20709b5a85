#region Using Directives

using GalreTo.Model.Import;

#endregion

namespace GalreTo.Importers.Model
{
	/// <summary>
	/// Base class for all model importers.
	/// </summary>
	public abstract class ModelImporter : Importer
	{
		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ModelImporter"/> class.
		/// </summary>
		protected ModelImporter()
		{
		}
		#endregion
	}
}
