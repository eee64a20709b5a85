using System;
using System.Reflection;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Defines the namespace URI and prefix associated with a <see cref="Producer"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProducerAttribute  : System.Attribute
    {
        private string _namespaceUri;
        private string _namespacePrefix;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProducerAttribute"/> class.
        /// </summary>
        /// <param name="namespaceUri"></param>
        /// <param name="namespacePrefix"></param>
        public ProducerAttribute(string namespaceUri, string namespacePrefix)
        {
            NamespaceUri = namespaceUri;
            NamespacePrefix = namespacePrefix;
        }

        /// <summary>
        /// Gets the namespace URI.
        /// </summary>
        /// <value>The namespace URI.</value>
        public string NamespaceUri
        {
            get
            {
                return _namespaceUri;
            }
            private set
            {
                _namespaceUri = value;
            }
        }

        /// <summary>
        /// Gets the namespace prefix.
        /// </summary>
        /// <value>The namespace prefix.</value>
        public string NamespacePrefix
        {
            get
            {
                return _namespacePrefix;
            }
            private set
            {
                _namespacePrefix = value;
            }
        }

        /// <summary>
        /// Gets the attribute object given an object or a <see cref="Type"/>.
        /// </summary>
        /// <param name="obj">A <see cref="Type"/> or an object instance.</param>
        /// <returns>The <see cref="ProducerAttribute"/> instance.</returns>
        public static ProducerAttribute GetAttribute(object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // Accepts a Type directly, a Producer whose Type is used, or any other object whose
            // runtime type is used.
            Type t = obj as Type;

            if (t == null)
            {
                Producer g = obj as Producer;
                if (g != null)
                {
                    // A producer whose Type is not resolved has no attribute to read, so null is
                    // returned instead of looking at the Producer class itself.
                    if (g.Type == null)
                        return null;

                    t = g.Type;
                }
                else
                {
                    t = obj.GetType();
                }
            }

            // Inherited attributes count, and when several are found only the first one returned
            // by reflection is used.
            object[] attributes = t.GetCustomAttributes(typeof(ProducerAttribute), true);
            if (attributes == null || attributes.Length == 0)
                return null;

            return (ProducerAttribute)attributes[0];
        }
    }
}
