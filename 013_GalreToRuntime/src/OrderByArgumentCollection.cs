/*
 * Ordered list of sort arguments that also keeps a combined string key of all of them, so two
 * collections with the same names and directions in the same order get equal keys. Each Add
 * appends the argument's own Key, joined by '\0', to the collection key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GalreTo.Runtime
{
    ///<seealso cref="FilterArgument"/>
    ///<seealso cref="FilterArgumentCollection"/>
    ///<seealso cref="OrderByArgumentCollection"/>
    ///<seealso cref="OrderByArgument"/>
    ///<seealso cref="ListSortDirection"/>
    [Serializable]
    public class OrderByArgumentCollection : IKeyable, IEnumerable<OrderByArgument>
    {
        private readonly List<OrderByArgument> _list;
        /// <summary>
        /// Null while the collection is empty. It is extended only in Add, so it reflects each
        /// argument's Name and Direction at the time it was added.
        /// </summary>
        private string _key;

        public OrderByArgumentCollection()
        {
            _list = new List<OrderByArgument>();
        }

        public int Count
        {
            get { return _list.Count; }
        }

        [XmlIgnore]
        public string Key
        {
            get { return _key; }
        }

        [XmlIgnore]
        public OrderByArgument this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Adds the specified name.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <remarks>
        /// {Name [AS DESC|ASC]}
        /// </remarks>
        public OrderByArgument Add(string expression)
        {
            // The expression is parsed by OrderByArgument. "Name desc" gives Name Descending, and
            // a bare "Id" keeps the default, Ascending.
            OrderByArgument argument = new OrderByArgument(expression);
            Add(argument);
            return argument;
        }

        /// <summary>
        /// Adds the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        public OrderByArgument Add(string name, ListSortDirection direction)
        {
            OrderByArgument argument = new OrderByArgument(name, direction);
            Add(argument);
            return argument;
        }

        /// <summary>
        /// Adds the specified filed to the collection
        /// </summary>
        public void Add(object obj)
        {
            // Any object that is not an OrderByArgument, not only null, is rejected with
            // ArgumentNullException.
            OrderByArgument argument = obj as OrderByArgument;
            if (argument == null)
            {
                throw new ArgumentNullException("obj");
            }

            Add(argument);
        }

        /// <summary>
        /// Adds the specified filed to the collection
        /// </summary>
        public void Add(OrderByArgument argument)
        {
            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }

            _list.Add(argument);

            // Example: after Add("Name desc") then Add("Id"), the key is
            // "Name\0Descending\0Id\0Ascending", since each argument key is its name, '\0', then
            // its direction.
            if (_list.Count == 1)
            {
                _key = argument.Key;
            }
            else
            {
                _key += '\0' + argument.Key;
            }
        }

        #region IEnumerable<OrderByArgument> Members

        public IEnumerator<OrderByArgument> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
