/*
 * Represents a SQL Server procedure or function. Its source text is fetched from the server once,
 * on the first read of Definition, and then cached; assigning Definition replaces the cached text,
 * and no query runs after that.
 */
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// A SQL Server stored procedure or function; its text is read on first use.
    /// </summary>
    public class Procedure : Management.Procedure
    {
        private string _definition;
        private bool _definitionLoaded;

        public Procedure(Database database)
            : this(database, null)
        {
        }

        public Procedure(Database database, DataRow row)
            : base(database, row)
        {
        }

        public new Database Parent
        {
            get { return (Database)base.Parent; }
        }

        [ReadOnly(true), Editor(typeof(StringZoomEditor), typeof(UITypeEditor))]
        public virtual string Definition
        {
            get
            {
                if (!_definitionLoaded)
                {
                    // The flag, not the value, marks the load, so a null result is cached as well.
                    // OBJECT_DEFINITION returns null for objects it cannot find or cannot show.
                    _definitionLoaded = true;
                    _definition = Parent.ExecuteScalar<string>("SELECT OBJECT_DEFINITION(OBJECT_ID(@name))", null, new SqlParameter("@name", FullName));
                }

                return _definition;
            }
            set
            {
                _definition = value;
                _definitionLoaded = true;
            }
        }
    }
}
