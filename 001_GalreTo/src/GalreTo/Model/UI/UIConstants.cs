namespace GalreTo.Model.UI
{
    /// <summary>
    /// Attribute names and display separators of the user interface model.
    /// </summary>
    internal static class UIConstants
    {
        public const string AttributeSplit = "split";
        public const string AttributeSplitRatio = "splitRatio";

        // a renderer shows as "name.type", followed by " [expression]" when it has one
        public const string PropertySeparator = ".";
        public const string RendererWhereExpression = " [";
        public const string RendererEndIf = "]";

        // the row version property a typed object stands for: a string property that is checked for concurrency
        public const string PropertyElementName = "property";
        public const string RowVersionPropertyName = "RowVersion";
        public const string RowVersionTypeName = "string";
        public const string ConcurrencyCheckAttributeName = "concurrencyCheck";

        /// <summary>
        /// The message that holds a node's localized name ("name" in a culture).
        /// </summary>
        public const string NameMessageName = "name";
    }

    /// <summary>
    /// Names of the attributes every node may carry, which a renderer does not pass on as its own.
    /// </summary>
    internal static class NodeAttributeNames
    {
        public const string Obsolete = "obsolete";
        public const string UIEnabled = "uiEnabled";
        public const string Enabled = "enabled";
        public const string ProductionFlags = "productionFlags";
        public const string Part = "part";
    }
}
