using System;
using System.Drawing.Design;
using System.Windows.Forms;

namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// An editor for connection strings for SQL azure.
    /// </summary>
    public class SqlAzureConnectionStringObjectEditor : ConnectionStringObjectEditor
    {
        /// <summary>
        /// Create a connection string object to edit.
        /// </summary>
        /// <param name="context">The type descriptor context used to manage the transation.</param>
        /// <param name="provider">An IServiceProvider instance to allow controlling the litteral value.</param>
        /// <param name="value">The value of the property.</param>
        /// <returns>The connection string object to edit or null if it cannot be created.</returns>
        protected override ConnectionStringObject CreateConnectionStringObject(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A non-string or missing value becomes null here instead of raising an exception.
            string lConnectionString = value as string;

            // Only null triggers the default; an empty string is kept as it is and passed through.
            if (lConnectionString == null)
                lConnectionString = SqlAzureConnectionStringObject.GetDefaultConnectionString(this.DefaultNamespace);

            // The object is always created, so this override never returns null.
            return new SqlAzureConnectionStringObject(lConnectionString);
        }
    }
}
