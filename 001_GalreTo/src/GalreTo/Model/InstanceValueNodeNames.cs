namespace GalreTo.Model
{
    /// <summary>
    /// XML names of an instance value element and its attributes (the names InstanceValue's own
    /// properties read and write).
    /// </summary>
    internal static class InstanceValueNodeNames
    {
        internal const string ElementName = InstanceValue.ElementNameValue;
        internal const string Value = "value";
        internal const string TypeName = "typeName";
        internal const string CultureName = "culture";
        internal const string Escape = "escape";
        internal const string PreserveEscaping = "preserveEscaping";
    }
}
