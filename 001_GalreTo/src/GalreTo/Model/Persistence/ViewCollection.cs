/*
 * Holds the views of one database, keyed by name, and keeps each view's back-references in step
 * with membership: inserting a view links it to its model view and database, and removing it
 * clears those links. A name lookup that misses retries with the part after the first dot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using System.ComponentModel.Design;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Represents a collection of <see cref="View"/> objects.
    /// </summary>
	[TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
    public class ViewCollection : SortableBindingCollection<View, string>
    {
        /// <summary>
        /// Owning database. It is null for collections made by CloneEmptyCollection, which then add
        /// and remove views without touching their links.
        /// </summary>
        private readonly Database _database;

        internal ViewCollection(Database database)
        {
            _database = database;
        }

        protected override SortableBindingCollection<View, string> CloneEmptyCollection()
        {
            return new ViewCollection(null);
        }

        /// <summary>
        /// Retrieves a view by its name.
        /// </summary>
        /// <param name="name">Name to search.</param>
        /// <returns>View with the specified name; null if no match found.</returns>
        public View Find(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            View view = this[name];

            if (view != null)
            {
                return view;
            }

            int dotIndex = name.IndexOf('.');
            
            if (dotIndex < 0)
            {
                return null;
            }

            // For example, a miss on "dbo.Orders" retries "Orders", and "a.b.c" retries "b.c",
            // because only the first dot is used.
            return this[name.Substring(dotIndex + 1)];
        }
        
        protected override void InsertItem(int index, View view)
        {
            base.InsertItem(index, view);
            
            if (_database != null && view.ModelView != null)
            {
                view.ModelView.PersistenceView = view;
            }

            // A view that already has a database keeps it; only views with no database are
            // claimed.
            if (_database != null && view.Database == null)
            {
                view.Database = _database;
            }
        }

        public override void Remove(View view)
        {
            base.Remove(view);

            if (_database != null && view.ModelView != null)
            {
                view.ModelView.PersistenceView = null;
            }

            // Unlike InsertItem, this clears the database whatever it held, not only when this
            // collection set it.
            if (_database != null)
            {
                view.Database = null;
            }
        }
    }
}
