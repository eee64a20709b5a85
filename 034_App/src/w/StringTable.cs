using System.Runtime.CompilerServices;

namespace w
{
    /// <summary>
    /// The product's hidden texts and flags, each looked up by its offset in the table's data.
    /// That data is not shipped with this build, so every text reads as missing (null) and every
    /// flag as not set (false); callers work with what they get.
    /// </summary>
    internal static class StringTable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetString(int offset)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetFlag(int offset)
        {
            return false;
        }
    }
}
