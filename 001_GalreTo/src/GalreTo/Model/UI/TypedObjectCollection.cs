using System;
using System.Collections;
using System.Collections.Generic;

namespace GalreTo.Model.UI
{

    /// <summary>
    /// Ordered, append-only list of TypedObject wrappers. Null items are rejected, but the same
    /// item may be added more than once. Only the non-generic IEnumerable is implemented, so
    /// enumerated items must be cast to TypedObject.
    /// </summary>
    public class TypedObjectCollection : IEnumerable
    {
        private readonly List<TypedObject> list;

        /// <summary>
        /// Initializes a new instance of <see cref="TypedObjectCollection"/> class.
        /// </summary>
        public TypedObjectCollection()
        {
            list = new List<TypedObject>();
        }


        /// <summary>
        /// Adds an <see cref="TypedObject"/> to the collection.
        /// </summary>
        /// <param name="obj">The object to add.</param>
        public void Add(TypedObject obj)
        {
            // Null is rejected here, so indexer and enumeration callers never see null items.
            if (obj == null)
                throw new ArgumentNullException("obj");

            list.Add(obj);
        }

        /// <summary>
        /// Gets an item of the collection at the specified index.
        /// </summary>
        /// <value>
        /// The item at the specified index.
        /// </value>
        public TypedObject this[int index]
        {
            get
            {
                // Throws ArgumentOutOfRangeException when the index is negative or not less than
                // Count.
                return this.list[index];
            }
        }

        /// <summary>
        /// Gets the amount of items contained in the collection.
        /// </summary>
        /// <value>
        /// The amount of items contained in the collection. The default value is zero.
        /// </value>
        public int Count
        {
            get
            {
                return this.list.Count;
            }
        }

        /// <summary>
        /// Returns an enumerator used to enumerate instances.
        /// </summary>
        /// <returns>An enumerator used to enumerate instances.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // The enumerator comes from List, so calling Add while enumerating makes the next
            // MoveNext throw InvalidOperationException.
            return this.list.GetEnumerator();
        }
    }
}
