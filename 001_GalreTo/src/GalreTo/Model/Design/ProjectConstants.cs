namespace GalreTo.Model.Design
{
    /// <summary>
    /// Names of the XML attributes and paths of a pattern declaration and the environment variables that locate
    /// pattern files.
    /// </summary>
    internal static class ProjectConstants
    {
        public const string NameAttribute = "name";
        public const string TypeNameAttribute = "typeName";
        public const string PreferredPrefixAttribute = "preferredPrefix";
        public const string NamespaceUri = "namespaceUri";
        public const string StepAttribute = "step";
        public const string PathAttribute = "path";

        /// <summary>
        /// Part of the name or namespace URI of the patterns that import (a pattern run by the import step).
        /// </summary>
        public const string ImportPatternName = "Import";

        /// <summary>
        /// The pattern element of a pattern implementation document.
        /// </summary>
        public const string PatternElementPath = "//cf:pattern";

        /// <summary>
        /// The first pattern element of a model part.
        /// </summary>
        public const string PatternXPath = "//cf:pattern";

        public const string CodeFluentPatternsPathVariableName = "GalreToPatternsPath";
        public const string CodeFluentVariableName = "GalreTo";
    }
}
