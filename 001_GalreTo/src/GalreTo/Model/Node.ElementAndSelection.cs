using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.CodeDom.Compiler;
using System.IO;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using System.Globalization;
using System.Drawing.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Model.Common;
using System.Reflection;
using GalreTo.Model.Design;
using System.Diagnostics;
using GalreTo.Model.Common.Naming;
using System.Xml.XPath;
using GalreTo.Model.Packaging;

#pragma warning disable MED001 // Indentation mismatch.
namespace GalreTo.Model
{
	/// <summary>
	/// Represents a node in the code generation model.
	/// </summary>
    public abstract partial class Node : INodeInfo, IClassNameObject, ITraceable, IEquivalent<Node>, IDataErrorInfo, INotifyPropertyChanged, IChildNode, ICompatible, IProjectNode, IXmlElementOwner, IFormattable, IXmlLineInfo
    {
        #region InnerText

        /// <summary>
        /// Sets the text entry of an element. This method removes all the <see cref="System.Xml.XmlWhitespace"/>, <see cref="System.Xml.XmlSignificantWhitespace"/> and <see cref="System.Xml.XmlCDataSection"/> text nodes of the specified element to reduce the final document size.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="text">The text to set.</param>
        protected virtual void SetInnerText(XmlElement element, string text)
        {
            // Only the first XmlText child is kept and reused. Every other text-like child is
            // removed below, so the element ends with at most one text node holding the new value.
            XmlText textNode = null;
            foreach (XmlNode node in element.ChildNodes)
            {
                textNode = node as XmlText;
                if (textNode != null)
                {
                    break;
                }
            }

            foreach (XmlNode node in new List<XmlNode>(FilterNodes<XmlNode>(element.ChildNodes)))
            {
                // The retained text node is skipped so it survives the cleanup and can be updated
                // in place.
                if (!node.Equals(textNode))
                {
                    if (node as XmlText != null)
                    {
                        // The loop walks a copy of ChildNodes, so removing a child here does not
                        // end it before the siblings that follow.
                        node.ParentNode.RemoveChild(node);
                    }
                    else if (node as XmlCDataSection != null)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    else if (node as XmlWhitespace != null)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    else if (node as XmlSignificantWhitespace != null)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
            }

            // With no existing XmlText child, for example when the content was only a CDATA
            // section that was removed above, a new text node is appended after any remaining
            // child elements.
            if (textNode == null)
            {
                textNode = element.OwnerDocument.CreateTextNode(text);
                element.AppendChild(textNode);
            }
            else
            {
                textNode.Value = text;
            }
        }

        #endregion

        #region Element

        /// <summary>
        /// Mixes the Xml attributes.
        /// </summary>
        /// <param name="source">The source element.</param>
        /// <param name="target">The result element.</param>
        /// <param name="deep">if set to <c>true</c> apply mix to child elements otherwise <c>false</c>.</param>
        internal static void MixElements(XmlElement source, XmlElement target, bool deep)
        {
            // A null source or target makes the mix a no-op, which covers a property setter that
            // assigns a null element.
            if (source == null)
            {
                return;
            }
            if (target == null)
            {
                return;
            }
            if (source.HasAttributes)
            {
                foreach (XmlAttribute attribute in source.Attributes)
                {
                    // Attributes already on the target win. Only attributes missing on the target
                    // are copied from the source, matched by local name and namespace.
                    if (target.Attributes[attribute.LocalName, attribute.NamespaceURI] == null)
                    {
                        XmlUtilities.SetAttribute(target, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
                    }
                }
            }
            if (source.HasChildNodes)
            {
                foreach (XmlNode childNode in source.ChildNodes)
                {
                    switch (childNode.NodeType)
                    {
                        // Text, CDATA and comment children are always appended, never merged, so
                        // mixing twice into the same target duplicates them.
                        case XmlNodeType.CDATA:
                            XmlCDataSection cdataSection = target.OwnerDocument.CreateCDataSection(((XmlCDataSection)childNode).Data);
                            target.AppendChild(cdataSection);
                            break;
                        case XmlNodeType.Comment:
                            XmlComment comment = target.OwnerDocument.CreateComment(((XmlComment)childNode).Data);
                            target.AppendChild(comment);
                            break;
                        case XmlNodeType.Element:
                            // Child elements are copied only in deep mode, and each copy is itself
                            // deep-mixed into a freshly created element in the target document. In
                            // shallow mode only attributes, text, CDATA and comments are carried
                            // over.
                            if (deep)
                            {
                                XmlElement el = (XmlElement)childNode;
                                XmlElement resultEl = target.OwnerDocument.CreateElement(el.Prefix, el.LocalName, el.NamespaceURI);
                                MixElements(el, resultEl, true);
                                target.AppendChild(resultEl);
                            }
                            break;
                        case XmlNodeType.Text:
                            XmlText text = target.OwnerDocument.CreateTextNode(childNode.Value);
                            target.AppendChild(text);
                            break;
                        case XmlNodeType.Attribute:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the XML element.
        /// </summary>
        /// <value>The XML element.</value>
        [Category("Document Object Model")]
        [Browsable(false)]
        public virtual XmlElement Element
        {
            [DebuggerStepThrough]
            get
            {
                return _element;
            }
            internal set
            {
                // Assigning the same element does nothing and raises no PropertyChanged
                // notification.
                if (value != _element)
                {
                    XmlElement oldElement = _element;
                    _element = value;

                    // The previous element's attributes and text are merged shallowly into the new
                    // element, so values set on the old XML are preserved unless the new element
                    // already defines them.
                    if (oldElement != null)
                    {
                        // This dereferences the new element, so assigning null while an old
                        // element exists relies on MixElements returning early on a null target.
                        MixElements(oldElement, _element, false);
                    }

                    var project = InternalProject;
                    if (project != null)
                    {
                        project.EventsController.Register(value, this);
                    }

                    OnPropertyChanged("Element");
                }
            }
        }

        #endregion

        #region XmlDocument

        /// <summary>
        /// Creates the XPath navigator for this node.
        /// </summary>
        /// <param name="options">The options.</param>
        public virtual XPathNavigator CreateNavigator(SelectNodesOptions options)
        {
            // A node that is not attached to a project has no navigator, and SelectNodes then
            // yields nothing.
            if (Project == null)
            {
                return null;
            }

            return new GalreTo.Model.CodeEditor.ModelXPathNavigator(Project, this, options);
        }

        /// <summary>
        /// Selects the first <see cref="Node"/> matching the specified XPath expression.
        /// </summary>
        /// <param name="xpath">The XPath expression.</param>
        /// <returns>A <see cref="Node"/> instance.</returns>
        public Node SelectSingleNode(string xpath)
        {
            return SelectSingleNode(xpath, null);
        }

        /// <summary>
        /// Selects the first node matching the specified XPath expression.
        /// </summary>
        /// <param name="xpath">The XPath expression.</param>
        /// <param name="manager">The <see cref="XmlNamespaceManager"/> instance.</param>
        /// <returns>A <see cref="Node"/> instance.</returns>
        public Node SelectSingleNode(string xpath, XmlNamespaceManager manager)
        {
            return SelectSingleNode(xpath, manager, SelectNodesOptions.None);
        }

        /// <summary>
        /// Selects the first node matching the specified XPath expression.
        /// </summary>
        /// <param name="xpath">The XPath expression.</param>
        /// <param name="manager">The <see cref="XmlNamespaceManager"/> instance.</param>
        /// <param name="options">The selection options.</param>
        /// <returns>A <see cref="Node"/> instance.</returns>
        public Node SelectSingleNode(string xpath, XmlNamespaceManager manager, SelectNodesOptions options)
        {
            if (xpath == null) throw new ArgumentNullException("xpath");

            // Only the first result is taken. Because SelectNodes is lazy, the enumeration stops
            // after that first match.
            foreach (Node node in SelectNodes(xpath, manager, options))
            {
                return node;
            }
            return null;
        }

        /// <summary>
        /// Gets the XPath name.
        /// </summary>
        /// <param name="nodeType">Type of the node.</param>
        /// <returns>A XPath file.</returns>
        public static string GetXPathName(NodeType nodeType)
        {
            return ConvertUtilities.Camel(nodeType.ToString());
        }

        /// <summary>
        /// Returns the <see cref="Node"/> represented by the specified XPath expression.
        /// </summary>
        /// <param name="xpath">The XPath expression.</param>
        /// <returns>The list of <see cref="Node"/> instances represented by the specified XPath expression.</returns>
        public IEnumerable<Node> SelectNodes(string xpath)
        {
            return SelectNodes(xpath, null);
        }

        /// <summary>
        /// Returns the <see cref="Node"/> represented by the specified XPath expression.
        /// </summary>
        /// <param name="xpath">The XPath expression.</param>
        /// <param name="manager">The <see cref="XmlNamespaceManager"/> instance.</param>
        /// <returns>The list of <see cref="Node"/> instances represented by the specified XPath expression.</returns>
        public IEnumerable<Node> SelectNodes(string xpath, XmlNamespaceManager manager)
        {
            return SelectNodes(xpath, manager, SelectNodesOptions.None);
        }

        /// <summary>
        /// Returns the <see cref="Node"/> represented by the specified XPath expression.
        /// </summary>
        /// <param name="xpath">The XPath expression.</param>
        /// <param name="manager">The <see cref="XmlNamespaceManager"/> instance.</param>
        /// <param name="options">The selection options.</param>
        /// <returns>The list of <see cref="Node"/> instances represented by the specified XPath expression.</returns>
        public virtual IEnumerable<Node> SelectNodes(string xpath, XmlNamespaceManager manager, SelectNodesOptions options)
        {
            // The method is an iterator, so nothing here runs, not even the navigator creation,
            // until the result is enumerated. A null xpath therefore fails only when enumeration
            // begins.
            XPathNavigator navigator = CreateNavigator(options);
            if (navigator == null)
            {
                yield break;
            }

            XPathNodeIterator iterator = navigator.Select(xpath, manager);
            foreach (XPathNavigator item in iterator)
            {
                // XPath hits whose underlying object is not a Node, such as attributes or text,
                // are dropped from the results.
                Node node = item.UnderlyingObject as Node;
                if (node != null)
                {
                    yield return node;
                }
            }
        }

        #endregion

        #region Tracing Navigator

        /// <summary>
        /// Traces the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>A <see cref="string"/>.</returns>
        public static string Trace(object obj)
        {
            Node node = obj as Node;

            if (node == null)
            {
                if (obj == null)
                {
                    // Concatenating null yields just "{null}", so a null object is traced as
                    // "{null}" with no type name.
                    return TraceRangeCollection.Trace(obj + "{null}");
                }
                else
                {
                    return TraceRangeCollection.Trace(obj + " {" + obj.GetType().Name + "}");
                }
            }
            else
            {
                return node.Trace();
            }
        }

        /// <summary>
        /// Traces this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/>.
        /// </returns>
        public string Trace()
        {
            // The single-instance Trace writes only this node's own line through TraceNode, not
            // its children.
            using (StringWriter sw = new StringWriter())
            {
                using (IndentedTextWriter iw = new IndentedTextWriter(sw))
                {
                    TraceNode(iw);

                    return sw.ToString();
                }
            }
        }

        /// <summary>
        /// Traces The <see cref="Node"/>.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/> to write the trace under this node to.</param>
        public virtual void Trace(IndentedTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            TraceNode(writer);

            if (ChildNodes != null)
            {
                // Enumeration can fail with InvalidOperationException when the child collection
                // changes during generation. The trace is then cut short rather than thrown.
                try
                {
                    foreach (Node child in ChildNodes)
                    {
                        // Each child is indented one level deeper than its parent, and the level
                        // is restored after the child's whole subtree has been written.
                        writer.Indent++;
                        child.Trace(writer);
                        writer.Indent--;
                    }
                }
                catch (InvalidOperationException)
                {
                    // during generation, a collection can change...
                }
            }
        }

        /// <summary>
        /// Gets the display name of this node.
        /// </summary>
        /// <returns>the display name of this node.</returns>
        public virtual string GetDisplayName()
        {
            IDisplayNamedObject display = this as IDisplayNamedObject;

            // Each name source is wrapped in a try block so that a throwing getter falls through
            // to the next source. The order of preference is display name, then full name, then
            // plain name, and an empty string is returned when none applies.
            try
            {
                if (display != null)
                {
                    if (!string.IsNullOrEmpty(display.DisplayName))
                    {
                        return display.DisplayName;
                    }
                }
            }
            catch
            {
            }

            IFullNamedObject fullNamed = this as IFullNamedObject;

            try
            {
                if (fullNamed != null)
                {
                    if (!string.IsNullOrEmpty(fullNamed.FullName))
                    {
                        return fullNamed.FullName;
                    }
                }
            }
            catch
            {
            }

            INamedObject named = this as INamedObject;

            try
            {
                if (named != null)
                {
                    if (!string.IsNullOrEmpty(named.Name))
                    {
                        return named.Name;
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Traces this node.
        /// </summary>
        /// <param name="writer">A <see cref="IndentedTextWriter"/>.</param>
        public virtual void TraceNode(IndentedTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Each line starts with the hash code in eight hexadecimal digits, for example 255 is
            // written as 000000FF, so that distinct instances with equal names can be told apart.
            writer.Write(GetHashCode().ToString("X8"));
            writer.Write(' ');
            if (_modelUniqueShortId != null)
            {
                writer.Write(_modelUniqueShortId);
                writer.Write(' ');
            }
            writer.Write(NodeType);

            string name = GetDisplayName();

            if (!string.IsNullOrEmpty(name))
            {
                writer.Write(": ");
                writer.Write(name);
                writer.Write('.');
            }
        }

        #endregion

        #region Serialization


        #endregion

        #region Origin Name/Project

        /// <summary>
        /// Gets the origin name of a file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>A origin name for the specified <paramref name="filePath"/>.</returns>
        public static string GetOriginName(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");

            return Path.GetFileNameWithoutExtension(filePath);
        }

        /// <summary>
        /// Gets the origin name of the Project origin.
        /// </summary>
        /// <param name="project">The <see cref="Project"/>.</param>
        /// <param name="origin">The origin <see cref="ProjectPart"/>.</param>
        /// <returns>A origin name for the specified <paramref name="origin"/>.</returns>
        public static string GetOriginName(Project project, ProjectPart origin)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            if (origin == null)
            {
                return null;
            }

            return GetOriginName(origin.FilePath);
        }

        /// <summary>
        /// Gets the relative origin name of the Project origin.
        /// For example, you have a project where you defined a default namespace like MyCompany. This property will get every origin defined into the MyCompany default namespace and into subdefault namespace (like MyCompany.Data). So you can have source code directory named "Data" to define all your data types.
        /// </summary>
        /// <param name="projectDefaultNamespace">The project default namespace.</param>
        /// <param name="originName">The origin name.</param>
        /// <returns>A relative origin name for the Project.</returns>
        public static string GetRelativeOriginName(string projectDefaultNamespace, string originName)
        {
            if (projectDefaultNamespace == null)
            {
                throw new ArgumentNullException("projectDefaultNamespace");
            }

            if (originName == null)
            {
                return null;
            }

            string relativeOriginName = null;

            string lcOriginName = originName.ToLower(CultureInfo.CurrentCulture);
            string lcDefaultNamespace = projectDefaultNamespace.ToLower(CultureInfo.CurrentCulture);

            // The prefix test is case-insensitive under the current culture, and the origin must
            // be strictly longer than the namespace. For example, "MyCompany.Data" with namespace
            // "MyCompany" gives "Data", while "MyCompany" alone gives back "MyCompany".
            if (lcOriginName.Length > lcDefaultNamespace.Length && lcOriginName.Substring(0, lcDefaultNamespace.Length) == lcDefaultNamespace)
            {
                // Slicing the original string at the lowercased namespace length assumes that
                // lowercasing kept the length the same.
                relativeOriginName = originName.Substring(lcDefaultNamespace.Length);

                if (relativeOriginName.StartsWith("."))
                {
                    relativeOriginName = relativeOriginName.Substring(1);
                }
            }

            // An empty or whitespace-only remainder is treated as no match, so the full origin
            // name is returned.
            relativeOriginName = ConvertUtilities.Nullify(relativeOriginName, true);

            if (string.IsNullOrEmpty(relativeOriginName))
            {
                return originName; // Project namespace -> return origin name
            }

            return relativeOriginName;
        }

        /// <summary>
        /// Gets the relative origin name of the Project origin.
        /// For example, you have a project where you defined a default namespace like MyCompany. This property will get every origin defined into the MyCompany default namespace and into subdefault namespace (like MyCompany.Data). So you can have source code directory named "Data" to define all your data types.
        /// </summary>
        /// <param name="project">The <see cref="Project"/>.</param>
        /// <param name="originName">The origin name.</param>
        /// <returns>A relative origin name for the Project.</returns>
        public static string GetRelativeOriginName(Project project, string originName)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            return GetRelativeOriginName(project.DefaultNamespace, originName);
        }

        /// <summary>
        /// Gets the relative origin name of the this node.
        /// </summary>
        [Category("Document Object Model")]
        public string RelativeOriginName
        {
            get
            {
                // The value is cached once it is computed. Because a null result is not
                // remembered, the value is recomputed on each read while it stays null, and
                // nothing here refreshes it when Part changes.
                if (_relativeOriginName == null && !IsDetached)
                {
                    _relativeOriginName = GetRelativeOriginName(Project, OriginName);
                }

                return _relativeOriginName;
            }
        }

        /// <summary>
        /// Gets the origin name of the this node.
        /// </summary>
        [Category("Document Object Model")]
        public string OriginName
        {
            get
            {
                // The value is cached on first read while the node is attached, so later changes
                // to Part are not reflected by this getter.
                if (_originName == null && !IsDetached)
                {
                    _originName = GetOriginName(Project, Part);
                }

                return _originName;
            }
        }

        /// <summary>
        /// Gets or sets the part of this node.
        /// </summary>
        [Category("Model Storage")]
        [Editor(typeof(PartEditor), typeof(UITypeEditor))]
        [Description("The node storage part.")]
        [ModelLevel(ModelLevel.Needed)]
        public virtual ProjectPart Part
        {
            [DebuggerStepThrough]
            get
            {
                return _part;
            }

            set
            {
                // A project cannot be assigned to a part; only the exact Project type is rejected,
                // not its subclasses.
                if (GetType() == typeof(Project))
                {
                    throw new ArgumentException(null, "Part");
                }

                // Instances, producers and global messages are forced into the project's default
                // part for their kind whenever one exists. This overrides the value the caller
                // passed.
                if (GetType() == typeof(Instance) && Project != null && Project.DefaultInstancesPart != null)
                {
                    value = Project.DefaultInstancesPart;
                }
                if (GetType() == typeof(Producer) && Project != null && Project.DefaultProducersPart != null)
                {
                    value = Project.DefaultProducersPart;
                }
                Message message = this as Message;
                if (message != null && message.IsGlobal)
                {
                	if (Project != null)
                	{
	                	if (Project.DefaultGlobalMessagesPart != null)
	                	{
		                	value = Project.DefaultGlobalMessagesPart;
	                	}
                	}
                }

                // A surface may be assigned to a part only if it already lists this surface among
                // its nodes, or if it holds no other surface. A part that contains a different
                // surface is rejected.
                if (GetType() == typeof(Surface))
                {
                    if (value != _part)
                    {
                        if (value != null)
                        {
                            foreach (Node child in value.Nodes)
                            {
                                if (Equals(child))
                                {
                                    // When the part already contains this surface, only the field
                                    // and the XML storage are updated. The surface is not removed
                                    // from or re-added to any part's node list.
                                    _part = value;
                                    SetPart(Project, Element, _part);
                                    OnPropertyChanged("Part");
                                    return;
                                }
                                else if (child as Model.Design.Surface != null)
                                {
                                    throw new ArgumentException(null, "Part");
                                }
                            }
                        }

                        // The old part is detached before the field changes and the new part is
                        // attached after it. The version of each part is bumped so that both are
                        // seen as modified.
                        if (_part != null)
                        {
                            _part.RemoveNode(this);
                            _part.SetDirty();
                        }

                        _part = value;

                        SetPart(Project, Element, _part);

                        if (_part != null)
                        {
                            _part.SetDirty();
                            _part.AddNode(this);
                        }

                        OnPropertyChanged("Part");
                    }
                }
                else
                {
                    if (value != _part)
                    {
                        if (_part != null)
                        {
                            _part.RemoveNode(this);
                            _part.SetDirty();
                        }

                        _part = value;

                        if (_part != null)
                        {
                            _part.SetDirty();

                            // The node is listed in the new part only when its parent is the
                            // project, or when its parent is an entity whose own part differs from
                            // the new part. Otherwise the node is covered by its parent's part.
                            if (_nodeParent is Project || (_nodeParent is Entity && _nodeParent.Part != null && (value != _nodeParent.Part)))
                            {
                                _part.AddNode(this);
                            }
                        }

                        // With inference disabled, the part is propagated explicitly to an
                        // entity's set and to every child of a base type, because nothing else
                        // carries it down.
                        if (this.Project != null && this.Project.DisableInference)
                        {
                            if (this is BaseType baseType)
                            {
                                if (this is Entity entity && entity.Set != null)
                                {
                                    entity.Set.Part = this.Part;
                                }

                                baseType.ChildNodes.SetPart(value);
                            }
                        }

                        OnPropertyChanged("Part");
                    }
                }
            }
        }

        /// <summary>
        /// This sets the field without notification, bookkeeping or part-list changes. The Part
        /// setter handles all three.
        /// </summary>
        internal void SetPartField(ProjectPart part)
        {
            _part = part;
        }

        #endregion

        #region IKeyable Members

        /// <summary>
        /// Determines whether the specified node is a key node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        /// <c>true</c> if the specified node is a key node; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsKeyNode(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // KeyNode<> generic type declared
            Type baseType = node.GetType();
            Type type = baseType;
            // The walk starts at the base type, not the node's own type, so only a class derived
            // from KeyNode<T> counts as a key node, and KeyNode<T> itself does not. When object's
            // null base is reached, no KeyNode<T> is in the chain.
            do
            {
                type = type.BaseType;
                if (type == null)
                {
                    return false;
                }
            }
            while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(KeyNode<>));

            return true;
        }

        /// <summary>
        /// Gets the key of the specified.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The key.</returns>
        public static object GetKey(Node node)
        {
            return GetKey(node, true);
        }

        /// <summary>
        /// Gets the key of the specified.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The key.</returns>
        public static object GetKey(Node node, bool throwOnError)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // KeyNode<> generic type declared
            Type baseType = node.GetType();
            Type type = baseType;
            do
            {
                type = type.BaseType;
                if (type == null)
                {
                    if (throwOnError)
                    {
                        throw new ArgumentException(null, "node");
                    }
                    return null;
                }
            }
            while (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(KeyNode<>));

            // The key type is the single generic argument of the KeyNode<T> found in the base
            // chain. For example, a node deriving from KeyNode<string> yields IKeyable<string>.
            Type keyType = type.GetGenericArguments()[0];
            Type iKeyableOfKeyType = typeof(IKeyable<>).MakeGenericType(keyType);
            // Index 2 of the interface map picks the key getter of IKeyable<T> by position, not by
            // name. Reordering the members of IKeyable<T> would silently change which method is
            // invoked here.
            MethodInfo getKeyMethod = baseType.GetInterfaceMap(iKeyableOfKeyType).TargetMethods[2];

            // When throwOnError is set, reflection failures propagate to the caller. Otherwise any
            // exception from the key getter is swallowed and null is returned.
            if (throwOnError)
            {
                return getKeyMethod.Invoke(node, null);
            }

            try
            {
                return getKeyMethod.Invoke(node, null);
            }
            catch
            {
            }

            return null;
        }

        #endregion

        #region compatibility

        /// <summary>
        /// Gets or set the compatibility node flags.
        /// </summary>
        /// <value>
        /// A flag value.
        /// </value>
        [Browsable(false)]
        public virtual string CompatibilityFlags
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "compatibilityFlags", (string)null);
            }
            set
            {
                // Setting the raw string clears the cached flag set so that it is re-parsed from
                // the attribute on its next use.
                if (CompatibilityFlags != value)
                {
                    XmlUtilities.SetAttribute(Element, "compatibilityFlags", value);
                    _ids = null;
                }
            }
        }

        /// <summary>
        /// Sets the compatibility flag.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        void ICompatible.SetCompatibilityFlag(int code, bool enabled)
        {
            if (_ids == null)
            {
                // The cached flags are parsed with '|' as the separator, and they are written back
                // joined with the same '|', so a value with several flags re-parses the same way.
                _ids = ConvertUtilities.SplitToDistinctDictionary<int>(CompatibilityFlags, default(IEqualityComparer<int>), '|');
            }

            if (enabled) _ids.Add(code);
            else _ids.Remove(code);

            XmlUtilities.SetAttribute(Element, "compatibilityFlags", ConvertUtilities.Concatenate(_ids, "|"));
        }

        /// <summary>
        /// Determines whether [is compatibility flag enabled] [the specified code].
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="checkAscendency">if set to <c>true</c> the ancestors are checked.</param>
        /// <returns>
        /// 	<c>true</c> if [is compatibility flag enabled] [the specified code]; otherwise, <c>false</c>.
        /// </returns>
        bool ICompatible.IsCompatibilityFlagEnabled(int code, bool checkAscendency)
        {
            if (_ids == null)
            {
                _ids = ConvertUtilities.SplitToDistinctDictionary<int>(CompatibilityFlags, default(IEqualityComparer<int>), '|');
            }

            if (_ids.Contains(code))
            {
                return true;
            }

            // A node that is its own model parent stops the upward search, which avoids infinite
            // recursion.
            if (ModelParent == this)
            {
                return false;
            }

            // Without a model parent the search falls back to the project. checkAscendency is not
            // consulted here, so ancestors are always checked.
            if (ModelParent == null)
            {
                return Project != null && ((ICompatible)Project).IsCompatibilityFlagEnabled(code, true);
            }
            else
            {
                return ((ICompatible)ModelParent).IsCompatibilityFlagEnabled(code, true);
            }
        }

        internal static bool IsAnyCompatibilityFlagEnabled(int code, bool checkAscendency, params ICompatible[] compatibles)
        {
            if (compatibles == null || compatibles.Length == 0)
            {
                return false;
            }

            foreach (ICompatible compatible in compatibles)
            {
                if (compatible != null && compatible.IsCompatibilityFlagEnabled(code, checkAscendency))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region ProductionFlags

        [Category("Production")]
        [DisplayName("Production Flags")]
        [Description("Defines options for the production phase.")]
        [ModelValue(ProductionFlags.None)]
        [ModelLevel(ModelLevel.This)]
        public virtual ProductionFlags ProductionFlags
        {
            get
            {
                // ProductionFlags.None doubles as the not-loaded marker, so a node whose flags
                // really are None re-reads the XML attribute on every access.
                if (_productionFlags == ProductionFlags.None && !IsDetached)
                {
                    // The attribute is first parsed through the Enum overload and, if that yields
                    // None, parsed again through the generic overload as a second attempt.
                    _productionFlags = (ProductionFlags)XmlUtilities.GetAttribute(_element, "productionFlags", (string)null, (Enum)ProductionFlags.None);
                    if (_productionFlags == ProductionFlags.None)
                    {
                        _productionFlags = XmlUtilities.GetAttribute<ProductionFlags>(_element, "productionFlags", ProductionFlags.None);
                    }
                }

                return _productionFlags;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "productionFlags", value.ToString());
                _productionFlags = value;
            }
        }

        #endregion

        #region Error

        string IDataErrorInfo.Error
        {
            get
            {
                return Validate(null);
            }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return Validate(null, columnName); }
        }

        #endregion

        #region Compare

        internal static string GetElementTrace(XmlElement element)
        {
            if (element == null)
            {
                return MessageFormatter.Format("<null>");
            }

            string str;

            // ONLY OUTER
            str = element.CloneNode(false).OuterXml;

            if (string.IsNullOrEmpty(str))
            {
                return MessageFormatter.Format("<null>");
            }

            if (str.StartsWith("<["))
            {
                return MessageFormatter.Format("<null>");
            }

            return str;
        }

        private static string GetObjectName(object value)
        {
            string str;

            if (value as INamedObject != null)
            {
                str = ((INamedObject)value).Name;
            }
            else
            {
                str = ConvertUtilities.ChangeType<string>(value);
            }

            return str;
        }

        private static bool IsEnumerableOf(object value, Type itemType)
        {
            if (value == null)
            {
                return false;
            }

            foreach (Type oType in value.GetType().GetInterfaces())
            {
                if (oType.IsGenericType && oType.GetGenericTypeDefinition() == typeof(IEnumerable<>) && itemType.IsAssignableFrom(oType.GetGenericArguments()[0]))
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool IsEquivalent(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Nodes have the same type and name
            if (NodeType != node.NodeType)
            {
                return false;
            }

            if (GetType() != node.GetType())
            {
                return false;
            }

            // The check runs on the other node, but its type equals this node's type, so both
            // nodes are known to be key nodes before their keys are read.
            if (!IsKeyNode(node))
            {
                throw new CodeFluentInternalException();
            }

            // This node's key is read without throwing, and a null key makes the nodes
            // non-equivalent. The other node's key is read with throwing enabled, so a failing
            // getter on that side surfaces as an exception.
            object key = GetKey(this, false);

            if (key == null)
            {
                return false;
            }

            object otherKey = GetKey(node);

            // Equality is decided by the key's own Equals, so two distinct nodes with equal keys
            // count as equivalent.
            return key.Equals(otherKey);
        }

        internal static bool AreElementsEquivalent(XmlElement first, XmlElement second)
        {
            if (first == second)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Attributes are compared in both directions so that an attribute present on only one
            // side makes the elements differ. Namespace declarations are skipped on both sides, so
            // differing prefixes alone do not matter.
            foreach (XmlAttribute attribute in first.Attributes)
            {
                if (!XmlUtilities.IsNamespaceAttribute(attribute))
                {
                    XmlAttribute otherAttribute = second.Attributes[attribute.LocalName, attribute.NamespaceURI];
                    if (otherAttribute == null || otherAttribute.Value != attribute.Value)
                    {
                        return false;
                    }
                }
            }

            foreach (XmlAttribute attribute in second.Attributes)
            {
                if (!XmlUtilities.IsNamespaceAttribute(attribute))
                {
                    XmlAttribute otherAttribute = first.Attributes[attribute.LocalName, attribute.NamespaceURI];
                    if (otherAttribute == null || otherAttribute.Value != attribute.Value)
                    {
                        return false;
                    }
                }
            }

            // Inner text is compared after the attributes and before the child elements, so a text
            // mismatch returns early without the recursive child matching.
            string innerTextA = GetText(first);
            string innerTextB = GetText(second);

            if (innerTextA != innerTextB)
            {
                return false;
            }

            List<XmlElement> otherList = new List<XmlElement>(FilterNodes<XmlElement>(second.ChildNodes));
            bool exists;
            XmlElement other;
            // Each child of the first element must consume a distinct equivalent child of the
            // second, so duplicates are counted and child order is ignored. For example, children
            // (a, a) against (a, b) fail because the second 'a' finds no unmatched partner.
            foreach (XmlElement childNode in FilterNodes<XmlElement>(first.ChildNodes))
            {
                exists = false;
                for (int i = 0; i < otherList.Count; i++)
                {
                    other = otherList[i];
                    if (AreElementsEquivalent(childNode, other))
                    {
                        otherList.RemoveAt(i);
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    return false;
                }
            }

            // Any children of the second element left unmatched mean it has extra content, so the
            // elements are not equivalent even when every child of the first was found.
            return otherList.Count == 0;
        }

        internal static IEnumerable<T> FilterNodes<T>(System.Collections.IEnumerable nodes) where T : XmlNode
        {
            foreach (XmlNode xmlNode in nodes)
            {
                T typedXmlNode = xmlNode as T;
                if (typedXmlNode != null)
                {
                    yield return typedXmlNode;
                }
            }
        }

        #endregion

        #region INodeInfo Members

        /// <summary>
        /// Requests to import the Xml-serialized node fragment. Used for design only.
        /// </summary>
        /// <param name="element">The element.</param>
        public virtual bool ImportFragment(XmlElement element, ImportFragmentOptions options)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // Elements whose node type cannot be determined default to Property, which falls
            // through the switch and is reported as not imported.
            NodeType innerNodeType = GetNodeType(element, NodeType.Property);

            switch (innerNodeType)
            {
                case NodeType.Attribute:
                    // The current count is passed as the new item's position, so an imported
                    // attribute or message is appended at the end.
                    Attribute attribute = new Attribute(this, Attributes.Count, element);
                    Attributes.Add(attribute);
                    return true;
                case NodeType.Message:
                    Message message = new Message(this, Messages.Count, element);
                    Messages.Add(message);
                    return true;
            }

            return false;
        }

        #endregion
    }
}
