using GalreTo.Model;

namespace GalreTo.Producers.WebSite
{
    /// <summary>
    /// Specifies the behavior for a property mapping.
    /// </summary>
    public enum PropertyMappingOperation
    {
        /// <summary>
        /// Replaces old the value with the new one.
        /// </summary>
        Replace,
        /// <summary>
        /// Removes the old value.
        /// </summary>
        Remove,
    }
}
