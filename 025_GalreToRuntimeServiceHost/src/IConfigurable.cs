using System;
using System.Xml;

namespace GalreTo.Runtime.ServiceHost
{
    /// <summary>
    /// Defines a service that receives the extra Xml element of its configuration.
    /// </summary>
    public interface IConfigurable
    {
        /// <summary>
        /// Gets or sets the Xml element.
        /// </summary>
        /// <value>The Xml element.</value>
        XmlElement Element { get; set; }
    }
}
