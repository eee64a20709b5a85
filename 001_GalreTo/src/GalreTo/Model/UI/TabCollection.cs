#region Using Directives

using System.ComponentModel;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

#endregion

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Defines a collection of Tab.
    /// </summary>
    /// <remarks>
    /// The collection is initialized with a reference to its declaring instance 
    /// for persistence purpose.
    /// </remarks> 
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class TabCollection : ChildNodeCollection<Tab>
    {
        /// <summary>
        /// Creates a form tab collection.
        /// </summary>
        /// <param name="parent">The declaring form.</param>
        internal TabCollection(Form parent) : base(parent)
        {
        }

        /// <summary>
        /// Creates a zone tab collection.
        /// </summary>
        /// <param name="owner">The declaring zone.</param>
        internal TabCollection(Zone owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Creates a collection object of the same type as the current instance.
        /// </summary>
        /// <returns>A cloned collection without values.</returns>
        protected override SortableBindingCollection<Tab, string> CloneEmptyCollection()
        {
            // The empty clone has no declaring form or zone.
            return new TabCollection(null as Form);
        }

        public void ClearNonDefault()
        {
            // Iterates over a snapshot so that Remove does not change the sequence being
            // enumerated. Only tabs whose name matches DefaultTabName in any letter case remain.
            foreach (Tab tab in new System.Collections.Generic.List<Tab>(this))
            {
                if (!tab.IsDefault)
                    Remove(tab);
            }
        }
    }
}
