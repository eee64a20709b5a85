using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Configuration
{
    /// <summary>
    /// A configurable property: name, type (string by default), default value and the texts the
    /// property grid shows. GetPropertyDescriptor turns it into a property of a dynamic object,
    /// in the collection's category unless it has its own.
    /// </summary>
    public class PropertyDescriptorElement : DescriptorElement
    {
        [ConfigurationProperty("defaultValue", IsRequired = false)]
        public string DefaultValue
        {
            get { return (string)base["defaultValue"]; }
        }

        [ConfigurationProperty("readOnly", IsRequired = false, DefaultValue = false)]
        public bool ReadOnly
        {
            get { return (bool)base["readOnly"]; }
        }

        public PropertyDescriptor GetPropertyDescriptor(PropertyDescriptorElementCollection collection, Attribute[] attributes)
        {
            Type type = string.IsNullOrEmpty(TypeName) ? typeof(string) : AssemblyUtilities.GetType(TypeName, true);
            object value = DefaultValue == null ? null : ConvertUtilities.ChangeType(DefaultValue, type, null);

            List<Attribute> all = new List<Attribute>();
            if (attributes != null)
            {
                all.AddRange(attributes);
            }
            string category = Category ?? (collection == null ? null : collection.Category);
            if (category != null)
            {
                all.Add(new CategoryAttribute(category));
            }
            all.Add(new DisplayNameAttribute(DisplayName));
            if (Description != null)
            {
                all.Add(new DescriptionAttribute(Description));
            }
            return new ObjectPropertyDescriptor(Name, type, value, ReadOnly, 0, all.ToArray());
        }
    }
}
