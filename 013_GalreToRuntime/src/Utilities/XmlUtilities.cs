using GalreTo.Runtime.Utilities;
using System.Runtime;
using System;
using System.Xml;
using System.Globalization;
using System.IO;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Contains utility operations for the Xml framework.
    /// </summary>
    public static class XmlUtilities
    {
        /// <summary>
        /// Default XML namespace URI.
        /// </summary>
        public const string XmlNamespaceUri = "http://www.w3.org/2000/xmlns/";

        /// <summary>
        /// Default XML namespace prefix.
        /// </summary>
        public const string XmlNamespacePrefix = "xmlns";

        #region · GetVsXxxxxSchemasDirectory ·

        /// <summary>
        /// Gets the Visual Studio 2005 schemas directory.
        /// </summary>
        /// <returns>The Visual Studio 2005 schemas directory.</returns>
        public static string GetVs2005SchemasDirectory()
        {
            // Records which value name was chosen, because the key is reopened in one branch and
            // read only after the choice is made.
            string regValueName = null;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\8.0\XmlEditor", false);

            // The per-user editor setting takes precedence; the machine language-service setting
            // is used only when the user key is missing or its value is empty.
            if ((key == null) || string.IsNullOrEmpty((string)key.GetValue("SchemaCacheLocation")))
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\8.0\Languages\Language Services\XML", false);

                if ((key != null) && !string.IsNullOrEmpty((string)key.GetValue("DefaultSchemaDir")))
                {
                    regValueName = "DefaultSchemaDir";
                }
                else
                {
                    // Neither registry location gave a value, so there is no directory to report.
                    return null;
                }
            }
            else
            {
                regValueName = "SchemaCacheLocation";
            }

            string dir = (string)key.GetValue(regValueName);
            // The key is closed after reading, and the value is copied into dir first.
            key.Close();
            if (dir == null)
            {
                return null;
            }

            string schemasDirectory = null;
            // A stored value may contain the %VsInstallDir% placeholder, which is resolved against
            // the product folder for that version. The search ignores case, but the replacement
            // below is case-sensitive. Example: "%VsInstallDir%\xml\Schemas" becomes "<product
            // dir>\xml\Schemas".
            if (dir.IndexOf("%VsInstallDir%", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                string vsInstallDir = GetVsProductDirectory("8.0");
                if (vsInstallDir != null)
                {
                    // GetFullPath normalizes the joined path, collapsing any doubled separators or
                    // relative parts.
                    schemasDirectory = Path.GetFullPath(dir.Replace("%VsInstallDir%", vsInstallDir));
                }
            }
            else
            {
                schemasDirectory = dir;
            }

            // A placeholder that could not be resolved leaves schemasDirectory null, and
            // Directory.Exists(null) is false, so this also returns null in that case.
            if (!Directory.Exists(schemasDirectory))
            {
                return null;
            }
            return schemasDirectory;
        }

        private static string GetVsProductDirectory(string version)
        {
            string vsInstallDir = null;
            // The product folder is read from the machine Setup key. When that key is absent, the
            // default install folder under the 32-bit Program Files is assumed instead.
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\" + version + @"\Setup\VS", false);
            if (key != null)
            {
                vsInstallDir = (string)key.GetValue("ProductDir");
                key.Close();
            }
            else
            {
                vsInstallDir = Path.Combine(SystemUtilities.X86ProgramFiles, "Microsoft Visual Studio " + version);
            }
            // A folder that does not exist on disk is reported as null, so callers only ever
            // receive an existing path or null.
            if (vsInstallDir != null && !Directory.Exists(vsInstallDir))
            {
                vsInstallDir = null;
            }
            return vsInstallDir;
        }

        /// <summary>
        /// Gets the Visual Studio 2008 schemas directory.
        /// </summary>
        /// <returns>The Visual Studio 2008 schemas directory.</returns>
        public static string GetVs2008SchemasDirectory()
        {
            return GetVs2008AndHigherSchemasDirectory("9.0");
        }

        /// <summary>
        /// Gets the Visual Studio 2010 schemas directory.
        /// </summary>
        /// <returns>The Visual Studio 2010 schemas directory.</returns>
        public static string GetVs2010SchemasDirectory()
        {
            return GetVs2008AndHigherSchemasDirectory("10.0");
        }

        /// <summary>
        /// Gets the Visual Studio 2012 schemas directory.
        /// </summary>
        /// <returns>The Visual Studio 2012 schemas directory.</returns>
        public static string GetVs2012SchemasDirectory()
        {
            return GetVs2008AndHigherSchemasDirectory("11.0");
        }

        /// <summary>
        /// Gets the Visual Studio 2013 schemas directory.
        /// </summary>
        /// <returns>The Visual Studio 2013 schemas directory.</returns>
        public static string GetVs2013SchemasDirectory()
        {
            return GetVs2008AndHigherSchemasDirectory("12.0");
        }

        /// <summary>
        /// Gets the Visual Studio 2015 schemas directory.
        /// </summary>
        /// <returns>The Visual Studio 2015 schemas directory.</returns>
        public static string GetVs2015SchemasDirectory()
        {
            return GetVs2008AndHigherSchemasDirectory("14.0");
        }

        /// <summary>
        /// Shared lookup for version numbers such as "9.0" or "14.0", which make up the registry
        /// paths. If the user key exists at all it is used, even when its value is missing; in that
        /// case dir is null and the method returns null without trying the machine key.
        /// </summary>
        private static string GetVs2008AndHigherSchemasDirectory(string vsVersion)
        {
            string regValueName = "SchemaCacheLocation";
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\XmlEditor", false);

            if (key == null)
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\" + vsVersion + @"\Languages\Language Services\XML", false);
                if (key == null)
                {
                    return null;
                }
                else
                {
                    regValueName = "DefaultSchemaDir";
                }
            }

            string dir = (string)key.GetValue(regValueName);
            key.Close();
            if (dir == null)
            {
                return null;
            }

            string schemasDirectory = null;
            // Same placeholder rule as the older-version lookup, resolved against this version's
            // product folder.
            if (dir.IndexOf("%VsInstallDir%", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                string vsInstallDir = GetVsProductDirectory(vsVersion);
                if (vsInstallDir != null)
                {
                    schemasDirectory = Path.GetFullPath(dir.Replace("%VsInstallDir%", vsInstallDir));
                }
            }
            else
            {
                schemasDirectory = dir;
            }

            // The result is returned only if the folder exists, and null otherwise.
            if (!Directory.Exists(schemasDirectory))
            {
                return null;
            }
            return schemasDirectory;
        }

        #endregion

        /// <summary>
        /// Indents an XML document.
        /// </summary>
        /// <param name="doc">The XML document to indent.</param>
        /// <returns>The indented XML document.</returns>
        public static string Indent(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            // XmlDocument.Save writes the XML declaration too. Note that StringWriter reports
            // UTF-16, so any declaration written says utf-16.
            using (System.IO.StringWriter sw = new System.IO.StringWriter())
            {
                // The writer is not disposed; the text is complete once Save returns, and the
                // StringWriter owns the buffer.
                System.Xml.XmlTextWriter xtw = new System.Xml.XmlTextWriter(sw);
                xtw.Formatting = System.Xml.Formatting.Indented;
                doc.Save(xtw);
                // A null document yields null rather than an empty string.
                return sw.ToString();
            }
        }

        /// <summary>
        /// Indents an XML node.
        /// </summary>
        /// <param name="node">The XML node to indent.</param>
        /// <returns>The indented XML node.</returns>
        public static string Indent(XmlNode node)
        {
            if (node == null) return null;

            using (System.IO.StringWriter sw = new StringWriter())
            {
                System.Xml.XmlTextWriter xtw = new System.Xml.XmlTextWriter(sw);
                xtw.Formatting = System.Xml.Formatting.Indented;
                // WriteTo writes the node itself, including its start and end tags.
                node.WriteTo(xtw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Indents the content of an XML node.
        /// </summary>
        /// <param name="node">The XML node which content to indent.</param>
        /// <returns>The indented content of the XML node.</returns>
        public static string IndentContent(XmlNode node)
        {
            if (node == null) return null;

            using (System.IO.StringWriter sw = new StringWriter())
            {
                System.Xml.XmlTextWriter xtw = new System.Xml.XmlTextWriter(sw);
                xtw.Formatting = System.Xml.Formatting.Indented;
                // WriteContentTo writes only the children, so the node's own tag and attributes
                // are left out.
                node.WriteContentTo(xtw);
                return sw.ToString();
            }
        }

        /// <summary>
        /// If the specified attribute is an "xmlns:" attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns><c>true</c> if the attribute is an "xmlns:" attribute; otherwise, <c>false</c>.</returns>
        public static bool IsNamespaceAttribute(XmlAttribute attribute)
        {
            // A null attribute is just not a namespace attribute.
            if (attribute == null) return false;
            // Both the namespace and the prefix must match, so the default declaration (plain
            // "xmlns", with no prefix) is not treated as a namespace attribute here.
            return (attribute.NamespaceURI == XmlNamespaceUri && attribute.Prefix == XmlNamespacePrefix);
        }

        /// <summary>
        /// Gets whether the specified attributes of two nodes have the same value.
        /// </summary>
        /// <param name="left">The first node to compare.</param>
        /// <param name="right">The second node to compare.</param>
        /// <param name="ignoreCase">Whether ot ignore case.</param>
        /// <param name="names">The names of the attributes to compare. Null to compare all attributes; empty to return <c>true</c>.</param>
        /// <returns><c>true</c> whether the specified attributes of two nodes have the same value; otherwise, <c>false</c>.</returns>
        public static bool HaveSameAttributes(XmlNode left, XmlNode right, bool ignoreCase, params object[] names)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            if (names == null)
            {
                throw new ArgumentNullException("names");
            }

            // The same node instance is equal to itself whatever names says, so this check comes
            // before any attribute is read.
            if (left == right)
            {
                return true;
            }

            // A first name of "*" switches to comparing every non-namespace attribute on both
            // nodes, so the value "*" can never be used as a literal attribute name here. Example:
            // names = { "*", "id" } compares everything and ignores "id" as a separate entry.
            if (names != null && names.Length > 0 && names[0] is string && (string)names[0] == "*")
            {
                foreach (XmlAttribute leftAttribute in left.Attributes)
                {
                    if (IsNamespaceAttribute(leftAttribute))
                    {
                        continue;
                    }

                    // Lookup is by qualified name, so the same local name under different prefixes
                    // counts as a different attribute.
                    XmlAttribute rightAttribute = right.Attributes[leftAttribute.Name];
                    if (rightAttribute == null)
                    {
                        return false;
                    }

                    if (string.Compare(leftAttribute.Value, rightAttribute.Value, ignoreCase, CultureInfo.CurrentCulture) != 0)
                    {
                        return false;
                    }
                }

                // The second pass is needed because the first only finds attributes missing on the
                // right. An attribute present only on the left node fails there, and one present
                // only on the right node fails here.
                foreach (XmlAttribute rightAttribute in right.Attributes)
                {
                    if (IsNamespaceAttribute(rightAttribute))
                    {
                        continue;
                    }

                    XmlAttribute leftAttribute = left.Attributes[rightAttribute.Name];

                    if (leftAttribute == null)
                    {
                        return false;
                    }

                    if (string.Compare(leftAttribute.Value, rightAttribute.Value, ignoreCase, CultureInfo.CurrentCulture) != 0)
                    {
                        return false;
                    }
                }

                return true;
            }

            // An attribute that is absent on both nodes counts as equal. Null entries in names are
            // skipped. An empty names array reaches this loop with nothing to check and returns
            // true.
            foreach (object nameObj in names)
            {
                if (nameObj != null)
                {
                    // Non-string entries are matched by their ToString form, so an enum value
                    // compares the attribute named like that member.
                    string name = nameObj.ToString();

                    XmlAttribute leftAttribute = left.Attributes[name];
                    XmlAttribute rightAttribute = right.Attributes[name];

                    if (leftAttribute != null || rightAttribute != null)
                    {
                        if (leftAttribute == null || rightAttribute == null)
                        {
                            return false;
                        }
                        if (string.Compare(leftAttribute.Value, rightAttribute.Value, ignoreCase, CultureInfo.CurrentCulture) != 0)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Merges attributes from a source node to another node.
        /// </summary>
        /// <param name="sourceNode">The source node.</param>
        /// <param name="targetNode">The target node.</param>
        /// <param name="skipNames">Property names to skip.</param>
        public static void MergeAttributes(XmlNode sourceNode, XmlNode targetNode, params string[] skipNames)
        {
            if (sourceNode == null)
            {
                throw new ArgumentNullException("sourceNode");
            }
            if (targetNode == null)
            {
                throw new ArgumentNullException("targetNode");
            }

            foreach (XmlAttribute attribute in sourceNode.Attributes)
            {
                if (skipNames != null)
                {
                    bool skip = false;

                    foreach (string skipName in skipNames)
                    {
                        // Only unqualified attributes can be skipped. The name match ignores case
                        // using the current culture, so "ID" in skipNames skips "id".
                        if (string.IsNullOrEmpty(attribute.NamespaceURI) && string.Compare(skipName, attribute.Name, true, CultureInfo.CurrentCulture) == 0)
                        {
                            skip = true;
                            break;
                        }
                    }

                    if (skip)
                    {
                        continue;
                    }
                }

                // Attributes are copied by local name and namespace, so an existing target
                // attribute with the same qualified identity is overwritten. The prefix is
                // resolved again in the target document rather than copied.
                XmlUtilities.SetAttribute(targetNode, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
            }
        }

        /// <summary>
        /// Sets an attribute.
        /// </summary>
        /// <param name="node">The XML node containing the attribute.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The new value of the attribute; null to remove the attribute.</param>
        public static void SetAttribute(this XmlNode node, string name, string value)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            XmlAttribute xa = node.Attributes[name];

            // A null value means removal; removing an absent attribute does nothing.
            if (value == null)
            {
                if (xa != null)
                {
                    node.Attributes.Remove(xa);
                }
            }
            else if (xa != null)
            {
                // Assigning only on change avoids raising node-changed events when the value is
                // the same.
                if (value != xa.Value)
                {
                    xa.Value = value;
                }
            }
            else
            {
                // The attribute is created from the node's own document; a node whose
                // OwnerDocument is null cannot take a new attribute here.
                xa = node.OwnerDocument.CreateAttribute(name);
                xa.Value = value;
                node.Attributes.Append(xa);
            }
        }

        /// <summary>
        /// Sets an attribute.
        /// </summary>
        /// <param name="node">The XML node containing the attribute.</param>
        /// <param name="localName">The local name of the attribute.</param>
        /// <param name="namespaceURI">The namespace URI of the attribute.</param>
        /// <param name="value">The new value of the attribute; null to remove the attribute.</param>
        /// <remarks>If the namespace is already defined, it will use that namespace.</remarks>
        public static void SetAttribute(this XmlNode node, string localName, string namespaceURI, string value)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");

            XmlAttribute xa = node.Attributes[localName, namespaceURI];
            if (value == null)
            {
                if (xa != null)
                {
                    node.Attributes.Remove(xa);
                }
            }
            else if (xa != null)
            {
                if (value != xa.Value)
                {
                    xa.Value = value;
                }
            }
            else
            {
                // The prefix comes from the document's in-scope declarations for this URI. If none
                // is found, GetPrefixOfNamespace returns an empty string and the attribute is
                // created without a prefix.
                string prefix = node.OwnerDocument.GetPrefixOfNamespace(namespaceURI);

                xa = node.OwnerDocument.CreateAttribute(prefix, localName, namespaceURI);
                xa.Value = value;
                node.Attributes.Append(xa);
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static string GetAttribute(this XmlNode node, string name, string defaultValue)
        {
            // This shortcut always expands environment variables.
            return XmlUtilities.GetAttribute(node, name, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static string GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, string defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            // Nodes such as text or document nodes have no attribute collection, so they behave as
            // if the attribute were missing.
            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            // A present attribute whose Value is null returns the default, run through expansion
            // when expansion is on. This differs from the missing-attribute case just above, which
            // returns the default unexpanded.
            if (xa.Value == null)
            {
                return expandEnvironmentVariables && defaultValue != null ? ConvertUtilities.ExpandEnvironmentVariables(defaultValue, node) : defaultValue;
            }

            return expandEnvironmentVariables ? ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node) : xa.Value;
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static string GetAttribute(this XmlNode node, string localName, string namespaceURI, string defaultValue)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static string GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, string defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            // In the qualified overloads a null namespace throws; pass an empty string for
            // unqualified attributes.
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                // Here the order is reversed compared with the unqualified overload: a missing
                // attribute returns the expanded default, while a null Value returns the default
                // as given.
                return expandEnvironmentVariables && defaultValue != null ? ConvertUtilities.ExpandEnvironmentVariables(defaultValue, node) : defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            return expandEnvironmentVariables ? ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node) : xa.Value;
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static Guid GetAttribute(this XmlNode node, string name, Guid defaultValue)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static Guid GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, Guid defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // A malformed Guid string maps to the default. Only FormatException is caught, so
                // other exceptions from the constructor or from expansion propagate.
                return expandEnvironmentVariables ? new Guid(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node)) : new Guid(xa.Value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static Guid GetAttribute(this XmlNode node, string localName, string namespaceURI, Guid defaultValue)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static Guid GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, Guid defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? new Guid(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node)) : new Guid(xa.Value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static bool GetAttribute(this XmlNode node, string name, bool defaultValue)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static bool GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, bool defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            bool value;

            // With expansion on, the expanded text is tried first. If that does not parse, the raw
            // text is tried as well. Example: "%FLAG%" expanding to "yes" fails both, and the
            // default is returned; "True" parses either way.
            if (expandEnvironmentVariables && bool.TryParse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), out value))
            {
                return value;
            }

            // This also runs when expansion is off, so it is the only parse in that case.
            if (bool.TryParse(xa.Value, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static bool GetAttribute(this XmlNode node, string localName, string namespaceURI, bool defaultValue)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand the environment variables</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static bool GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, bool defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            bool value;

            if (expandEnvironmentVariables && bool.TryParse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), out value))
            {
                return value;
            }

            if (bool.TryParse(xa.Value, out value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static char GetAttribute(this XmlNode node, string name, char defaultValue)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static char GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, char defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }
            try
            {
                // Char.Parse needs exactly one character, so "" or "ab" gives FormatException and
                // the default.
                return expandEnvironmentVariables ? Char.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node)) : Char.Parse(xa.Value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static char GetAttribute(this XmlNode node, string localName, string namespaceURI, char defaultValue)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand the environment variables</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static char GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, char defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }
            try
            {
                return expandEnvironmentVariables ? Char.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node)) : Char.Parse(xa.Value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static decimal GetAttribute(this XmlNode node, string name, decimal defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static decimal GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, decimal defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // Both FormatException and OverflowException map to the default, so "abc" and a
                // number beyond the type's range both yield defaultValue. A null provider means
                // the current culture's format.
                return expandEnvironmentVariables ? decimal.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : decimal.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static decimal GetAttribute(this XmlNode node, string localName, string namespaceURI, decimal defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static decimal GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, decimal defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? decimal.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : decimal.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static double GetAttribute(this XmlNode node, string name, double defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static double GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, double defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // double.Parse rarely overflows for large exponents; the catch covers parsers that
                // do.
                return expandEnvironmentVariables ? double.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : double.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static DateTime GetAttribute(this XmlNode node, string localName, string namespaceURI, DateTime defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static DateTime GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, DateTime defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? DateTime.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : DateTime.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static double GetAttribute(this XmlNode node, string localName, string namespaceURI, double defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static double GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, double defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? double.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : double.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static float GetAttribute(this XmlNode node, string name, float defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static float GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, float defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // float.Parse follows the same rule; a non-numeric string yields the default.
                return expandEnvironmentVariables ? float.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : float.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static float GetAttribute(this XmlNode node, string localName, string namespaceURI, float defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static float GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, float defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? float.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : float.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static short GetAttribute(this XmlNode node, string name, short defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static short GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, short defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // short accepts -32768 to 32767; "40000" overflows and gives the default.
                return expandEnvironmentVariables ? short.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : short.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static uint GetAttribute(this XmlNode node, string name, uint defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static uint GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, uint defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // Values outside the type's range, such as "-1" or "4294967296" for uint, overflow
                // and give the default.
                return expandEnvironmentVariables ? uint.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : uint.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static uint GetAttribute(this XmlNode node, string localName, string namespaceURI, uint defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand the environment variables</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static uint GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, uint defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? uint.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : uint.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ulong GetAttribute(this XmlNode node, string name, ulong defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ulong GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, ulong defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // Digits beyond the ulong range, or a minus sign, make this fall back to the
                // default.
                return expandEnvironmentVariables ? ulong.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : ulong.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ulong GetAttribute(this XmlNode node, string localName, string namespaceURI, ulong defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ulong GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, ulong defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? ulong.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : ulong.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ushort GetAttribute(this XmlNode node, string name, ushort defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ushort GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, ushort defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // ushort accepts 0 to 65535; "-1" and "65536" give the default.
                return expandEnvironmentVariables ? ushort.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : ushort.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ushort GetAttribute(this XmlNode node, string localName, string namespaceURI, ushort defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static ushort GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, ushort defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? ushort.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : ushort.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static sbyte GetAttribute(this XmlNode node, string name, sbyte defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static sbyte GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, sbyte defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // sbyte accepts -128 to 127; "200" overflows and gives the default.
                return expandEnvironmentVariables ? sbyte.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : sbyte.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static sbyte GetAttribute(this XmlNode node, string localName, string namespaceURI, sbyte defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        [CLSCompliant(false)]
        public static sbyte GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, sbyte defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? sbyte.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : sbyte.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static byte GetAttribute(this XmlNode node, string name, byte defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static byte GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, byte defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // byte accepts 0 to 255; "256" overflows and gives the default.
                return expandEnvironmentVariables ? byte.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : byte.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static byte GetAttribute(this XmlNode node, string localName, string namespaceURI, byte defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static byte GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, byte defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? byte.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : byte.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static short GetAttribute(this XmlNode node, string localName, string namespaceURI, short defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static short GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, short defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? short.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : short.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static long GetAttribute(this XmlNode node, string name, long defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static long GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, long defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                // long.Parse overflow beyond the 64-bit signed range maps to the default.
                return expandEnvironmentVariables ? long.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : long.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static long GetAttribute(this XmlNode node, string localName, string namespaceURI, long defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static long GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, long defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? long.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : long.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static int GetAttribute(this XmlNode node, string name, int defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static int GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, int defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }
            try
            {
                // int accepts -2147483648 to 2147483647; anything beyond overflows and gives the
                // default.
                return expandEnvironmentVariables ? int.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : int.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static int GetAttribute(this XmlNode node, string localName, string namespaceURI, int defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static int GetAttribute(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, int defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return expandEnvironmentVariables ? int.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : int.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static DateTime GetAttribute(this XmlNode node, string name, DateTime defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static DateTime GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, DateTime defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }
            try
            {
                // Only FormatException falls back to the default here. Unlike the qualified
                // DateTime overload, an OverflowException is not caught and reaches the caller.
                return expandEnvironmentVariables ? DateTime.Parse(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), provider) : DateTime.Parse(xa.Value, provider);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static Enum GetAttribute(this XmlNode node, string name, Enum defaultValue)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static Enum GetAttribute(this XmlNode node, string name, bool expandEnvironmentVariables, Enum defaultValue)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            // The default is required because it also carries the enum type to convert to.
            if (defaultValue == null)
            {
                throw new ArgumentNullException("defaultValue");
            }

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            // Enum text is converted by ToEnum, which receives the default so it knows the target
            // enum type.
            return expandEnvironmentVariables ? ConvertUtilities.ToEnum(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), defaultValue) : ConvertUtilities.ToEnum(xa.Value, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static Enum GetAttribute(this XmlNode node, string localName, string namespaceURI, Enum defaultValue)
        {
            // This overload has the flag after the default, unlike the other typed overloads, so
            // argument order matters when calling it directly.
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, defaultValue, true);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand the environment variables</param>
        /// <returns>The attribute value.</returns>
        public static Enum GetAttribute(this XmlNode node, string localName, string namespaceURI, Enum defaultValue, bool expandEnvironmentVariables)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (defaultValue == null)
            {
                throw new ArgumentNullException("defaultValue");
            }

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            return expandEnvironmentVariables ? ConvertUtilities.ToEnum(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), defaultValue) : ConvertUtilities.ToEnum(xa.Value, defaultValue);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(this XmlNode node, string name, T defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(this XmlNode node, string name, T defaultValue)
        {
            return XmlUtilities.GetAttribute(node, name, true, defaultValue, null);
        }

        /// <summary>
        /// Gets an XML node attribute as text, or null when it is missing.
        /// </summary>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <returns>The attribute value.</returns>
        public static string GetAttribute(this XmlNode node, string name)
        {
            return GetAttribute(node, name, (string)null);
        }

        /// <summary>
        /// Gets an XML node attribute of a namespace.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(this XmlNode node, string localName, string namespaceURI, T defaultValue)
        {
            return GetAttribute(node, localName, namespaceURI, defaultValue, null);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(this XmlNode node, string name)
        {
            // The default is whatever ChangeType yields for null for T.
            return XmlUtilities.GetAttribute(node, name, true, ConvertUtilities.ChangeType<T>(null), null);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="nodes">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(System.Collections.Generic.IEnumerable<XmlNode> nodes, string name, bool expandEnvironmentVariables, T defaultValue, IFormatProvider provider)
        {
            if (nodes == null) throw new ArgumentNullException("nodes");

            foreach (XmlNode node in nodes)
            {
                if (node.Attributes != null)
                {
                    XmlAttribute xa = node.Attributes[name];

                    if (xa != null)
                    {
                        // The first node in sequence order that carries the attribute wins, even
                        // when its value then fails to convert; later nodes are not consulted.
                        // Nodes without an attribute collection are skipped. The value is not
                        // checked for null here.
                        return typeof(T) == typeof(string)
                            ? expandEnvironmentVariables ? (T)(object)ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node) : (T)(object)xa.Value
                            : expandEnvironmentVariables ? ConvertUtilities.ChangeType(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), defaultValue, provider) : ConvertUtilities.ChangeType(xa.Value, defaultValue, provider);
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="name">The attribute name.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(this XmlNode node, string name, bool expandEnvironmentVariables, T defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (name == null) throw new ArgumentNullException("name");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[name];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            // Strings bypass ChangeType so the value comes back unchanged (or only expanded).
            // Every other type is converted by ChangeType with the default and provider, so what
            // happens on bad input depends on ChangeType rather than on a catch here.
            return typeof(T) == typeof(string)
                ? expandEnvironmentVariables ? (T)(object)ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node) : (T)(object)xa.Value
                : expandEnvironmentVariables ? ConvertUtilities.ChangeType(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), defaultValue, provider) : ConvertUtilities.ChangeType(xa.Value, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(this XmlNode node, string localName, string namespaceURI, T defaultValue, IFormatProvider provider)
        {
            return XmlUtilities.GetAttribute(node, localName, namespaceURI, true, defaultValue, provider);
        }

        /// <summary>
        /// Gets an XML node attribute.
        /// </summary>
        /// <typeparam name="T">the attribute type.</typeparam>
        /// <param name="node">The node containing the attribute.</param>
        /// <param name="localName">The attribute local name.</param>
        /// <param name="namespaceURI">The attribute namespace URI.</param>
        /// <param name="expandEnvironmentVariables">Whether to expand environment variables.</param>
        /// <param name="defaultValue">The default value to return if the attribute is not found.</param>
        /// <param name="provider">The provider.</param>
        /// <returns>The attribute value.</returns>
        public static T GetAttribute<T>(this XmlNode node, string localName, string namespaceURI, bool expandEnvironmentVariables, T defaultValue, IFormatProvider provider)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (localName == null) throw new ArgumentNullException("localName");
            if (namespaceURI == null) throw new ArgumentNullException("namespaceURI");

            if (node.Attributes == null)
            {
                return defaultValue;
            }

            XmlAttribute xa = node.Attributes[localName, namespaceURI];

            if (xa == null)
            {
                return defaultValue;
            }

            if (xa.Value == null)
            {
                return defaultValue;
            }

            // For string results this qualified overload returns the raw value and never expands
            // environment variables, even when expandEnvironmentVariables is true; only non-string
            // types go through expansion.
            return typeof(T) == typeof(string) ? (T)(object)xa.Value : expandEnvironmentVariables ? ConvertUtilities.ChangeType(ConvertUtilities.ExpandEnvironmentVariables(xa.Value, node), defaultValue, provider) : ConvertUtilities.ChangeType(xa.Value, defaultValue, provider);
        }

        /// <summary>
        /// Gets the owner element of an XML node,f it is an attribute.
        /// </summary>
        /// <param name="node">The node which owner element to retrieve.</param>
        /// <returns>The owner element.</returns>
        public static XmlElement GetOwnerElement(XmlNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            XmlNode curNode = node;

            // Walks up through parents until an attribute or element is met. For an attribute the
            // owner element is returned, because attributes have no parent node. Returns null when
            // the chain ends without one, for example for a detached text node or for the document
            // itself.
            for (; ; )
            {
                XmlAttribute xa = curNode as XmlAttribute;
                if (xa != null)
                {
                    return xa.OwnerElement;
                }

                XmlElement xe = curNode as XmlElement;
                if (xe != null)
                {
                    return xe;
                }

                curNode = curNode.ParentNode;
                if (curNode == null)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Adds a namespace attribute to an XML node. if it is not already present.
        /// </summary>
        /// <param name="node">The Xml node.</param>
        /// <param name="prefix">The namespace prefix.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        public static void AddNamespaceAttributeToDocument(XmlNode node, string prefix, string namespaceUri)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (prefix == null) throw new ArgumentNullException("prefix");
            // An empty prefix is rejected because a prefixed xmlns attribute needs a name; the
            // default namespace is not handled here.
            if (prefix.Length == 0) throw new ArgumentException(null, "prefix");
            if (namespaceUri == null) throw new ArgumentNullException("namespaceUri");

            if (node.OwnerDocument.DocumentElement == null)
            {
                throw new ArgumentException(null, "node");
            }

            // The check is on the document element, not on node, so a declaration for this prefix
            // anywhere else does not stop a duplicate being added at the root.
            if (node.OwnerDocument.DocumentElement.Attributes[prefix, XmlNamespaceUri] != null)
            {
                return;
            }

            // The attribute is named xmlns:prefix in the xmlns namespace, which makes it a
            // namespace declaration rather than an ordinary attribute.
            XmlAttribute xa = node.OwnerDocument.CreateAttribute(XmlNamespacePrefix, prefix, XmlNamespaceUri);
            xa.Value = namespaceUri;
            // The declaration always goes on the document element, whatever node was passed, so it
            // is in scope for the whole document.
            node.OwnerDocument.DocumentElement.Attributes.Append(xa);
        }

        /// <summary>
        /// Adds a namespace attribute to an XML node.
        /// </summary>
        /// <param name="node">The Xml node.</param>
        /// <param name="prefix">The namespace prefix.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        public static void AddNamespaceAttribute(XmlNode node, string prefix, string namespaceUri)
        {
            if (node == null) throw new ArgumentNullException("node");
            if (prefix == null) throw new ArgumentNullException("prefix");
            if (prefix.Length == 0) throw new ArgumentException(null, "prefix");
            if (namespaceUri == null) throw new ArgumentNullException("namespaceUri");

            // Unlike the document variant there is no presence check, so calling this twice for
            // the same prefix appends twice on the same node.
            XmlAttribute xa = node.OwnerDocument.CreateAttribute(XmlNamespacePrefix, prefix, XmlNamespaceUri);
            xa.Value = namespaceUri;
            node.Attributes.Append(xa);
        }

        /// <summary>
        /// Gets all the namespaces in a document.
        /// </summary>
        /// <param name="document">The XML document.</param>
        /// <returns>The namespace manager for the specified document.</returns>
        public static XmlNamespaceManager GetAllNamespaces(XmlDocument document)
        {
            if (document == null) throw new ArgumentNullException("document");

            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());

            // The XPath keeps a namespace node only if its value is not also declared on the
            // grandparent of that namespace node (its element's parent). This way each declaration
            // is added once, where it first appears, rather than once per descendant element that
            // inherits it. If a prefix is redeclared deeper, AddNamespace runs again and the later
            // mapping is the one kept.
            foreach (XmlNode node in document.SelectNodes("//namespace::*[not(.=../../namespace::*)]"))
            {
                // For the default namespace the namespace node's LocalName is empty, which maps
                // the empty prefix.
                namespaceManager.AddNamespace(node.LocalName, node.Value);
            }
            return namespaceManager;
        }

        /// <summary>
        /// Gets all the namespaces in a node.
        /// </summary>
        /// <param name="node">The XML node.</param>
        /// <param name="recursive">Whether to get namespaces recursively.</param>
        /// <returns>The namespaces.</returns>
        public static System.Collections.Generic.IEnumerable<string> GetAllNamespaces(XmlNode node, bool recursive)
        {
            if (node == null) throw new ArgumentNullException("node");

            // The set is returned directly as the enumerable, so callers see insertion order of
            // first occurrence as far as DistinctDictionary keeps it.
            DistinctDictionary<string> dic = new DistinctDictionary<string>();
            GetAllNamespaces(dic, node, recursive);

            return dic;
        }

        /// <summary>
        /// Collects the namespace of the node itself, the values of its xmlns declarations and the
        /// namespaces of its qualified attributes. Empty namespaces are skipped so unqualified
        /// names add nothing. With recursive set, every descendant is visited depth-first into the
        /// same collection, and DistinctDictionary is what keeps each URI once.
        /// </summary>
        private static void GetAllNamespaces(DistinctDictionary<string> dic, XmlNode node, bool recursive)
        {
            if (!string.IsNullOrEmpty(node.NamespaceURI))
            {
                dic.Add(node.NamespaceURI);
            }

            if (node.Attributes != null)
            {
                foreach (XmlAttribute xa in node.Attributes)
                {
                    // A declaration contributes its declared URI (the attribute value), not its
                    // own namespace, which is always the xmlns URI.
                    if (IsNamespaceAttribute(xa))
                    {
                        dic.Add(xa.Value);
                    }
                    else if (!string.IsNullOrEmpty(xa.NamespaceURI))
                    {
                        dic.Add(xa.NamespaceURI);
                    }
                }
            }

            if (recursive && node.HasChildNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    XmlUtilities.GetAllNamespaces(dic, child, true);
                }
            }
        }

        /// <summary>
        /// Reconfigures an element from an object
        /// </summary>
        /// <param name="obj">The object to reconfigure from.</param>
        /// <param name="element">The element containing the configuration.</param>
        public static void Reconfigure(object obj, XmlElement element)
        {
            // Objects that are not IConfigurable are ignored silently; otherwise the element is
            // simply assigned back.
            IConfigurable configurable = obj as IConfigurable;
            if (configurable == null)
            {
                return;
            }

            configurable.Element = element;
        }
    }
}
