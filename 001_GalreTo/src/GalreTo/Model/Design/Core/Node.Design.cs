using System.Xml;

namespace GalreTo.Model
{
    // Members of the node that only the descriptors call.
    public abstract partial class Node
    {
        private const string XmlnsNamespaceUri = "http://www.w3.org/2000/xmlns/";

        /// <summary>
        /// Gets a value indicating whether an attribute declares the model's own namespace (which is not a custom
        /// namespace of the node).
        /// </summary>
        internal static bool IsDefaultNamespace(XmlAttribute attribute)
        {
            return attribute != null
                && attribute.NamespaceURI == XmlnsNamespaceUri
                && attribute.Value == GalreTo.Model.Common.Constants.CodeFluentNamespaceUri;
        }
    }
}
