using System.Text;
using System.Xml;

namespace GalreTo.Model
{
    public abstract partial class Node
    {
        /// <summary>
        /// Gets an XPath that locates an element in its document: each step is the element's
        /// qualified name with its position among same-named siblings, e.g. /cf:project[1]/cf:entity[2].
        /// </summary>
        /// <summary>
        /// Returns whether two elements have the same values for the listed attributes (a missing
        /// attribute counts as empty); names that aren't strings are skipped.
        /// </summary>
        internal static bool HaveSameAttributes(XmlElement first, XmlElement second, bool ignoreCase, object[] attributeNames)
        {
            if (attributeNames == null)
                return true;

            foreach (object name in attributeNames)
            {
                string attributeName = name as string;
                if (attributeName == null)
                    continue;

                if (string.Compare(first.GetAttribute(attributeName), second.GetAttribute(attributeName), ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal) != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Line information comes with the element (read from an XmlLineInfoDocument); nothing is
        /// computed before nodes are compared.
        /// </summary>
        /// <summary>
        /// Copies the attributes of a reloaded node's element onto the local node's element, so
        /// references held to the local node see the reloaded values.
        /// </summary>
        internal static void Merge(Node source, Node target)
        {
            if (source == null || target == null || source.Element == null || target.Element == null)
                return;

            GalreTo.Runtime.Utilities.XmlUtilities.MergeAttributes(source.Element, target.Element);
            target.RecomputeUniqueIds();
        }

        /// <summary>
        /// Marks the node and all its descendants dirty.
        /// </summary>
        internal void DeepNotifyDirty()
        {
            IsDirty = true;
            foreach (Node child in ChildNodes)
                child.DeepNotifyDirty();
        }

        /// <summary>
        /// Re-keys the node after its element changed (its name may have changed).
        /// </summary>
        internal void UpdateNameFromXml()
        {
            RecomputeUniqueIds();
        }

        internal void EnsureLineInfo()
        {
        }

        public static string GetXPath(XmlElement element)
        {
            if (element == null)
                return null;

            StringBuilder path = new StringBuilder();
            for (XmlNode node = element; node is XmlElement; node = node.ParentNode)
            {
                int position = 1;
                for (XmlNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
                {
                    if (sibling is XmlElement && sibling.Name == node.Name)
                        position++;
                }
                path.Insert(0, "/" + node.Name + "[" + position + "]");
            }
            return path.ToString();
        }
    }
}
