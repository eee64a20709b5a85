using System;
using System.Collections;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// An IComparer instance used to sort list view items by their tags.
    /// </summary>
    public sealed class ListViewComparer<T> : IComparer
        where T : IComparable<T>
    {
        /// <summary>
        /// Both arguments must be ListViewItem or the cast throws; every non-null Tag must be a T.
        /// </summary>
        public int Compare(object x, object y)
        {
            var itemX = (ListViewItem)x;
            var itemY = (ListViewItem)y;

            // A null Tag sorts after any non-null Tag, and two null Tags compare equal.
            if (itemX.Tag == null)
            {
                if (itemY.Tag == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            // When x has a Tag and y does not, x sorts first, matching the reverse case above.
            if (itemY.Tag == null)
            {
                return -1;
            }

            var tagX = (T)itemX.Tag;

            return (tagX.CompareTo((T)itemY.Tag));
        }
    }
}
