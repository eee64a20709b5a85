using System;

namespace GalreTo.Runtime.Database.Management.EnterpriseArchitect
{
    /// <summary>
    /// A package, object or attribute of an Enterprise Architect repository, found by its guid.
    /// </summary>
    public interface IEaEntry
    {
        Guid EaGuid { get; }

        int Id { get; }

        string Author { get; }
    }
}
