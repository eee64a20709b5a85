/*
 * Keeps control definitions in a child-node list plus a case-insensitive index from
 * ClrFullTypeName to definition, so callers can look one up by full type name. InsertItem fills
 * the index after the base insert.
 */
namespace GalreTo.Model.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;

    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class ControlDefinitionCollection : ChildNodeCollection<ControlDefinition>
    {
        private readonly Dictionary<string, ControlDefinition> _namedObjects;

        internal ControlDefinitionCollection(Node owner)
            : base(owner)
        {
            // Current-culture case-insensitive keys make "A.Grid" and "a.grid" one entry.
            _namedObjects = new Dictionary<string, ControlDefinition>(StringComparer.CurrentCultureIgnoreCase);
        }

        protected override SortableBindingCollection<ControlDefinition, string> CloneEmptyCollection()
        {
            // The clone has no owner node.
            return new ControlDefinitionCollection(null);
        }

        public ControlDefinition GetByClrFullTypeName(string clrFullTypeName)
        {
            if (clrFullTypeName == null)
                throw new ArgumentNullException("clrFullTypeName");

            // A name that was never inserted gives null.
            if (_namedObjects.TryGetValue(clrFullTypeName, out var obj))
            {
                return obj;
            }

            return null;
        }

        protected override void InsertItem(int index, ControlDefinition item)
        {
            base.InsertItem(index, item);
            // The key is taken at insert time. A later item with the same name replaces the
            // earlier one in the index, while both stay in the list.
            _namedObjects[item.ClrFullTypeName] = item;
        }
    }
}
