/*
 * Holds the SurfaceSelector children of a node in a collection keyed by string.
 */
namespace GalreTo.Model.Design
{
    using System.ComponentModel;
    using GalreTo.Runtime.Design;
    
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class SurfaceSelectorCollection : ChildNodeCollection<SurfaceSelector>
    {
        internal SurfaceSelectorCollection(Node parentNode) : base(parentNode)
        {
        }

        /// <summary>
        /// Supplies an empty collection of this same type that has no parent node.
        /// </summary>
        protected override Runtime.Utilities.SortableBindingCollection<SurfaceSelector,string> CloneEmptyCollection()
        {
            return new SurfaceSelectorCollection(null);
        }
    }
}
