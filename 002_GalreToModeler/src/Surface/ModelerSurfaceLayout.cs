/*
 * Four surface layout kinds, with Namespaces as the zero default.
 */
namespace GalreTo.Modeler.Surface
{
    public enum ModelerSurfaceLayout
    {
        Namespaces,
        Solar,
        Radial,
        Tree
    }
}
