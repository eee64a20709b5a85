using System.Xml;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents a document type declaration with line information.
    /// </summary>
    public class XmlLineInfoDocumentType : XmlDocumentType, IXmlLineInfo
    {
        /// <summary>
        /// Null means no line info was ever set; this is what HasLineInfo reports, rather than
        /// testing for zero.
        /// </summary>
        private int? _lineNumber;
        private int? _linePosition;

        /// <summary>
		/// Initializes a new instance of the XmlLineInfoDocumentType class. 
		/// </summary>
		/// <param name="name">The qualified name of the document type declaration.</param>
		/// <param name="publicId">The public identifier of the document type declaration. This must conform to the PUBLIC formal public identifier format in section 4.2.2 of Extensible Markup Language (XML) 1.0.</param>
		/// <param name="systemId">The system identifier of the document type declaration. This must conform to the SYSTEM formal public identifier format in section 4.2.2 of the XML 1.0 specification.</param>
		/// <param name="internalSubset">The document type definition (DTD) internal subset. This definition is cited in the Internal DTD subset production of the XML 1.0 specification.</param>
		/// <param name="doc">The parent XmlDocument.</param>
        protected internal XmlLineInfoDocumentType(string name, string publicId, string systemId, string internalSubset, XmlDocument doc)
            : base(name, publicId, systemId, internalSubset, doc)
        {
        }

        /// <summary>
        /// Sets the line number and column position of the node.
        /// </summary>
        /// <param name="number">The line number.</param>
        /// <param name="position">The column position.</param>
        protected internal void SetLineInfo(int number, int position)
        {
            // Both values are always set together, so _linePosition has a value exactly when
            // _lineNumber does.
            this._lineNumber = number;
            this._linePosition = position;
        }

        #region IXmlLineInfo Members

        /// <summary>
        /// Gets a value indicating whether the node has line information.
        /// </summary>
        /// <returns>true if line information is available; otherwise, false.</returns>
        public bool HasLineInfo()
        {
            return _lineNumber.HasValue;
        }

        /// <summary>
        /// Gets the line number.
        /// </summary>
        public int LineNumber
        {
            get
            {
                // Without line info the interface getter returns 0 instead of throwing, matching
                // the HasLineInfo false case.
                if (!_lineNumber.HasValue)
                    return 0;

                return _lineNumber.Value;
            }
        }

        /// <summary>
        /// Gets the column position.
        /// </summary>
        public int LinePosition
        {
            get
            {
                if (!_linePosition.HasValue)
                    return 0;

                return _linePosition.Value;
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents an attribute with line information. This type is an implementation of the Document Object Model (DOM) <b>Attr</b> interface.
    /// </summary>
    public class XmlLineInfoAttribute : XmlAttribute, IXmlLineInfo
    {
        /// <summary>
        /// Same scheme as the document type node: null fields mean no position was recorded.
        /// </summary>
        private int? _lineNumber;
        private int? _linePosition;

        /// <summary>
        /// Initializes a new instance of the Attribute class by using the specified computed Name, NamespaceURI, and Prefix values.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="localname">The local name.</param>
        /// <param name="namespaceURI">The namespace URI.</param>
        /// <param name="doc">The parent XmlDocument.</param>
        protected internal XmlLineInfoAttribute(string prefix, string localname, string namespaceURI, XmlDocument doc) : base(prefix, localname, namespaceURI, doc)
        {
        }

        /// <summary>
        /// Sets the line number and column position of the attribute node.
        /// </summary>
        /// <param name="number">The line number.</param>
        /// <param name="position">The column position.</param>
        protected internal void SetLineInfo(int number, int position)
        {
            // Both values are set together, so HasLineInfo only needs to test the line number.
            this._lineNumber = number;
            this._linePosition = position;
        }

        #region IXmlLineInfo Members

        /// <summary>
        /// Gets a value indicating whether the node has line information.
        /// </summary>
        /// <returns>true if line information is available; otherwise, false.</returns>
        public bool HasLineInfo()
        {
            return _lineNumber.HasValue;
        }

        /// <summary>
        /// Gets the line number.
        /// </summary>
        public int LineNumber
        {
            get
            {
                // Returns 0 when nothing was recorded; callers should check HasLineInfo to tell
                // this from a real value.
                if (!_lineNumber.HasValue)
                    return 0;

                return _lineNumber.Value;
            }
        }

        /// <summary>
        /// Gets the column position.
        /// </summary>
        public int LinePosition
        {
            get
            {
                if (!_linePosition.HasValue)
                    return 0;

                return _linePosition.Value;
            }
        }

        #endregion
    }
}
