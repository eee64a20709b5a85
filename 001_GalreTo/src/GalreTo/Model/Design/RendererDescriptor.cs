using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Describes a renderer that projects and aspects make available: a name and the type that
    /// implements the renderer.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class RendererDescriptor : KeyNode<string>, INamedObject, IDisplayNamedObject
    {
        private int _count;

        internal RendererDescriptor(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
        }

        /// <summary>
        /// Gets the renderer descriptor name.
        /// </summary>
        [Category("Model"), DisplayName("Name")]
        public string Name
        {
            get { return XmlUtilities.GetAttribute(Element, "name", (string)null); }
        }

        /// <summary>
        /// Gets the name of the type that implements the renderer.
        /// </summary>
        [Category("Model"), DisplayName("Type Name")]
        public string TypeName
        {
            get { return Producer.GetTypeName(Element); }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        [Browsable(false)]
        public string DisplayName
        {
            get { return Name ?? TypeName; }
        }

        /// <summary>
        /// Gets the key, which is the name.
        /// </summary>
        public override string Key
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets a string which uniquely identifies this <see cref="Node"/>.
        /// </summary>
        public override string ModelId
        {
            get { return DisplayName; }
        }

        /// <summary>
        /// Gets the name of the descriptor's XML element.
        /// </summary>
        public override string ElementName
        {
            get { return Element != null ? Element.LocalName : null; }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            get { return NodeType.RendererDescriptor; }
        }

        internal override int GetNextIndex(Node child)
        {
            return _count++;
        }
    }

    /// <summary>
    /// A typed collection of <see cref="RendererDescriptor"/> objects, keyed by name.
    /// </summary>
    public sealed class RendererDescriptorCollection : ChildNodeCollection<RendererDescriptor>
    {
        internal RendererDescriptorCollection(Node parent)
            : base(parent)
        {
        }

        protected override SortableBindingCollection<RendererDescriptor, string> CloneEmptyCollection()
        {
            return new RendererDescriptorCollection(null);
        }
    }
}
