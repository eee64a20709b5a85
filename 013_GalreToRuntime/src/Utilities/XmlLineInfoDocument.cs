using System;
using System.IO;
using System.Xml;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents an XML document whose elements, attributes and document type keep the line and column they were read from,
    /// and the file it was loaded from.
    /// </summary>
    public class XmlLineInfoDocument : XmlDocument
    {
        private IXmlLineInfo _lineInfo;

        /// <summary>Gets or sets the path of the file the document was loaded from, or null.</summary>
        public string FilePath { get; set; }

        /// <summary>Gets the path of the file a node's document was loaded from, or null.</summary>
        public static string GetFilePath(XmlNode node)
        {
            if (node == null)
                return null;

            XmlLineInfoDocument document = (node as XmlLineInfoDocument) ?? (node.OwnerDocument as XmlLineInfoDocument);
            return document != null ? document.FilePath : null;
        }

        /// <inheritdoc/>
        public override void Load(string filename)
        {
            FilePath = Path.GetFullPath(filename);
            base.Load(filename);
        }

        /// <inheritdoc/>
        public override void Load(XmlReader reader)
        {
            _lineInfo = reader as IXmlLineInfo;
            try
            {
                base.Load(reader);
            }
            finally
            {
                _lineInfo = null;
            }
        }

        private bool HasReaderLineInfo
        {
            get { return _lineInfo != null && _lineInfo.HasLineInfo(); }
        }

        /// <inheritdoc/>
        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            XmlLineInfoElement element = new XmlLineInfoElement(prefix, localName, namespaceURI, this);
            if (HasReaderLineInfo)
            {
                element.SetLineInfo(_lineInfo.LineNumber, _lineInfo.LinePosition);
            }
            return element;
        }

        /// <inheritdoc/>
        public override XmlAttribute CreateAttribute(string prefix, string localName, string namespaceURI)
        {
            XmlLineInfoAttribute attribute = new XmlLineInfoAttribute(prefix, localName, namespaceURI, this);
            if (HasReaderLineInfo)
            {
                attribute.SetLineInfo(_lineInfo.LineNumber, _lineInfo.LinePosition);
            }
            return attribute;
        }

        /// <inheritdoc/>
        public override XmlDocumentType CreateDocumentType(string name, string publicId, string systemId, string internalSubset)
        {
            XmlLineInfoDocumentType type = new XmlLineInfoDocumentType(name, publicId, systemId, internalSubset, this);
            if (HasReaderLineInfo)
            {
                type.SetLineInfo(_lineInfo.LineNumber, _lineInfo.LinePosition);
            }
            return type;
        }
    }

    /// <summary>
    /// Represents an XML element that keeps the line and column it was read from.
    /// </summary>
    public class XmlLineInfoElement : XmlElement, IXmlLineInfo
    {
        private int? _lineNumber;
        private int _linePosition;

        /// <summary>Initializes a new instance of the <see cref="XmlLineInfoElement"/> class.</summary>
        protected internal XmlLineInfoElement(string prefix, string localName, string namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }

        /// <summary>Sets the line number and column position of the element.</summary>
        public void SetLineInfo(int number, int position)
        {
            _lineNumber = number;
            _linePosition = position;
        }

        /// <inheritdoc/>
        public bool HasLineInfo()
        {
            return _lineNumber.HasValue;
        }

        /// <inheritdoc/>
        public int LineNumber
        {
            get { return _lineNumber ?? 0; }
        }

        /// <inheritdoc/>
        public int LinePosition
        {
            get { return _linePosition; }
        }
    }
}
