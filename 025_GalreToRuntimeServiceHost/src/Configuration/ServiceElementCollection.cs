using System;
using System.Configuration;

namespace GalreTo.Runtime.ServiceHost.Configuration
{
    /// <summary>
    /// Defines a Service configuration element collection.
    /// </summary>
    [ConfigurationCollection(typeof(ServiceElement), AddItemName = "service", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ServiceElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </summary>
        /// <returns>
        /// A new <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override ConfigurationElement CreateNewElement()
        {
            // Called by the configuration system for each "service" item.
            return new ServiceElement();
        }

        /// <summary>
        /// Gets the element key for a specified configuration element.
        /// </summary>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // The service Name is the key, which the indexer and HostInfo.GetServiceInfo use for
            // lookup.
            return ((ServiceElement)element).Name;
        }

        /// <summary>
        /// Gets the item with the specified key.
        /// </summary>
        public new ServiceElement this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                // BaseGet returns null for a name that is not configured.
                return (ServiceElement)this.BaseGet(name);
            }
        }
    }
}
