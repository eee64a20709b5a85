using System;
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

        /// <summary>
        /// The entry as it stands in the configuration.
        /// </summary>
        public XmlElement Element { get; private set; }

        protected override void DeserializeElement(XmlReader reader, bool serializeCollectionKey)
        {
            XmlDocument document = new XmlDocument();
            Element = (XmlElement)document.ReadNode(reader);
            document.AppendChild(Element);
            using (XmlNodeReader nodeReader = new XmlNodeReader(Element))
            {
                nodeReader.MoveToContent();
                base.DeserializeElement(nodeReader, serializeCollectionKey);
            }
        }

        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            return true;
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            reader.Skip();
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
