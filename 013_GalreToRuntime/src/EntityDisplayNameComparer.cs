/*
 * Orders entities alphabetically by display name, placing null entities and null names after
 * non-null ones. The interface method forwards to the static Compare, so both give the same order.
 */
using System;
using System.Collections.Generic;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Comparer that compares alphabetically <see cref="IGalreToEntity.EntityDisplayName"/>.
    /// </summary>
    public sealed class EntityDisplayNameComparer : IComparer<IGalreToEntity>
    {
        int IComparer<IGalreToEntity>.Compare(IGalreToEntity x, IGalreToEntity y)
        {
            return Compare(x, y);
        }

        /// <summary>
        /// Compares <see cref="IGalreToEntity.EntityDisplayName"/> from two objects.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int Compare(IGalreToEntity x, IGalreToEntity y)
        {
            // For example, x null and y not null returns 1, so x sorts after y; two nulls compare
            // equal.
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else if (y == null)
            {
                return -1;
            }
            // Display names follow the same rule: a null name sorts after any non-null name.
            if (x.EntityDisplayName == null)
            {
                if (y.EntityDisplayName == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else if (y.EntityDisplayName == null)
            {
                return -1;
            }
            // Culture-sensitive string comparison of the two non-null names.
            return x.EntityDisplayName.CompareTo(y.EntityDisplayName);
        }
    }
}
