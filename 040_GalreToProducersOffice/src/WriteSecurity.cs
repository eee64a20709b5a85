namespace GalreTo.Producers.Office
{
    /// <summary>
    /// Values of a SharePoint list's WriteSecurity setting, as the generated lists set it.
    /// </summary>
    public enum WriteSecurity
    {
        /// <summary>
        /// No user can add or edit items.
        /// </summary>
        BlockWrite = 4,
    }
}
