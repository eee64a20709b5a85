namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// PostgreSQL wire protocol version of a connection string ("Protocol" key).
    /// </summary>
    public enum PostgreSQLProtocolVersion
    {
        Unknown = 0,
        Version2 = 2,
        Version3 = 3,
    }

    /// <summary>
    /// PostgreSQL SSL use of a connection string ("Ssl Mode" key).
    /// </summary>
    public enum PostgreSQLSslMode
    {
        Disable = 0,
        Allow = 1,
        Prefer = 2,
        Require = 3,
    }
}
