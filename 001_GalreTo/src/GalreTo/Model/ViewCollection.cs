/*
 * Keeps each View's Entity reference in step with its membership in a collection whose parent is
 * an Entity: inserting sets it to that parent, and clearing or removing sets it to null.
 */
using System.ComponentModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class ViewCollection : ChildNodeCollection<View>
    {
        internal ViewCollection(Node parent) : base(parent)
        {
        }

        /// <summary>
        /// The copy has no parent, so views added to it get no Entity assigned.
        /// </summary>
        protected override SortableBindingCollection<View, string> CloneEmptyCollection()
        {
            return new ViewCollection(null);
        }

        protected override void ClearItems()
        {
            // Views are detached before base.ClearItems because afterwards the collection is empty
            // and they can no longer be enumerated.
            var parent = Parent as Entity;

            if (parent != null)
            {
                foreach (var item in this)
                {
                    item.Entity = null;
                }
            }

            base.ClearItems();
        }

        protected override void InsertItem(int index, View view)
        {
            base.InsertItem(index, view);

            var parent = Parent as Entity;

            if (parent != null)
            {
                view.Entity = parent;
            }
        }

        protected override void AttachingToCollection(View item)
        {
            base.AttachingToCollection(item);
            // Unique ids are recomputed after the base attach step.
            item.RecomputeUniqueIds();
        }

        public override void Remove(View view)
        {
            base.Remove(view);

            var parent = Parent as Entity;

            if (parent != null)
            {
                view.Entity = null;
            }
        }
    }
}
