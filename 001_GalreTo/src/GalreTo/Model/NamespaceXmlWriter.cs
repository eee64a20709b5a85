/*
 * Wraps another XmlWriter and forwards every call to it unchanged, while recording which
 * attributes have been started in the tag now open. Each WriteStartAttribute adds a
 * namespace-and-local-name key to one shared set, and each WriteStartElement empties that set.
 * IsAttributeWritten reads the set, so a later pass can check it before writing a default value
 * and not write the same attribute twice.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalreTo.Model
{
    /// <summary>
    /// An XML writer over another one that remembers which attributes of the current start tag
    /// were written (by the node or by a WritingAttributes handler), so the pass that writes the
    /// default values of the model properties does not write an attribute twice.
    /// </summary>
    internal sealed class NamespaceXmlWriter : XmlWriter
    {
        private readonly XmlWriter _writer;
        /// <summary>
        /// Keys are "namespace|localName" compared ordinally, so the local name is case-sensitive.
        /// </summary>
        private readonly HashSet<string> _written = new HashSet<string>(StringComparer.Ordinal);

        public NamespaceXmlWriter(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            _writer = writer;
        }

        /// <summary>
        /// A null and an empty namespace give the same key, e.g. (null, "name") and ("", "name")
        /// both become "|name", so callers may pass either one for no namespace.
        /// </summary>
        private static string Key(string ns, string localName)
        {
            return (ns ?? string.Empty) + "|" + localName;
        }

        /// <summary>
        /// Gets a value indicating whether an attribute (namespace URI, null or empty for none,
        /// and local name) was written through this writer.
        /// </summary>
        public bool IsAttributeWritten(string ns, string localName)
        {
            // A null local name always answers false instead of being looked up.
            return localName != null && _written.Contains(Key(ns, localName));
        }

        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            // The prefix is left out of the key, so one attribute written under two prefixes of
            // the same namespace counts once. XmlWriter's WriteAttributeString helpers go through
            // WriteStartAttribute, so attributes written that way are recorded too.
            _written.Add(Key(ns, localName));
            _writer.WriteStartAttribute(prefix, localName, ns);
        }

        public override WriteState WriteState
        {
            get { return _writer.WriteState; }
        }

        public override void Flush()
        {
            _writer.Flush();
        }

        public override string LookupPrefix(string ns)
        {
            return _writer.LookupPrefix(ns);
        }

        public override void WriteBase64(byte[] buffer, int index, int count)
        {
            _writer.WriteBase64(buffer, index, count);
        }

        public override void WriteCData(string text)
        {
            _writer.WriteCData(text);
        }

        public override void WriteCharEntity(char ch)
        {
            _writer.WriteCharEntity(ch);
        }

        public override void WriteChars(char[] buffer, int index, int count)
        {
            _writer.WriteChars(buffer, index, count);
        }

        public override void WriteComment(string text)
        {
            _writer.WriteComment(text);
        }

        public override void WriteDocType(string name, string pubid, string sysid, string subset)
        {
            _writer.WriteDocType(name, pubid, sysid, subset);
        }

        public override void WriteEndAttribute()
        {
            _writer.WriteEndAttribute();
        }

        public override void WriteEndDocument()
        {
            _writer.WriteEndDocument();
        }

        /// <summary>
        /// The set is not cleared here, so after an element closes, queries still see the
        /// attributes of the most recently started tag until the next start element.
        /// </summary>
        public override void WriteEndElement()
        {
            _writer.WriteEndElement();
        }

        public override void WriteEntityRef(string name)
        {
            _writer.WriteEntityRef(name);
        }

        public override void WriteFullEndElement()
        {
            _writer.WriteFullEndElement();
        }

        public override void WriteProcessingInstruction(string name, string text)
        {
            _writer.WriteProcessingInstruction(name, text);
        }

        public override void WriteRaw(char[] buffer, int index, int count)
        {
            _writer.WriteRaw(buffer, index, count);
        }

        public override void WriteRaw(string data)
        {
            _writer.WriteRaw(data);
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
            // Clearing on every start element limits the set to the tag now open. A child's start
            // tag drops its parent's entries, which the parent no longer needs because attributes
            // can't be added to it once a child has begun.
            _written.Clear();
            _writer.WriteStartElement(prefix, localName, ns);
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
}
