using System;
using System.Collections.Generic;
using GalreTo.Model.Code;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    // Members of the entity that only the method forms call.
    public sealed partial class Entity
    {
        /// <summary>
        /// Gets the name a new method of a kind gets when none is given: the kind's name, made unique among the
        /// entity's methods.
        /// </summary>
        internal string GetReservedMethodName(MethodType methodType)
        {
            List<string> names = new List<string>();
            foreach (Method method in Methods)
            {
                names.Add(method.Name);
            }
            return ConvertUtilities.GetUniqueName(names, methodType.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
