using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime.Design;

namespace GalreTo.Model
{
    /// <summary>
    /// A collection of <see cref="Producer"/> objects.
    /// </summary>
    [Editor(typeof(ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class ProducerCollection : ChildNodeList<Producer>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProducerCollection"/> class.
        /// </summary>
        internal ProducerCollection(Node node)
            : base(node)
        {
            // Name lookups ignore case under the current culture, so "Sql" and "SQL" find the same
            // producer.
            _producersByName = new Dictionary<string, Producer>(StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Gets a <see cref="Producer"/> item using a name. If not found, null is returned.
        /// </summary>
        /// <param name="name">The <see cref="Producer"/> name to search.</param>
        /// <returns>The found <see cref="Producer"/> item.</returns>
        public Producer this[string name]
        {
            get
            {
                // A null key would make the dictionary throw, so a null name simply yields null.
                if (name == null)
                {
                    return null;
                }

                Producer item;
                if (_producersByName.TryGetValue(name, out item))
                {
                    return item;
                }

                return null;
            }
        }

        /// <summary>
        /// Adds the specified item to the parent.
        /// </summary>
        protected override void AddedItemToParent(Producer item)
        {
            base.AddedItemToParent(item);

            // A new producer is moved into the project's default producers part only when one
            // exists; otherwise its Part is left as it was.
            if (Parent != null && Parent.Project != null)
            {
                if (Parent.Project.DefaultProducersPart != null)
                {
                    item.Part = Parent.Project.DefaultProducersPart;
                }
            }
        }

        /// <summary>
        /// Clears the items of the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // The name map is cleared as well, so lookups cannot return producers that are no
            // longer in the list.
            base.ClearItems();
            _producersByName.Clear();
        }

        /// <summary>
        /// Inserts an item to the collection at the specified index.
        /// </summary>
        protected override void InsertItem(int index, Producer item)
        {
            // This records the count before insertion, so it keeps the order of addition rather
            // than the position. Inserting at index 0 into a 3-item list gives creationIndex 3.
            item.creationIndex = Count;
            base.InsertItem(index, item);

            // Producers without a name stay in the list but cannot be found through the name
            // indexer.
            if (item.Name != null)
            {
                // A later producer with the same name replaces the earlier one in the name lookup.
                _producersByName[item.Name] = item;
            }
        }

        /// <summary>
        /// Removes the item at the specified index of the collection.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            Producer item = null;
            // The item is read before the base removal, because afterwards this index holds
            // another item. An out-of-range index is passed to the base unchanged.
            if (index < Count)
            {
                item = this[index];
            }

            base.RemoveItem(index);

            if (item != null && item.Name != null)
            {
                _producersByName.Remove(item.Name);
            }
        }

        public T GetProducerInstance<T>() 
            where T : class, IProducer
        {
            return GetProducerInstance<T>((string) null);
        }

        public T GetProducerInstance<T>(string name)
            where T : class, IProducer
        {
            if (name == null)
            {
                // Without a name, the first producer in list order whose instance is a T wins.
                foreach (Producer producer in this)
                {
                    // Reading Instance may throw. Such producers are skipped so that one of them
                    // does not stop the search.
                    try
                    {
                        if (producer.Instance == null)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }

                    Type instanceType = producer.Instance.GetType();
                    if (typeof (T).IsAssignableFrom(instanceType))
                    {
                        return (T) producer.Instance;
                    }
                }

                return null;
            }

            Producer prod = this[name];
            if (prod == null)
            {
                return null;
            }

            // Returns null both when the name is unknown and when its instance is not a T.
            return prod.Instance as T;
        }

        /// <summary>
        /// A dictionary containing all items. The key is the producer name.
        /// </summary>
        private Dictionary<string, Producer> _producersByName;
    }
}
