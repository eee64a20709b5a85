/*
 * Holds the Surface children of a model node and finds which of those surfaces select a given
 * node.
 */
namespace GalreTo.Model.Design
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using GalreTo.Runtime.Design;
    
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class SurfaceCollection : ChildNodeCollection<Surface>
    {
        internal SurfaceCollection(Node parentNode) : base(parentNode)
        {
        }

        /// <summary>
        /// Overrides the base hook that creates an empty collection of this same type; the new
        /// collection has a null parent node instead of this collection's parent.
        /// </summary>
        protected override Runtime.Utilities.SortableBindingCollection<Surface,string> CloneEmptyCollection()
        {
            return new SurfaceCollection(null);
        }

        /// <summary>
        /// This is an iterator, so the null check runs only when enumeration starts. It then yields
        /// each surface that accepts the node through IsSelectedNode, in collection order.
        /// </summary>
        public IEnumerable<Surface> GetMatchingSurfaces(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            foreach (Surface s in this)
            {
                if (s.IsSelectedNode(node))
                {
                    yield return s;
                }
            }
        }
    }
}
