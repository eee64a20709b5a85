using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design.Serialization;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Model.Common.Packaging;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;

namespace GalreTo.Model
{
    /// <summary>
    /// A collection of <see cref="Property"/>.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class PropertyCollection : ChildNodeCollection<Property>
    {
        /// <summary>
        /// Gets or sets the database name of the constraint or index this group of properties
        /// stands for (a unique constraint or an index declared on several properties).
        /// </summary>
        internal string PersistenceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the unique constraint of this group also covers
        /// the type column (unique per derived type).
        /// </summary>
        internal bool IsTypeUniqueConstraint { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyCollection"/> class.
        /// </summary>
        /// <param name="parent">The owner of the collection.</param>
        /// <param name="readOnly">Forces read only.</param>
        internal PropertyCollection(Node parent, bool readOnly) : base(parent)
        {
            // The Allow* flags are set with list-change events muted so that configuring a new
            // collection raises no ListChanged notifications; the previous setting is restored
            // even if a setter throws.
            bool oldRaiseListChangedEvents = RaiseListChangedEvents;

            try
            {
                RaiseListChangedEvents = false;

                AllowEdit = !readOnly;
                AllowNew = !readOnly;
                AllowRemove = !readOnly;

                // Inserting a property whose key already exists fails instead of replacing the
                // existing one, which is what lets InsertItem report a duplicate property.
                AllowReplaceOnInsert = false;
            }
            finally
            {
                RaiseListChangedEvents = oldRaiseListChangedEvents;
            }
        }

        /// <summary>
        /// Creates a new empty collection with the same parent element and element name.
        /// </summary>
        /// <returns></returns>
        protected override SortableBindingCollection<Property, string> CloneEmptyCollection()
        {
            // The clone has no parent, so Remove and InsertItem skip their entity-specific work on
            // it; the read-only state carries over through AllowEdit.
            return new PropertyCollection(null, !AllowEdit);
        }

        internal string _tag;
        internal bool _flag;
        Hashtable 
            _uniqueConstraintPositions;

        internal void SetUniqueConstraintPosition(Property property, int 
            position)
        {
            // Position zero means the property has no unique-constraint position and is never
            // recorded, so it sorts with the unpositioned ones.
            if (position == 0)
            {
                return;
            }

            if (_uniqueConstraintPositions == null)
            {
                _uniqueConstraintPositions = new Hashtable();
            }

            // Keyed by full name, so setting a position again for the same property overwrites the
            // earlier one.
            _uniqueConstraintPositions[property.FullName] = position;
        }

        internal void SortByUniqueConstraintPosition()
        {
            // With no position ever recorded the current order is kept and no sort runs.
            if (_uniqueConstraintPositions == null)
            {
                return;
            }

            Sort
                (new UniqueConstraintPositionComparer(this));
        }

        /// <summary>
        /// Removes the specified property from the collection.
        /// </summary>
        /// <param name="property">The item to remove from the collection.</param>
        public override void Remove( 
            Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException
                    ("property");
            }

            // Linked instance values and relations are only cleaned up when the owner is an
            // entity; otherwise the property is just removed.
            Entity parent =
                Parent 
                as 
                Entity;

            if (parent != null)
            {
                foreach (Instance instance in parent.Instances)
                {
                    // Matches are gathered first and removed afterwards so that instance.Values is
                    // not changed while it is being enumerated.
                    List<InstanceValue> valuesToRemove = new List<InstanceValue>();
                    foreach (InstanceValue value in instance.Values)
                    {
                        // Values are matched by property name rather than by reference, so a value
                        // bound to another property object with the same name is removed too.
                        if (value.Property != null && value.Property.Name == property.Name)
                        {
                            valuesToRemove.Add(value);
                        }
                    }
                    instance.Values.RemoveRange(valuesToRemove);
                }

                // The relations are copied into a list because Delete may change
                // property.Relations during the loop.
                foreach (Relation relation in new List<Relation>(property.Relations))
                {
                    relation.Delete();
                }
            }

            // Removal from the collection comes last, after instance values and relations no
            // longer refer to the property.
            base.Remove(property);
        }

        /// <summary>
        /// Inserts the specified items into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the location at which the items should be inserted.</param>
        /// <param name="property">The items to insert into the collection.</param>
        protected override void InsertItem(int index, Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException
                    ("property");
            }

            Entity parent =
                Parent 
                as 
                Entity;

            // A sort order of zero or below counts as unset and gets the entity's next value, e.g.
            // a new property appended after ones already numbered.
            if (parent != null &&
                property.SortOrder <= 0)
            {
                property.SetDefaultSortOrder(parent.GetNextPropertiesSortOrder());
            }

            try
            {
                // With replace-on-insert turned off, an existing key makes the base insert throw
                // ArgumentException, which is reported below as a duplicate property.
                base.InsertItem(index, property);
            }
            catch (ArgumentException
                ex)
            {
                if (parent != null)
                {
                    // The duplicate error is sent to the project's handler with the entity named;
                    // without an entity parent the original exception is rethrown.
                    Project.Throw
                        (property.Project,
                         new CodeFluentException
                             (parent,
                             MessageFormatter.Format(Strings.PropertyAlreadyExistsException, property.Name, parent.ClrFullTypeName),
                             ex));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();

            // Clearing all properties also forgets every unique-constraint position, so a later
            // sort starts from nothing.
            _uniqueConstraintPositions = null;
        }

        /// <summary>
        /// Performs additional custom processes when attaching to the collection.
        /// </summary>
        /// <param name="property">The element to attach to the collection.</param>
        protected override void AttachingToCollection(Property property)
        {
            if (property == null)
            {
                throw new ArgumentNullException
                    ("property");
            }

            // The property's child nodes are loaded before it is attached.
            property.LoadChildNodes();

            base.AttachingToCollection(property);
        }

        /// <summary>
        /// A property with no columns is matched by its persistence name, otherwise only by its
        /// first column's name; the first match in collection order wins, or null.
        /// </summary>
        internal Property FindByColumn(string columnName, StringComparison comparison)
        {
            foreach (Property property in this)
            {
                if (property.Columns.Count == 0)
                {
                    if (String.Compare(property.PersistenceName, columnName, comparison) == 0)
                    {
                        return property;
                    }
                }
                else
                {
                    if (String.Compare(property.Columns[0].Name, columnName, comparison) == 0)
                    {
                        return property;
                    }
                }
            }

            return null;
        }

        internal class 
            UniqueConstraintPositionComparer
            : IComparer<Property>
        {
            private PropertyCollection _collection;

            public UniqueConstraintPositionComparer
                (PropertyCollection collection)
            {
                _collection = collection;
            }

            /// <summary>
            /// Properties without a position sort before positioned ones; positioned ones sort in
            /// ascending order, e.g. positions 2, 1 and none give none, 1, 2.
            /// </summary>
            int IComparer<Property>.Compare(Property px, Property py)
            {
                object p = _collection._uniqueConstraintPositions[px.FullName];
                object o = _collection._uniqueConstraintPositions[py.FullName];

                if (p == null)
                {
                    if (o == null)
                    {
                        return 0;
                    }

                    return -1;
                }
                if (o == null)
                {
                    return 1;
                }

                return ((int) p).CompareTo((int) o);
            }

        }
    }
}
