/*
 * A typed, sortable binding collection of Relation items that supports lookups keyed by string.
 * Lookups try several forms of a name: full name, display name, then a five-part name with its
 * parts reversed. The relation indexer and IsSubsetOf both resolve items through the base string
 * indexer, matching on FullName.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Model
{
    /// <summary>
    /// A typed collection of <see cref="Relation"/> objects.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    [Editor(typeof(ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public sealed class RelationCollection : SortableBindingCollection<Relation, string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RelationCollection"/> class.
        /// </summary>
        public RelationCollection()
        {
        }

        /// <summary>
        /// Overriding this lets base operations that need an empty copy get a RelationCollection
        /// rather than the generic base type.
        /// </summary>
        protected override SortableBindingCollection<Relation, string> CloneEmptyCollection()
        {
            return new RelationCollection();
        }

        /// <summary>
        /// Returns true only when every relation here is found in relations by FullName. An empty
        /// collection is always a subset, and a null argument throws.
        /// </summary>
        public bool IsSubsetOf(RelationCollection relations)
        {
            if (relations == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3433, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            foreach (Relation relation in this)
            {
                // A null result from the relation indexer is treated as the relation being absent
                // from the other collection.
                if (relations[relation] == null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Joins display names in enumeration order, putting a handler-supplied string between
        /// items but not before the first. An empty collection gives an empty string.
        /// </summary>
        internal string DisplayNames
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                foreach (Relation relation in this)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(SytaRa.License.Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()));
                    }

                    builder.Append(relation.DisplayName);
                }
                return builder.ToString();
            }
        }
        /// <summary>
        /// Matches on FullName, so a different instance with the same FullName returns the stored
        /// relation.
        /// </summary>
        public Relation this[Relation relation]
        {
            get
            {
                if (relation == null)
                {
                    throw new ArgumentNullException("relation");
                }
                return this[relation.FullName];
            }
        }

        /// <summary>
        /// Returns the first match from four passes in order: FullName, DisplayName, reversed
        /// FullName, then reversed DisplayName. It returns null when nothing matches, and a null
        /// name throws.
        /// </summary>
        public Relation Find(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2802, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            foreach (Relation relation in this)
            {
                if (relation.FullName == name)
                {
                    return relation;
                }
            }
            foreach (Relation relation in this)
            {
                if (relation.DisplayName == name)
                {
                    return relation;
                }
            }

            string[] splits = name.Split((char)SytaRa.License.Handler.GetValue<int>(2457, System.Reflection.Assembly.GetExecutingAssembly()));
            // Only names that split into exactly five parts get the reversed passes.
            if (splits.Length != 5)
            {
                return null;
            }
            string separator = SytaRa.License.Handler.GetValue<string>(638, System.Reflection.Assembly.GetExecutingAssembly());
            // For example, parts a, b, c, d, e become e, d, c, b, a, joined by the
            // handler-supplied separator.
            string inversedName = splits[4] + separator + splits[3] + separator + splits[2] + separator + splits[1] + separator + splits[0];
            foreach (Relation relation in this)
            {
                if (relation.FullName == inversedName)
                {
                    return relation;
                }
            }
            foreach (Relation relation in this)
            {
                if (relation.DisplayName == inversedName)
                {
                    return relation;
                }
            }
            return null;
        }
        /// <summary>
        /// Adds each relation to target in enumeration order with no duplicate check here.
        /// </summary>
        internal void AddTo(RelationCollection target)
        {
            foreach (Relation relation in this)
            {
                target.Add(relation);
            }
        }
    }
}
