namespace GalreTo.Model.Design
{
    /// <summary>
    /// Text helpers of the method forms.
    /// </summary>
    internal static class TextUtilities
    {
        /// <summary>
        /// Gets a value indicating whether a text holds anything but blanks.
        /// </summary>
        public static bool HasText(string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }
    }
}
