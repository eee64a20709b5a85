using System.Reflection;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// A node property whose changes are tracked in the XML (registered per node type by
    /// NotifyXmlPropertyDescriptorCollection.Register).
    /// </summary>
    internal sealed class NotifyXmlPropertyDescriptor
    {
        private readonly PropertyInfo _property;

        internal NotifyXmlPropertyDescriptor(PropertyInfo property)
        {
            _property = property;
        }

        /// <summary>
        /// Gets the tracked property.
        /// </summary>
        public PropertyInfo Property
        {
            get { return _property; }
        }
    }
}
