using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Represents a collection of <see cref="Directive">Directive</see> objects.
    /// </summary>
    public sealed class DirectiveCollection : IEnumerable
    {
        /// <summary>
        /// The list keeps every directive in order, and the table keeps only the last one added for
        /// each name.
        /// </summary>
        private readonly List<Directive> _list;
        private readonly Dictionary<string, Directive> _table = new Dictionary<string, Directive>(StringComparer.OrdinalIgnoreCase);

        internal DirectiveCollection()
        {
            _list = new List<Directive>();
        }

        /// <summary>
        /// Gets the number of element contained in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Removes a directive from the collection.
        /// </summary>
        /// <param name="directive">The directive element to remove.</param>
        public void Remove(Directive directive)
        {
            if (directive == null)
                throw new ArgumentNullException("directive");

            _list.Remove(directive);
            // Removes the name from the table even if another directive with that name is still in
            // the list, so the string lookup can then return null.
            _table.Remove(directive.Name);
        }

        /// <summary>
        /// Adds a directive to the collection.
        /// </summary>
        /// <param name="directive">The directive to add.</param>
        public void Add(Directive directive)
        {
            if (directive == null)
                throw new ArgumentNullException("directive");

            _list.Add(directive);
            _table[directive.Name] = directive;
        }

        /// <summary>
        /// Returns a collection of directives that match the specified name.
        /// </summary>
        /// <param name="name">The directive name to search for.</param>
        /// <returns>A collection of directives.</returns>
        public DirectiveCollection Get(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            DirectiveCollection directiveCollection = new DirectiveCollection();
            foreach (Directive directive in _list)
            {
                // Compares using the current culture, while the table compares ordinally, so the
                // two can disagree for some names.
                if (string.Compare(directive.Name, name, true, CultureInfo.CurrentCulture) == 0)
                {
                    directiveCollection.Add(directive);
                }
            }
            return directiveCollection;
        }

        /// <summary>
        /// Gets the directive at the specified zero-based index.
        /// </summary>
        /// <value>A <see cref="Directive">Directive</see> object.</value>
        public Directive this[int index]
        {
            get
            {
                // An index out of range throws.
                return _list[index];
            }
        }

        /// <summary>
        /// Gets the directive with the specified name in the collection.
        /// </summary>
        /// <value>The <see cref="Directive">Directive</see> with the specified name in the collection.</value>
        public Directive this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                Directive value;
                if (_table.TryGetValue(name, out value))
                    return value;

                return null;
            }
        }

        /// <summary>
        /// Retrieves an object that can iterate through the individual directives in the collection.
        /// </summary>
        /// <returns>An enumerator that contains all directives in the collection.</returns>
        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
