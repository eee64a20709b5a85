/*
 * Holds propertyDescriptor elements keyed by Name, plus an optional category attribute.
 * GetBrowsableObject turns the whole set into one DynamicPropertiesObject, adding the descriptor
 * that each element's GetPropertyDescriptor builds from this collection.
 */
using System;
using System.Configuration;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using GalreTo.Runtime;

namespace GalreTo.Modeler.Configuration
{
	[ConfigurationCollection(typeof(PropertyDescriptorElement), AddItemName = "propertyDescriptor", CollectionType = ConfigurationElementCollectionType.BasicMap)]
	public class PropertyDescriptorElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new PropertyDescriptorElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			return ((PropertyDescriptorElement)element).Name;
		}

		[ConfigurationProperty("category", IsRequired = false)]
		public string Category
		{
			get
			{
				return (string)base["category"];
			}
		}

		/// <summary>
		/// Hides the base indexer so that lookup is by name; a null name throws, and an unknown
		/// name yields null from BaseGet.
		/// </summary>
		public new PropertyDescriptorElement this[string name]
		{
			get
			{
				if (name == null)
					throw new ArgumentNullException("name");

				return (PropertyDescriptorElement)BaseGet(name);
			}
		}

		public DynamicPropertiesObject GetBrowsableObject()
		{
			DynamicPropertiesObject pdo = new DynamicPropertiesObject(false);

			foreach ( PropertyDescriptorElement pi in this )
				pdo.AddPropertyDescriptor(pi.GetPropertyDescriptor(this, new Attribute[0]));

			return pdo;
		}
	}
}
