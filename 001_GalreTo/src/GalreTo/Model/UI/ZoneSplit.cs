namespace GalreTo.Model.UI
{
    /// <summary>
    /// Specifies the dimension by which child zones are split.
    /// </summary>
    public enum ZoneSplit
    {
        /// <summary>
        /// Zones are not split.
        /// </summary>
        None,

        /// <summary>
        /// Zones are split horizontally.
        /// </summary>
        Horizontal,

        /// <summary>
        /// Zones are split vertically.
        /// </summary>
        Vertical
    }
}
