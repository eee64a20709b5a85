using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;

namespace GalreTo.Model.Code
{
    #region ExpressionItemCollection
    /// <summary>
    /// A collection of <see cref="ExpressionItem"/> instances.
    /// </summary>
    [TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
    internal sealed class ExpressionItemCollection : ICollection
    {
        #region ExpressionItemCollection Implementation

        /// <summary>
        /// Untyped store; the public Add methods only accept ExpressionItem, so the indexer cast
        /// holds.
        /// </summary>
        private readonly ArrayList list;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpressionItemCollection"/> class.
        /// </summary>
        internal ExpressionItemCollection()
        {
            this.list = new ArrayList();
        }

        /// <summary>
        /// Sorts the items using the default comparer.
        /// </summary>
        public void Sort()
        {
            // A null comparer makes ArrayList use each item's IComparable; items lacking it make
            // the sort throw.
            Sort(null);
        }

        /// <summary>
        /// Sorts the items using the specified comparer.
        /// </summary>
        public void Sort(IComparer comparer)
        {
            this.list.Sort(comparer);
        }

        /// <summary>
        /// Gets the item at the specified index.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Item")]
        public ExpressionItem this[int index]
        {
            get { return (ExpressionItem)this.list[index]; }
        }

        /// <summary>
        /// Adds a new item to the collection.
        /// </summary>
        /// <param name="syntaxNode">The new item.</param>
        public void Add(ExpressionItem syntaxNode)
        {
            // Null items are rejected so enumeration and the indexer never return null.
            if (syntaxNode == null)
            {
                throw new ArgumentNullException("syntaxNode");
            }

            this.list.Add(syntaxNode);
        }

        /// <summary>
        /// Adds the specified item collection to the collection.
        /// </summary>
        /// <param name="c">The new item collection.</param>
        internal void Add(ExpressionItemCollection c)
        {
            // Items are appended one by one in source order; duplicates are kept.
            if (c == null)
            {
                throw new ArgumentNullException("c");
            }

            // Adding a collection to itself would modify the list while enumerating it and throw.
            foreach (ExpressionItem syntaxNode in c)
            {
                this.list.Add(syntaxNode);
            }
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ExpressionItemCollection"></see>.
        /// </summary>
        public int Count
        {
            get { return this.list.Count; }
        }

        /// <summary>
        /// Gets an enumerator that can iterate through the <see cref="ExpressionItemCollection"></see>.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        /// <summary>
        /// Copies the entire <see cref="ExpressionItemCollection"></see> to a compatible one-dimensional <see cref="Array"></see>, starting at the specified array index.
        /// </summary>
        /// <param name="array">One-dimensional array that is the destination of the elements copied from <see cref="ExpressionItemCollection"></see>.</param>
        /// <param name="index">Zero-based index in target array at which copying begins.</param>
        void ICollection.CopyTo(Array array, int index)
        {
            // Throws if the target array is too small or of an incompatible element type.
            this.list.CopyTo(array, index);
        }

        /// <summary>
        /// Copies the entire <see cref="ExpressionItemCollection"></see> to a compatible one-dimensional <see cref="Array"></see>, starting at the specified array index.
        /// </summary>
        /// <param name="array">One-dimensional array that is the destination of the elements copied from <see cref="ExpressionItemCollection"></see>.</param>
        /// <param name="index">Zero-based index in target array at which copying begins.</param>
        public void CopyTo(ExpressionItem[] array, int index)
        {
            ((ICollection)this).CopyTo(array, index);
        }

        /// <summary>
        /// Gets a value indicating whether access to the <see cref="ExpressionItemCollection"></see> is synchronized (thread safe).
        /// </summary>
        bool ICollection.IsSynchronized
        {
            // Reports the underlying ArrayList, which is not synchronized.
            get { return this.list.IsSynchronized; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="ExpressionItemCollection"></see>.
        /// </summary>
        object ICollection.SyncRoot
        {
            get { return this.list.SyncRoot; }
        }

        #endregion
    }
    #endregion
}
