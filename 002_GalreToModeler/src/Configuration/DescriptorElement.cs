using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Configuration
{
    /// <summary>
    /// Common part of the section's descriptor entries: name (the key), type name, display name,
    /// category, description, enabled. The entry's XML is kept in Element, so attributes and
    /// children that are not declared here (a producer's default configuration for example) are
    /// accepted and stay readable.
    /// </summary>
    public abstract class DescriptorElement : ConfigurationElement, IDescriptor
    {
        private string _category;

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
        }

        [ConfigurationProperty("typeName", IsRequired = false)]
        public string TypeName
        {
            get { return (string)base["typeName"]; }
        }

        [ConfigurationProperty("displayName", IsRequired = false)]
        public string DisplayName
        {
            get
            {
                string displayName = (string)base["displayName"];
                return string.IsNullOrEmpty(displayName) ? Name : displayName;
            }
        }

        /// <summary>
        /// The configured category, unless it was overwritten at run time.
        /// </summary>
        [ConfigurationProperty("category", IsRequired = false)]
        public string Category
        {
            get { return _category ?? (string)base["category"]; }
            set { _category = value; }
        }

        [ConfigurationProperty("description", IsRequired = false)]
        public string Description
        {
            get { return (string)base["description"]; }
        }

        [ConfigurationProperty("enabled", IsRequired = false, DefaultValue = true)]
        public bool Enabled
        {
            get { return (bool)base["enabled"]; }
        }

        private readonly System.Collections.Generic.List<KeyValuePair<string, string>> _otherAttributes = new System.Collections.Generic.List<KeyValuePair<string, string>>();
        private readonly System.Collections.Generic.List<string> _childElements = new System.Collections.Generic.List<string>();
        private XmlElement _element;

        /// <summary>
        /// The entry as it stands in the configuration: its attributes (declared or not) and its
        /// child elements.
        /// </summary>
        public XmlElement Element
        {
            get
            {
                if (_element == null)
                {
                    XmlDocument document = new XmlDocument();
                    _element = document.CreateElement(ElementName);
                    document.AppendChild(_element);
                    foreach (PropertyInformation property in ElementInformation.Properties)
                    {
                        if (property.ValueOrigin == PropertyValueOrigin.SetHere && property.Value != null)
                        {
                            _element.SetAttribute(property.Name, Convert.ToString(property.Value, System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                    foreach (KeyValuePair<string, string> attribute in _otherAttributes)
                    {
                        _element.SetAttribute(attribute.Key, attribute.Value);
                    }
                    foreach (string child in _childElements)
                    {
                        XmlDocumentFragment fragment = document.CreateDocumentFragment();
                        fragment.InnerXml = child;
                        _element.AppendChild(fragment);
                    }
                }
                return _element;
            }
        }

        /// <summary>
        /// The XML name of the entry ("producerDescriptor"...): the class name, first letter lower case, without
        /// "Element".
        /// </summary>
        protected virtual string ElementName
        {
            get
            {
                string name = GetType().Name;
                if (name.EndsWith("Element", StringComparison.Ordinal))
                {
                    name = name.Substring(0, name.Length - "Element".Length);
                }
                return char.ToLowerInvariant(name[0]) + name.Substring(1);
            }
        }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            _otherAttributes.Add(new KeyValuePair<string, string>(name, value));
            return true;
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            _childElements.Add(reader.ReadOuterXml());
            return true;
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Base of the section's descriptor collections, keyed by name.
    /// </summary>
    public abstract class DescriptorElementCollection<T> : ConfigurationElementCollection where T : DescriptorElement, new()
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new T();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return ((T)element).Name;
        }

        public new T this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                return (T)BaseGet(name);
            }
        }
    }
}
