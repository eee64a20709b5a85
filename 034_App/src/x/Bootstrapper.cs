using System.Runtime.CompilerServices;

namespace x
{
    /// <summary>
    /// The licensing runtime's start: every entry point of this assembly calls Execute first, and
    /// every instance registers itself. With the hidden table's data not shipped, there is nothing
    /// to load, so both return at once.
    /// </summary>
    internal static class Bootstrapper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Execute()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RegisterInstance(object instance)
        {
            Execute();
        }
    }
}
