using System;
using GalreTo.Model;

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
    /// A shape moved, was resized or changed order; MakesDirty tells whether the surface's saved
    /// layout is out of date.
    /// </summary>
    public class LayoutChangedEventArgs : EventArgs
    {
        public LayoutChangedEventArgs(Shape shape, bool makesDirty)
        {
            Shape = shape;
            MakesDirty = makesDirty;
        }

        public Shape Shape { get; private set; }

        public bool MakesDirty { get; private set; }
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
