/*
 * Single member of an Enumeration, identified by Name within its parent; Value holds whatever
 * object the model source supplied.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// One value of an <see cref="Enumeration"/>.
    /// </summary>
    [DebuggerDisplay("Name={Name} Value={Value}")]
    public class EnumerationValue : DataObject
    {
        public EnumerationValue(Enumeration enumeration)
            : base(enumeration)
        {
        }

        public new Enumeration Parent
        {
            // The cast holds because the only constructor takes an Enumeration as the parent.
            get { return (Enumeration)base.Parent; }
        }

        [ReadOnly(true)]
        public virtual object Value { get; set; }

        protected override string GetKey()
        {
            return Name;
        }
    }
}
