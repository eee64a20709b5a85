/*
 * Tracks the caret in an XML editor view, maps the XML node under it to an object in the loaded
 * project model, and shows that object's properties. The constructor subscribes to buffer and view
 * events through COM connection points and looks up the buffer's language service. Dispose undoes
 * those subscriptions. When the view gains focus or the caret changes line, UpdateSelection asks
 * the language service's parse tree for the node at the caret and wraps it in XmlEditorNode, which
 * builds an XPath-like path naming the node by its model attributes. That path is resolved to a
 * package part or a project node, and the property display is refreshed only when the resolved
 * object changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Class to handle line changes and notify interested parties
    /// </summary>
    internal class XmlLineEvents : IVsTextLinesEvents, IVsTextViewEvents, IDisposable
    {
        /// <summary>
        /// Each connection point is kept with its cookie so Dispose can unadvise exactly the
        /// subscriptions the constructor made. A null connection point means that subscription was
        /// never made or has already been undone.
        /// </summary>
        private IConnectionPoint _lineEventsConnectionPoint;
        private IConnectionPoint _viewEventsConnectionPoint;
        private uint _lineEventsCookie, _viewEventsCookie;
        private readonly IVsTextView _view;
        private readonly IVsWindowFrame _frame;
        private readonly IVsTextLines _lines;
        private readonly CfxNode _node;
        /// <summary>
        /// Last object passed to the properties display. UpdateSelection compares against it by
        /// reference, so repeated caret moves inside the same node don't refresh the display.
        /// OnKillFocus clears it so the next focus shows the properties again.
        /// </summary>
        private object _oldNode;
        /// <summary>
        /// Null when the service lookup returned nothing or returned an object that is not a
        /// LanguageService. In that case GetSelectedElement always yields null and no selection is
        /// ever made.
        /// </summary>
        private readonly LanguageService _languageService;

        public XmlLineEvents(CfxNode node, IVsWindowFrame frame, IVsCodeWindow window, IVsTextView view, IVsTextLines lines)
        { //This function attaches the events
            _frame = frame; _node = node;
            _view = view; _lines = lines;

            // advise for line events
            IConnectionPointContainer cpContainer = lines as IConnectionPointContainer;
            // A buffer that is not a connection point container simply gets no line-event
            // subscription. The view is handled the same way below.
            if (cpContainer != null)
            {
                Guid guid = typeof(IVsTextLinesEvents).GUID;
                cpContainer.FindConnectionPoint(ref guid, out _lineEventsConnectionPoint);
                _lineEventsConnectionPoint.Advise(this, out _lineEventsCookie);
            }

            // advise for view events
            cpContainer = view as IConnectionPointContainer;
            if (cpContainer != null)
            {
                Guid guid = typeof(IVsTextViewEvents).GUID;
                cpContainer.FindConnectionPoint(ref guid, out _viewEventsConnectionPoint);
                _viewEventsConnectionPoint.Advise(this, out _viewEventsCookie);
            }

            // The buffer's language service id is used as the service id in QueryService, asking
            // for its IVsLanguageInfo interface. The OLE service provider comes from the project
            // node's site. The raw pointer is turned into a managed object only when it is
            // non-zero.
            Guid serviceGuid;
            _lines.GetLanguageServiceID(out serviceGuid);

            Guid iidLanguageInfo = typeof(IVsLanguageInfo).GUID;
            IntPtr ptr;
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider sp = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)_node.ProjectNode.Site.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider));
            sp.QueryService(ref serviceGuid, ref iidLanguageInfo, out ptr);
            if (ptr != IntPtr.Zero)
            {
                this._languageService = Marshal.GetObjectForIUnknown(ptr) as LanguageService;
            }
        }

        #region IVsTextLinesEvents Members

        /// <summary>
        /// Buffer events are subscribed but both handlers are empty. Selection follows the view's
        /// caret-line and focus events instead.
        /// </summary>
        void IVsTextLinesEvents.OnChangeLineAttributes(int iFirstLine, int iLastLine)
        {
        }

        void IVsTextLinesEvents.OnChangeLineText(TextLineChange[] pTextLineChange, int fLast)
        {
        }

        #endregion

        /// <summary>
        /// Finds the XML element at the caret through three reflection calls: the source's
        /// non-public GetParseTree, then SearchForNodeAtPosition with the caret's line and column,
        /// then the XmlNode property of the result. Any step returning null ends the search with
        /// null. The editor node is wrapped and narrowed through Element, so a caret on an
        /// attribute or tag still yields the owning element.
        /// </summary>
        private XmlEditorNode GetSelectedElement()
        {
            if (this._languageService == null)
                return null;

            var source = this._languageService.GetSource(this._lines);
            if (source == null)
                return null;

            var parseTree = source.GetType().GetMethod("GetParseTree", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(source, null);
            if (parseTree == null)
                return null;

            int line, col;
            _view.GetCaretPos(out line, out col);
            var node = parseTree.GetType().InvokeMember("SearchForNodeAtPosition", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, parseTree, new object[] { line, col });
            if (node == null)
                return null;

            var xmlNode = node.GetType().InvokeMember("XmlNode", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, node, null);
            if (xmlNode == null)
                return null;

            var xmlEditorNode = new XmlEditorNode(xmlNode);
            return xmlEditorNode.Element;
        }

        /// <summary>
        /// Prefix shared by two members. M3Name emits "part=" plus a part's path, and
        /// UpdateSelection recognises paths that begin with a slash followed by this prefix.
        /// </summary>
        const string PartToken = "part=";

        /// <summary>
        /// Each connection point is nulled after Unadvise, so calling Dispose a second time does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_lineEventsConnectionPoint != null)
            { _lineEventsConnectionPoint.Unadvise(_lineEventsCookie); _lineEventsConnectionPoint = null; }
            if (_viewEventsConnectionPoint != null)
            { _viewEventsConnectionPoint.Unadvise(_viewEventsCookie); _viewEventsConnectionPoint = null; }
        }

        /// <summary>
        /// Resolves the element at the caret to a model object and stores it in SelectedNode.
        /// Nothing happens while the view lacks focus. SelectedNode keeps its old value when no
        /// element is found or when the package or its project is missing. Exceptions are reported
        /// and then rethrown to the caller.
        /// </summary>
        void UpdateSelection()
        {
            if (!HasFocus)
                return;
            try
            {
                XmlEditorNode selectedElement = GetSelectedElement();
                if (selectedElement == null || this._node.ProjectNode.Package == null || this._node.ProjectNode.Package.Project == null)
                    return;

                string m3path = selectedElement.M3Path;
                // An empty or null path clears the selection instead of keeping the previous one.
                if (string.IsNullOrEmpty(m3path))
                {
                    SelectedNode = null;
                }
                else if (m3path.StartsWith("/part="))
                {
                    // Skipping the prefix length plus one removes the leading slash and "part=".
                    // For example, "/part=Models/Sales.xml" becomes "Models/Sales.xml".
                    string path = m3path.Substring(PartToken.Length + 1);
                    GalreTo.Model.Common.Packaging.Part part = null;
                    // Parts are matched first by absolute file path and then, failing that, by
                    // relative path, both ignoring case. When neither matches, SelectedNode
                    // becomes null.
                    foreach (GalreTo.Model.Common.Packaging.Part p in this._node.ProjectNode.Package.Parts)
                    {
                        if (String.Compare(p.AbsoluteFilePath, path, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            part = p;
                            break;
                        }
                    }
                    if (part == null)
                    {
                        foreach (GalreTo.Model.Common.Packaging.Part p in this._node.ProjectNode.Package.Parts)
                        {
                            if (String.Compare(p.RelativePath, path, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                part = p;
                                break;
                            }
                        }
                    }
                    SelectedNode = part;
                }
                else
                {
                    // Trailing slashes appear when the innermost step is empty, which happens for
                    // Culture nodes and configuration elements. For example, "/entity[@Name='A']/"
                    // becomes "/entity[@Name='A']". A lone "/" is left alone so it still addresses
                    // the root.
                    if (m3path != "/")
                    {
                        while (m3path.EndsWith("/"))
                            m3path = m3path.Substring(0, m3path.Length - 1);
                    }

                    // Each {0} in the path is replaced by the project's default namespace. Other
                    // braces, such as those in attribute values, are kept as they are.
                    SelectedNode = this._node.ProjectNode.Package.Project.SelectSingleNode(m3path.Replace("{0}", this._node.ProjectNode.Package.Project.DefaultNamespace));
                }

                // The comparison is by reference, so a different but equal object still counts as
                // a change. Going from a non-null selection to null also triggers a refresh.
                if (!ReferenceEquals(_oldNode, SelectedNode))
                {
                    _oldNode = SelectedNode;
                    VsUtilities.ShowProperties(this._node.ProjectNode.Package.Project, this._frame, ModelFilteredTypeDescriptor.Wrap(SelectedNode));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        /// <summary>
        /// Fires an event when the caret is moved between lines
        /// </summary>
        void IVsTextViewEvents.OnChangeCaretLine(IVsTextView view, int iNewLine, int iOldLine)
        {
            // Only line changes reach this handler, so moving the caret along the same line
            // doesn't re-resolve the selection.
            UpdateSelection();
        }

        /// <summary>
        /// Object last resolved from the caret: a package part, the result of the project's
        /// SelectSingleNode, or null. It stays unchanged when UpdateSelection exits early.
        /// </summary>
        public object SelectedNode
        { get; private set; }

        /// <summary>
        /// Starts false, so no selection is made until the view first reports OnSetFocus.
        /// </summary>
        public bool HasFocus
        { get; private set; }

        // other events not used
        void IVsTextViewEvents.OnChangeScrollInfo(IVsTextView view, int iBar, int iMinUnit, int iMaxUnits, int iVisibleUnits, int iFirstVisibleUnit)
        {
        }

        void IVsTextViewEvents.OnKillFocus(IVsTextView view)
        {
            // Clearing the remembered node makes the next focus gain show the properties again,
            // even if the caret is still on the same node.
            _oldNode = null;
            HasFocus = false;
        }

        void IVsTextViewEvents.OnSetBuffer(IVsTextView view, IVsTextLines buffer)
        {
        }

        void IVsTextViewEvents.OnSetFocus(IVsTextView view)
        {
            // HasFocus must be set first because UpdateSelection returns at once when it is false.
            HasFocus = true;
            UpdateSelection();
        }

        /// <summary>
        /// Read-only wrapper over an XML editor node object that is reached only through
        /// reflection. The name, value, namespace, parent and attribute list are each read once per
        /// instance and cached. The reflected members themselves are cached in static fields shared
        /// by every instance. M3Name and M3Path turn the wrapped node into the path that
        /// UpdateSelection resolves against the model.
        /// </summary>
        [DebuggerDisplay("Name={LocalName} Type={NodeType} Parent={Parent} NamespaceUri={NamespaceUri}")]
        internal class XmlEditorNode
        {
            /// <summary>
            /// Underlying editor node. GetChildIndex also uses this reference to tell wrappers
            /// apart.
            /// </summary>
            private readonly object _xmlNode;

            // VS SDK: http://msdn.microsoft.com/en-us/library/bb165061.aspx

            internal enum XmlNodeType
            {
                /// <summary>
                /// Undefined is not read from the editor; it marks _nodeType as not yet fetched.
                /// The other members mirror the numbers the editor reports, which NodeType casts
                /// straight into this enum.
                /// </summary>
                Undefined = 65535,
                XmlDeclaration = 4001,
                XmlDocument = 4006,
                XmlElement = 4002,
                XmlEndTag = 4004,
                XmlStartTag = 4003
            }

            /// <summary>
            /// The editor node type is resolved once, from the assembly of the first object
            /// wrapped. Every later object must be assignable to that type, or an ArgumentException
            /// is thrown.
            /// </summary>
            public XmlEditorNode(object xmlNode)
            {
                if (xmlNode == null)
                    throw new ArgumentNullException("xmlNode");
                if (_xmlNodeType == null)
                    _xmlNodeType = AssemblyUtilities.GetType("Microsoft.XmlEditor.XmlNode", true, xmlNode.GetType().Assembly);
                if (!_xmlNodeType.IsAssignableFrom(xmlNode.GetType()))
                    throw new ArgumentException(null, "xmlNode");

                this._xmlNode = xmlNode;
            }

            private string _namespaceUri;
            private string _name;
            private string _value;
            private XmlNodeType _nodeType = XmlNodeType.Undefined;
            private GalreTo.Model.NodeType _modelNodeType;
            public XmlEditorNode _parent;
            private List<XmlEditorNode> _attributes;

            /// <summary>
            /// Maps the node to the element it belongs to. Declarations and elements return
            /// themselves, a document yields its document element, and a start or end tag yields
            /// its element. Any other node type falls back to the nearest element ancestor, and the
            /// result is null when there is none.
            /// </summary>
            public XmlEditorNode Element
            {
                get
                {
                    switch (this.NodeType)
                    {
                        case XmlNodeType.XmlDeclaration:
                        case XmlNodeType.XmlElement:
                            return this;

                        case XmlNodeType.XmlDocument:
                            {
                                object element = this._xmlNode.GetType().GetProperty("DocumentElement").GetValue(this._xmlNode, null);
                                return (element != null) ? new XmlEditorNode(element) : null;
                            }

                        case XmlNodeType.XmlStartTag:
                        case XmlNodeType.XmlEndTag:
                            {
                                object element = this._xmlNode.GetType().GetProperty("Element").GetValue(this._xmlNode, null);
                                return (element != null) ? new XmlEditorNode(element) : null;
                            }
                    }

                    return GetParentElement(this);
                }
            }

            /// <summary>
            /// Returns the first attribute whose local name matches and whose namespace equals the
            /// requested one, after both pass through the same Nullify call. The value is converted
            /// with ChangeType using defaultValue, and defaultValue is also returned when nothing
            /// matches. A null name throws.
            /// </summary>
            public T GetAttributeValue<T>(string name, string namespaceUri, T defaultValue)
            {
                if (name == null)
                    throw new ArgumentNullException("name");
                string ns = ConvertUtilities.Nullify(namespaceUri, true);
                foreach (XmlEditorNode attribute in this.Attributes)
                {
                    if (attribute.LocalName == name)
                    {
                        string attributens = ConvertUtilities.Nullify(attribute.NamespaceUri, true);
                        if (attributens == ns)
                        {
                            return ConvertUtilities.ChangeType<T>(attribute.Value, defaultValue);
                        }
                    }
                }
                return defaultValue;
            }

            /// <summary>
            /// Built once per wrapper, and only XmlElement nodes get entries, so every other node
            /// type has an empty list. Attributes are fetched by index from 0 to AttributeCount
            /// minus one, and null results are skipped.
            /// </summary>
            public List<XmlEditorNode> Attributes
            {
                get
                {
                    if (this._attributes == null)
                    {
                        this._attributes = new List<XmlEditorNode>();
                        if (this.NodeType == XmlNodeType.XmlElement)
                        {
                            // These lookups are taken from the runtime type of the first node that
                            // reaches this getter and are reused for all later nodes.
                            if (_attributeCountProp == null)
                                _attributeCountProp = this._xmlNode.GetType().GetProperty("AttributeCount");

                            int attributes = (int)_attributeCountProp.GetValue(this._xmlNode, null);
                            if (attributes > 0)
                            {
                                if (_getAttributeNode == null)
                                    _getAttributeNode = this._xmlNode.GetType().GetMethod("GetAttributeNode", new Type[] { typeof(int) });
                                for (int i = 0; i < attributes; i++)
                                {
                                    object attribute = _getAttributeNode.Invoke(this._xmlNode, new object[] { i });
                                    if (attribute != null)
                                    {
                                        this._attributes.Add(new XmlEditorNode(attribute));
                                    }
                                }
                            }
                        }
                    }
                    return this._attributes;
                }
            }

            /// <summary>
            /// Climbs Parent until it meets an element or a document. A document answers with its
            /// document element, and running out of parents yields null.
            /// </summary>
            private static XmlEditorNode GetParentElement(XmlEditorNode node)
            {
                if (node.Parent == null)
                    return null;
                if (node.Parent.NodeType == XmlNodeType.XmlDocument)
                    return node.Parent.Element;
                if (node.Parent.NodeType == XmlNodeType.XmlElement)
                    return node.Parent;
                return GetParentElement(node.Parent);
            }

            public string Value
            {
                get
                {
                    // A null LiteralValue is not cached, so the reflection call is repeated on
                    // each access for such a node. LocalName and NamespaceUri below behave the
                    // same way.
                    if (this._value == null)
                    {
                        if (_valueProp == null)
                            _valueProp = this._xmlNode.GetType().GetProperty("LiteralValue");
                        this._value = (string)_valueProp.GetValue(this._xmlNode, null);
                    }
                    return this._value;
                }
            }

            public string LocalName
            {
                get
                {
                    if (this._name == null)
                    {
                        if (_localNameProp == null)
                            _localNameProp = this._xmlNode.GetType().GetProperty("LocalName");
                        this._name = (string)_localNameProp.GetValue(this._xmlNode, null);
                    }
                    return this._name;
                }
            }

            public string NamespaceUri
            {
                get
                {
                    if (this._namespaceUri == null)
                    {
                        if (_namespaceUriProp == null)
                            _namespaceUriProp = this._xmlNode.GetType().GetProperty("NamespaceURI");
                        this._namespaceUri = (string)_namespaceUriProp.GetValue(this._xmlNode, null);
                    }
                    return this._namespaceUri;
                }
            }

            /// <summary>
            /// A missing parent is not cached. A found parent is wrapped once and the same wrapper
            /// is returned afterwards, so its own cached values are reused up the chain.
            /// </summary>
            public XmlEditorNode Parent
            {
                get
                {
                    if (this._parent == null)
                    {
                        if (_parentProp == null)
                            _parentProp = this._xmlNode.GetType().GetProperty("Parent");
                        object parent = _parentProp.GetValue(this._xmlNode, null);
                        if (parent == null)
                            return null;
                        this._parent = new XmlEditorNode(parent);
                    }
                    return this._parent;
                }
            }

            /// <summary>
            /// Looks for an attribute with the given local name and no namespace. On the first such
            /// match it appends a condition written with propertyName rather than the attribute
            /// name, and it returns whether one was added.
            /// </summary>
            bool AddM3AttributeIfExists(StringBuilder sb, string propertyName, string attributeName)
            {
                foreach (var att in this.Attributes)
                {
                    if (att.LocalName == attributeName)
                    {
                        string s = ConvertUtilities.Nullify(att.NamespaceUri, true);
                        if (s == null)
                        {
                            AddM3Attribute(sb, propertyName, att.Value);
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// The attribute name is derived from the property name through ConvertUtilities.Camel.
            /// Callers whose attribute name differs, such as the Editor case, use the
            /// three-argument overload.
            /// </summary>
            bool AddM3AttributeIfExists(StringBuilder sb, string propertyName)
            {
                return AddM3AttributeIfExists(sb, propertyName, ConvertUtilities.Camel(propertyName));
            }

            static void AddM3Attribute(StringBuilder sb, string name, string value)
            {
                if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                    sb.Append(" and ");
                sb.Append('@');
                sb.Append(name);
                sb.Append('=');
                sb.Append('\'');
                if (value != null)
                {
                    sb.Append(value.Replace("'", "''"));
                }
                sb.Append('\'');
            }

            /// <summary>
            /// Returns the unqualified defaultNamespace attribute of the nearest node, self or
            /// ancestor, that is a document node or is classified as Project. Returns null when the
            /// climb runs out of parents first.
            /// </summary>
            string GetDefaultNamespace()
            {
                if (this.NodeType == XmlNodeType.XmlDocument || this.ModelNodeType == GalreTo.Model.NodeType.Project)
                {
                    return GetAttributeValue<string>("defaultNamespace", null, null);
                }

                if (this.Parent == null)
                    return null;

                return this.Parent.GetDefaultNamespace();
            }

            /// <summary>
            /// Builds the path step for this node, or returns null when there is nothing to
            /// identify it by. Nodes in the namespace tested first are named through their model
            /// node type and selected attributes. Other nodes are read as shorthand, where element
            /// names stand for entity, enumeration or member names. The step has the form
            /// "name[conditions]", or a bare name when there are no conditions, or the local name
            /// with conditions when only conditions exist.
            /// </summary>
            public string M3Name
            {
                get
                {
                    StringBuilder condition = new StringBuilder();
                    string xpathName = null;

                    if (this.NamespaceUri == "http://www.sytara.com/codefluent/2005/1")
                    {
                        switch (this.ModelNodeType)
                        {
                            case GalreTo.Model.NodeType.Entity:
                            case GalreTo.Model.NodeType.Enumeration:
                                {
                                    // The inherited default namespace is added only when a Name
                                    // condition was written and the element carries no Namespace
                                    // attribute of its own.
                                    if (AddM3AttributeIfExists(condition, "Name") && !AddM3AttributeIfExists(condition, "Namespace"))
                                    {
                                        string ns = GetDefaultNamespace();
                                        if (!string.IsNullOrEmpty(ns))
                                            AddM3Attribute(condition, "Namespace", ns);
                                    }
                                }
                                break;

                            // Project elements give just their local name with no conditions.
                            // M3Path treats the step "project" as the root.
                            case GalreTo.Model.NodeType.Project:
                                {
                                    xpathName = this.LocalName;
                                }
                                break;

                            case GalreTo.Model.NodeType.Element:
                                {
                                    AddM3AttributeIfExists(condition, "CategoryPath");
                                }
                                break;

                            case GalreTo.Model.NodeType.CustomEntity:
                            case GalreTo.Model.NodeType.Property:
                            case GalreTo.Model.NodeType.View:
                            case GalreTo.Model.NodeType.ViewProperty:
                            case GalreTo.Model.NodeType.HiddenProperty:
                            case GalreTo.Model.NodeType.EnumerationItem:
                            case GalreTo.Model.NodeType.Settings:
                            case GalreTo.Model.NodeType.ValidationRule:
                            case GalreTo.Model.NodeType.GrantRule:
                            case GalreTo.Model.NodeType.Connection:
                            case GalreTo.Model.NodeType.Group:
                            case GalreTo.Model.NodeType.Index:
                            case GalreTo.Model.NodeType.Parameter:
                            case GalreTo.Model.NodeType.Job:
                            case GalreTo.Model.NodeType.Method:
                                {
                                    AddM3AttributeIfExists(condition, "Name");
                                }
                                break;

                            case GalreTo.Model.NodeType.ViewMethod:
                            case GalreTo.Model.NodeType.Argument:
                                {
                                    AddM3AttributeIfExists(condition, "Name");
                                    AddM3AttributeIfExists(condition, "TypeName");
                                }
                                break;

                            case GalreTo.Model.NodeType.DataTypeArgument:
                                {
                                    AddM3AttributeIfExists(condition, "Name");
                                }
                                break;

                            case GalreTo.Model.NodeType.Localization:
                                {
                                    AddM3AttributeIfExists(condition, "Language");
                                }
                                break;

                            case GalreTo.Model.NodeType.Editor:
                                {
                                    // The condition is labelled EditorTypeName while its value
                                    // comes from the typeName attribute.
                                    AddM3AttributeIfExists(condition, "EditorTypeName", "typeName");
                                }
                                break;

                            case GalreTo.Model.NodeType.ClrAttribute:
                                {
                                    AddM3AttributeIfExists(condition, "ClrFullTypeName");
                                }
                                break;

                            case GalreTo.Model.NodeType.CustomMethod:
                            case GalreTo.Model.NodeType.ViewCustomMethod:
                            case GalreTo.Model.NodeType.ViewHandmadeMethod:
                                {
                                    // View custom and handmade methods are written as "method"
                                    // steps, filtered by name and by a MethodType condition
                                    // holding the model node type's name.
                                    if (this.ModelNodeType == GalreTo.Model.NodeType.ViewCustomMethod || this.ModelNodeType == GalreTo.Model.NodeType.ViewHandmadeMethod)
                                    {
                                        AddM3AttributeIfExists(condition, "Name");
                                        AddM3Attribute(condition, "MethodType", this.ModelNodeType.ToString());
                                        xpathName = "method";
                                    }

                                    // sort with indexes for same-attributes nodes (e.g. views)
                                    int index = -1;
                                    // GetChildIndex counts only earlier siblings with the same
                                    // local name, so the third same-named sibling gives
                                    // "position() = 3". A plain custom method has no other
                                    // condition, so it becomes its local name followed by
                                    // "[position() = 3]".
                                    if (this.Parent != null)
                                        index = this.Parent.GetChildIndex(this);

                                    if (index >= 0)
                                    {
                                        if (condition.Length > 0)
                                            condition.Append(" and ");
                                        condition.Append("position() = ");
                                        condition.Append(index);
                                    }
                                    else if (xpathName == null)
                                        xpathName = this.LocalName;
                                }
                                break;

                            case GalreTo.Model.NodeType.Culture:
                                // Returns an empty step rather than null so M3Path still produces
                                // a path. UpdateSelection trims the trailing slash this leaves.
                                return string.Empty;

                            case GalreTo.Model.NodeType.Part:
                                {
                                    // The part step is returned as is, without brackets. Directly
                                    // under the root it gives the "/part=" paths that
                                    // UpdateSelection looks for. When the path attribute is
                                    // missing, no conditions are set and the result is null.
                                    string path = GetAttributeValue<string>("path", null, null);
                                    if (path != null)
                                        return PartToken + path;
                                }
                                break;

                            case GalreTo.Model.NodeType.Section:
                                {
                                    AddM3AttributeIfExists(condition, "Name");
                                    AddM3AttributeIfExists(condition, "Class");
                                    AddM3AttributeIfExists(condition, "CultureName");
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Nodes outside that namespace are interpreted from their position. Direct
                        // children of the document or of a Project element become entities or
                        // enumerations named after the element. Children of recognised elements
                        // become members named after the element.
                        if (this.Parent != null)
                        {
                            // model root
                            if (this.Parent.NodeType == XmlNodeType.XmlDocument || this.Parent.ModelNodeType == GalreTo.Model.NodeType.Project)
                            {
                                // A local name ending in "Enum" is an enumeration named without
                                // that suffix, so "ColorEnum" becomes "enumeration[@Name='Color']"
                                // plus any namespace condition. Any other name is an entity with
                                // that exact name.
                                if (this.LocalName.EndsWith("Enum"))
                                {
                                    xpathName = "enumeration";
                                    AddM3Attribute(condition, "Name", this.LocalName.Substring(0, this.LocalName.Length - 4));
                                }
                                else
                                {
                                    xpathName = "entity";
                                    AddM3Attribute(condition, "Name", this.LocalName);
                                }

                                // An explicit Namespace attribute wins. Otherwise the inherited
                                // default namespace is used when it is non-empty.
                                if (!AddM3AttributeIfExists(condition, "Namespace"))
                                {
                                    string ns = GetDefaultNamespace();
                                    if (!string.IsNullOrEmpty(ns))
                                        AddM3Attribute(condition, "Namespace", ns);
                                }
                            }
                            else if (this.Parent.NodeType == XmlNodeType.XmlElement)
                            {
                                if (LocalName == "configuration")
                                    return string.Empty;

                                // The child's step name comes from Node.GetXPathName for the
                                // member type that fits the parent, and its Name condition is the
                                // child's own local name.
                                switch (this.Parent.ModelNodeType)
                                {
                                    case GalreTo.Model.NodeType.Entity:
                                        {
                                            xpathName = GalreTo.Model.Node.GetXPathName(GalreTo.Model.NodeType.Property); AddM3Attribute(condition, "Name", this.LocalName);
                                        }
                                        break;

                                    case GalreTo.Model.NodeType.Enumeration:
                                        {
                                            xpathName = GalreTo.Model.Node.GetXPathName(GalreTo.Model.NodeType.EnumerationItem); AddM3Attribute(condition, "Name", this.LocalName);
                                        }
                                        break;

                                    case GalreTo.Model.NodeType.CustomMethod:
                                        {
                                            xpathName = GalreTo.Model.Node.GetXPathName(GalreTo.Model.NodeType.Parameter); AddM3Attribute(condition, "Name", this.LocalName);
                                        }
                                        break;

                                    case GalreTo.Model.NodeType.View:
                                        {
                                            xpathName = GalreTo.Model.Node.GetXPathName(GalreTo.Model.NodeType.ViewProperty); AddM3Attribute(condition, "Name", this.LocalName);
                                        }
                                        break;

                                    // A parent of Unknown model type directly under the document
                                    // or a Project element is itself a shorthand entity or
                                    // enumeration. The child is therefore a property or an
                                    // enumeration item, depending on whether the parent's name
                                    // ends in "Enum".
                                    case GalreTo.Model.NodeType.Unknown:
                                        {
                                            if (this.Parent.Parent.NodeType == XmlNodeType.XmlDocument || this.Parent.Parent.ModelNodeType == GalreTo.Model.NodeType.Project)
                                            {
                                                if (this.Parent.LocalName.EndsWith("Enum"))
                                                {
                                                    xpathName = GalreTo.Model.Node.GetXPathName(GalreTo.Model.NodeType.EnumerationItem);
                                                }
                                                else
                                                {
                                                    xpathName = GalreTo.Model.Node.GetXPathName(GalreTo.Model.NodeType.Property);
                                                }

                                                AddM3Attribute(condition, "Name", this.LocalName);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    if (xpathName != null)
                    {
                        if (condition.Length == 0)
                            return xpathName;
                        return xpathName + "[" + condition + "]";
                    }

                    if (condition.Length == 0)
                        return null;

                    // arbitrary
                    return this.LocalName + "[" + condition + "]";
                }
            }

            /// <summary>
            /// Classified from the local name, the namespace and a dictionary mapping attribute
            /// local names to values, where a later attribute with the same local name overwrites
            /// an earlier one. A result of Unknown is not remembered, so such nodes are classified
            /// again on each access.
            /// </summary>
            private GalreTo.Model.NodeType ModelNodeType
            {
                get
                {
                    if (this._modelNodeType == GalreTo.Model.NodeType.Unknown)
                    {
                        var attributes = new Dictionary<string, string>();
                        foreach (XmlEditorNode attribute in this.Attributes)
                        {
                            attributes[attribute.LocalName] = attribute.Value;
                        }

                        this._modelNodeType = GalreTo.Model.Node.GetNodeType(this.LocalName, this.NamespaceUri, attributes, GalreTo.Model.NodeType.Unknown);
                    }
                    return this._modelNodeType;
                }
            }

            /// <summary>
            /// The editor's node type is read as an integer and cast into XmlNodeType. The value is
            /// cached after the first read.
            /// </summary>
            public XmlNodeType NodeType
            {
                get
                {
                    if (this._nodeType == XmlNodeType.Undefined)
                    {
                        this._nodeType = (XmlNodeType)(int)this._xmlNode.GetType().GetProperty("NodeType").GetValue(this._xmlNode, null);
                    }
                    return _nodeType;
                }
            }

            /// <summary>
            /// Example: with children named a, then b, then the child itself named a, the count
            /// becomes 2 on the first a, stays 2 on b, and 2 is returned for the child.
            /// </summary>
            public int GetChildIndex(XmlEditorNode child)
            {
                // The index is the XPath position: it starts at 1 and counts only the siblings
                // with the child's name.
                int index = 1;
                foreach (XmlEditorNode n in this.ChildNodes)
                {
                    // Nodes are matched by the reference of the wrapped node, and -1 means not found.
                    if (object.ReferenceEquals(n._xmlNode, child._xmlNode))
                        return index;
                    if (n.LocalName == child.LocalName)
                        index++;
                }
                return -1;
            }

            /// <summary>
            /// Re-read from the editor on each enumeration and yielded lazily. Entries that are
            /// null or not editor nodes are skipped, and _xmlNodeType is already set because some
            /// wrapper's constructor ran. The Item and Length accessors are taken from the first
            /// list type seen.
            /// </summary>
            public IEnumerable<XmlEditorNode> ChildNodes
            {
                get
                {
                    if (_childNodesProp == null)
                        _childNodesProp = this._xmlNode.GetType().GetProperty("Children");
                    var nodeList = _childNodesProp.GetValue(this._xmlNode, null);
                    if (nodeList != null)
                    {
                        if (_nodeListItemProp == null)
                        {
                            _nodeListItemProp = nodeList.GetType().GetProperty("Item");
                            _nodeListLengthProp = nodeList.GetType().GetProperty("Length");
                        }
                        int len = (int)_nodeListLengthProp.GetValue(nodeList, null);
                        for (int i = 0; i < len; i++)
                        {
                            object node = _nodeListItemProp.GetValue(nodeList, new object[] { i });
                            if (node != null && _xmlNodeType.IsAssignableFrom(node.GetType()))
                                yield return new XmlEditorNode(node);
                        }
                    }
                }
            }

            /// <summary>
            /// Joins the steps of this node and its ancestors with slashes, and a node with a null
            /// step has no path. The top node, and a node whose step is "project", map to "/", so
            /// children of the root get "/" plus their step. When a parent's path is null, string
            /// concatenation treats it as empty and the child's path starts again at "/". For
            /// example, an entity step under the project element yields "/entity[...]".
            /// </summary>
            public string M3Path
            {
                get
                {
                    string mn = this.M3Name;
                    if (mn == null)
                        return null;
                    if (this.Parent == null || this.M3Name == "project")
                        return "/";
                    string parentpath = this.Parent.M3Path;
                    return (parentpath == "/") ? "/" + mn : this.Parent.M3Path + "/" + mn;
                }
            }

            /// <summary>
            /// Reflection members shared by all wrappers. Each is filled the first time it is
            /// needed and never refreshed.
            /// </summary>
            static Type _xmlNodeType;
            static MethodInfo _getAttributeNode;
            static PropertyInfo _nodeListItemProp;
            static PropertyInfo _nodeListLengthProp;
            static PropertyInfo _attributeCountProp;
            static PropertyInfo _parentProp;
            static PropertyInfo _valueProp;
            static PropertyInfo _localNameProp;
            static PropertyInfo _namespaceUriProp;
            static PropertyInfo _childNodesProp;
        }
    }
}
