using System;
using System.Collections.Generic;

namespace GalreTo.Model
{
    /// <summary>
    /// Orders the types of a namespace for display: by name, ignoring case, then by full type name.
    /// </summary>
    public class BaseTypeComparer : IComparer<BaseType>
    {
        public int Compare(BaseType x, BaseType y)
        {
            if (ReferenceEquals(x, y))
                return 0;

            if (x == null)
                return -1;

            if (y == null)
                return 1;

            int result = string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            if (result != 0)
                return result;

            return string.CompareOrdinal(x.ClrFullTypeName, y.ClrFullTypeName);
        }
    }
}
