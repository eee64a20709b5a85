namespace GalreTo.Model
{
    // Members of the property that only the type name picker calls.
    public partial class Property
    {
        /// <summary>
        /// Gets a type name without the blanks around it; null stays null.
        /// </summary>
        internal static string TrimType(string typeName)
        {
            return typeName == null ? null : typeName.Trim();
        }

        /// <summary>
        /// Gets the type name the type picker shows for a typed object: a property's type name as written in the
        /// model, else the object's full CLR type name.
        /// </summary>
        internal static string GetTypeName(IPartTypedObject typedObject)
        {
            if (typedObject == null)
                return null;

            Property property = typedObject as Property;
            if (property != null)
                return property.TypeName;

            return typedObject.ClrFullTypeName;
        }
    }
}
