using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using GalreTo.Model.Packaging;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Base class for all model nodes.
    /// </summary>
    public abstract partial class Node
    {
        /// <summary>
        /// The fallback text is the node's own GetValue result when it implements IMessageValue,
        /// and ModelId otherwise. That fallback is handed to the overload below, which other types
        /// may override.
        /// </summary>
        public string GetMessageValue(string @class, CultureInfo culture)
        {
            IMessageValue value = this as IMessageValue;
            return GetMessageValue(@class, culture, value != null ? value.GetValue(@class, culture) : this.ModelId);
        }

        /// <summary>
        /// The lookup key is ModelUniqueId plus the message class and culture, and defaultValue is
        /// passed through to the Messages lookup unchanged.
        /// </summary>
        public virtual string GetMessageValue(string @class, CultureInfo culture, string defaultValue)
        {
            return this.Messages.GetMessageValue(this.ModelUniqueId, @class, culture, defaultValue);
        }

        /// <summary>
        /// Finds an element having the same node type and the same name.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="elementName">The tag name of the elements to match.</param>
        /// <param name="nodeType">The primary nodeType</param>
        /// <param name="defaultNodeType">The default node title type</param>
        /// <param name="parentElement">The elements which we are searching in.</param>
        /// <param name="element">The elements which we are searching for</param>
        /// <returns>The element found; null if no element could be found.</returns>
        internal static XmlElement FindNamedElement(Project project, string elementName, NodeType nodeType, NodeType defaultNodeType, XmlElement parentElement, XmlElement element)
        {
            // The reference element's name is computed with the same rules applied to each child
            // below, so the comparison is like for like. A null here means the element's own type
            // is not nodeType, so nothing could match.
            string name = Node.GetName(elementName, nodeType, defaultNodeType, element);
            if (name == null)
            {
                return null;
            }

            // Only direct children are scanned, in document order, and the first match is
            // returned. Unlike GetChildElements, this loop does not apply the IsEnabled filter.
            foreach (XmlNode xmlChildNode in parentElement.ChildNodes)
            {
                XmlElement xmlChildElement = xmlChildNode as XmlElement;
                if (xmlChildElement != null && name == Node.GetName(elementName, nodeType, defaultNodeType, xmlChildElement))
                {
                    return xmlChildElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the element's computed type, with defaultNodeType as fallback, differs
        /// from nodeType. Otherwise the name is the element's name attribute (after Nullify(true))
        /// if the tag equals elementName, else the element's qualified tag. For example, with
        /// elementName "column", &lt;column name="Id"/&gt; yields "Id" and &lt;Id/&gt; also yields
        /// "Id".
        /// </summary>
        public static string GetName(string elementName, NodeType nodeType, NodeType defaultNodeType, XmlElement element)
        {
            if (elementName == null)
            {
                throw new ArgumentNullException("elementName");
            }

            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            NodeType elementNodeType = Node.GetNodeType(element, defaultNodeType);
            if (elementNodeType != nodeType)
            {
                return null;
            }

            // default attribute name
            string newElementName = null;
            // Only elements whose tag is exactly elementName are identified by their name
            // attribute. Any other tag is identified by the tag itself.
            if (element.LocalName == elementName)
            {
                newElementName = XmlUtilities.GetAttribute(element, "name", (string)null).Nullify(true);
            }

            // use element name if attribute is still null
            if (newElementName == null)
            {
                // Name is the qualified name, so a prefixed tag such as "x:Id" does not equal an
                // unprefixed "Id".
                newElementName = element.Name;
            }

            return newElementName;
        }

        /// <summary>
        /// Finds an element having the same element name and attributes.
        /// </summary>
        /// <param name="parentElement">The parent element.</param>
        /// <param name="element">The element we want to have reference for attributes.</param>
        /// <param name="nodeType">The node type of the nodes we are going to returns.</param>
        /// <param name="defaultNodeType">The default node type if the specified node does not have one.</param>
        /// <param name="attributeNames">The attribute names to match.</param>
        /// <returns>The element found; null if no element could be found.</returns>
        internal static XmlElement FindElementWithSameAttributes(XmlElement parentElement, XmlElement element, NodeType nodeType, NodeType defaultNodeType, params object[] attributeNames)
        {
            // Candidates are the enabled children of the requested type, in document order. The
            // first one that HaveSameAttributes accepts (with true and the given attributeNames)
            // wins.
            IEnumerable<XmlElement> filtered = Node.GetChildElements(parentElement, nodeType, defaultNodeType);
            foreach (XmlElement child in filtered)
            {
                if (HaveSameAttributes(child, element, true, attributeNames))
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the enabled child elements having the specified node type.
        /// </summary>
        /// <param name="parentElement">The parent element.</param>
        /// <param name="nodeType">The node type of the nodes we are going to returns.</param>
        /// <param name="defaultNodeType">The default node type if the specified node does not have one.</param>
        /// <returns>The matching child elements.</returns>
        private static IEnumerable<XmlElement> GetChildElements(XmlElement parentElement, NodeType nodeType, NodeType defaultNodeType)
        {
            // Matches are collected into a list up front, so the caller iterates a snapshot rather
            // than the live ChildNodes collection.
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlNode xmlChildNode in parentElement.ChildNodes)
            {
                XmlElement child = xmlChildNode as XmlElement;
                if (child != null && Node.IsEnabled(child))
                {
                    NodeType childNodeType = Node.GetNodeType(child, defaultNodeType);
                    if (nodeType == childNodeType)
                    {
                        children.Add(child);
                    }
                }
            }

            return children;
        }

        /// <summary>
        /// Falls back to defaultValue when the element is null, has no parent, or its parent is not
        /// an XmlElement, as with a document's root element whose parent is the XmlDocument.
        /// </summary>
        public static NodeType GetParentNodeType(XmlElement element, NodeType defaultValue)
        {
            if (element != null && element.ParentNode != null)
            {
                XmlElement parentElement = element.ParentNode as XmlElement;
                if (parentElement != null)
                {
                    return Node.GetNodeType(parentElement, defaultValue);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Convenience wrapper for callers that do not need the package save option.
        /// </summary>
        public static NodeType GetNodeType(XmlElement element, NodeType defaultValue)
        {
            PackageSaveOption option;
            return Node.ComputeNodeType(element, defaultValue, out option);
        }

        /// <summary>
        /// Computes the element node type of the specified node.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <param name="saveOption">The package save option.</param>
        /// <returns>The element node type.</returns>
        internal static NodeType ComputeNodeType(XmlElement element, NodeType defaultValue, out PackageSaveOption saveOption)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Attributes are keyed by local name only, so a galreToNodeType or name attribute is
            // recognised with any prefix. If two attributes share a local name in different
            // namespaces, the later one in the collection wins.
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            XmlAttributeCollection attributeCollection = element.Attributes;
            foreach (XmlAttribute attribute in attributeCollection)
            {
                attributes[attribute.LocalName] = attribute.Value;
            }

            return Node.ComputeNodeType(element.LocalName, element.NamespaceURI, attributes, defaultValue, out saveOption);
        }

        /// <summary>
        /// Same wrapper as above for callers that hold a name, a namespace and an attribute map
        /// instead of an XmlElement.
        /// </summary>
        public static NodeType GetNodeType(string localName, string namespaceUri, IDictionary<string, string> attributes, NodeType defaultValue)
        {
            PackageSaveOption option;
            return Node.ComputeNodeType(localName, namespaceUri, attributes, defaultValue, out option);
        }

        /// <summary>
        /// Computes the element node type of the specified node.
        /// </summary>
        /// <param name="localName">The element local name.</param>
        /// <param name="namespaceUri">The element namespace URI.</param>
        /// <param name="attributes">The element attributes.</param>
        /// <param name="defaultValue">The default value to return.</param>
        /// <param name="saveOption">The package save option.</param>
        /// <returns>The element node type.</returns>
        internal static NodeType ComputeNodeType(string localName, string namespaceUri, IDictionary<string, string> attributes, NodeType defaultValue, out PackageSaveOption saveOption)
        {
            if (localName == null)
            {
                throw new ArgumentNullException("localName");
            }

            // Every return path keeps Normalized, except the final fallback to defaultValue, which
            // switches it to Free.
            saveOption = PackageSaveOption.Normalized;

            const string nodeTypelocalName = "galreToNodeType";
            string nodeTypeString;
            // An explicit galreToNodeType attribute overrides everything else. A value that
            // converts to Undefined, or fails to convert, falls through to the namespace-based
            // rules.
            if (attributes != null && attributes.TryGetValue(nodeTypelocalName, out nodeTypeString))
            {
                NodeType nodeType = ConvertUtilities.ChangeType(nodeTypeString, NodeType.Undefined);
                if (nodeType != NodeType.Undefined)
                {
                    return nodeType;
                }
            }

            // Schema elements are matched by exact, case-sensitive local name. A schema element
            // not listed here, such as "any" or "list", yields Undefined rather than defaultValue
            // and keeps the Normalized option.
            if (namespaceUri == "http://www.w3.org/2001/XMLSchema")
            {
                switch (localName)
                {
                    case "element":
                        return NodeType.Element;

                    case "attribute":
                        return NodeType.Attribute;

                    case "restriction":
                        return NodeType.Restriction;

                    case "sequence":
                        return NodeType.Sequence;

                    case "annotation":
                        return NodeType.Annotation;

                    case "documentation":
                        return NodeType.Documentation;

                    case "complexType":
                        return NodeType.ComplexType;

                    case "simpleType":
                        return NodeType.SimpleType;

                    case "maxLength":
                        return NodeType.MaxLength;

                    case "enumeration":
                        return NodeType.Enumeration;

                    case "pattern":
                        return NodeType.Pattern;

                    case "extension":
                        return NodeType.Extension;

                    case "field":
                        return NodeType.Field;

                    case "selector":
                        return NodeType.Selector;

                    case "appinfo":
                        return NodeType.AppInfo;

                    case "key":
                        return NodeType.Key;

                    case "unique":
                        return NodeType.Unique;

                    case "keyref":
                        return NodeType.KeyReference;

                    case "import":
                        return NodeType.Import;

                    case "schema":
                        return NodeType.Schema;

                    case "fractionDigits":
                        return NodeType.FractionDigits;

                    case "totalDigits":
                        return NodeType.TotalDigits;

                    case "group":
                        return NodeType.Group;

                    case "maxExclusive":
                        return NodeType.MaxExclusive;

                    case "maxInclusive":
                        return NodeType.MaxInclusive;

                    case "minExclusive":
                        return NodeType.MinExclusive;

                    case "minInclusive":
                        return NodeType.MinInclusive;

                    case "choice":
                        return NodeType.Choice;

                    case "minLength":
                        return NodeType.MinLength;

                    case "all":
                        return NodeType.All;

                    default:
                        return NodeType.Undefined;
                }
            }

            // A null or empty namespace is classified by name suffix, using string.EndsWith with
            // its default case-sensitive, culture-sensitive comparison.
            if (string.IsNullOrEmpty(namespaceUri))
            {
                string name;
                // The "enum" checks come before the "set" checks, and the local name is checked
                // before the name attribute. For example, <valueset name="colorenum"/> fails the
                // local-name "enum" test, passes the name-attribute "enum" test, and becomes
                // Enumeration before its "set" suffix is ever considered.
                if (localName.EndsWith("enum"))
                {
                    return NodeType.Enumeration;
                }

                if (attributes != null && attributes.TryGetValue("name", out name) && name != null && name.EndsWith("enum"))
                {
                    return NodeType.Enumeration;
                }

                if (localName.EndsWith("set"))
                {
                    return NodeType.Set;
                }

                if (attributes != null && attributes.TryGetValue("name", out name) && name != null && name.EndsWith("set"))
                {
                    return NodeType.Set;
                }

                // This is the only path that returns the caller's defaultValue, and the only one
                // that marks the element as Free for packaging.
                saveOption = PackageSaveOption.Free;
                return defaultValue;
            }
            else
            {
                // Any namespace other than XML Schema or none yields Unsupported, whatever
                // defaultValue was passed.
                return NodeType.Unsupported;
            }
        }

        /// <summary>
        /// Merges the content of this instance within the destination element and returns a value indicating
        /// whether the destination as been updated.
        /// </summary>
        /// <param name="destination"></param>
        /// <returns>true if destination has been updated; false otherwise.</returns>
        protected virtual bool MergeContent(Node destination)
        {
            return false;
        }

        /// <summary>
        /// Makes destination mirror source and returns true when something was written. Passing the
        /// same instance, or a null on either side, returns false and touches nothing.
        /// </summary>
        internal static bool MergeNodes(Node source, Node destination)
        {
            if (source == destination)
            {
                return false;
            }

            if (source == null || destination == null)
            {
                return false;
            }

            bool changed = false;

            // Attributes are matched by local name and namespace. A missing one is created in the
            // destination's own document, with the source's prefix and value. A differing value is
            // overwritten.
            foreach (XmlAttribute sourceAttribute in source.Element.Attributes)
            {
                XmlAttribute destinationAttribute = destination.Element.Attributes[sourceAttribute.LocalName, sourceAttribute.NamespaceURI];
                if (destinationAttribute == null)
                {
                    destinationAttribute = destination.Element.OwnerDocument.CreateAttribute(sourceAttribute.Prefix, sourceAttribute.LocalName, sourceAttribute.NamespaceURI);
                    destinationAttribute.Value = sourceAttribute.Value;
                    destination.Element.Attributes.Append(destinationAttribute);
                    changed = true;
                }
                else if (destinationAttribute.Value != sourceAttribute.Value)
                {
                    destinationAttribute.Value = sourceAttribute.Value;
                    changed = true;
                }
            }

            // The destination attributes are copied into a list first, because removing from the
            // live collection while enumerating it would disturb the loop. Any attribute the
            // source lacks is then removed.
            foreach (XmlAttribute attribute in new List<XmlAttribute>(System.Linq.Enumerable.Cast<XmlAttribute>(destination.Element.Attributes)))
            {
                if (source.Element.Attributes[attribute.LocalName, attribute.NamespaceURI] == null)
                {
                    destination.Element.RemoveAttribute(attribute.LocalName, attribute.NamespaceURI);
                    changed = true;
                }
            }

            // Both texts pass through Nullify(true) before they are compared. When they differ,
            // the raw source text, not the nullified form, is written with SetInnerText.
            string sourceText = GetText(source.Element);
            string destinationText = GetText(destination.Element);
            if (sourceText.Nullify(true) != destinationText.Nullify(true))
            {
                destination.SetInnerText(destination.Element, sourceText);
                changed = true;
            }

            List<Node> removedNodes = new List<Node>();
            List<Node> addedNodes = new List<Node>();
            foreach (Node childNode in source.ChildNodes)
            {
                if (!childNode.IsAutoGenerated)
                {
                    addedNodes.Add(childNode);
                }
            }

            foreach (Node childNode in destination.ChildNodes)
            {
                if (!childNode.IsAutoGenerated)
                {
                    bool found = false;
                    for (int i = 0; i < addedNodes.Count; i++)
                    {
                        Node candidate = addedNodes[i];
                        if (!candidate.IsAutoGenerated)
                        {
                            // Line info is ensured on both nodes before the IsEquivalent
                            // comparison.
                            childNode.EnsureLineInfo();
                            candidate.EnsureLineInfo();
                            if (childNode.IsEquivalent(candidate))
                            {
                                // Removing the entry and breaking at once keeps the index valid.
                                // It also lets each source child match at most one destination
                                // child: the first equivalent one in source order.
                                addedNodes.RemoveAt(i);

                                // A recursive merge happens only when the checksums differ. Equal
                                // checksums leave the destination subtree untouched.
                                if (childNode.ModelCheckSum != candidate.ModelCheckSum)
                                {
                                    Node.MergeNodes(candidate, childNode);
                                }

                                found = true;
                                break;
                            }
                        }
                    }

                    // A destination child with no equivalent source child is scheduled for
                    // removal.
                    if (!found)
                    {
                        removedNodes.Add(childNode);
                    }
                }
            }

            // Removals and additions wait until after the loop over destination.ChildNodes.
            // Appended nodes go after the surviving children, so with source [A,B,C] and
            // destination [B,D], B is kept, D is removed, and the result is [B,A,C].
            foreach (Node childNode in removedNodes)
            {
                destination.ChildNodes.Remove(childNode);
            }

            foreach (Node childNode in addedNodes)
            {
                destination.ChildNodes.Add(childNode);
            }

            bool result = source.MergeContent(destination);
            return changed || result;
        }

        /// <summary>
        /// Concatenates only the direct text, CDATA and significant-whitespace children, in order.
        /// Nested elements, comments and plain whitespace nodes are skipped, so
        /// &lt;a&gt;x&lt;![CDATA[y]]&gt;&lt;b&gt;z&lt;/b&gt;&lt;/a&gt; gives "xy". An element with
        /// no text gives an empty string, never null.
        /// </summary>
        private static string GetText(XmlElement element)
        {
            StringBuilder sb = new StringBuilder();
            foreach (XmlNode childNode in element.ChildNodes)
            {
                XmlText text = childNode as XmlText;
                if (text != null)
                {
                    sb.Append(text.Value);
                }
                else
                {
                    XmlCDataSection cdata = childNode as XmlCDataSection;
                    if (cdata != null)
                    {
                        sb.Append(cdata.Value);
                    }
                    else
                    {
                        XmlSignificantWhitespace whitespace = childNode as XmlSignificantWhitespace;
                        if (whitespace != null)
                        {
                            sb.Append(whitespace.Value);
                        }
                    }
                }
            }

            return sb.ToString();
        }
    }
}
