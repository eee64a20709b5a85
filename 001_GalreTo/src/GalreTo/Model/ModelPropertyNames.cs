using System;

namespace GalreTo.Model
{
    /// <summary>
    /// Names of node properties passed to the property-changed notifications.
    /// </summary>
    internal static class ModelPropertyNames
    {
        public const string Name = "Name";
        public const string Relation = "Relation";
        public const string BaseTypeName = "BaseTypeName";
        public const string ClrFullTypeName = "ClrFullTypeName";
    }
}
