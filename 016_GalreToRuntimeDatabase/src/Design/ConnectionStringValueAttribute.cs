/*
 * Maps between connection-string keys and the properties of a component. The attribute gives a
 * property a key name and optional comma-separated aliases. GetKeyName picks the key written for a
 * property. GetPropertyName resolves a key read from text back to a property name, and returns
 * null when nothing matches.
 */
using System;
using System.Reflection;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Design
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ConnectionStringValueAttribute : Attribute
    {
        public ConnectionStringValueAttribute(string keyName)
            : this(keyName, null)
        {
        }

        public ConnectionStringValueAttribute(string keyName, string keyAliases)
        {
            KeyName = keyName;
            // Aliases arrive as a single comma-separated string and are split here.
            KeyAliases = ConvertUtilities.SplitToList<string>(keyAliases, ',').ToArray();
        }

        public string KeyName
        {
            get;
            private set;
        }

        public string[] KeyAliases
        {
            get;
            private set;
        }

        public static string GetKeyName(object component, string propertyName)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            if (propertyName == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            // Exact, case-sensitive lookup; an unknown property name throws ArgumentException
            // instead of returning null.
            PropertyInfo p = component.GetType().GetProperty(propertyName);

            if (p == null)
            {
                throw new ArgumentException(null, "propertyName");
            }

            ConnectionStringValueAttribute a = AssemblyUtilities.GetAttribute<ConnectionStringValueAttribute>(p);

            // For example, a property UserId with no attribute writes "UserId", and with
            // [ConnectionStringValue("User ID")] it writes "User ID".
            if (a == null || a.KeyName == null)
            {
                return p.Name;
            }

            return a.KeyName;
        }

        public static string GetPropertyName(object component, string keyName)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }

            if (keyName == null)
            {
                throw new ArgumentNullException("keyName");
            }

            // First tries an exact property name match, which accepts any public property,
            // including read-only or unattributed ones.
            PropertyInfo p = component.GetType().GetProperty(keyName);

            if (p != null)
            {
                return p.Name;
            }

            // Then scans writable properties that carry the attribute. Each is compared, ignoring
            // case, against its key name (or its property name when there is none) and then
            // against each alias. The first match in reflection order wins, so "user id" matches
            // KeyName "User ID".
            foreach (PropertyInfo propertyInfo in component.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!propertyInfo.CanWrite)
                {
                    continue;
                }

                ConnectionStringValueAttribute a = AssemblyUtilities.GetAttribute<ConnectionStringValueAttribute>(propertyInfo);

                if (a == null)
                {
                    continue;
                }

                if (a.KeyName == null && string.Compare(propertyInfo.Name, keyName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return propertyInfo.Name;
                }

                if (a.KeyName != null && string.Compare(a.KeyName, keyName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return propertyInfo.Name;
                }

                foreach (string s in a.KeyAliases)
                {
                    if (s != null && string.Compare(s, keyName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return propertyInfo.Name;
                    }
                }
            }

            return null;
        }
    }
}
