using System;
using GalreTo.Model;
using GalreTo.Runtime.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using GalreTo.Runtime;

namespace GalreTo.Model
{
    /// <summary>
    /// A collection of <see cref="Reference"/>.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
    public sealed class ReferenceCollection : ChildNodeCollection<Reference>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceCollection"/> class.
        /// </summary>
        /// <param name="parent">The owner of the collection.</param>
        internal ReferenceCollection(Node parent) : base(parent)
        {
        }

        /// <summary>
        /// Creates a new empty collection with the same parent element and element name.
        /// </summary>
        /// <returns></returns>
        protected override SortableBindingCollection<Reference, string> CloneEmptyCollection()
        {
            return new ReferenceCollection(null);
        }

        /// <summary>
        /// Insert the item.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="item">Item.</param>
        protected override void InsertItem(int index, Reference item)
        {
            // A reference whose name cannot be determined is rejected here, before it is keyed
            // into the collection.
            if (item != null && item.Name == null)
            {
                throw new CodeFluentException(Parent, MessageFormatter.Format(Strings.ReferenceNameMissingException, Node.GetElementXml(item.Element)));
            }

            base.InsertItem(index, item);
        }

        /// <summary>
        /// Gets the reference containing the specified type.
        /// </summary>
        /// <param name="typeName">Name of the type of.</param>
        public Reference GetContainingReference(string typeName)
        {
            // Full assembly names are compared across all references before any short name or file
            // name, so an exact match wins over a looser one.
            string assemblyName = AssemblyUtilities.GetAssemblyName(typeName);

            if (assemblyName != null)
            {
                // try to find the assembly first

                foreach (Reference reference in this)
                {
                    if (reference.ReferencedAssembly != null && String.Compare(assemblyName, reference.ReferencedAssembly.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return reference;
                    }
                }

                // try to find the name of the assembly

                foreach (Reference reference in this)
                {
                    // Reading ReferencedAssembly can load assemblies for every non-project
                    // reference as the search goes on.
                    if (reference.ReferencedAssembly != null && String.Compare(assemblyName, reference.ReferencedAssembly.GetName().Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return reference;
                    }

                    if (reference.ReferencedPath != null)
                    {
                        // The file name of the path is tried as well, e.g. a reference to
                        // "lib\Foo.dll" matches assembly name "Foo".
                        string filename = System.IO.Path.GetFileNameWithoutExtension(reference.ReferencedPath);
                        if (filename != null && String.Compare(assemblyName, filename, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return reference;
                        }
                    }
                }
            }

            return null;
        }
    }
}
