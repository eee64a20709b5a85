/*
 * Exposes one read-only Boolean, HasPart, for implementing node types to report.
 */
using GalreTo.Runtime;

namespace GalreTo.Modeler.Package
{
    public interface IPartOwnerNode
    {
        bool HasPart { get; }
    }
}
