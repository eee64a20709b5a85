using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Model.Packaging;

namespace GalreTo.Model
{
    /// <summary>
    /// Base class for all nodes composing a model: the state behind the element, parent, project,
    /// identity and cache properties.
    /// </summary>
    public abstract partial class Node
    {
        // the checksum of the node's XML (see ModelCheckSum)
        private uint _modelCheckSum;

        internal Project _project;
        private string _modelUniqueIdText;
        private string _modelUniqueShortId;
        private bool _isDirty;
        private string _originName;
        private string _relativeOriginName;
        private bool _computingPermanentModelId;
        private bool _mustRaisePropertyChanged;
        private string _lastChangedPropertyName;

        /// <summary>
        /// Drops the identifiers computed from the node's name and place (model unique id, full
        /// name) for the node and its children, so the next reads compute them from the current
        /// values; nodes call it once their name or parent changed.
        /// </summary>
        protected internal void RecomputeUniqueIds()
        {
            ClearModelUniqueId();
            _fullName = null;
            if (_nodeChildsShadow != null)
            {
                foreach (Node child in _nodeChildsShadow)
                {
                    child.RecomputeUniqueIds();
                }
            }
        }

        /// <summary>
        /// An <see cref="XmlWriter"/> that passes everything to another writer.
        /// </summary>
        private partial class XmlWriterWrapper
        {
            private readonly XmlWriter _writer;
            private readonly System.Collections.Generic.List<string> _writtenAttributes = new System.Collections.Generic.List<string>();

            public XmlWriterWrapper(XmlWriter writer)
            {
                if (writer == null)
                    throw new ArgumentNullException("writer");

                _writer = writer;
            }

            public override void Flush() { _writer.Flush(); }
            public override string LookupPrefix(string ns) { return _writer.LookupPrefix(ns); }
            public override void WriteBase64(byte[] buffer, int index, int count) { _writer.WriteBase64(buffer, index, count); }
            public override void WriteCData(string text) { _writer.WriteCData(text); }
            public override void WriteCharEntity(char ch) { _writer.WriteCharEntity(ch); }
            public override void WriteChars(char[] buffer, int index, int count) { _writer.WriteChars(buffer, index, count); }
            public override void WriteComment(string text) { _writer.WriteComment(text); }
            public override void WriteDocType(string name, string pubid, string sysid, string subset) { _writer.WriteDocType(name, pubid, sysid, subset); }
            public override void WriteEndAttribute() { _writer.WriteEndAttribute(); }
            public override void WriteEndDocument() { _writer.WriteEndDocument(); }
            public override void WriteEndElement() { _writer.WriteEndElement(); }
            public override void WriteEntityRef(string name) { _writer.WriteEntityRef(name); }
            public override void WriteFullEndElement() { _writer.WriteFullEndElement(); }
            public override void WriteProcessingInstruction(string name, string text) { _writer.WriteProcessingInstruction(name, text); }
            public override void WriteRaw(char[] buffer, int index, int count) { _writer.WriteRaw(buffer, index, count); }
            public override void WriteRaw(string data) { _writer.WriteRaw(data); }
            public override void Close() { _writer.Close(); }
        }

        /// <summary>
        /// The members of the tracking writer that record what is written: every element name
        /// (prefix:localName) goes into the set <c>Contains</c> reads; the rest passes through.
        /// </summary>
        private partial class TrackingXmlWriter
        {
            public override WriteState WriteState
            {
                get { return _writer.WriteState; }
            }

            public override void WriteStartDocument()
            {
                _writer.WriteStartDocument();
            }

            public override void WriteStartDocument(bool standalone)
            {
                _writer.WriteStartDocument(standalone);
            }

            public override void WriteStartElement(string prefix, string localName, string ns)
            {
                string key = prefix + ":" + localName;
                if (!_names.Contains(key))
                {
                    _names.Add(key);
                }

                _writer.WriteStartElement(prefix, localName, ns);
            }

            public override void WriteStartAttribute(string prefix, string localName, string ns)
            {
                _writer.WriteStartAttribute(prefix, localName, ns);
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
        /// Gets the text an object shows on the clipboard: its display name when it has one,
        /// else its ToString text; null for null.
        /// </summary>
        private static string ToString(object obj)
        {
            if (obj == null)
                return null;

            GalreTo.Model.Common.Naming.IDisplayNamedObject named = obj as GalreTo.Model.Common.Naming.IDisplayNamedObject;
            if (named != null && named.DisplayName != null)
                return named.DisplayName;

            return obj.ToString();
        }

        /// <summary>
        /// Gets the node type an element stands for; Undefined when it stands for none.
        /// </summary>
        public static NodeType GetNodeType(XmlElement element)
        {
            return GetNodeType(element, NodeType.Undefined);
        }

        /// <summary>
        /// Gets the name an element gives its node: its name attribute, else its local name; null
        /// for null.
        /// </summary>
        public static string GetName(XmlElement element)
        {
            if (element == null)
                return null;

            string name = element.GetAttribute(ModelAttributeNames.Name);
            return string.IsNullOrEmpty(name) ? element.LocalName : name;
        }

        /// <summary>
        /// Gets the XML of an element without its children (its start tag), for messages; null
        /// for null.
        /// </summary>
        public static string GetElementXml(XmlElement element)
        {
            return element == null ? null : element.CloneNode(false).OuterXml;
        }

        /// <summary>
        /// Recomputes <see cref="ModelCheckSum"/> now, on the calling thread (and the parents'
        /// checksums after it).
        /// </summary>
        internal void RecomputeModelCheckSum()
        {
            PropertyNodesInfo snapshot = PropertyNodesInfo.Build(this, true);
            if (snapshot != null)
            {
                UpdateModelCheckSum(snapshot);
            }
        }
    }
}
