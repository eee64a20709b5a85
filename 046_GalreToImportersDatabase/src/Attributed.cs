using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Represents an element that can be attributed.
	/// </summary>
	public abstract class Attributed : IDisplayable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Attributed"/> class.
		/// </summary>
		protected Attributed()
		{
			AttributesList = new List<Attribute>();
		}

		/// <summary>
		/// Sets the instance properties.
		/// </summary>
		public void SetAttributes(CultureInfo culture, Node obj)
		{
			if (culture == null)
				throw new ArgumentNullException("culture");
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The Attributes getter returns an array copy, so this loop runs over a snapshot of
			// the list.
			foreach (Attribute attribute in Attributes)
			{
				// The namespace picks the target. An empty one means a writable CLR property of
				// that name on the node's runtime type. The CodeFluent model URI means an
				// unqualified attribute on the node's element. Any other URI means an attribute in
				// that namespace.
				if (string.IsNullOrEmpty(attribute.Namespace))
				{
					PropertyInfo property = obj.GetType().GetProperty(attribute.Name);
					// Unknown or read-only property names are skipped without an error. The string
					// value is converted with the given culture.
					if (property != null && property.CanWrite)
					{
						object value = ConvertUtilities.ChangeType(attribute.Value, property.PropertyType, culture);
						property.SetValue(obj, value, null);
					}
				}
				else if (attribute.Namespace == "http://www.sytara.com/codefluent/2005/1")
				{
					// set CodeFluent attribute
					XmlUtilities.SetAttribute(obj.Element, attribute.Name, attribute.Value);
				}
				else
				{
					// any other attribute
					XmlUtilities.SetAttribute(obj.Element, attribute.Name, attribute.Namespace, attribute.Value);
				}
			}
		}

		/// <summary>
		/// Gets or sets attributes list.
		/// </summary>
		/// <value>Attributes list.</value>
		[XmlIgnore]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(null)]
		[TypeConverter(typeof(CollectionTypeConverter))]
		[Category("Input")]
		[Description("Defines attributes.")]
		[DisplayName("Attributes")]
		[ModelLevel(ModelLevel.Advanced)]
		public List<Attribute> AttributesList { get; private set; }

		/// <summary>
		/// Gets or sets global attributes.
		/// </summary>
		/// <value>Global attributes.</value>
		[Browsable(false)]
		public Attribute[] Attributes
		{
			get
			{
				// AttributesList is set in the constructor and never set to null, so this returns
				// a copy; editing the array does not change the list.
				if (AttributesList != null)
					return AttributesList.ToArray();
				return null;
			}
			set
			{
				// Assigning null resets to an empty list, which keeps the list non-null. A
				// non-null array is copied into a new list.
				if (value == null)
					AttributesList = new List<Attribute>();
				else
					AttributesList = new List<Attribute>(value);
			}
		}

		string IDisplayable.DisplayName
		{
			get
			{
				int attributesCount = AttributesList.Count == 0 ? 0 : AttributesList.Count;
				return GetType().Name + " Attributes: " + attributesCount;
			}
		}
	}
}
