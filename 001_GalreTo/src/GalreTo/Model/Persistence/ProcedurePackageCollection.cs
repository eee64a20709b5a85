/*
 * Holds procedure packages in a sortable binding collection keyed by string, and only code in this
 * assembly can create one.
 */
using System.ComponentModel;
using System.Diagnostics;
using GalreTo.Model.Common;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Represents a collection of <see cref="ProcedurePackage"/>.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public class ProcedurePackageCollection : SortableBindingCollection<ProcedurePackage, string>
    {
        internal ProcedurePackageCollection()
        {
        }

        /// <summary>
        /// Lets the base class create empty collections of this derived type.
        /// </summary>
        protected override SortableBindingCollection<ProcedurePackage, string> CloneEmptyCollection()
        {
            return new ProcedurePackageCollection();
        }
    }
}
