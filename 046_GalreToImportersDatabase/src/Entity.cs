using System.ComponentModel;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents an entity.
	/// </summary>
	[TypeConverter(typeof(Runtime.Design.NameTypeConverter))]
	public class Entity : Attributed
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Entity"/> class.
		/// </summary>
		public Entity()
		{
		}
	}
}
