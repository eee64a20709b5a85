namespace GalreTo.Model.Design
{
    /// <summary>
    /// Builds the XPath expressions of the surface selectors.
    /// </summary>
    internal static class Functions
    {
        /// <summary>
        /// Gets the expression that selects every concept of a name ("*" for any): among the children or, with
        /// descendants, at any depth; with baseTypesOnly, only entities and enumerations.
        /// </summary>
        public static string GetSelectSurfaceAllXPath(string name, bool baseTypesOnly, bool descendants)
        {
            string expression = (descendants ? "//" : "/") + name;
            if (baseTypesOnly)
            {
                expression += "[@NodeType='Entity' or @NodeType='Enumeration']";
            }
            return expression;
        }
    }
}
