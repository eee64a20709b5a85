/*
 * Wraps an XMI packagedElement that describes a UML association and links the two classes it
 * connects. XmiProperties gathers the association ends the first time it is read and then caches
 * them. These ends are ownedAttribute or ownedEnd elements anywhere in the document whose
 * association attribute equals this Id, optionally limited to a named model or package. When an
 * end has no type attribute, its type comes from a nested type element's idref. The first two ends
 * become source and destination. ApplyAssociation looks both types up in a class dictionary and
 * appends a pair to each class's Associations list; XmiObject.ToTable and Table.GetKeys turn these
 * pairs into key columns and foreign keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.Xmi
{
    [DebuggerDisplay("Name={Name} Id={Id}")]
    public class XmiAssociation : DataObject, IKeyable, IXmiEntry
    {
        internal const string ElementName = "packagedElement";

        public XmlElement Element { get; private set; }
        public XmlNamespaceManager Manager { get; private set; }

        public string Id { get; private set; }
        public string Type { get; private set; }
        /// <summary>
        /// Optional filters for LoadXmiProperties; they must be set before XmiProperties is first
        /// read, because the result is cached afterwards.
        /// </summary>
        public string SelectedModelName { get; set; }
        public string SelectedPackageName { get; set; }

        #region ...constructor...

        internal XmiAssociation(DataObject parent, XmlElement element, XmlNamespaceManager manager)
            : base(parent)
        {
            // With no element, a placeholder named "$" is built over a detached empty
            // packagedElement, and Manager, Id and Type stay null.
            if (element == null)
            {
                this.Name = "$";
                XmlDocument document = new XmlDocument();
                document.LoadXml("<packagedElement/>");
                this.Element = (XmlElement)document.FirstChild;
            }
            else
            {
                this.Element = element;
                this.Manager = manager;

                // Id and Type come from attributes in the XMI 2.1 namespace, while Name comes from
                // the unqualified name attribute and is not trimmed.
                XmlAttribute attribute = element.Attributes["id", "http://schema.omg.org/spec/XMI/2.1"];
                if (attribute != null)
                {
                    this.Id = attribute.Value;
                }

                attribute = element.Attributes["type", "http://schema.omg.org/spec/XMI/2.1"];
                if (attribute != null)
                {
                    this.Type = attribute.Value;
                }

                attribute = element.Attributes["name"];
                if (attribute != null)
                {
                    this.Name = attribute.Value;
                }
            }
        }

        #endregion

        #region ...properties...

        private NamedCollection<XmiAttribute> _xmiProperties;

        public NamedCollection<XmiAttribute> XmiProperties
        {
            get
            {
                // Loaded once; later changes to SelectedModelName or SelectedPackageName do not
                // reload the ends.
                if (this._xmiProperties == null)
                {
                    this._xmiProperties = LoadXmiProperties("Property");
                }

                return this._xmiProperties;
            }
        }

        private XmiAttribute SourceProperty
        {
            get
            {
                // Source is the first end found in document order and destination the second. Ends
                // beyond two are ignored, and with fewer than two ApplyAssociation does nothing.
                if (this.XmiProperties.Count < 1)
                {
                    return null;
                }

                return this.XmiProperties[0];
            }
        }

        private XmiAttribute DestinationProperty
        {
            get
            {
                if (this.XmiProperties.Count < 2)
                {
                    return null;
                }

                return this.XmiProperties[1];
            }
        }

        #endregion

        #region ...methods...

        private NamedCollection<XmiAttribute> LoadXmiProperties(string type)
        {
            if (!type.StartsWith("uml:"))
            {
                type = "uml:" + type;
            }

            NamedCollection<XmiAttribute> propertiesCollection = new NamedCollection<XmiAttribute>(this);
            string xPath = "//*[@association='" + this.Id + "']";
            XmlNodeList classNodeList = this.Element.SelectNodes(xPath);

            foreach (XmlNode classNode in classNodeList)
            {
                // Only ownedAttribute and ownedEnd nodes count; any other element carrying the
                // same association attribute is skipped.
                if (classNode.Name != XmiAttribute.ElementName && classNode.Name != "ownedEnd")
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(this.SelectedModelName))
                {
                    // The end is kept only if it sits somewhere inside a uml:Model with the
                    // selected name, which needs the uml prefix mapped in Manager.
                    XmlNode modelNode = classNode.SelectSingleNode("ancestor::uml:Model[@name='" + this.SelectedModelName + "']", Manager);

                    if (modelNode == null)
                    {
                        continue;
                    }
                }

                if (!string.IsNullOrEmpty(this.SelectedPackageName))
                {
                    // The same kind of ancestor check applies to the package: the end must lie
                    // inside a packagedElement carrying the selected name.
                    XmlNode modelNode = classNode.SelectSingleNode("ancestor::packagedElement[@name='" + this.SelectedPackageName + "']", Manager);

                    if (modelNode == null)
                    {
                        continue;
                    }
                }

                XmiAttribute xmiProperty = new XmiAttribute(this, (XmlElement)classNode, Manager);
                // Ends with neither a type attribute nor a type child holding an idref are
                // dropped, so they never count as source or destination.
                if (string.IsNullOrEmpty(xmiProperty.Type))
                {
                    XmlNode typeNode = classNode.SelectSingleNode("type", this.Manager);
                    string typeRaw = GetTypeFromTypeNode(typeNode);
                    if (string.IsNullOrEmpty(typeRaw))
                        continue;
                    xmiProperty.Type = typeRaw;
                }
                propertiesCollection.Add(xmiProperty);
            }

            return propertiesCollection;
        }

        /// <summary>
        /// Returns null when the node is missing, has no attributes or lacks the attribute; the
        /// lookup matches the literal qualified name "xmi:idref", so it depends on the document
        /// using that prefix.
        /// </summary>
        private string GetTypeFromTypeNode(XmlNode node)
        {
            if (node == null || node.Attributes == null)
                return null;

            string attributeQName = "xmi:idref";
            XmlAttribute attribute = node.Attributes[attributeQName];
            if (attribute == null)
                return null;
            return attribute.Value;
        }

        public void ApplyAssociation(IDictionary<string, XmiObject> classes)
        {
            ApplyAssociation(classes, false);
        }

        public void ApplyAssociation(IDictionary<string, XmiObject> classes, bool isUModelExport)
        {
            // Only a null dictionary throws. Every other gap silently leaves both classes
            // unlinked: a missing end, an empty type, or a type id not in the dictionary.
            if (classes == null)
            {
                throw new ArgumentNullException("classes");
            }

            if (this.SourceProperty == null || this.DestinationProperty == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(this.SourceProperty.Type) || string.IsNullOrEmpty(this.DestinationProperty.Type))
            {
                return;
            }

            XmiObject sourceType;
            if (!classes.TryGetValue(this.SourceProperty.Type, out sourceType))
            {
                return;
            }

            XmiObject destinationType;
            if (!classes.TryGetValue(this.DestinationProperty.Type, out destinationType))
            {
                return;
            }

            // The pairs cross over: the destination class receives (source end, source class) and
            // the source class receives (destination end, destination class). For example, with
            // ends typed Customer and Order, Order gets (end 0, Customer) and Customer gets (end
            // 1, Order), so each table gains a foreign-key column to the other. Calling this again
            // appends the pairs a second time.
            Pair<XmiAttribute, XmiObject> pair1 = new Pair<XmiAttribute, XmiObject>(this.SourceProperty, sourceType);
            destinationType.Associations.Add(pair1);

            Pair<XmiAttribute, XmiObject> pair2 = new Pair<XmiAttribute, XmiObject>(this.DestinationProperty, destinationType);
            sourceType.Associations.Add(pair2);
        }

        protected override string GetKey()
        {
            // Associations are keyed by their XMI id.
            return this.Id;
        }

        #endregion
    }
}
