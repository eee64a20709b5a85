namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Enumeration wild card action type.
    /// </summary>
    public enum FilterAction
    {
        /// <summary>
        /// Include action type.
        /// </summary>
        Include,

        /// <summary>
        /// Exclude action type.
        /// </summary>
        Exclude
    }
}
