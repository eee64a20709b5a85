namespace GalreTo.Model.Design
{
    /// <summary>
    /// The model namespace and the document a pattern gets when its implementation names no template.
    /// </summary>
    internal static class CodeFluentConstants
    {
        public const string Namespace = GalreTo.Model.Common.Constants.CodeFluentNamespaceUri;

        public const string DefaultPatternTemplate = "<" + GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix + ":pattern xmlns:" + GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix + "=\"" + GalreTo.Model.Common.Constants.CodeFluentNamespaceUri + "\" />";
    }
}
