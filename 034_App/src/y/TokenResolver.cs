using System;
using System.Runtime.CompilerServices;

namespace y
{
    /// <summary>
    /// Turns a type's metadata token into its handle, looked up in this assembly's module.
    /// </summary>
    internal static class TokenResolver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle bsx(int token)
        {
            return typeof(TokenResolver).Module.ResolveType(token).TypeHandle;
        }
    }
}
