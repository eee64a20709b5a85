using System.ComponentModel;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents an attribute.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Attribute"/> class.
		/// </summary>
		public Attribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Attribute"/> class.
		/// </summary>
		public Attribute(string name, string value) :
			this(name, null, value)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Attribute"/> class.
		/// </summary>
		public Attribute(string name, string @namespace, string value)
		{
			// The two-argument constructor passes a null namespace. SetAttributes treats a null or
			// empty namespace as a CLR property name rather than an XML attribute.
			Name = name;
			Namespace = @namespace;
			Value = value;
		}

		/// <summary>
		/// Returns a string that represents the class.
		/// </summary>
		/// <returns>A string that represents the class.</returns>
		public override string ToString()
		{
			// A null member shows as empty text, for example "[Name: Size;Namespace: ;Value: 10]".
			return "[Name: " + Name + ";" +
				"Namespace: " + Namespace + ";" +
				"Value: " + Value + "]";
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[DisplayName("Name")]
		[ModelLevel(ModelLevel.Advanced)]
		[Category("Input")]
		[Description("Defines the attribute name.")]
		[DefaultValue(null)]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the namespace.
		/// </summary>
		/// <value>The namespace.</value>
		[DisplayName("Namespace")]
		[Category("Input")]
		[Description("Defines the attribute namespace.")]
		[DefaultValue(null)]
		public string Namespace { get; set; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		[DisplayName("Value")]
		[Category("Input")]
		[Description("Defines the attribute value.")]
		[DefaultValue(null)]
		public string Value { get; set; }
	}
}
