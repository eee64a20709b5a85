/*
 * Two modes: change types, or set the default part.
 */
namespace GalreTo.Modeler.Design
{
    public enum NamespaceTypesPartMode
    {
        ChangeTypes,
        SetDefaultPart
    }
}
