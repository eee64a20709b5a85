/*
 * Holds the project's sets and blocks every normal way of changing it. Clearing, removing,
 * inserting and replacing all throw NotSupportedException. Internal code adds and removes sets
 * through InternalAdd and InternalRemove, which call the base implementations directly and so get
 * past those overrides. ChangeNamespace moves a set's dictionary entry from its old key to its
 * current one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;


namespace GalreTo.Model
{
    /// <summary>
    /// Represents a collection of <see cref="Set"/> objects which is the set type format used by all code generators.
    /// </summary>
	[TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class SetCollection : ChildNodeCollection<Set>
    {
        internal SetCollection(Project project)
            : base(project)
        { 
        }

        protected override SortableBindingCollection<Set, string> CloneEmptyCollection()
        {
            // The clone has no parent project.
            return new SetCollection(null);
        }

        internal void InternalAdd(Set item)
        {
            // Calls the base InsertItem directly, because the override in this class always
            // throws. Items are appended at the end.
            base.InsertItem(this.Count, item);
        }

        internal void InternalRemove(Set item)
        {
            // Removing a set that is not present does nothing.
            int index = IndexOf(item);

            if (index >= 0)
            {
                base.RemoveItem(index);
            }
        }

        internal void ChangeNamespace(string oldNamespace, Set item)
        {
            // Rebuilds the old key as namespace dot name. Moving set OrderCollection from A to B
            // removes "A.OrderCollection" and then adds the item under its current key.
            this.Dictionary.Remove(oldNamespace + "." + item.Name);
            this.Dictionary.Add(item.Key, item);
        }

        protected override void ClearItems()
        {
            throw new NotSupportedException(Strings.setCollectionCannotBeModified);
        }

        public override void Remove(Set item)
        {
            throw new NotSupportedException(Strings.setCollectionCannotBeModified);
        }

        protected override void InsertItem(int index, Set item)
        {
            throw new NotSupportedException(Strings.setCollectionCannotBeModified);
        }

        protected override void RemoveItem(int index)
        {
            throw new NotSupportedException(Strings.setCollectionCannotBeModified);
        }

        protected override void SetItem(int index, Set item)
        {
            throw new NotSupportedException(Strings.setCollectionCannotBeModified);
        }
    }
}
