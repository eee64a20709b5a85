namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// Kind of a table schema row. Providers name the unknown kind None, Undefined or Unspecified and
    /// the user table Table or BaseTable: these are the same values.
    /// </summary>
    public enum TableType
    {
        Unspecified = 0,
        None = Unspecified,
        Undefined = Unspecified,
        Table = 1,
        BaseTable = Table,
        View = 2,
        SystemTable = 3,
    }
}
