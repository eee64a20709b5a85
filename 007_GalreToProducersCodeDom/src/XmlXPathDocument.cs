using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Producers.CodeDom.Resources;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// The result of running an XML transformation file (".xtf"): an XML document whose content is
    /// merged into an existing XML file (a web.config, an app.config, a project file...).
    /// </summary>
    /// <remarks>
    /// <para>When the target document is empty, the whole transformation document (minus the
    /// instruction attributes) becomes the target.</para>
    /// <para>Otherwise each child element of the transformation root is one instruction, applied
    /// in document order. Instruction attributes are in the <see cref="NamespaceUri"/> namespace
    /// (prefix "xt" by convention):</para>
    /// <list type="bullet">
    /// <item><c>xt:xpath</c>: the target nodes the instruction applies to (an XPath evaluated on
    /// the target document; prefixes are resolved with the namespace declarations in scope on the
    /// instruction element). Without it, the instruction element itself is merged under the target
    /// root: it is appended unless an element with the same name and the same attributes is
    /// already there.</item>
    /// <item><c>xt:action</c>: what is done on each selected node. <c>add</c> (the default)
    /// appends copies of the instruction's child nodes; <c>addIfMissing</c> does the same only
    /// for the children that have no equal element (same name and attributes) under the selected
    /// node; <c>replace</c> replaces the selected node with the instruction's child nodes;
    /// <c>remove</c> removes the selected node; <c>setAttributes</c> copies the instruction
    /// element's other attributes onto the selected element.</item>
    /// </list>
    /// </remarks>
    public sealed class XmlXPathDocument : XmlDocument
    {
        /// <summary>
        /// The namespace of the instruction attributes.
        /// </summary>
        public const string NamespaceUri = "http://www.sytara.com/codefluent/producers.xmltransform/2005/1";

        /// <summary>
        /// The conventional prefix of <see cref="NamespaceUri"/>.
        /// </summary>
        public const string NamespacePrefix = "xt";

        /// <summary>
        /// Merges this document into a target document.
        /// </summary>
        /// <param name="target">The target document.</param>
        /// <returns>true if the target was changed; otherwise false.</returns>
        public bool InjectXml(XmlDocument target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            XmlElement root = DocumentElement;
            if (root == null)
            {
                return false;
            }

            if (target.DocumentElement == null)
            {
                target.AppendChild(ImportClean(target, root));
                return true;
            }

            bool changed = false;
            foreach (XmlNode node in new List<XmlNode>(ToList(root.ChildNodes)))
            {
                XmlElement instruction = node as XmlElement;
                if (instruction == null)
                {
                    continue;
                }

                if (Apply(target, instruction))
                {
                    changed = true;
                }
            }
            return changed;
        }

        private static bool Apply(XmlDocument target, XmlElement instruction)
        {
            string xpath = GetInstructionAttribute(instruction, "xpath");
            string action = GetInstructionAttribute(instruction, "action");
            if (string.IsNullOrEmpty(action))
            {
                action = "add";
            }

            switch (action.ToLowerInvariant())
            {
                case "add":
                case "addifmissing":
                case "replace":
                case "remove":
                case "setattributes":
                    break;

                default:
                    throw new CodeFluentCodeDomProducerException(SR.GetString("xmlTransformUnknownAction", action));
            }

            if (string.IsNullOrEmpty(xpath))
            {
                // no selection: the instruction element itself goes under the target root
                if (FindEqualChild(target.DocumentElement, instruction) != null)
                {
                    return false;
                }

                target.DocumentElement.AppendChild(ImportClean(target, instruction));
                return true;
            }

            XmlNamespaceManager manager = new XmlNamespaceManager(target.NameTable);
            AddNamespaces(manager, instruction);
            List<XmlNode> selected;
            try
            {
                selected = ToList(target.SelectNodes(xpath, manager));
            }
            catch (System.Xml.XPath.XPathException ex)
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString("xmlTransformInvalidXPath", xpath), ex);
            }

            bool changed = false;
            foreach (XmlNode node in selected)
            {
                switch (action.ToLowerInvariant())
                {
                    case "add":
                        foreach (XmlNode child in ToList(instruction.ChildNodes))
                        {
                            if (IsContent(child))
                            {
                                node.AppendChild(ImportClean(target, child));
                                changed = true;
                            }
                        }
                        break;

                    case "addifmissing":
                        foreach (XmlNode child in ToList(instruction.ChildNodes))
                        {
                            if (!IsContent(child))
                            {
                                continue;
                            }

                            XmlElement childElement = child as XmlElement;
                            if (childElement != null && FindEqualChild(node, childElement) != null)
                            {
                                continue;
                            }

                            node.AppendChild(ImportClean(target, child));
                            changed = true;
                        }
                        break;

                    case "replace":
                        if (node.ParentNode == null)
                        {
                            break;
                        }

                        foreach (XmlNode child in ToList(instruction.ChildNodes))
                        {
                            if (IsContent(child))
                            {
                                node.ParentNode.InsertBefore(ImportClean(target, child), node);
                            }
                        }
                        node.ParentNode.RemoveChild(node);
                        changed = true;
                        break;

                    case "remove":
                        XmlAttribute attribute = node as XmlAttribute;
                        if (attribute != null)
                        {
                            if (attribute.OwnerElement != null)
                            {
                                attribute.OwnerElement.Attributes.Remove(attribute);
                                changed = true;
                            }
                        }
                        else if (node.ParentNode != null)
                        {
                            node.ParentNode.RemoveChild(node);
                            changed = true;
                        }
                        break;

                    case "setattributes":
                        XmlElement element = node as XmlElement;
                        if (element == null)
                        {
                            break;
                        }

                        foreach (XmlAttribute att in instruction.Attributes)
                        {
                            if (IsInstructionAttribute(att))
                            {
                                continue;
                            }

                            if (element.GetAttribute(att.LocalName, att.NamespaceURI) != att.Value || !element.HasAttribute(att.LocalName, att.NamespaceURI))
                            {
                                element.SetAttribute(att.LocalName, att.NamespaceURI, att.Value);
                                changed = true;
                            }
                        }
                        break;

                }
            }
            return changed;
        }

        private static bool IsContent(XmlNode node)
        {
            // whitespace between instruction children is not copied
            return node.NodeType != XmlNodeType.Whitespace && node.NodeType != XmlNodeType.SignificantWhitespace;
        }

        private static string GetInstructionAttribute(XmlElement element, string localName)
        {
            XmlAttribute attribute = element.Attributes[localName, NamespaceUri];
            return attribute != null ? attribute.Value : null;
        }

        private static bool IsInstructionAttribute(XmlAttribute attribute)
        {
            if (attribute.NamespaceURI == NamespaceUri)
            {
                return true;
            }

            // the declaration of the instruction namespace itself
            return attribute.NamespaceURI == "http://www.w3.org/2000/xmlns/" && attribute.Value == NamespaceUri;
        }

        private static void AddNamespaces(XmlNamespaceManager manager, XmlNode node)
        {
            // declarations of the outer elements first, so inner ones win
            List<XmlElement> chain = new List<XmlElement>();
            for (XmlNode n = node; n != null; n = n.ParentNode)
            {
                XmlElement e = n as XmlElement;
                if (e != null)
                {
                    chain.Insert(0, e);
                }
            }

            foreach (XmlElement e in chain)
            {
                foreach (XmlAttribute att in e.Attributes)
                {
                    if (att.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                    {
                        continue;
                    }

                    string prefix = att.Prefix == "xmlns" ? att.LocalName : string.Empty;
                    if (prefix.Length > 0)
                    {
                        manager.AddNamespace(prefix, att.Value);
                    }
                }
            }
        }

        private static XmlElement FindEqualChild(XmlNode parent, XmlElement model)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element == null || element.LocalName != model.LocalName || element.NamespaceURI != model.NamespaceURI)
                {
                    continue;
                }

                bool same = true;
                foreach (XmlAttribute att in model.Attributes)
                {
                    if (IsInstructionAttribute(att) || att.NamespaceURI == "http://www.w3.org/2000/xmlns/")
                    {
                        continue;
                    }

                    if (!element.HasAttribute(att.LocalName, att.NamespaceURI) || element.GetAttribute(att.LocalName, att.NamespaceURI) != att.Value)
                    {
                        same = false;
                        break;
                    }
                }

                if (same)
                {
                    return element;
                }
            }
            return null;
        }

        private static XmlNode ImportClean(XmlDocument target, XmlNode node)
        {
            XmlNode imported = target.ImportNode(node, true);
            RemoveInstructionAttributes(imported);
            return imported;
        }

        private static void RemoveInstructionAttributes(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                return;
            }

            // Namespace declarations are dropped too: the elements keep their namespace URIs and
            // the writer declares what the target needs, so no redundant xmlns is left behind.
            foreach (XmlAttribute att in ToList(element.Attributes))
            {
                if (IsInstructionAttribute(att) || att.NamespaceURI == "http://www.w3.org/2000/xmlns/")
                {
                    element.Attributes.Remove(att);
                }
            }

            foreach (XmlNode child in element.ChildNodes)
            {
                RemoveInstructionAttributes(child);
            }
        }

        private static List<XmlNode> ToList(System.Collections.IEnumerable nodes)
        {
            List<XmlNode> list = new List<XmlNode>();
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    list.Add(node);
                }
            }
            return list;
        }

        private static List<XmlAttribute> ToList(XmlAttributeCollection attributes)
        {
            List<XmlAttribute> list = new List<XmlAttribute>();
            foreach (XmlAttribute att in attributes)
            {
                list.Add(att);
            }
            return list;
        }
    }
}
