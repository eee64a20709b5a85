using System.Collections.Generic;
using System.Xml;

namespace GalreTo.Model
{
    /// <summary>
    /// Project members the packaging calls: reference files, namespace declarations and the
    /// project attributes of a save.
    /// </summary>
    public sealed partial class Project
    {
        /// <summary>
        /// Gets the paths of the project's references, as written in the model.
        /// </summary>
        internal IEnumerable<string> GetProjectReferenceFileNames()
        {
            List<string> names = new List<string>();
            foreach (Reference reference in References)
            {
                if (!string.IsNullOrEmpty(reference.ReferencedPath))
                    names.Add(reference.ReferencedPath);
            }
            return names;
        }

        /// <summary>
        /// Copies onto the project element the namespace declarations of another project element
        /// that it doesn't declare yet.
        /// </summary>
        internal void MergeNamespacesFromCodeFluentElement(XmlElement element)
        {
            if (element == null || Element == null)
                return;

            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Prefix == "xmlns" && Element.Attributes[attribute.Name] == null)
                    Element.SetAttribute(attribute.Name, attribute.NamespaceURI, attribute.Value);
            }
        }

        /// <summary>
        /// Writes the project attributes of a save; the default namespace of the save in progress
        /// is read by the attribute writers from the package.
        /// </summary>
        internal void WriteAttributes(XmlWriter writer, ProjectSaveOptions options, string savingDefaultNamespace)
        {
            WriteAttributes(writer, options);
        }
    }
}
