using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using GalreTo.Model.Common;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a generic read-only collection of SubProducers.
    /// </summary>
    [Editor(typeof(ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [TypeConverter(typeof(CollectionTypeConverter))]
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public class SubProducerCollection : SortableBindingList<SubProducer>
    {
        private Producer m_parent;

        internal SubProducerCollection(Producer parent)
        {
            this.Parent = parent;
        }

        #region Parent
        /// <summary>
        /// Gets this collection parent producer.
        /// </summary>
        public Producer Parent
        {
            get
            {
                return this.m_parent;
            }
            private set
            {
                this.m_parent = value;
            }
        }
        #endregion

        #region Item[string]
        /// <summary>
        /// Gets a sub producer based on its type name.
        /// </summary>
        public SubProducer this[string typeName]
        {
            get
            {
                // The lookup compares against the resolved full name of each entry, so the
                // argument must be given as a full type name to match.
                if (typeName == null)
                {
                    throw new ArgumentNullException(Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()));
                }
                foreach (SubProducer sp in this)
                {
                    if (!string.IsNullOrEmpty(sp.TypeName))
                    {
                        string name = AssemblyUtilities.GetFullName(sp.TypeName);
                        if (name == typeName)
                        {
                            return sp;
                        }
                    }
                }
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Inserts an <see cref="SubProducer"/> to the collection and to its parent.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted. </param>
        /// <param name="item">The object to insert. The value can be null for reference types.</param>
        protected override void InsertItem(int index, SubProducer item)
        {
            // Duplicates are detected by resolved full name, so two spellings of the same type
            // collide; entries without a type name are never rejected.
            if (item != null && !string.IsNullOrEmpty(item.TypeName))
            {
                string itemFullName = AssemblyUtilities.GetFullName(item.TypeName);
                foreach (SubProducer i in this)
                {
                    if (!string.IsNullOrEmpty(i.TypeName))
                    {
                        string fn = AssemblyUtilities.GetFullName(i.TypeName);
                        if (fn == itemFullName)
                        {
                            // Project.Throw may not throw, so the explicit return keeps the
                            // duplicate out of the list.
                            Project.Throw(item.Project, new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(2330, Assembly.GetExecutingAssembly()), itemFullName)));
                            return;
                        }
                    }
                }
            }
            // The item is added to the list before its element is attached to the parent's XML,
            // and InsertItem assumes item is not null when a parent is set.
            base.InsertItem(index, item);
            if (Parent != null)
            {
                item.Buubdi(this.Parent);
            }
        }

        /// <summary>
        /// Removes the element at the specified index of the <see cref="SubProducerCollection"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove. </param>
        protected override void RemoveItem(int index)
        {
            SubProducer item = null;
            // The item is captured before removal because it cannot be read by index afterwards;
            // an out-of-range index is left for the base call to reject.
            if (Parent != null && index < base.Count)
            {
                item = this[index];
            }
            base.RemoveItem(index);
            if (item != null)
            {
                item.Efubdi();
            }
        }

        /// <summary>
        /// Clears the collection and its parent.
        /// </summary>
        protected override void ClearItems()
        {
            if (Parent != null)
            {
                // Elements are detached before the base clear, while the items are still
                // enumerable.
                foreach (SubProducer sp in this)
                {
                    sp.Efubdi();
                }
            }
            base.ClearItems();
        }
    }
}
