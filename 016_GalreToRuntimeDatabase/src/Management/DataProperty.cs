/*
 * Named value attached to a parent schema object and keyed by its name.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// One named value attached to a schema object.
    /// </summary>
    [DebuggerDisplay("Name={Name} Value={Value}")]
    public class DataProperty : DataObject
    {
        public DataProperty(DataObject parent, string name, object value)
            : base(parent)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// ReadOnly(true) only stops editing in property grids; code can still assign Value.
        /// </summary>
        [ReadOnly(true)]
        public virtual object Value { get; set; }

        protected override string GetKey()
        {
            return Name;
        }

        public override string ToString()
        {
            // A null Value renders as "Name=", since string concatenation treats null as empty.
            return Name + "=" + Value;
        }
    }
}
