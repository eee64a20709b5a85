namespace GalreTo.Runtime.Rules
{
    /// <summary>
    /// Holds a compiled script control and the order of its arguments, kept in the cache between rule runs.
    /// </summary>
    internal sealed class ScriptCacheEntry
    {
        internal readonly object _scriptControl;
        internal readonly string[] _arguments;

        internal ScriptCacheEntry(object scriptControl, string[] arguments)
        {
            _scriptControl = scriptControl;
            _arguments = arguments;
        }
    }
}
