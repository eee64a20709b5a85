namespace GalreTo.Model.Design
{
    /// <summary>
    /// Type of the method form
    /// </summary>
    public enum MethodFormType
    {
        /// <summary>
        /// Values are explicit and out of declaration order, so reordering lines must keep each
        /// number.
        /// </summary>
        Undefined = -1,
        Cfql = 0,
        RawCfql = 1,
        Snippet = 6,
        BodySnippet = 4,
        SetBodySnippet = 5,
        SetSnippet = 7
    }
}
