using System;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides type helpers.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>Gets the type code of a type.</summary>
        public static TypeCode GetTypeCode(Type type)
        {
            return Type.GetTypeCode(type);
        }

        /// <summary>Determines whether an instance of a type can be assigned to a variable of another type.</summary>
        public static bool IsAssignableFrom(Type type, Type from)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            return type.IsAssignableFrom(from);
        }
    }
}
