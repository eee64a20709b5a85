using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides an easy way to query object graphs using XPath.
    /// </summary>
    public class ObjectXPathNavigator : XPathNavigator
    {
        private Node _node;
        private readonly NameTable _nameTable = new NameTable();
        /// <summary>
        /// Keyed by reference identity, so two equal but distinct objects are both visited. It is
        /// shared by every node built from this navigator: Element.Get and MoveToFirstChild both
        /// record entries here, and an object already present is skipped.
        /// </summary>
        private readonly Hashtable _graph = new Hashtable(new ReferenceEqualityComparer());

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectXPathNavigator"/> class.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public ObjectXPathNavigator(object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            RootInstance = instance;
            // The whole tree is built eagerly here. Element.Get records every reachable object in
            // _graph as it goes, so each object appears at most once, under the first path that
            // reaches it.
            _node = Element.Get(_graph, null, instance.ToString(), instance);
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other">The other.</param>
        protected ObjectXPathNavigator(ObjectXPathNavigator other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Only the position and root are copied. The clone gets its own empty _graph and name
            // table, so MoveToFirstChild on a clone tracks visits separately from the original.
            _node = other._node;
            RootInstance = other.RootInstance;
        }

        /// <summary>
        /// Gets or sets the root instance.
        /// </summary>
        /// <value>
        /// The root instance.
        /// </value>
        public object RootInstance { get; private set; }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public object Instance
        {
            get
            {
                return _node.Instance;
            }
        }

        #region XPathNavigator Members

        /// <summary>
        /// Gets a value indicating whether the current node has any attributes.
        /// </summary>
        /// <value>
        /// true if the current node has any attributes; otherwise, false.
        /// </value>
        public override bool HasAttributes
        {
            get
            {
                var node = _node as Element;
                return node != null && node.Attributes.Count > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current node has any child nodes.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Xml.XPath.XPathNavigator"/> is on a node that has any child nodes; otherwise, false.
        /// </returns>
        public override bool HasChildren
        {
            get
            {
                return _node.Children.Count > 0;
            }
        }

        /// <summary>
        /// Gets the base URI of the current node.
        /// </summary>
        /// <returns>The location from which the node was loaded. Typically, the value returned is the fully resolved URI from which the node originated; however, the underlying XML parser may identify URIs by another method, such as partially resolving a URI or not resolving a URI at all.
        /// </returns>
        public override string BaseURI
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current node is an empty element.
        /// </summary>
        /// <value>
        /// true if the current node is an empty element; otherwise, false.
        /// </value>
        public override bool IsEmptyElement
        {
            get
            {
                return _node.Children.Count == 0;
            }
        }

        /// <summary>
        /// Gets the local name of the current node.
        /// </summary>
        /// <returns>The local name of the current node, or <see cref="F:System.String.Empty"/> for node types that do not have names such as system.the text node type.
        /// </returns>
        public override string LocalName
        {
            get
            {
                return _node.Name;
            }
        }

        /// <summary>
        /// Gets the qualified name of the current node.
        /// </summary>
        /// <returns>The qualified name of the current node, or <see cref="F:System.String.Empty"/> if the current node does not have a name.
        /// </returns>
        public override string Name
        {
            get
            {
                return _node.Name;
            }
        }

        /// <summary>
        /// Gets the namespace URI of the current node.
        /// </summary>
        /// <returns>The namespace URI of the current node. Keywords other than <see cref="F:System.String.Empty"/> include: string.Empty, which indicates that the XPathNavigator is positioned on a namespace node that has no name, or the current node does not have a namespace URI.
        /// </returns>
        public override string NamespaceURI
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the <see cref="XmlNameTable"/> associated with this implementation.
        /// </summary>
        /// <returns>The <see cref="XmlNameTable"/> object that provides an atomized string version of element names.
        /// </returns>
        public override XmlNameTable NameTable
        {
            get
            {
                return _nameTable;
            }
        }

        /// <summary>
        /// Gets the type of the current node.
        /// </summary>
        /// <returns>One of the <see cref="T:System.Xml.XPath.XPathNodeType"/> values.
        /// </returns>
        public override XPathNodeType NodeType
        {
            get
            {
                return _node.NodeType;
            }
        }

        /// <summary>
        /// Gets the prefix associated with the current node.
        /// </summary>
        /// <returns>The prefix associated with the current node, or <see cref="F:System.String.Empty"/> if there is no prefix.
        /// </returns>
        public override string Prefix
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the text value of the current node.
        /// </summary>
        /// <returns>A string that contains the text value of the current node.
        /// </returns>
        public override string Value
        {
            get
            {
                return _node.Value;
            }
        }

        /// <summary>
        /// Gets the current node's value as a <see cref="T:System.DateTime"/>.
        /// </summary>
        /// <returns>The current node's value as a <see cref="T:System.DateTime"/>.
        /// </returns>
        public override DateTime ValueAsDateTime
        {
            get
            {
                return base.ValueAsDateTime;
            }
        }

        /// <summary>
        /// Creates a new copy of the <see cref="T:System.Xml.XPath.XPathNavigator"/> object.
        /// </summary>
        /// <returns>A new <see cref="T:System.Xml.XPath.XPathNavigator"/> object that is identical to the original.
        /// </returns>
        public override XPathNavigator Clone()
        {
            return new ObjectXPathNavigator(this);
        }

        /// <summary>
        /// Determines whether the <paramref name="other"/> parameter specifies the same node as the current navigator.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Xml.XPath.XPathNavigator"/> to compare to the current node.</param>
        /// <returns>
        /// true if the navigators are positioned on the same node; otherwise, false.
        /// </returns>
        public override bool IsSamePosition(XPathNavigator other)
        {
            ObjectXPathNavigator navigator = other as ObjectXPathNavigator;
            if (navigator == null)
            {
                return false;
            }
            // Nodes are compared by reference. Two navigators over separately built trees of the
            // same root object are never at the same position.
            return (RootInstance == navigator.RootInstance && _node == navigator._node);
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the same position as the specified <see cref="T:System.Xml.XPath.XPathNavigator"/>.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Xml.XPath.XPathNavigator"/> positioned on the node that you want to move to.
        /// </param>
        /// <returns>
        /// true if successful; otherwise, false. If false, the position of the <see cref="T:System.Xml.XPath.XPathNavigator"/> is unchanged.
        /// </returns>
        public override bool MoveTo(XPathNavigator other)
        {
            ObjectXPathNavigator navigator = other as ObjectXPathNavigator;
            if (navigator == null)
            {
                return false;
            }
            // RootInstance and _node are taken from the other navigator, but _graph stays this
            // navigator's own.
            RootInstance = navigator.RootInstance;
            _node = navigator._node;
            return true;
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the first attribute of the current node.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:System.Xml.XPath.XPathNavigator"/> is successful in moving to the first attribute; otherwise, false. If false, the position of the <see cref="T:System.Xml.XPath.XPathNavigator"/> is unchanged.
        /// </returns>
        public override bool MoveToFirstAttribute()
        {
            Element element = _node as Element;
            if (element == null)
            {
                return false;
            }
            if (element.Attributes.Count == 0)
            {
                return false;
            }
            _node = element.Attributes[0];
            return true;
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the first child of the current node.
        /// </summary>
        /// <returns>
        /// true if the navigator is successful in moving to the first child node of the current node; otherwise, false, and the position of the navigator is unchanged.
        /// </returns>
        public override bool MoveToFirstChild()
        {
            Element element = _node as Element;
            if (element == null)
            {
                return false;
            }
            if (element.Children.Count == 0)
            {
                return false;
            }

            // Each child reached is recorded in this navigator's graph, and can be entered again
            // after moving back to the parent. Clones and the navigator that built the tree each
            // keep their own record.
            if (!_graph.ContainsKey(element.Children[0]))
            {
                _graph.Add(element.Children[0], null);
            }
            _node = element.Children[0];
            return true;
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the first namespace node that is consistent with the specified <see cref="T:System.Xml.XPath.XPathNamespaceScope"/>.
        /// </summary>
        /// <param name="namespaceScope">An <see cref="T:System.Xml.XPath.XPathNamespaceScope"/> value describing the namespace scope.
        /// </param>
        /// <returns>
        /// true if the <see cref="T:System.Xml.XPath.XPathNavigator"/> is successful in moving to the first namespace node consistent with the specified <see cref="T:System.Xml.XPath.XPathNamespaceScope"/>; otherwise, false. If false, the position of the <see cref="T:System.Xml.XPath.XPathNavigator"/> is unchanged, as well as the namespace scope.
        /// </returns>
        public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
        {
            return false;
        }

        /// <summary>
        /// Moves to the node that has an attribute of type ID whose value matches the specified string.
        /// </summary>
        /// <param name="id">A string representing the ID value of the node to which you want to move. This argument does not accept <see cref="F:System.String.Empty"/>, <see langword="null"/>, or an <see cref="F:System.Xml.XmlConvert.SchemaNonCDataString"/> such that <see cref="P:System.Xml.XPath.XPathNodeIterator.Current"/> returns <see langword="null"/> for its value.
        /// </param>
        /// <returns>
        /// true if an attribute node of type ID is found whose value matches the specified string and the <see cref="T:System.Xml.XPath.XPathNavigator"/> moves to the element node that owns the attribute; otherwise, false.
        /// </returns>
        public override bool MoveToId(string id)
        {
            return false;
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the next sibling node of the current node.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:System.Xml.XPath.XPathNavigator"/> successfully moves to the next sibling node; false if there are no more sibling nodes or if the <see cref="T:System.Xml.XPath.XPathNavigator"/> is on an attribute node.
        /// </returns>
        public override bool MoveToNext()
        {
            // For an attribute this follows the attribute chain, because attributes are linked
            // only to each other.
            Node sibling = _node.NextSibling;
            if (sibling == null)
            {
                return false;
            }
            _node = sibling;
            return true;
           
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the next attribute.
        /// </summary>
        /// <returns>
        /// true if the navigator is successful in moving to the next attribute; otherwise, false. If false, the position of the navigator is unchanged.
        /// </returns>
        public override bool MoveToNextAttribute()
        {
            Attribute att = _node as Attribute;
            if (att == null)
            {
                return false;
            }
            Attribute nextSibling = att.NextSibling;
            if( nextSibling == null )
            {
                return false;
            }
            _node = nextSibling;
            return true;
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the next namespace node with the specified namespace scope that is consistent with the specified <see cref="T:System.Xml.XPath.XPathNamespaceScope"/>.
        /// </summary>
        /// <param name="namespaceScope">An <see cref="T:System.Xml.XPath.XPathNamespaceScope"/> value describing the namespace scope.
        /// </param>
        /// <returns>
        /// true if the navigator is successful in moving to the next namespace node consistent with the specified <see cref="T:System.Xml.XPath.XPathNamespaceScope"/>; otherwise, false and the position of the <see cref="T:System.Xml.XPath.XPathNavigator"/> is unchanged.
        /// </returns>
        public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
        {
            return false;
        }

        /// <summary>
        /// Moves the <see cref="T:System.Xml.XPath.XPathNavigator"/> to the parent node of the current node.
        /// </summary>
        /// <returns>
        /// true if the navigator is successful in moving to the parent node of the current node; otherwise, false if there is no parent node or if the <see cref="T:System.Xml.XPath.XPathNavigator"/> is on an attribute node.
        /// </returns>
        public override bool MoveToParent()
        {
            // Attributes report their owning element as parent, so this also leaves an attribute.
            if (_node.Parent == null)
            {
                return false;
            }
            _node = _node.Parent;
            return true;
        }
        /// <summary>
        ///   Moves the <see cref="T:System.Xml.XPath.XPathNavigator" />  to the previous sibling node of the current node.
        /// </summary>
        /// <returns>
        ///   true if the <see cref="T:System.Xml.XPath.XPathNavigator" /> was successful in moving to the previous sibling node; otherwise, false if there is no previous sibling node or if the <see cref="T:System.Xml.XPath.XPathNavigator" /> is on an attribute node.
        /// </returns>
        public override bool MoveToPrevious()
        {
            Node previous = _node.PreviousSibling;
            if (previous == null)
            {
                return false;
            }
            _node = previous;
            return true;
        }

#endregion

        /// <summary>
        /// Selects a single node.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="xpath">The xpath.</param>
        public static object SelectSingleNode( object root, string xpath )
        {
            // Only the first result is taken. Because SelectNodes is lazy, the rest is never
            // enumerated. An empty match gives null.
            foreach (object node in SelectNodes(root, xpath))
                return node;
            return null;
        }

        /// <summary>
        /// Selects all the nodes matching the XPath expression.
        /// </summary>
        /// <param name="root">The root.</param>
        /// <param name="xpath">The xpath.</param>
        public static IEnumerable<object> SelectNodes( object root, string xpath)
        {
            if( root == null )
            {
                throw new ArgumentNullException( "root" );
            }

            if (xpath == null)
            {
                throw new ArgumentNullException("xpath");
            }

            // Building the navigator constructs the whole object tree, so the cost grows with the
            // size of the reachable graph on every call.
            ObjectXPathNavigator navigator = new ObjectXPathNavigator(root);
            XPathExpression expr = navigator.Compile(xpath);
            object eval = navigator.Evaluate(expr);
            
            // Node-set results become the underlying objects. Any other XPath result, such as a
            // number, string or boolean from an expression like count(...), comes back as one
            // item.
            XPathNodeIterator it = eval as XPathNodeIterator;
            if (it != null)
            {
                while (it.MoveNext())
                {
                    ObjectXPathNavigator iterNav = it.Current as ObjectXPathNavigator;
                    if (iterNav != null)
                    {
                        yield return iterNav.Instance;
                    }
                }
            }else
            {
                yield return eval;
            }
        }

        #region KeyValueTypeEnumerator

        /// <summary>
        /// Wraps any IEnumerable whose items expose Key and Value properties, such as an
        /// IEnumerable&lt;KeyValuePair&lt;K,V&gt;&gt;, as a non-generic dictionary enumerator.
        /// </summary>
        private class KeyValueTypeEnumerator : IDictionaryEnumerator
        {
            private IEnumerator _enumerator;
            public KeyValueTypeEnumerator( object value)
            {
                _enumerator = ((IEnumerable)value).GetEnumerator();
            }

            private PropertyInfo _keyProp;
            private PropertyInfo _valueProp;
            public DictionaryEntry Entry
            {
                get
                {
                    // The Key and Value properties are looked up once, from the first item, and
                    // reused for every later item. This assumes all items share one type.
                    if (_keyProp == null)
                    {
                        _keyProp = _enumerator.Current.GetType().GetProperty("Key");
                        _valueProp = _enumerator.Current.GetType().GetProperty("Value");
                    }

                    return new DictionaryEntry(_keyProp.GetValue(_enumerator.Current, null), _valueProp.GetValue(_enumerator.Current, null));
                }
            }

            public object Key
            {
                get { return Entry.Key; }
            }

            public object Value
            {
                get { return Entry.Value; }
            }


            public object Current
            {
                get { return Entry; }
            }

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Reset()
            {
                _enumerator.Reset();
            }
        }

        #endregion

        #region KeyValueTypeDictionary
        /// <summary>
        /// Only GetEnumerator is used, by DictionaryElement.Construct through foreach. It returns a
        /// single enumerator instance, so the wrapper can be walked only once.
        /// </summary>
        private class KeyValueTypeDictionary : IDictionary
        {
            private KeyValueTypeEnumerator _enumerator;
            public KeyValueTypeDictionary(object value)
            {
                _enumerator = new KeyValueTypeEnumerator(value);
            }

            public void Add(object key, object value)
            {
                throw new NotImplementedException();
            }

            public void Clear()
            {
                throw new NotImplementedException();
            }

            public bool Contains(object key)
            {
                throw new NotImplementedException();
            }

            public IDictionaryEnumerator GetEnumerator()
            {
                return _enumerator;
            }

            public bool IsFixedSize
            {
                get { throw new NotImplementedException(); }
            }

            public bool IsReadOnly
            {
                get { throw new NotImplementedException(); }
            }

            public ICollection Keys
            {
                get { throw new NotImplementedException(); }
            }

            public void Remove(object key)
            {
                throw new NotImplementedException();
            }

            public ICollection Values
            {
                get { throw new NotImplementedException(); }
            }

            public object this[object key]
            {
                get
                {
                    throw new NotImplementedException();
                }
                set
                {
                    throw new NotImplementedException();
                }
            }

            public void CopyTo(Array array, int index)
            {
                throw new NotImplementedException();
            }

            public int Count
            {
                get { throw new NotImplementedException(); }
            }

            public bool IsSynchronized
            {
                get { throw new NotImplementedException(); }
            }

            public object SyncRoot
            {
                get { throw new NotImplementedException(); }
            }

            /// <summary>
            /// Not reached by the foreach in DictionaryElement.Construct, because that loop binds
            /// to the public IDictionaryEnumerator GetEnumerator.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Node
        private abstract class Node
        {
            public Element Parent;
            public string Name;
            public object Instance;
            public Node NextSibling;
            public Node PreviousSibling;
            private List<Element> _children = new List<Element>();

            /// <summary>
            /// graph is accepted but not used here. Subclasses use it to build children.
            /// </summary>
            protected Node(Hashtable graph, Element parent, string name, object instance)
            {
                Parent = parent;
                Name = name;
                Instance = instance;
            }

            public IList<Element> Children
            {
                get
                {
                    return _children;
                }
            }

            /// <summary>
            /// Siblings are linked as children are appended. Children are always Elements, so an
            /// element's NextSibling and PreviousSibling never point to an attribute.
            /// </summary>
            public void AddChild(Element child)
            {
                Element last = LastOrDefault(_children);
                if (last != null)
                {
                    last.NextSibling = child;
                    child.PreviousSibling = last;
                }
                _children.Add(child);
            }

            public virtual string Value
            {
                get
                {
                    // Formats with string.Format, so a null Instance yields an empty string
                    // instead of throwing.
                    return string.Format("{0}", Instance);
                }
            }

            public static T LastOrDefault<T>(IList<T> list)
            {
                if (list == null || list.Count == 0)
                {
                    return default(T);
                }
                return list[list.Count - 1];
            }

            public abstract XPathNodeType NodeType { get; }
        }
        #endregion

        #region Element

        private abstract class Element : Node
        {
            private List<Attribute> _attributes = new List<Attribute>();

            protected Element(Hashtable graph, Element parent, string name, object instance)
                : base(graph, parent, name, instance)
            {
            }

            public IList<Attribute> Attributes
            {
                get
                {
                    return _attributes;
                }
            }

            public override XPathNodeType NodeType
            {
                get
                {
                    // Only the node built without a parent, the navigator's root, reports Root.
                    // Every other element reports Element.
                    if (Parent == null)
                    {
                        return XPathNodeType.Root;
                    }
                    return XPathNodeType.Element;
                }
            }

            public void AddAttribute(Attribute att)
            {
                Attribute last = LastOrDefault(_attributes);

                if (last != null)
                {
                    last.NextSibling = att;
                    att.PreviousSibling = last;
                }
                _attributes.Add(att);
            }


            /// <summary>
            /// Returns null for a null instance, one already in the graph, or a value-type instance
            /// equal to the instance of an ancestor element. Callers then skip the
            /// child entirely, so null properties and repeated references produce no element and no
            /// attribute.
            /// </summary>
            public static Element Get(Hashtable graph, Element parent, string name, object instance)
            {
                if (instance == null)
                {
                    return null;
                }
                if (graph.ContainsKey(instance))
                {
                    return null;
                }
                if (instance is ValueType)
                {
                    for (Element ancestor = parent; ancestor != null; ancestor = ancestor.Parent)
                    {
                        if (instance.Equals(ancestor.Instance))
                        {
                            return null;
                        }
                    }
                }
                // The instance is registered before its children are built, so a cycle back to it
                // stops here instead of recursing endlessly.
                graph.Add(instance, null);
                if (DictionaryElement.IsDictionaryType(instance))
                {
                    return new DictionaryElement(graph, parent, name, instance);
                }
                return new ObjectElement(graph, parent, name, instance);
            }
        }

        #endregion

        #region ObjectElement

        private class ObjectElement : Element
        {
            public ObjectElement(Hashtable graph, Element parent, string name, object instance)
                : base(graph, parent, name, instance)
            {
                Type t = instance.GetType();
                // An array's items become children that all carry the array's own name, for
                // example Items/Items, Items/Items. An array gets no attributes.
                if (t.IsArray)
                {
                    Construct(graph, name, (Array)instance);
                }else
                {
                    // Properties are read in the order reflection returns them. That order sets
                    // the child and attribute order seen by XPath.
                    foreach (PropertyInfo info in instance.GetType().GetProperties())
                    {
                        // Indexers are not filtered here. A call to GetValue with no arguments on
                        // one throws, and the catch below skips it.
                        if (!info.IsSpecialName && info.CanRead)
                        {
                            object value;
                            try
                            {
                                // A getter that throws skips only that property, not the whole
                                // object.
                                value = info.GetValue(instance, null);
                            }
                            catch
                            {
                                continue;
                            }
                            Element child = Element.Get(graph, this, info.Name, value);
                            if (child != null)
                            {
                                AddChild(child);
                                //Create attribute as well
                                Attribute att = new Attribute(graph, this, child.Name, child.Value);
                                AddAttribute(att);
                            }
                        }
                    }
                }
            }

            private void Construct(Hashtable graph, string name, Array instance)
            {
                // Only one-dimensional arrays are expanded. Multi-dimensional arrays become
                // elements with no children.
                if (instance.Rank != 1)
                {
                    return;
                }
                foreach (object item in instance)
                {
                    Element child = Element.Get(graph, this, name, item);
                    if (child != null)
                    {
                        AddChild(child);
                    }
                }
            }
        }
        #endregion

        #region DictionaryElement

        private class DictionaryElement : Element
        {
            public DictionaryElement( Hashtable graph, Element parent, string name, object dictionary )
                : base(graph, parent, name, dictionary)
            {
                IDictionary dico = dictionary as IDictionary;

                if (dico == null)
                {
                    // Covers non-IDictionary types that IsDictionaryType accepted because they
                    // enumerate KeyValuePair<,> items.
                    var dico2 = new KeyValueTypeDictionary(dictionary);
                    dico = dico2;
                }
                Construct(graph, dico);
            }

            private void Construct(Hashtable graph, IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    // Keys become element names through string.Format, so a null key gives an
                    // empty name. Distinct keys that format the same give same-named siblings.
                    Element child = Element.Get(graph, this, string.Format("{0}", entry.Key), entry.Value);
                    if (child != null)
                    {
                        AddChild(child);
                        //Create attribute as well
                        Attribute att = new Attribute(graph, this, child.Name, child.Value);
                        AddAttribute(att);
                    }
                }
            }

            /// <summary>
            /// Strings never reach the dictionary test for key/value pairs: they fail it and are
            /// handled as plain objects, and their readable properties become children.
            /// </summary>
            public static bool IsDictionaryType(object instance)
            {
                if (instance == null)
                {
                    return false;
                }
                if (instance is IDictionary)
                {
                    return true;
                }
                //Check if it's some other type of dictionary
                Type t = instance.GetType();
                return IsKeyValuePairEnumerable(t);
            }

            private static bool IsKeyValuePairEnumerable(Type type)
            {
                Type key;
                Type value;
                return IsKeyValuePairEnumerable(type, out key, out value);
            }

            private static bool IsKeyValuePairEnumerable(Type type, out Type keyType, out Type valueType)
            {
                keyType = null;
                valueType = null;

                foreach (Type interf in type.GetInterfaces())
                {
                    // IsAssignableFrom on an open generic definition only matches when the
                    // definition is IEnumerable<> itself, so this checks for IEnumerable<T>
                    // interfaces exactly.
                    if (interf.IsGenericType && typeof(IEnumerable<>).IsAssignableFrom(interf.GetGenericTypeDefinition()))
                    {
                        Type[] nargs = interf.GetGenericArguments();
                        if (nargs.Length != 1)
                        {
                            continue;
                        }
                        Type arg = nargs[0];
                        // Only the first IEnumerable<KeyValuePair<K,V>> interface found is used. A
                        // type that implements several matches on whichever GetInterfaces lists
                        // first.
                        if (arg.IsGenericType && typeof(KeyValuePair<,>).IsAssignableFrom(arg.GetGenericTypeDefinition()))
                        {
                            Type[] nargs2 = arg.GetGenericArguments();
                            if (nargs2.Length == 2)
                            {
                                keyType = nargs2[0];
                                valueType = nargs2[1];
                                return true;
                            }

                        }
                    }
                }
                return false;
            }
        }

        #endregion

        #region Attribute

        private class Attribute : Node
        {
            /// <summary>
            /// The value is stored as an already formatted string, captured when the tree is built,
            /// so later changes to the object do not show through.
            /// </summary>
            public Attribute(Hashtable graph, Element parent, string name, string instance)
                : base(graph, parent, name, instance)
            {
            }

            /// <summary>
            /// Hides the base field with a typed view. Only attributes are linked through it, via
            /// AddAttribute, so the cast holds.
            /// </summary>
            public new Attribute NextSibling
            {
                get
                {
                    return (Attribute)base.NextSibling;
                }
                set
                {
                    base.NextSibling = value;
                }
            }

            public new Attribute PreviousSibling
            {
                get
                {
                    return (Attribute)base.PreviousSibling;
                }
                set
                {
                    base.PreviousSibling = value;
                }
            }

            public override XPathNodeType NodeType
            {
                get
                {
                    return XPathNodeType.Attribute;
                }
            }
        }
        #endregion

        #region ReferenceEqualityComparer
        /// <summary>
        /// Compares by reference and hashes by the runtime identity hash, so overridden Equals and
        /// GetHashCode on graph objects are ignored.
        /// </summary>
        private class ReferenceEqualityComparer : IEqualityComparer
        {
            public new bool Equals(object x, object y)
            {
                string xString = x as string;
                if (xString != null)
                {
                    // A string never equals anything, not even itself. Repeated references to one
                    // string instance are therefore all added as nodes, not skipped as visited.
                    return false;
                }
                return object.ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
        #endregion
    }
}
