namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Enumeration resource file format.
    /// </summary>
    public enum ResourceFileFormat
    {
        /// <summary>
        /// .Resources file format.
        /// </summary>
        Resources,

        /// <summary>
        /// ResX file format.
        /// </summary>
        ResX
    }
}
