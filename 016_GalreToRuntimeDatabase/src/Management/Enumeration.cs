/*
 * Named set of values owned by a database, with the values held in a collection that receives this
 * enumeration as its owner and is read-only in designers.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// A named list of values (from a model source such as XMI or Enterprise Architect).
    /// </summary>
    [DebuggerDisplay("Name={Name}")]
    public class Enumeration : DataObject
    {
        private readonly NamedCollection<EnumerationValue> _values;

        public Enumeration(Database database)
            : base(database)
        {
            // The collection is created once and has no setter, so callers change values through
            // Values rather than by replacing the list.
            _values = new NamedCollection<EnumerationValue>(this);
        }

        public new Database Parent
        {
            // The cast relies on the parent being the Database given to the constructor.
            get { return (Database)base.Parent; }
        }

        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        public virtual NamedCollection<EnumerationValue> Values
        {
            get { return _values; }
        }

        protected override string GetKey()
        {
            return Name;
        }
    }
}
