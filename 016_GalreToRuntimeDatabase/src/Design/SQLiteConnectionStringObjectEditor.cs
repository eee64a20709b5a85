/*
 * Edits through SQLiteConnectionStringObject; a non-string value is passed as null, so nothing is
 * parsed.
 */
using System.ComponentModel;

namespace GalreTo.Runtime.Database.Design
{
    public class SQLiteConnectionStringObjectEditor : ConnectionStringObjectEditor
    {
        protected override ConnectionStringObject CreateConnectionStringObject(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            return new SQLiteConnectionStringObject(value as string);
        }
    }
}
