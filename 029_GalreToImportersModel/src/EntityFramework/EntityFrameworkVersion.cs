namespace GalreTo.Importers.Model.EntityFramework
{
    /// <summary>
    /// Version of the Entity Framework edmx schemas a model file uses, detected from its namespaces.
    /// </summary>
    public enum EntityFrameworkVersion
    {
        /// <summary>
        /// Entity Framework 1.0 (Visual Studio 2008).
        /// </summary>
        Version1_0,

        /// <summary>
        /// Entity Framework 2.0 (.NET 4.0).
        /// </summary>
        Version2_0,

        /// <summary>
        /// Entity Framework 3.0 (.NET 4.5).
        /// </summary>
        Version3_0
    }
}
