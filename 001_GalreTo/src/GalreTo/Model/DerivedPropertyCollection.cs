namespace GalreTo.Model
{
    using System;

    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;

    using System.ComponentModel;

    /// <summary>
    /// Represents the collection of derived properties in an entity.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class DerivedPropertyCollection : ChildNodeCollection<DerivedProperty>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DerivedPropertyCollection"/> class.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        internal DerivedPropertyCollection(Node parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Creates and returns an empty collection of the same type with the same settings.
        /// </summary>
        /// <returns>A <see cref="SortableBindingCollection{DerivedProperty, string}"/> class.</returns>
        protected override SortableBindingCollection<DerivedProperty, string> CloneEmptyCollection()
        {
            return new DerivedPropertyCollection(null);
        }

        /// <summary>
        /// Inserts the specified index.
        /// </summary>
        /// <param name="index">Index in collection where item should be inserted.</param>
        /// <param name="item">The property item.</param>
        protected override void InsertItem(int index, DerivedProperty item)
        {
            // The name and base-property checks apply only under an Entity parent; any other
            // parent inserts without checks.
            if (this.Parent is Entity entity)
            {
                if (item.Name == null)
                {
                    Project.Throw(entity.Project, new CodeFluentException(Parent, MessageResources.DerivedPropertyNameNull));
                    // After reporting, the item is dropped and not inserted.
                    return;
                }

                // A property that is not defined is accepted only on a project-derived entity.
                if (!item.m_isDefined && !entity.IsProjectDerived)
                {
                    Project.Throw(entity.Project, new CodeFluentException(Parent, MessageResources.DerivedPropertyBasePropertyNotFound2));
                    return;
                }
            }

            base.InsertItem(index, item);
        }
    }
}
