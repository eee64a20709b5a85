using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Database.Management.SqlServer;
using GalreTo.Model.Persistence;
using System.Diagnostics.CodeAnalysis;
using GalreTo.Runtime.Database.Management;

namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Defines utilities methods for <see cref="SqlServerProducer"/>.
    /// </summary>
    public sealed class Utilities
    {
        private Utilities()
        {
        }

        /// <summary>
        /// Strips any mix of trailing carriage returns and line feeds, for example "a\r\n\n"
        /// becomes "a". Inner newlines are kept, and an all-newline string becomes empty.
        /// </summary>
        internal static string RemoveNewLineEnd(string text)
        {
            if (text == null)
            {
                return null;
            }
            while (text.Length > 0 && (text[text.Length - 1] == '\n' || text[text.Length - 1] == '\r'))
            {
                text = text.Substring(0, text.Length - 1);
            }
            return text;
        }

        /// <summary>
        /// Reads the specified <paramref name="name"/> attribute from the <paramref name="element"/> using <paramref name="defaultValue"/> to define the return type and default value.
        /// </summary>
        /// <typeparam name="T">Return type.</typeparam>
        /// <param name="element">Xml element to use to retreive specified attribute.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Default value to be returned if attribute was not found or has no specific value.</param>
        /// <returns>Value type parsed for the specified element.</returns>
        public static T GetXmlAttribute<T>(XmlElement element, string name, T defaultValue)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return GetXmlAttribute<T>(new XmlElement[] { element }, name, defaultValue);
        }

        /// <summary>
        /// Reads the specified <paramref name="name"/> attribute from the <paramref name="owner"/> using <paramref name="defaultValue"/> to define the return type and default value.
        /// </summary>
        /// <typeparam name="T">Return type.</typeparam>
        /// <param name="owner">Xml element owner to use to retreive specified attribute.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Default value to be returned if attribute was not found or has no specific value.</param>
        /// <returns>Value type parsed for the specified element.</returns>
        public static T GetXmlAttribute<T>(IXmlElementOwner owner, string name, T defaultValue)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            return GetXmlAttribute<T>(owner.Elements, name, defaultValue);
        }

        /// <summary>
        /// Reads the specified <paramref name="name"/> attribute from the <paramref name="elements" /> using <paramref name="defaultValue"/> to define the return type and default value.
        /// </summary>
        /// <typeparam name="T">Return type.</typeparam>
        /// <param name="elements">Xml element to use to retreive specified attribute.</param>
        /// <param name="name">Name of the attribute.</param>
        /// <param name="defaultValue">Default value to be returned if attribute was not found or has no specific value.</param>
        /// <returns>Value type parsed for the specified element.</returns>
        public static T GetXmlAttribute<T>(XmlElement[] elements, string name, T defaultValue)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // The comparer treats strings case-insensitively under the current culture, so a value
            // equal to the default except for case counts as not set.
            IEqualityComparer comparer = ConvertUtilities.GetDefaultEqualityComparer(typeof(T), StringComparison.CurrentCultureIgnoreCase);
            foreach (XmlElement element in elements)
            {
                // Only attributes in the producer's own namespace are read, and an attribute
                // without that namespace is ignored.
                T value = XmlUtilities.GetAttribute<T>(element, name, "http://www.sytara.com/codefluent/producers.sqlserver/2005/1", defaultValue, null);
                // The first element whose value differs from the default wins. A value explicitly
                // equal to the default cannot be told apart from a missing one, and
                // HasSpecifiedXmlAttribute exists for that case.
                if (!comparer.Equals(value, defaultValue))
                {
                    return value;
                }
            }
            // Also reached when the array is empty.
            return defaultValue;
        }

        /// <summary>
        /// Checks if the specified xml attribute exist.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element">Xml element to use to retreive specified attribute.</param>
        /// <param name="name">Name of the xml attribute.</param>
        /// <param name="value">Attribute value if found or default value.</param>
        /// <returns>
        /// <b>true</b> if the xml attribute exist; otherwise, <b>false</b>.
        /// </returns>
        public static bool HasSpecifiedXmlAttribute<T>(XmlElement element, string name, out T value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            return Utilities.HasSpecifiedXmlAttribute<T>(new XmlElement[] { element }, name, out value);
        }

        /// <summary>
        /// Checks if the specified xml attribute exist.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="owner">Xml element owner to use to retreive specified attribute.</param>
        /// <param name="name">Name of the xml attribute.</param>
        /// <param name="value">Attribute value if found or default value.</param>
        /// <returns>
        /// <b>true</b> if the xml attribute exist; otherwise, <b>false</b>.
        /// </returns>
        public static bool HasSpecifiedXmlAttribute<T>(IXmlElementOwner owner, string name, out T value)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            return Utilities.HasSpecifiedXmlAttribute<T>(owner.Elements, name, out value);
        }

        /// <summary>
        /// Checks if the specified xml attribute exist.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="elements">Xml element to use to retreive specified attribute.</param>
        /// <param name="name">Name of the xml attribute.</param>
        /// <param name="value">Attribute value if found or default value.</param>
        /// <returns>
        /// <b>true</b> if the xml attribute exist; otherwise, <b>false</b>.
        /// </returns>
        public static bool HasSpecifiedXmlAttribute<T>(XmlElement[] elements, string name, out T value)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            foreach (XmlElement element in elements)
            {
                // The attribute's presence is what counts here, not its value, so an attribute set
                // to the default still returns true.
                XmlAttribute xmlAttribute = element.GetAttributeNode(name, "http://www.sytara.com/codefluent/producers.sqlserver/2005/1");
                if (xmlAttribute != null)
                {
                    // The conversion can throw on text that does not parse as T. No default is
                    // substituted.
                    value = ConvertUtilities.ChangeType<T>(xmlAttribute.Value);
                    return true;
                }
            }
            // When no element has the attribute, value is set to default(T), not to any
            // caller-supplied default.
            value = default(T);
            return false;
        }
    }
}
