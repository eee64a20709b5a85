/*
 * Three ways to import a node; Default is an alias of ChoosePart, value 0.
 */
namespace GalreTo.Modeler.Package.Utilities
{
    public enum NodeImportMode
    {
        ChoosePart,
        MergeWithDefaultPart,
        MergeWithCurrentPart,
        Default = ChoosePart,
    }
}
