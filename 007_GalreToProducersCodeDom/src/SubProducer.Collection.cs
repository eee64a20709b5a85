using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a nested producer collection
    /// </summary>
    public sealed class SubProducerCollection : IEnumerable<SubProducer>
    {
        /// <summary>
        /// Add rejects null, so every element is non-null. Instance may still throw when it is
        /// accessed.
        /// </summary>
        private readonly List<SubProducer> _list;

        /// <summary>
        /// Initializes a new instance of the <see cref="SubProducerCollection"/> class.
        /// </summary>
        public SubProducerCollection()
        {
            _list = new List<SubProducer>();
        }

        /// <summary>
        /// Gets the element count.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Adds a sub producer.
        /// </summary>
        /// <param name="producer">Sub producer to add.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "producer")]
        public void Add(SubProducer producer)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            _list.Add(producer);
        }

        /// <summary>
        /// Gets a sub producer of a defined type.
        /// </summary>
        [SuppressMessage("Microsoft.Runtime", "CA1804:RemoveUnusedLocals", MessageId = "ex")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public SubProducer this[Type type]
        {
            get
            {
                if (type == null)
                {
                    throw new ArgumentNullException("type");
                }

                foreach (SubProducer subProducer in _list)
                {
                    // Sub-producers whose type cannot be loaded or created are skipped instead of
                    // failing the lookup.
                    try
                    {
                        if (subProducer.Instance == null)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }

                    // The first match in list order wins, so sort the list first if a specific
                    // sub-producer should be preferred.
                    if (type.IsAssignableFrom(subProducer.Instance.GetType()))
                    {
                        return subProducer;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Sorts the sub producers.
        /// </summary>
        public void Sort()
        {
            Sort(null);
        }
        
        /// <summary>
        /// Sorts the sub producers using the given comparer.
        /// </summary>
        /// <param name="comparer">The comparer.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Is contained into the class.")]
        public void Sort(IComparer<SubProducer> comparer)
        {
            // List.Sort is not stable, so sub-producers with equal SortOrder may swap places.
            _list.Sort(comparer);
        }

        #region IEnumerable<SubProducer> Members

        /// <summary>
        /// Returns an enumerator that can iterate through a collection.
        /// </summary>
        /// <returns>An enumerator over the sub producers.</returns>
        public IEnumerator<SubProducer> GetEnumerator()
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
