/*
 * Presents the model's node tree, rooted at a Project, as an XPath document so that XPath can be
 * evaluated over it. Each Node is an element and its ChildNodes are its children. Its attribute
 * axis lists the node type's readable CLR properties first, then the attributes of the node's XML
 * Element. The position is held in _node, _propertyIndex and _attributeIndex, where -1 means "not
 * on one", and a non-negative _attributeIndex wins in every getter. Setting CurrentNode reloads
 * the property list and resets both indexes, so code that restores a position must set the node
 * first.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
namespace GalreTo.Model.CodeEditor
{
    internal class ModelXPathNavigator : XPathNavigator
    {
        private readonly Project _project;
        private Node _node;
        private int _attributeIndex;
        private List<PropertyInfo> _properties;
        private int _propertyIndex;
        private Node.SelectNodesOptions _options;
        private static object _syncRoot;
        private readonly NameTable _nameTable = new NameTable();
        /// <summary>
        /// A null node starts the navigator at the project root.
        /// </summary>
        public ModelXPathNavigator(Project project, Node node, Node.SelectNodesOptions options)
        {
            _options = options;
            _project = project;
            if (node == null)
            {
                CurrentNode = _project;
                return;
            }
            CurrentNode = node;
        }

        /// <summary>
        /// Used by Clone. CurrentNode is assigned before the indexes because its setter resets them
        /// to -1. The copy gets its own NameTable.
        /// </summary>
        internal ModelXPathNavigator(ModelXPathNavigator navigator)
        {
            CurrentNode = navigator._node;
            _project = navigator._project;
            _propertyIndex = navigator._propertyIndex;
            _attributeIndex = navigator._attributeIndex;
            _options = navigator._options;
        }
        private static Dictionary<System.Type, List<PropertyInfo>> _propertiesCache =
            new Dictionary<System.Type, List<PropertyInfo>>();

        /// <summary>
        /// Creates the lock object lazily. If two threads race, CompareExchange stores only the
        /// first object and both return that one, so every caller locks the same instance.
        /// </summary>
        private static object SyncRoot
        {
            get
            {
                if (_syncRoot == null)
                {
                    object syncRoot = new object();
                    System.Threading.Interlocked.CompareExchange(ref _syncRoot, syncRoot, null);
                }
                return _syncRoot;
            }
        }
        /// <summary>
        /// Returns the cached list for the type when one exists. Otherwise it builds a new list of
        /// the properties, selected by binding flags fetched through Handler, that have a getter.
        /// Only CanRead properties are kept, since Value calls GetValue on them.
        /// </summary>
        private static List<PropertyInfo> GetReadableProperties(System.Type type)
        {
            List<PropertyInfo> properties;
            lock (SyncRoot)
            {
                if (_propertiesCache.TryGetValue(type, out properties))
                {
                    return properties;
                }
                properties = new List<PropertyInfo>();
                foreach (PropertyInfo property in
                type.GetProperties(
                    (BindingFlags)Handler.GetValue<int>(3172, Assembly.GetExecutingAssembly())))
                {
                    if (property.CanRead)
                    {
                        properties.Add(property);
                    }
                }
            }
            return properties;
        }
        public Node CurrentNode
        {
            get
            {
                return _node;
            }
            // Assigning the current node again does nothing and keeps the indexes. A new node must
            // be non-null, because its type is read.
            private set
            {
                if (value == _node)
                {
                    return;
                }
                _node = value;
                _properties = GetReadableProperties(_node.GetType());
                _propertyIndex = -1;
                _attributeIndex = -1;
            }
        }

        /// <summary>
        /// Valid only while _propertyIndex is non-negative. At -1 the list indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public PropertyInfo CurrentProperty
        {
            get
            {
                return _properties[_propertyIndex];
            }
        }

        public override string BaseURI
        {
            get
            {
                if (_attributeIndex >= 0)
                {
                    return _node.Element.Attributes[_attributeIndex].BaseURI;
                }
                return string.Empty;
            }
        }

        public override XPathNavigator Clone()
        {
            return new ModelXPathNavigator(this);
        }

        /// <summary>
        /// Always false, so no element is ever reported as empty, even one without children.
        /// </summary>
        public override bool IsEmptyElement
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Two positions match only for another ModelXPathNavigator over the same project, on the
        /// same node reference, with both indexes equal.
        /// </summary>
        public override bool IsSamePosition(XPathNavigator other)
        {
            ModelXPathNavigator navigator = other as ModelXPathNavigator;
            if (navigator == null)
            {
                return false;
            }
            return
                _project == navigator._project
                && _node == navigator._node
                && _propertyIndex == navigator._propertyIndex
                && _attributeIndex == navigator._attributeIndex;
        }

        /// <summary>
        /// Refuses navigators of another type or over another project and leaves this position
        /// unchanged. The node is set before the indexes, for the same reason as in the copy
        /// constructor.
        /// </summary>
        public override bool MoveTo(XPathNavigator other)
        {
            if (other == null)
            {
                return false;
            }
            ModelXPathNavigator navigator = other as ModelXPathNavigator;
            if (navigator == null || navigator._project != _project)
            {
                return false;
            }
            CurrentNode = navigator._node;
            _propertyIndex = navigator._propertyIndex;
            _attributeIndex = navigator._attributeIndex;
            return true;
        }

        /// <summary>
        /// Properties come before XML attributes. With at least one readable property this lands on
        /// property 0, otherwise on XML attribute 0. It fails only when both lists are empty.
        /// </summary>
        public override bool MoveToFirstAttribute()
        {
            if (_properties.Count == 0)
            {
                if (_node.Element.Attributes.Count == 0)
                {
                    return false;
                }
                _attributeIndex = 0;
                return true;
            }
            _propertyIndex = 0;
            return true;
        }

        public override bool MoveToFirstChild()
        {
            if (_node.ChildNodes.Count == 0)
            {
                return false;
            }
            CurrentNode = _node.ChildNodes[0];
            return true;
        }

        public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
        {
            return false;
        }

        /// <summary>
        /// The id is converted to a Guid and looked up through the project. An empty id, an id that
        /// converts to Guid.Empty, or an unknown Guid returns false without moving.
        /// </summary>
        public override bool MoveToId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            System.Guid guid = ConvertUtilities.ToGuid(id);
            if (guid != System.Guid.Empty)
            {
                Node n = _project.GetNode(guid);
                if (n != null)
                {
                    CurrentNode = n;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The Project is the root and has no siblings. Example: on the child at index 2 of a
        /// parent with 3 children, Count 3 &lt;= 3, so it returns false. At index 1 it moves to
        /// index 2.
        /// </summary>
        public override bool MoveToNext()
        {
            if (_node is Project)
            {
                return false;
            }
            int index = _node.ModelParent.ChildNodes.IndexOf(_node);
            if (index < 0)
            {
                return false;
            }
            if (_node.ModelParent.ChildNodes.Count <= index + 1)
            {
                return false;
            }
            CurrentNode = _node.ModelParent.ChildNodes[index + 1];
            return true;
        }

        /// <summary>
        /// Walks the combined attribute list. Inside the XML attributes it advances until the last
        /// one. Inside the properties it advances, and after the last property it switches to XML
        /// attribute 0. On the element itself _propertyIndex is -1, so this behaves like
        /// MoveToFirstAttribute.
        /// </summary>
        public override bool MoveToNextAttribute()
        {
            if (_attributeIndex >= 0)
            {
                if (_node.Element.Attributes.Count <= _attributeIndex + 1)
                {
                    return false;
                }
                ++_attributeIndex;
                return true;
            }
            if (_properties.Count <= _propertyIndex + 1)
            {
                if (_node.Element.Attributes.Count == 0)
                {
                    return false;
                }
                // _propertyIndex keeps its last value here. The non-negative _attributeIndex
                // overrides it in every getter.
                _attributeIndex = 0;
                return true;
            }
            ++_propertyIndex;
            return true;
        }

        public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
        {
            return false;
        }

        public override bool MoveToParent()
        {
            // The parent of a property or XML attribute is the node that owns it.
            if (_attributeIndex >= 0 || _propertyIndex >= 0)
            {
                // Only the indexes are cleared. _node stays the same, so the property list is not
                // reloaded.
                _attributeIndex = -1;
                _propertyIndex = -1;
                return true;
            }
            if (_node is Project)
            {
                return false;
            }
            CurrentNode = _node.ModelParent;
            return true;
        }

        /// <summary>
        /// Mirrors MoveToNext: it fails on the root, on a node not found in its parent's
        /// ChildNodes, and on the first child.
        /// </summary>
        public override bool MoveToPrevious()
        {
            if (_node is Project)
            {
                return false;
            }
            int index = _node.ModelParent.ChildNodes.IndexOf(_node);
            if (index < 0)
            {
                return false;
            }
            if (index == 0)
            {
                return false;
            }
            CurrentNode = _node.ModelParent.ChildNodes[index - 1];
            return true;
        }

        /// <summary>
        /// Elements are named by Node.GetXPathName of their node type, properties by their CLR
        /// property name, and XML attributes by their own local name.
        /// </summary>
        public override string LocalName
        {
            get
            {
                if (_attributeIndex >= 0)
                {
                    return _node.Element.Attributes[_attributeIndex].LocalName;
                }
                if (_propertyIndex >= 0)
                {
                    return CurrentProperty.Name;
                }
                return Node.GetXPathName(_node.NodeType);
            }
        }

        public override string Name
        {
            get
            {
                if (_attributeIndex >= 0)
                {
                    return _node.Element.Attributes[_attributeIndex].Name;
                }
                return LocalName;
            }
        }

        /// <summary>
        /// Each navigator, including each clone, has its own NameTable.
        /// </summary>
        public override XmlNameTable NameTable
        {
            get
            {
                return _nameTable;
            }
        }

        public override string NamespaceURI
        {
            get
            {
                if (_attributeIndex >= 0)
                {
                    return _node.Element.Attributes[_attributeIndex].NamespaceURI;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The checks run in this order: XML attribute, then Project as Root, then property as
        /// Attribute, otherwise Element. So the project reports Root even while _propertyIndex is
        /// set.
        /// </summary>
        public override XPathNodeType NodeType
        {
            get
            {
                if (_attributeIndex >= 0)
                {
                    return XPathNodeType.Attribute;
                }
                if (_node is Project)
                {
                    return XPathNodeType.Root;
                }
                if (_propertyIndex >= 0)
                {
                    return XPathNodeType.Attribute;
                }
                return XPathNodeType.Element;
            }
        }

        public override string Prefix
        {
            get
            {
                if (_attributeIndex >= 0)
                {
                    return _node.Element.Attributes[_attributeIndex].Prefix;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// A property value is formatted with the project's culture and a format string fetched
        /// through Handler. If the getter or the formatting throws, the exception's message becomes
        /// the value. PropertyInfo.GetValue wraps getter exceptions in TargetInvocationException,
        /// so that wrapper's message is what appears. An element's value is its Name.
        /// </summary>
        public override string Value
        {
            get
            {
                if (_attributeIndex >= 0)
                {
                    return _node.Element.Attributes[_attributeIndex].Value;
                }
                string text;
                if (_propertyIndex >= 0)
                {
                    try
                    {
                        text = string.Format(_project.Culture, Handler.GetValue<string>(227, Assembly.GetExecutingAssembly()),
                            CurrentProperty.GetValue(_node, null));
                    }
                    catch (System.Exception ex)
                    {
                        text = ex.Message;
                    }
                }
                else
                {
                    return Name;
                }
                return text;
            }
        }
    }
}
