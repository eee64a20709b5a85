namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// Gives a connection string editor the namespace used to name a default database.
    /// </summary>
    public interface IConnectionStringContext
    {
        string DefaultNamespace { get; }
    }
}
