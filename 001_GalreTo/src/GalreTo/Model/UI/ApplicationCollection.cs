/*
 * Holds the Application children of a node and finds applications by name, returning matches in a
 * new collection with no parent node.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Model;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.UI
{
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class ApplicationCollection : ChildNodeCollection<Application>
    {
        internal ApplicationCollection(Node parentNode)
            : base(parentNode)
        {
        }

        protected override SortableBindingCollection<Application, string> CloneEmptyCollection()
        {
            // The empty clone has no parent node.
            return new ApplicationCollection(null);
        }

        public ApplicationCollection FindApplications(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            ApplicationCollection collection = new ApplicationCollection(null);
            foreach (Application child in this)
            {
                // The match ignores case and compares using the current culture; when nothing
                // matches, an empty collection is returned, and a null name throws.
                if (string.Compare(child.Name, name, true, CultureInfo.CurrentCulture) == 0)
                    collection.Add(child);
            }
            return collection;
        }
    }
}
