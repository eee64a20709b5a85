/*
 * Gives the SQL Server view a Definition property whose SQL text is fetched with OBJECT_DEFINITION
 * on first read and cached afterwards.
 */
#pragma warning disable 1591

using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Database.Management.SqlServer {
    public class View : Management.View {
        private string _definition;
        private bool _definitionLoaded;

        public View(Database database)
            : this(database, null) {
        }

        public View(Database database, DataRow row)
            : base(database, row) {
        }

        public new Database Parent => (Database)base.Parent;

        [ReadOnly(true), Editor(typeof(StringZoomEditor), typeof(UITypeEditor))]
        public virtual string Definition {
            get {
                if (!_definitionLoaded) {
                    // The flag is set before the query runs, so the query runs at most once per
                    // instance, and a null result or a thrown error is not retried on later reads.
                    _definitionLoaded = true;

                    // Single quotes in FullName are doubled so the name stays inside the N'...'
                    // literal.
                    var command = $"SELECT OBJECT_DEFINITION (OBJECT_ID(N'{FullName?.Replace("'", "''")}'))";
                    _definition = Parent.ExecuteScalar<string>(command, null, new IDbDataParameter[0]);
                }

                return _definition;
            }
            set {
                // Assigning a value also marks it as loaded, so no query is sent after that.
                _definition = value;
                _definitionLoaded = true;
            }
        }
    }
}
