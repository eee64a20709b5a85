namespace GalreTo.Model.Design
{
    /// <summary>
    /// Defines an OLEDB connection string editor for Access driver.
    /// </summary>
    public class AccessConnectionStringEditor : ConnectionStringEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccessConnectionStringEditor"/> class.
        /// </summary>
        public AccessConnectionStringEditor()
        {
            // The filter is a double-null-terminated list, so each entry ends in \0 and the list
            // ends with one more.
            ProvidersFilter = "Microsoft.Jet.OLEDB.4.0\0\0";
        }
    }
}
