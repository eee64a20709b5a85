#region Imports

using System.Collections.Generic;
using System.ComponentModel;

using GalreTo.Runtime.Design;

#endregion

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Represents a collection of columns.
    /// </summary>
    [
    TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class ColumnCollection : ChildNodeList<Column>
    {
        internal ColumnCollection(Tab parent) : base(parent)
        {
        }

        /// <summary>
        /// Removes all non default columns in this collection.
        /// </summary>
        public void ClearNonDefault()
        {
            // Iterates over a snapshot because removing from this collection while enumerating it
            // directly would invalidate the enumerator.
            foreach (Column column in new List<Column>(this))
            {
                if (!column.IsDefault)
                {
                    Remove(column);
                }
            }
        }
    }
}
