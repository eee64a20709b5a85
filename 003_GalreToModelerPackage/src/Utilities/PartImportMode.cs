/*
 * Two ways to import a part; Default aliases Merge, so equals 1.
 */
namespace GalreTo.Modeler.Package.Utilities
{
    public enum PartImportMode
    {
        Add,
        Merge,
        Default = Merge,
    }
}
