using System.ComponentModel;
using GalreTo.Model.Common.Design;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents a key chooser.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class KeyChooser
	{
		/// <summary>
		/// Gets or sets the Clr full type name of the entity.
		/// </summary>
		/// <value>The Clr full type name of the entity.</value>
		[DisplayName("Entity Clr Full Type Name")]
		[Category("Input")]
		[Description("Defines the entity Clr full type name.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string EntityClrFullTypeName { get; set; }

		/// <summary>
		/// Gets or sets the name of the property.
		/// </summary>
		/// <value>The name of the property.</value>
		[DisplayName("Property Name")]
		[Category("Input")]
		[Description("Defines the property name.")]
		[ModelLevel(ModelLevel.Advanced)]
		[DefaultValue(null)]
		public string PropertyName { get; set; }

		/// <summary>
		/// Returns a string that represents the class.
		/// </summary>
		/// <returns>A string that represents the class.</returns>
		public override string ToString()
		{
			// A null member shows as empty text, for example "[EntityClrFullTypeName:
			// ;PropertyName: Id]". Both values together identify the property chosen as key.
			return "[EntityClrFullTypeName: " + EntityClrFullTypeName + ";PropertyName: " + PropertyName + "]";
		}
	}
}
