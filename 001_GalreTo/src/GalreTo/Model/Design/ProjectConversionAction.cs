namespace GalreTo.Model.Design
{
    /// <summary>
    /// Project Conversion Action
    /// </summary>
    public enum ProjectConversionAction
    {
        /// <summary>
        /// Copy
        /// </summary>
        Copy = 0,
        /// <summary>
        /// Write
        /// </summary>
        Write = 1
    }
}
