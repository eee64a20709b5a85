/*
 * Keeps proxy and activation preferences as attributes on the first node of an XML document stored
 * as settings.xml in the folder that LicenseManager.GetDataDirectory returns. LoadSettings is the
 * only way to build an instance, and it reads the file if one exists. Each property getter reads
 * its attribute through GetValue and falls back to a default. Each setter writes through SetValue,
 * and only when the value changes. Writes touch only the in-memory document, so TrySave must be
 * called to put them on disk.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;

using b;
using Licensing2;
using w;

namespace App.Settings
{
    internal class ProxySettings
    {
        /// <summary>
        /// Starts empty. It gains a first child only when the file loads or on the first SetValue
        /// call, and that first child is what every read and write works on.
        /// </summary>
        private Object _document;
        private Object _settingsFilePath;

        /// <summary>
        /// Private, so instances come only from LoadSettings. With XmlResolver set to null, the
        /// document does not fetch external resources such as DTDs or entities that the file
        /// references.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ProxySettings()
        {
            _document = new XmlDocument { XmlResolver = null };
            _settingsFilePath = CombinePaths(ResolveFolder(true), "settings.xml");
        }

        /// <summary>
        /// A missing file, or one that fails to load, still yields an instance because the
        /// exception is dropped; if the document then has no first child, every getter returns its
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal ProxySettings LoadSettings()
        {
            ProxySettings returnValue = new ProxySettings();

            if (FileExists(returnValue._settingsFilePath))
            {
                try
                {
                    LoadDocument(returnValue._document, returnValue._settingsFilePath);
                }
                catch
                {
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Converts in this order: strings as they are, then Guids, then enums, then
        /// Convert.ChangeType for any other type. A missing document, a missing attribute or a
        /// failed conversion gives defaultValue. For example, with T = int, "8080" yields 8080,
        /// while "abc" fails in ChangeType and yields the default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private T GetValue<T>(String key, T defaultValue)
        {
            if (((XmlNode)_document).FirstChild == null)
            {
                return defaultValue;
            }

            XmlAttribute attribute = ((XmlNode)_document).FirstChild.Attributes[key];

            if (attribute == null)
            {
                return defaultValue;
            }

            // no need to convert strings...
            if (typeof(String) == typeof(T))
            {
                return (T)((Object)attribute.Value);
            }

            try
            {
                // convert Guids
                if (typeof(Guid) == typeof(T))
                {
                    // An empty attribute is read as Guid.Empty instead of being passed to the Guid
                    // constructor, which would throw.
                    if (String.IsNullOrEmpty(attribute.Value))
                    {
                        return (T)((Object)Guid.Empty);
                    }
                    else
                    {
                        return (T)((Object)new Guid(attribute.Value));
                    }
                }

                // convert Enums
                if (typeof(T).IsEnum)
                {
                    // Enum.Parse accepts member names or numeric text, so it reads back what
                    // SetValue writes through ToString for an enum value.
                    try
                    {
                        return (T)Enum.Parse(typeof(T), attribute.Value);
                    }
                    catch
                    {
                        return defaultValue;
                    }
                }

                // Convert.ChangeType parses with the current culture; bools round-trip because
                // SetValue stores "True" or "False", which it accepts.
                return (T)Convert.ChangeType(attribute.Value, typeof(T));
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Creates the document from a StringTable template when it is empty, and adds the
        /// attribute when it is missing. The first write to a fresh instance therefore builds the
        /// structure that TrySave requires. Values are stored with ToString, and a null value is
        /// stored as null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetValue<T>(String key, T value)
        {
            if (((XmlNode)_document).FirstChild == null)
            {
                ((XmlDocument)_document).LoadXml(StringTable.GetString(9856));
            }

            XmlAttribute attribute = ((XmlNode)_document).FirstChild.Attributes[key];

            if (attribute == null)
            {
                attribute = ((XmlDocument)_document).CreateAttribute(key);
                ((XmlNode)_document).FirstChild.Attributes.Append(attribute);
            }

            if ((Object)value != null)
            {
                attribute.Value = value.ToString();
            }
            else
            {
                attribute.Value = null;
            }
        }

        /// <summary>
        /// Returns false without touching disk when the document has no first child. That is the
        /// case for a fresh instance whose setters never wrote anything. Any exception from saving
        /// also gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Boolean TrySave()
        {
            if (GetFirstChild(_document) == null)
            {
                return false;
            }

            try
            {
                SaveDocument(_document, _settingsFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every setter compares with the current getter value and skips SetValue on a match. On a
        /// fresh instance, assigning a value equal to the default leaves the document empty, and
        /// TrySave then returns false.
        /// </summary>
        internal ActivationMode ActivationMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue(StringTable.GetString(9882), ActivationMode.AllowedAnyTime); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (ActivationMode == value) return;

                SetValue(StringTable.GetString(9914), value);
            }
        }

        internal String ProxyServerName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<String>(StringTable.GetString(9946), null); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Input is trimmed and blank text turns into null, so "  proxy  " is stored as
                // "proxy" and "   " clears the name.
                if (value != null)
                {
                    value = (String)TrimValue(value);

                    if (GetLength(value) == 0)
                    {
                        value = null;
                    }
                }

                // IsSameValue uses string equality, which is ordinal and treats two nulls as
                // equal.
                if (IsSameValue(ProxyServerName, value)) return;

                SetValue(StringTable.GetString(9980), value);
            }
        }

        internal Int32 ProxyServerPort
        {
            // Returns -1 when no port has been stored or the stored text is not an integer.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue(StringTable.GetString(10014), -1); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (ProxyServerPort == value) return;

                SetValue(StringTable.GetString(10048), value);
            }
        }

        internal Boolean UseProxy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue(StringTable.GetString(10082), false); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (UseProxy == value) return;

                SetValue(StringTable.GetString(10102), value);
            }
        }

        internal Boolean ManualMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue(StringTable.GetString(10122), false); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (ManualMode == value) return;

                SetValue(StringTable.GetString(10146), value);
            }
        }

        internal Boolean NonInteractiveModeAvailable
        {
            // Unlike the other flags, this one defaults to true when the attribute is absent.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue(StringTable.GetString(10170), true); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (NonInteractiveModeAvailable == value) return;

                SetValue(StringTable.GetString(10228), value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Object ResolveFolder(Boolean isExportable)
        {
            return LicenseManager.GetDataDirectory(isExportable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Object CombinePaths(Object folder, Object relativeFileName)
        {
            return Path.Combine((string)folder, (string)relativeFileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Boolean FileExists(Object value)
        {
            return File.Exists((string)value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal void LoadDocument(Object o, Object value)
        {
            ((XmlDocument)o).Load((String)value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Object GetFirstChild(Object o)
        {
            return ((XmlNode)o).FirstChild;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal void SaveDocument(Object o, Object value)
        {
            ((XmlDocument)o).Save((String)value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Object TrimValue(Object o)
        {
            return ((String)o).Trim();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Int32 GetLength(Object o)
        {
            return ((String)o).Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Boolean IsSameValue(Object a, Object b)
        {
            return (string)a == (string)b;
        }
    }
}
