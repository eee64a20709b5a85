using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// A connection string editor for PostgreSQL connection string.
    /// </summary>
    public class PostgreSQLConnectionStringObjectEditor : ConnectionStringObjectEditor
    {
        /// <summary>
        /// Creates the connection string object.
        /// </summary>
        /// <param name="context">A context.</param>
        /// <param name="provider">A provider.</param>
        /// <param name="value">A value.</param>
        /// <returns>The connection string object.</returns>
        protected override ConnectionStringObject CreateConnectionStringObject(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // A value that is not a string becomes null here, and that null is passed to the
            // constructor.
            string connectionString = value as string;
            // A new object is built from the current value each time the editor asks for one.
            return new PostgreSQLConnectionStringObject(connectionString);
        }
    }
}
