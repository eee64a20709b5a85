using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// A collection that stores <see cref="BaseType" /> objects.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class BaseTypeCollection : ChildNodeCollection<BaseType>
    {
        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal BaseTypeCollection(Project parent) : base(parent)
        {
        }

        /// <summary>
        /// Gets the project parent.
        /// </summary>
        /// <value>The project.</value>
        public new Project Parent
        {
            get { return (Project)base.Parent; }
        }

        /// <summary>
        /// Clones the empty collection.
        /// </summary>
        /// <returns>A collection.</returns>
        protected override SortableBindingCollection<BaseType, string> CloneEmptyCollection()
        {
            // The clone has no project, so any later add, remove or clear on it throws
            // NotSupportedException.
            return new BaseTypeCollection(null);
        }

        internal void AddSilently(BaseType item)
        {
            // Calls the base insert directly, skipping the override below that would send the item
            // to the project's lists, so the item is stored in this collection itself.
            base.InsertItem(this.Count, item);
        }

        internal void RemoveSilently(BaseType item)
        {
            // An item that is not in the collection is ignored rather than raising an error.
            int i = this.IndexOf(item);
            if (i >= 0)
            {
                base.RemoveItem(i);
            }
        }

        /// <summary>
        /// Removes all elements from the <see cref="Collection{T}"/>.
        /// </summary>
        protected override void ClearItems()
        {
            // Without a project there are no lists to pass the change on to, so clearing is
            // refused.
            if (this.Parent == null)
                throw new NotSupportedException(Strings.GetString("entityCollectionCannotBeModified"));
            this.Parent.Entities.Clear();
            this.Parent.Enumerations.Clear();
            this.Parent.Sets.Clear();
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Remove(BaseType item)
        {
            if (this.Parent == null)
                throw new NotSupportedException(Strings.GetString("entityCollectionCannotBeModified"));
            // Only entities and enumerations are passed on. Any other base type is ignored without
            // an error and without changing this collection.
            Entity entity = item as Entity;
            if (entity != null)
            {
                this.Parent.Entities.Remove(entity);
                return;
            }
            Enumeration enumeration = item as Enumeration;
            if (enumeration != null)
            {
                this.Parent.Enumerations.Remove(enumeration);
                return;
            }
        }

        /// <summary>
        /// Inserts an element into the <see cref="Collection{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        protected override void InsertItem(int index, BaseType item)
        {
            // Inserting is refused when there is no project, as it is for clearing and removing.
            if (this.Parent == null)
                throw new NotSupportedException(Strings.GetString("entityCollectionCannotBeModified"));
            Entity entity = item as Entity;
            if (entity != null)
            {
                // The index in this combined list is turned into a position in the project's
                // entity list.
                this.Parent.Entities.Insert(this.CountBefore<Entity>(index), entity);
                return;
            }
            Enumeration enumeration = item as Enumeration;
            if (enumeration != null)
            {
                this.Parent.Enumerations.Insert(this.CountBefore<Enumeration>(index), enumeration);
                return;
            }
        }

        private int CountBefore<T>(int index) where T : BaseType
        {
            int count = 0;
            for (int i = 0; i < index && i < this.Count; i++)
            {
                if (this[i] is T)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="Collection{T}"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            if (this.Parent == null)
                throw new NotSupportedException(Strings.GetString("baseTypeCollectionCannotBeModified"));
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="item">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, BaseType item)
        {
            if (this.Parent == null)
                throw new NotSupportedException(Strings.GetString("baseTypeCollectionCannotBeModified"));
        }

        /// <summary>
        /// Returns the base type for the given name.
        /// It performs a string comparison if it can't found a type with the exact base type name.
        /// </summary>
        /// <param name="name">The base type name to find.</param>
        /// <returns>A base type. It can be null if it can't find any match.</returns>
        public BaseType Find(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Tries the exact name first through the keyed indexer, which yields null when there
            // is no match.
            BaseType baseType = this[name];
            if (baseType != null)
                return baseType;

            foreach (BaseType maybe in this)
            {
                // Falls back to a case-insensitive match under the current culture. The first
                // match in collection order wins, so names that differ only by case hide each
                // other.
                if (string.Compare(maybe.Name, name, true, CultureInfo.CurrentCulture) == 0)
                    return maybe;
            }

            // Null is returned, not thrown, when neither lookup finds a match.
            return null;
        }
    }
}
