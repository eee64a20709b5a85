using System.ComponentModel;
using GalreTo.Model;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a property.
	/// </summary>
	[TypeConverter(typeof(Runtime.Design.NameTypeConverter))]
	public class Property : Attributed
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Property"/> class.
		/// </summary>
		public Property()
		{
		}
	}
}
