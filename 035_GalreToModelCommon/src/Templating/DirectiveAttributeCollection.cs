using System;
using System.Collections.Generic;
using System.Collections;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Represents a collection of <see cref="DirectiveAttribute">DirectiveAttribute</see> objects.
    /// </summary>
    public sealed class DirectiveAttributeCollection : IEnumerable
    {
        /// <summary>
        /// Names are case-insensitive, and a later attribute with the same name replaces an earlier
        /// one.
        /// </summary>
        private readonly Dictionary<string, DirectiveAttribute> _table = new Dictionary<string, DirectiveAttribute>(StringComparer.OrdinalIgnoreCase);

        internal DirectiveAttributeCollection()
        {
        }

        /// <summary>
        /// Adds an attribute to the collection, replacing any attribute with the same name.
        /// </summary>
        /// <param name="directiveAttribute">The attribute to add.</param>
        public void Add(DirectiveAttribute directiveAttribute)
        {
            if (directiveAttribute == null)
                throw new ArgumentNullException("directiveAttribute");

            _table[directiveAttribute.Name] = directiveAttribute;
        }

        /// <summary>
        /// Gets the attribute specified by name.
        /// </summary>
        /// <value>The attribute object.</value>
        public DirectiveAttribute this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                DirectiveAttribute value;
                if (_table.TryGetValue(name, out value))
                    return value;

                return null;
            }
        }

        /// <summary>
        /// Retrieves an enumerator that iterates through the attributes.
        /// </summary>
        /// <returns>The enumerator that iterates through the attributes.</returns>
        public IEnumerator GetEnumerator()
        {
            // The order is not kept; do not rely on it.
            return _table.Values.GetEnumerator();
        }
    }
}
