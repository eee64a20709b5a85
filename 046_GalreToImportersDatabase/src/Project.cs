using System.ComponentModel;
using GalreTo.Model;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a project.
	/// </summary>
	[TypeConverter(typeof(Runtime.Design.NameTypeConverter))]
	public class Project : Attributed
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Project"/> class.
		/// </summary>
		public Project()
		{
			// A new project saves the model in compressed form unless SaveOptions is changed.
			this.SaveOptions = ProjectSaveOptions.Model | ProjectSaveOptions.Compress;
		}

		/// <summary>
		/// Gets or sets DefaultNamespace.
		/// </summary>
		/// <value>Project DefaultNamespace.</value>
		public virtual string DefaultNamespace { get; set; }

		/// <summary>
		/// Gets or sets save options.
		/// </summary>
		/// <value>Save options.</value>
		public virtual ProjectSaveOptions SaveOptions { get; set; }
	}
}
