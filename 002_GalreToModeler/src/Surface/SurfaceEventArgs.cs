using System;
using GalreTo.Model;
using GalreTo.Modeler.Controls;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// A model node (or the tree node that shows it) the surface reports on.
    /// </summary>
    public class ModelNodeEventArgs : EventArgs
    {
        public ModelNodeEventArgs(object node)
        {
            Node = node;
        }

        public object Node { get; private set; }

        /// <summary>
        /// The model node behind Node: a tree node's or a shape's model node, else Node itself.
        /// </summary>
        public object ModelNode
        {
            get
            {
                ModelTreeViewNode treeNode = Node as ModelTreeViewNode;
                if (treeNode != null)
                    return treeNode.ModelNode;

                Shape shape = Node as Shape;
                return shape != null ? shape.ModelNode : Node;
            }
        }
    }

    /// <summary>
    /// A type dropped on a target (a property): the target's type should become TypeName.
    /// </summary>
    public class TypeSetEventArgs : EventArgs
    {
        public TypeSetEventArgs(object target, string typeName)
        {
            Target = target;
            TypeName = typeName;
        }

        public object Target { get; private set; }

        public string TypeName { get; private set; }
    }

    /// <summary>
    /// A property dropped on an enumeration: the property's type should become the enumeration.
    /// </summary>
    public class EnumerationReferencedEventArgs : EventArgs
    {
        public EnumerationReferencedEventArgs(Property property, Enumeration enumeration)
        {
            Property = property;
            Enumeration = enumeration;
        }

        public Property Property { get; private set; }

        public Enumeration Enumeration { get; private set; }
    }

    /// <summary>
    /// A shape moved, was resized or changed order; IsDirty tells whether the surface's saved
    /// layout is out of date.
    /// </summary>
    public class LayoutChangedEventArgs : EventArgs
    {
        public LayoutChangedEventArgs(Shape shape, bool makesDirty)
        {
            Shape = shape;
            IsDirty = makesDirty;
        }

        public Shape Shape { get; private set; }

        public bool IsDirty { get; private set; }
    }

    /// <summary>
    /// A shape an operation (an animation step for example) is about; setting Cancel stops it.
    /// </summary>
    public class ShapeEventArgs : EventArgs
    {
        public ShapeEventArgs(Shape shape)
        {
            Shape = shape;
        }

        public Shape Shape { get; private set; }

        public bool Cancel { get; set; }
    }
}
