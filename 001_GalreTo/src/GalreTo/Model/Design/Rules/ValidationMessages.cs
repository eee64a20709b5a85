using System.Globalization;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Formats the validation messages of the rule descriptors.
    /// </summary>
    internal static class ValidationMessages
    {
        public static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}
