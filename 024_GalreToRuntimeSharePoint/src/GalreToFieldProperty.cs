using System.Xml.Serialization;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// GalreTo field property.
    /// </summary>
    public sealed class GalreToFieldProperty
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToFieldProperty"/> class.
        /// </summary>
        public GalreToFieldProperty()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("n")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [XmlElement("v")]
        public object Value { get; set; }

        #endregion
    }
}
