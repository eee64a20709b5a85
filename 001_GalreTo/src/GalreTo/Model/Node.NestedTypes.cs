/*
 * Supplies the nested helpers that Node uses to write XML, order nodes, run XPath selections,
 * capture snapshots of nodes and filter XML node sequences by type. SelectNodesEnumerable and
 * TryCatchXmlNodeEnumerableWrapper are hand-written lazy iterators. Each keeps its inputs in
 * "Argument" fields, copies them into working fields in GetEnumerator, and steps an integer state
 * in MoveNext, so no work is done and no argument is checked until the first MoveNext.
 * XmlWriterWrapper passes each call to an inner writer and records every attribute it starts.
 * PropertyNodesInfo captures a node's attributes and child nodes, and can do the same for each
 * ModelParent above it.
 */
namespace GalreTo.Model
{
    #region Using directives.
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows.Forms.Design;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.XPath;

    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Design;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Packaging;

    #endregion

    /// <summary>
    /// The base class for a model node.
    /// </summary>
    public abstract partial class Node : INodeInfo, IClassNameObject, ITraceable, IEquivalent<Node>, IDataErrorInfo, INotifyPropertyChanged, IChildNode, ICompatible, IProjectNode, IXmlElementOwner, IFormattable, IWriteComparable, IXmlLineInfo
    {
        #region Private methods.
        private partial class XmlWriterWrapper : XmlWriter
        {
            /// <summary>
            /// Like the other overrides shown here, this passes the call unchanged to the wrapped
            /// _writer.
            /// </summary>
            public override void WriteName(string name)
            {
                _writer.WriteName(name);
            }

            public override void WriteNmToken(string name)
            {
                _writer.WriteNmToken(name);
            }

            public override void WriteStartAttribute(string prefix, string localName, string ns)
            {
                _writer.WriteStartAttribute(prefix, localName, ns);
                // Records each started attribute as namespace, "#", local name. For example, ns
                // "urn:a" with localName "id" gives "urn:a#id", and a null ns gives "#id" because
                // string concatenation treats null as empty.
                _writtenAttributes.Add(ns + "#" + localName);
            }

            public override void WriteStartDocument(bool standalone)
            {
                _writer.WriteStartDocument(standalone);
            }

            public override void WriteStartDocument()
            {
                _writer.WriteStartDocument();
            }

            public override void WriteStartElement(string prefix, string localName, string ns)
            {
                _writer.WriteStartElement(prefix, localName, ns);
            }

            /// <summary>
            /// The wrapper keeps no state of its own, so it reports the inner writer's state.
            /// </summary>
            public override WriteState WriteState
            {
                get { return _writer.WriteState; }
            }

            public override void WriteString(string text)
            {
                _writer.WriteString(text);
            }

            public override void WriteSurrogateCharEntity(char lowChar, char highChar)
            {
                _writer.WriteSurrogateCharEntity(lowChar, highChar);
            }

            public override void WriteWhitespace(string ws)
            {
                _writer.WriteWhitespace(ws);
            }
        }

        /// <summary>
        /// Orders nodes through IWriteComparable, so the order is whatever the left-hand node
        /// defines; a null left argument throws before any comparison is made.
        /// </summary>
        private class NodeComparer : IComparer<Node>
        {
            public NodeComparer()
            {
            }

            int IComparer<Node>.Compare(Node x, Node y)
            {
                return ((IWriteComparable)x).CompareTo(y);
            }
        }

        #endregion

        #region Nested Types.
        /// <summary>
        /// Provides enum constants for the <see cref="Node.SelectNodes"/> method.
        /// </summary>
        [Flags]
        public enum SelectNodesOptions
        {
            /// <summary>
            /// None options.
            /// </summary>
            None = 0,
            /// <summary>
            /// Distinct.
            /// </summary>
            Distinct = 1
        }

        /// <summary>
        /// Keeps everything one XPath selection needs across MoveNext calls. State -2 marks an
        /// enumerable that has not yet been handed out, 0 means not started, 2 means paused after
        /// returning a node, and -1 means running or finished.
        /// </summary>
        private sealed class SelectNodesEnumerable : IEnumerable<Node>, IEnumerator<Node>, IEnumerable, IEnumerator, IDisposable
        {
            private Node _node;
            /// <summary>
            /// With _enumerableThreadId, this decides whether GetEnumerator can reuse this instance
            /// or must build a fresh one.
            /// </summary>
            private int _enumerableState;
            private int _enumerableThreadId;
            public Node _owner;
            public string _xpath;
            /// <summary>
            /// The "Argument" fields keep the caller's inputs so that each enumerator can start
            /// again from them. MoveNext reads only the working fields without the suffix.
            /// </summary>
            public string _xpathArgument;
            public XmlNamespaceManager _xpathNamespaces;
            public XmlNamespaceManager _xpathNamespacesArgument;
            public SelectNodesOptions _options;
            public SelectNodesOptions _optionsArgument;
            /// <summary>
            /// Non-null only when the options include Distinct.
            /// </summary>
            public DistinctDictionary<Node> _distinctStorage;
            public XPathNavigator _nav;
            public XPathExpression _expr;
            public XPathNodeIterator _iterator;
            public GalreTo.Model.CodeEditor.ModelXPathNavigator _info;
            public Node _nodeItem;

            [DebuggerHidden]
            public SelectNodesEnumerable(int state)
            {
                _enumerableState = state;
                _enumerableThreadId = Thread.CurrentThread.ManagedThreadId;
            }

            #region IEnumerable<Node> Members
            [DebuggerHidden]
            IEnumerator<Node> IEnumerable<Node>.GetEnumerator()
            {
                SelectNodesEnumerable outer;
                // This instance serves as its own enumerator only once, and only on the thread
                // that created it and while it is still in state -2. Any other call gets a new
                // instance, so two loops over the same enumerable never share a position.
                if (Thread.CurrentThread.ManagedThreadId == _enumerableThreadId && _enumerableState == -2)
                {
                    _enumerableState = 0;
                    outer = this;
                }
                else
                {
                    outer = new SelectNodesEnumerable(0);
                    // A fresh instance copies only _owner here; the other inputs are copied just
                    // below for both branches.
                    outer._owner = this._owner;
                }

                outer._xpath = _xpathArgument;
                outer._xpathNamespaces = _xpathNamespacesArgument;
                outer._options = _optionsArgument;
                return outer;
            }
            #endregion

            #region IEnumerable Members
            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<Node>)this).GetEnumerator();
            }
            #endregion

            #region IEnumerator<Node> Members
            Node IEnumerator<Node>.Current
            {
                [DebuggerHidden]
                get { return _node; }
            }
            #endregion

            #region IEnumerator Members
            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// The first call (state 0) sets up the XPath iterator, and later calls (state 2)
            /// resume the loop. Any other state returns false, so after the end or after an
            /// exception further calls return false.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                switch (_enumerableState)
                {
                    case 0:
                        // The state is set to -1 before the checks, so if a check throws, the
                        // enumerator is already finished.
                        _enumerableState = -1;
                        if (_xpath == null)
                        {
                            // A null XPath is reported only here, on the first MoveNext, and not
                            // when the sequence is created.
                            throw new ArgumentNullException("Argument_xPath_NullConstant");
                        }

                        _distinctStorage = null;
                        if ((_options & SelectNodesOptions.Distinct) == SelectNodesOptions.Distinct)
                        {
                            _distinctStorage = new DistinctDictionary<Node>();
                        }

                        // The navigator comes from the owner node with the same options, so the
                        // expression is evaluated over that owner's model.
                        _nav = _owner.CreateNavigator(_options);
                        try
                        {
                            _expr = _nav.Compile(_xpath);
                        }
                        catch (Exception ex)
                        {
                            // A compile failure is rethrown as CodeFluentException, which carries
                            // the owner, a message that includes the XPath text, and the original
                            // exception as its inner exception.
                            throw new CodeFluentException(_owner, Strings.GetString("Exception_InvalidXPath", _xpath), ex);
                        }

                        if (_xpathNamespaces != null)
                        {
                            // Without this context, prefixes used in the expression could not be
                            // resolved.
                            _expr.SetContext(_xpathNamespaces);
                        }

                        _iterator = _nav.Select(_expr);
                        break;

                    case 2:
                        _enumerableState = -1;
                        break;

                    default:
                        return false;
                }

                while (_iterator.MoveNext())
                {
                    // The cast assumes the navigator yields ModelXPathNavigator items, and throws
                    // InvalidCastException if it does not. A null item is skipped instead of
                    // ending the loop.
                    _info = (GalreTo.Model.CodeEditor.ModelXPathNavigator)_iterator.Current;
                    if (_info == null)
                    {
                        continue;
                    }

                    _nodeItem = _info.CurrentNode;
                    // When Distinct is set, a node that the distinct storage reports as already
                    // contained is skipped, and the loop moves to the next match.
                    if ((_distinctStorage != null) && _distinctStorage.Contains(_nodeItem))
                    {
                        continue;
                    }

                    _node = _nodeItem;
                    // State 2 makes the next MoveNext resume this while loop and skip the setup in
                    // case 0.
                    _enumerableState = 2;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Nothing is held that needs releasing, so disposal does nothing.
            /// </summary>
            void IDisposable.Dispose()
            {
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get { return _node; }
            }
            #endregion
        }

        /// <summary>
        /// Captures a node's XML attributes and child nodes at one moment. ParentInfo links to the
        /// same kind of capture for the parent.
        /// </summary>
        private class PropertyNodesInfo
        {
            public Node OwnerNode;
            public XmlAttribute[] Attributes;
            public Node[] Nodes;
            public PropertyNodesInfo ParentInfo;

            public static PropertyNodesInfo Build(Node node, bool headComposite)
            {
                // A node without an XML element yields null and no capture. This also ends the
                // parent chain at the first parent without an element.
                if (node.Element == null)
                {
                    return null;
                }

                PropertyNodesInfo info = new PropertyNodesInfo();
                info.OwnerNode = node;
                // Copying into a new array keeps the captured list of attributes fixed even if the
                // element's attribute collection changes later. The XmlAttribute objects
                // themselves are still shared.
                info.Attributes = new XmlAttribute[node.Element.Attributes.Count];
                for (int i = 0; i < info.Attributes.Length; ++i)
                {
                    info.Attributes[i] = node.Element.Attributes[i];
                }

                // ToArray returns a copy of the child list, so the capture does not follow later
                // adds or removals.
                info.Nodes = node.ChildNodes.ToArray();

                // The casts to object force a reference comparison. The recursion stops when there
                // is no parent or when a node is its own parent.
                if (headComposite && (node.ModelParent != null) && ((object)node.ModelParent != (object)node))
                {
                    info.ParentInfo = Build(node.ModelParent, true);
                }

                return info;
            }
        }

        /// <summary>
        /// Walks a non-generic sequence and yields only the items that are of type T. If the loop
        /// exits early or throws, the source's enumerator is disposed.
        /// </summary>
        private sealed class TryCatchXmlNodeEnumerableWrapper<T> : IEnumerable<T>, IEnumerator<T>, IEnumerable, IEnumerator, IDisposable
            where T : XmlNode
        {
            private T _current;
            private int _state;
            private int _threadId;
            public IEnumerable _source;
            /// <summary>
            /// The input passed in by the creator; GetEnumerator copies it into _source for each
            /// enumerator.
            /// </summary>
            public IEnumerable _sourceArgument;
            public XmlNode _xmlNode;
            public T _typedNode;
            public IEnumerator _enumerator;
            public IDisposable _disposable;

            [DebuggerHidden]
            public TryCatchXmlNodeEnumerableWrapper(int state)
            {
                _state = state;
                _threadId = Thread.CurrentThread.ManagedThreadId;
            }

            [DebuggerHidden]
            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                TryCatchXmlNodeEnumerableWrapper<T> outer;
                // This uses the same reuse rule as SelectNodesEnumerable: reuse this instance only
                // on the creating thread while it is still in state -2.
                if (Thread.CurrentThread.ManagedThreadId == _threadId && _state == -2)
                {
                    _state = 0;
                    outer = this;
                }
                else
                {
                    outer = new TryCatchXmlNodeEnumerableWrapper<T>(0);
                }

                outer._source = _sourceArgument;
                return outer;
            }
            #region IEnumerable Members
            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<T>)this).GetEnumerator();
            }

            #endregion

            #region IEnumerator<T> Members
            T IEnumerator<T>.Current
            {
                [DebuggerHidden]
                get { return _current; }
            }

            #endregion

            #region IEnumerator Members
            /// <summary>
            /// The flag "completed" is set before every normal return. If an exception escapes, the
            /// finally block still disposes the enumerator, and the exception itself is not caught.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                bool completed = false;
                try
                {
                    if (_state == 0)
                    {
                        _state = -1;
                        // A null source gives an empty sequence, not an exception.
                        if (_source == null)
                        {
                            completed = true;
                            return false;
                        }

                        _enumerator = _source.GetEnumerator();
                        // State 1 means the source enumerator is held and must be released. State
                        // 2 means the same, with an item waiting to be returned.
                        _state = 1;
                    }
                    else if (_state == 2)
                    {
                        _state = 1;
                    }
                    else
                    {
                        completed = true;
                        return false;
                    }

                    while (_enumerator.MoveNext())
                    {
                        // An item that is not an XmlNode makes this cast throw. The finally block
                        // then disposes the wrapper before the exception leaves.
                        _xmlNode = (XmlNode)_enumerator.Current;
                        // Items of other node types, and null items, come out null here and are
                        // skipped. For example, with T set to XmlElement, text nodes in the source
                        // are passed over.
                        _typedNode = _xmlNode as T;
                        if (_typedNode == null)
                        {
                            continue;
                        }

                        _current = _typedNode;
                        _state = 2;
                        completed = true;
                        return true;
                    }

                    // The source enumerator is released as soon as it runs out, so the caller does
                    // not have to call Dispose.
                    ReleaseEnumerator();
                    completed = true;
                    return false;
                }
                finally
                {
                    if (!completed)
                    {
                        ((IDisposable)this).Dispose();
                    }
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// There is only something to release while an enumerator is held (state 1 or 2). In
            /// the states before the start and after the end, this does nothing.
            /// </summary>
            void IDisposable.Dispose()
            {
                if (_state == 1 || _state == 2)
                {
                    ReleaseEnumerator();
                }
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get { return _current; }
            }
            #endregion

            private void ReleaseEnumerator()
            {
                // Setting the state to -1 first stops a later Dispose from releasing the
                // enumerator a second time.
                _state = -1;
                _disposable = _enumerator as IDisposable;
                if (_disposable != null)
                {
                    _disposable.Dispose();
                }
            }
        }
        #endregion
    }
}
