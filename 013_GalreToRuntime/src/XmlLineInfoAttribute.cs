using System;
using System.Xml;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Xml line info attribute.
    /// </summary>
    public class XmlLineInfoAttribute : XmlAttribute, IXmlLineInfo
    {
        private int? _lineNumber;
        private int? _linePosition;

        /// <summary>
        /// Creates a new <see cref="T:System.Xml.XmlAttribute"></see> node.
        /// </summary>
        /// <param name="prefix">The prefix of the attribute node name.</param>
        /// <param name="localname">The local name of the attribute node.</param>
        /// <param name="namespaceURI">The namespace URI of the attribute node.</param>
        /// <param name="doc">The <see cref="T:System.Xml.XmlDocument"></see> factory used to create this attribute node. The factory instance is stored in the <see cref="P:System.Xml.XmlNode.OwnerDocument"></see> property.</param>
        /// <exception cref="T:System.ArgumentException">The attribute name does not meet the W3C Namespace specification. </exception>
        protected internal XmlLineInfoAttribute(string prefix, string localname, string namespaceURI, XmlDocument doc)
            : base(prefix, localname, namespaceURI, doc)
        {
        }

        /// <summary>
        /// Sets the line info.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="position">The position.</param>
        protected internal void SetLineInfo(int number, int position)
        {
            _lineNumber = number;
            _linePosition = position;
        }

        /// <summary>
        /// Indicates whether the terminated string has a valid line information.
        /// </summary>
        /// <returns>
        /// true if the terminator has line information; a false if there is no line information available
        ///                     (for example, the XmlTextReader parses an <see cref="T:System.Xml.XmlDocument"></see>)
        /// </returns>
        public bool HasLineInfo()
        {
            // Line info counts as present only after SetLineInfo; a position is never tracked on
            // its own.
            return _lineNumber != null;
        }

        /// <summary>
        /// The line number for the terminated string value.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The line number or 0 (zero) if there is no line information.
        /// </returns>
        public int LineNumber
        {
            get
            {
                // With no line info, 0 is returned, as IXmlLineInfo expects.
                if(_lineNumber == null)
                    return 0;

                return _lineNumber.Value;
            }
        }

        /// <summary>
        /// The line position for the terminated string value.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The line position value or 0 (zero) if there is no line information.
        /// </returns>
        public int LinePosition
        {
            get
            {
                if (_linePosition == null)
                    return 0;

                return _linePosition.Value;
            }
        }
    }
}
