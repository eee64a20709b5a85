/*
 * Represents a Property that comes from an embedded entity. It keeps the property it relates to
 * and the Entity.Embedding it was built from, and writes itself back to XML as a single element.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    public class EmbeddedProperty : Property
    {
        private Property relatedProperty;
        private Entity.Embedding embedding;

        internal EmbeddedProperty(Entity entity, int index, XmlElement element, Property relatedProperty, Entity.Embedding embedding) : base(entity, index, element)
        {
            this.relatedProperty = relatedProperty;
            this.embedding = embedding;
        }

        [Browsable(false)]
        public XmlElement RelatedElement
        {
            get
            {
                return this.embedding.EmbeddedEntity;
            }
        }

        [Category("Model")]
        public Property RelatedProperty
        {
            get
            {
                return relatedProperty;
            }
        }

        internal Entity.Embedding EmbeddedEntity
        {
            get
            {
                return embedding;
            }
        }

        internal void WriteEmbedded(XmlWriter writer, ProjectSaveOptions options)
        {
            // In free syntax, the element is named after EmbeddedName, converted to a valid XML
            // name. Otherwise the element uses ElementName as its local name under the prefix
            // "Property", and the embedding name goes into a "name" attribute instead.
            if (IsFreeSyntax(options))
            {
                writer.WriteStartElement(ConvertUtilities.GetValidXmlName(embedding.EmbeddedName));
            }
            else
            {
                writer.WriteStartElement("Property", this.ElementName, SytaRa.License.Handler.GetValue<String>(3245, System.Reflection.Assembly.GetExecutingAssembly()));
                writer.WriteAttributeString("name", embedding.EmbeddedName);
            }
            
            // Every attribute of the embedded entity's element is copied with its original prefix
            // and namespace. This has to happen before OnWriting, because no attributes can be
            // added once a handler writes child content.
            foreach (XmlAttribute attribute in embedding.EmbeddedEntity.Attributes)
            {
                writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
            }

            // Handlers get the writer while the element is still open, so anything they write ends
            // up inside it, just before WriteEndElement closes it.
            OnWriting(this, new XmlWriteEventArgs(writer, options, null));

            writer.WriteEndElement();
        }
    }
}
