using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using GalreTo.Model;
using GalreTo.Model.Common.Naming;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime.Utilities;
using System.Xml;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a nested producer implementation.
    /// </summary>
    public class SubProducer : IComparable, IClrFullTypeNamedObject, IComparable<SubProducer>
    {
        /// <summary>
        /// The fallback order used when the element has no sortOrder attribute.
        /// </summary>
        private readonly int _defaultSortOrder;
        private string _typeName;
        private ICodeDomSubProducer _instance;
        /// <summary>
        /// A value of -1 marks "not yet read". Any negative value assigned through the setter is
        /// also re-read from XML on the next get.
        /// </summary>
        private int _sortOrder = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubProducer"/> class.
        /// </summary>
        /// <param name="subProducer">Underlying model sub producer.</param>
        public SubProducer(Model.SubProducer subProducer)
        {
            if (subProducer == null)
            {
                throw new ArgumentNullException("subProducer");
            }

            Element = subProducer.Element;
            _defaultSortOrder = subProducer.SortOrder;

            // Negative model sort orders are clamped to 0, so they never collide with the -1
            // "unread" marker.
            if (_defaultSortOrder < 0)
            {
                _defaultSortOrder = 0;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubProducer"/> class.
        /// </summary>
        /// <param name="element">Underlying xml element.</param>
        /// <param name="index">The default order index for sorting based on DOM index.</param>
        public SubProducer(XmlElement element, int index)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            Element = element;
            // The DOM index is used as the default order, so unsorted sub-producers keep their
            // document order.
            _defaultSortOrder = index;
        }

        /// <summary>
        /// Gets a sub producer from a model sub producer.
        /// </summary>
        /// <param name="subProducer">Model sub producer.</param>
        public static SubProducer GetSubProducer(Model.SubProducer subProducer)
        {
            if (subProducer == null)
            {
                return null;
            }

            object result;
            // The link back to a SubProducer is stored in the model's Data dictionary under this
            // type's full name. A missing entry or an entry of another type yields null.
            if (((IDictionary<string, object>)subProducer.Data).TryGetValue(typeof(SubProducer).FullName, out result))
            {
                return result as SubProducer;
            }

            return null;
        }

        /// <summary>
        /// Gets the underlying model sub producer.
        /// </summary>
        public Model.SubProducer ModelSubProducer
        {
            get
            {
                // Each get creates a new model object, but all of them point back to this instance
                // through Data.
                Model.SubProducer result = new Model.SubProducer(Element);
                ((IDictionary<string, object>)result.Data)[typeof(SubProducer).FullName] = this;

                return result;
            }
        }

        internal static XmlElement CreateElement(XmlElement element, int index, string typeName)
        {
            XmlElement result = element.OwnerDocument.CreateElement("subProducer");
            XmlUtilities.SetAttribute(result, "typeName", typeName);

            return result;
        }

        /// <summary>
        /// Gets or sets the parent producer.
        /// </summary>
        public Model.Producer Producer { get; set; }

        /// <summary>
        /// Gets the underlying xml element.
        /// </summary>
        public XmlElement Element { get; set; }

        /// <summary>
        /// Gets the default order index for sorting based on DOM index or the value that was specified in the xml element.
        /// </summary>
        public int SortOrder
        {
            get
            {
                if (_sortOrder < 0)
                {
                    // The attribute is read once and cached. Changing the XML later has no effect
                    // unless the setter resets the value to a negative number.
                    _sortOrder = XmlUtilities.GetAttribute(Element, "sortOrder", _defaultSortOrder, CultureInfo.CurrentCulture);
                }

                return _sortOrder;
            }
            set { _sortOrder = value; }
        }

        /// <summary>
        /// Gets the CLR full type name of the sub-producer.
        /// </summary>
        public string TypeName
        {
            get
            {
                if (_typeName == null)
                {
                    // The typeName attribute takes precedence. The element's text is the fallback,
                    // and whitespace-only text counts as missing.
                    _typeName = XmlUtilities.GetAttribute(Element, "typeName", (string)null) ?? Element.InnerText;
                    _typeName = ConvertUtilities.Nullify(_typeName, true);
                    if (_typeName == null)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("invalidSubProducerTypeName", Element.OuterXml));
                    }
                }

                return _typeName;
            }
            set { _typeName = value; }
        }

        /// <summary>
        /// Gets the sub-producer instance.
        /// </summary>
        public ICodeDomSubProducer Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The type is created once and cached. A type that does not implement
                    // ICodeDomSubProducer throws on every access, because nothing gets cached.
                    Type type = AssemblyUtilities.GetType(TypeName, true);
                    object instance = type.Assembly.CreateInstance(type.FullName);
                    _instance = instance as ICodeDomSubProducer;

                    if (_instance == null)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("invalidSubProducerType", TypeName));
                    }
                }

                return _instance;
            }
        }

        #region IClrFullTypeNamedObject Members

        string IClrFullTypeNamedObject.ClrFullTypeName
        {
            get { return TypeName; }
        }

        #endregion

        #region IComparable<SubProducer> Members

        /// <summary>
        /// Compares the current instance with another <see cref="SubProducer"/> object of the same type.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Must to implement IComparable interface.")]
        public int CompareTo(SubProducer other)
        {
            if (other == null)
            {
                // Null is rejected; the non-generic CompareTo also routes foreign objects here,
                // where they throw as null.
                throw new ArgumentNullException("other");
            }

            return SortOrder.CompareTo(other.SortOrder);
        }

        #endregion

        #region IComparable Members

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Must to implement IComparable interface.")]
        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as SubProducer);
        }

        #endregion
    }
}
