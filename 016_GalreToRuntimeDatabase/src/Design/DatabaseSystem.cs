namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// The database kinds that have their own connection string object.
    /// </summary>
    public enum DatabaseSystem
    {
        SqlServer = 0,
        SqlAzure = 1,
        Oracle = 2,
        MySQL = 3,
        PostgreSQL = 4,
        SQLite = 5,
    }
}
