using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;

namespace GalreTo.Model
{
    /// <summary>
    /// A collection of interfaces.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class InterfaceCollection : ChildNodeCollection<Interface>
    {
        /// <summary>
        /// Inits this instance of the <see cref="InterfaceCollection"/> class.
        /// </summary>
        /// <param name="parent">Parent node.</param>
        internal InterfaceCollection(Node parent) : base(parent)
        {
        }

        /// <summary>
        /// The copy has no parent node, so it is not attached to any model element.
        /// </summary>
        protected override SortableBindingCollection<Interface, string> CloneEmptyCollection()
        {
            return new InterfaceCollection(null);
        }
    }
}
