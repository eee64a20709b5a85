using System.Xml.Serialization;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Represents a type of control.
    /// </summary>
    [XmlType("control")]
    public class ControlOptions
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the size of the control.
        /// </summary>
        /// <value>The size.</value>
        public System.Drawing.Size Size
        {
            // Without an attribute, XmlSerializer writes this as a child element holding Width and
            // Height.
            get;
            set;
        }
    }
}
