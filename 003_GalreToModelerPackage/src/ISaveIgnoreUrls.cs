/*
 * Exposes a read-only sequence of URL strings that implementing types supply.
 */
using System.Collections.Generic;

namespace GalreTo.Modeler.Package
{
    public interface ISaveIgnoreUrls
    {
        IEnumerable<string> Urls { get; }
    }
}
