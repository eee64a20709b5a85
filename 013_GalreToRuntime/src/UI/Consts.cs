/*
 * Shared strings for parameter prefixes and the default stylesheet; the private constructor
 * prevents instances.
 */
using System;
namespace GalreTo.Runtime.UI
{
    public sealed class Consts
    {
        public const String BasePrefix = "cf";
        public const String ParameterPrefix = "cf-";
        public const String ArgumentParameterPrefix = "cfa-";

        public const String DefaultStylesheetName = "default";
        public const String DefaultStylesheetDisplayName = "Default Style";

        private Consts()
        {
        }
    }
}
