using System;
using System.Drawing.Design;
using System.Windows.Forms;

namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// An editor for connection strings for MySQL provider.
    /// </summary>
    public class MySQLConnectionStringObjectEditor : ConnectionStringObjectEditor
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
            // The value is cast with "as", so a non-string value yields null here rather than
            // throwing.
            string lConnectionString = value as string;

            // Unlike the Oracle and SQL Azure editors, no default connection string is
            // substituted, so a null value reaches the MySQL object unchanged.
            return new MySQLConnectionStringObject(lConnectionString);
        }
    }
}
