/*
 * Holds the Descriptor child nodes of a parent Node and is shown through a collection type
 * converter. When the base class needs an empty copy, it gets one that has no parent.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using System.Diagnostics.CodeAnalysis;

namespace GalreTo.Model.Design
{
[TypeConverter(typeof(CollectionTypeConverter))]
public sealed class DescriptorCollection : ChildNodeCollection<Descriptor>
{
internal DescriptorCollection(Node parent) : base(parent)
{
}

protected override SortableBindingCollection<Descriptor, string> CloneEmptyCollection()
{
return new DescriptorCollection(null);
}
}
}
