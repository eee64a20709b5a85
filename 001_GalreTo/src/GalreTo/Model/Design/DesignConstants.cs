namespace GalreTo.Model.Design
{
    /// <summary>
    /// Names and texts the design-time classes share.
    /// </summary>
    internal static class DesignConstants
    {
        /// <summary>
        /// The parameter name of the element a typed value is read from or written to.
        /// </summary>
        public const string element = "element";

        // suffixes of the attributes that hold a typed value's culture, type and array flag ("Default" gives
        // "DefaultCulture", "DefaultType", "DefaultIsArray")
        public const string Culture = "Culture";
        public const string Type = "Type";
        public const string IsArray = "IsArray";

        /// <summary>
        /// The name of the property grid tab of the normal-level properties.
        /// </summary>
        public const string NormalPropertyTab = "Normal";

        public const string ErrorStoreNameAlreadyExists = "A store already exists with the name ";
        public const string ErrorDot = ".";

        /// <summary>
        /// The folder of a project directory that holds the binary large object files (offered by the file editors when
        /// it exists).
        /// </summary>
        public const string BlobsFolderName = "Blobs";
    }
}
