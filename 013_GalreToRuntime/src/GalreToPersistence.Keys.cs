using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Linq;
using System.Text;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime
{
    public partial class GalreToPersistence
    {
        /// <summary>Default <see cref="Guid"/> value.</summary>
        public static readonly Guid DefaultGuidValue = Guid.Empty;

        /// <summary>Default <see cref="DateTime"/> value.</summary>
        public static readonly DateTime DefaultDateTimeValue = DateTime.MinValue;

        /// <summary>Default <see cref="TimeSpan"/> value.</summary>
        public static readonly TimeSpan DefaultTimeSpanValue = TimeSpan.Zero;

        /// <summary>The format provider of values written in XML attributes: the invariant culture.</summary>
        public static readonly IFormatProvider StringAttributeFormatProvider = CultureInfo.InvariantCulture;

        private static readonly Dictionary<string, object> _defaultValues = new Dictionary<string, object>(StringComparer.Ordinal)
        {
            { typeof(bool).FullName, DefaultBooleanValue },
            { typeof(char).FullName, DefaultCharValue },
            { typeof(byte).FullName, DefaultByteValue },
            { typeof(sbyte).FullName, DefaultSByteValue },
            { typeof(short).FullName, DefaultInt16Value },
            { typeof(ushort).FullName, DefaultUInt16Value },
            { typeof(int).FullName, DefaultInt32Value },
            { typeof(uint).FullName, DefaultUInt32Value },
            { typeof(long).FullName, DefaultInt64Value },
            { typeof(ulong).FullName, DefaultUInt64Value },
            { typeof(float).FullName, DefaultSingleValue },
            { typeof(double).FullName, DefaultDoubleValue },
            { typeof(decimal).FullName, 0m },
            { typeof(Guid).FullName, DefaultGuidValue },
            { typeof(DateTime).FullName, DefaultDateTimeValue },
            { typeof(TimeSpan).FullName, DefaultTimeSpanValue },
        };

        /// <summary>Gets the default value persistence uses for a type (the value sent as database NULL), by type full name.</summary>
        public static bool TryGetDefaultValue(string typeFullName, out object value)
        {
            if (typeFullName == null)
            {
                value = null;
                return false;
            }
            return _defaultValues.TryGetValue(AssemblyUtilities.GetFullName(typeFullName), out value);
        }

        /// <summary>Determines whether persistence reads and writes a type natively (without serialization).</summary>
        public static bool IsTypeHandled(string typeFullName)
        {
            if (typeFullName == null)
                return false;

            string name = AssemblyUtilities.GetFullName(typeFullName);
            return _defaultValues.ContainsKey(name) || name == typeof(string).FullName || name == typeof(byte[]).FullName || name == typeof(DateTimeOffset).FullName || name == typeof(object).FullName;
        }

        /// <summary>Determines whether a parameter of a database type can carry a null reference (strings, binaries, objects and XML).</summary>
        public static bool CanValueBeNull(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.Binary:
                case DbType.Object:
                case DbType.Xml:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Determines whether a type (by name) serializes itself for persistence.</summary>
        public static bool IsGalreToSerializable(string typeName)
        {
            Type type = typeName != null ? AssemblyUtilities.GetType(typeName) : null;
            return type != null && typeof(IGalreToSerializable).IsAssignableFrom(type);
        }

        /// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Gets the ordinal of a reader column, or -1 when the reader has no such column.</summary>
        public static int GetOrdinal(IDataReader reader, string name)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (name == null)
                throw new ArgumentNullException("name");

            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Compare(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Builds an entity key from identifier values: their invariant texts joined by <see cref="GalreToConfiguration.EntityKeySeparator"/>.
        /// </summary>
        public static string BuildEntityKey(params object[] values)
        {
            if (values == null)
                return null;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(GalreToConfiguration.EntityKeySeparator);
                }
                sb.Append(ConvertUtilities.ChangeType<string>(values[i], null, CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>Serializes identifier values into an entity key; see <see cref="BuildEntityKey"/>.</summary>
        public static string SerializeEntityKey(object[] values)
        {
            return BuildEntityKey(values);
        }

        /// <summary>Splits a serialized entity key into its texts.</summary>
        public static object[] DeserializeEntityKey(string key)
        {
            if (key == null)
                return null;

            return key.Split(GalreToConfiguration.EntityKeySeparator);
        }

        /// <summary>Parses an entity key into typed values; parts that cannot be converted take the default values.</summary>
        public static object[] ParseEntityKey(string key, string[] typeNames, object[] defaultValues)
        {
            Type[] types = null;
            if (typeNames != null)
            {
                types = new Type[typeNames.Length];
                for (int i = 0; i < typeNames.Length; i++)
                {
                    types[i] = ConvertUtilities.GetType(typeNames[i]) ?? typeof(string);
                }
            }
            return ParseEntityKey(key, types, defaultValues, new[] { GalreToConfiguration.EntityKeySeparator });
        }

        /// <summary>Parses an entity key into typed values; parts that cannot be converted take the default values.</summary>
        public static object[] ParseEntityKey(string key, Type[] types, object[] defaultValues)
        {
            return ParseEntityKey(key, types, defaultValues, new[] { GalreToConfiguration.EntityKeySeparator });
        }

        /// <summary>Parses an entity key split by separators into typed values; parts that cannot be converted take the default values.</summary>
        public static object[] ParseEntityKey(string key, Type[] types, object[] defaultValues, char[] separators)
        {
            if (key == null)
                return null;

            string[] parts = key.Split(separators != null && separators.Length > 0 ? separators : new[] { GalreToConfiguration.EntityKeySeparator });
            int count = types != null ? types.Length : parts.Length;
            object[] values = new object[count];
            for (int i = 0; i < count; i++)
            {
                object defaultValue = defaultValues != null && i < defaultValues.Length ? defaultValues[i] : null;
                string part = i < parts.Length ? parts[i] : null;
                values[i] = types != null ? ConvertUtilities.ChangeType(part, types[i], defaultValue, CultureInfo.InvariantCulture) : part;
            }
            return values;
        }

        /// <summary>Gets the item type of a collection type: the element type of arrays, the argument of generic collections, the type of a typed indexer. Null when not a collection.</summary>
        public static Type GetItemType(Type collectionType)
        {
            if (collectionType == null)
                throw new ArgumentNullException("collectionType");

            if (collectionType.IsArray)
                return collectionType.GetElementType();

            foreach (Type type in new[] { collectionType }.Concat(collectionType.GetInterfaces()))
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    return type.GetGenericArguments()[0];
            }

            if (typeof(IEnumerable).IsAssignableFrom(collectionType))
            {
                PropertyInfo indexer = collectionType.GetProperty("Item", new[] { typeof(int) });
                if (indexer != null && indexer.PropertyType != typeof(object))
                    return indexer.PropertyType;
            }
            return null;
        }

        /// <summary>
        /// Keeps the state and public property values of an entity so that they can be restored when a transaction rolls back.
        /// </summary>
        private sealed class TransactedEntity
        {
            private readonly IGalreToEntity _entity;
            private readonly Dictionary<PropertyInfo, object> _values = new Dictionary<PropertyInfo, object>();

            public TransactedEntity(IGalreToEntity entity)
            {
                _entity = entity;
                if (entity == null)
                    return;

                foreach (PropertyInfo pi in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (pi.CanRead && pi.CanWrite && pi.GetIndexParameters().Length == 0)
                    {
                        try
                        {
                            _values[pi] = pi.GetValue(entity, null);
                        }
                        catch (TargetInvocationException)
                        {
                            // unreadable
                        }
                    }
                }
            }

            public void Rollback()
            {
                foreach (KeyValuePair<PropertyInfo, object> pair in _values)
                {
                    try
                    {
                        pair.Key.SetValue(_entity, pair.Value, null);
                    }
                    catch (TargetInvocationException)
                    {
                        // not restorable
                    }
                }
            }
        }

        /// <summary>
        /// Orders properties by their <see cref="GalreToPersistenceUserDefinedMemberAttribute"/> ordinal.
        /// </summary>
        private sealed class UdtPropComparer : IComparer<PropertyInfo>
        {
            public int Compare(PropertyInfo x, PropertyInfo y)
            {
                return GalreToPersistenceUserDefinedMemberAttribute.GetOrdinal(x).CompareTo(GalreToPersistenceUserDefinedMemberAttribute.GetOrdinal(y));
            }
        }
    }

    /// <summary>
    /// Gives an entity property its position in a database user-defined type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GalreToPersistenceUserDefinedMemberAttribute : Attribute
    {
        /// <summary>Initializes a new instance with an ordinal.</summary>
        public GalreToPersistenceUserDefinedMemberAttribute(int ordinal)
        {
            Ordinal = ordinal;
        }

        /// <summary>Gets the ordinal.</summary>
        public int Ordinal { get; private set; }

        /// <summary>Gets the ordinal of a member, or -1 when it has no attribute.</summary>
        public static int GetOrdinal(MemberInfo member)
        {
            if (member == null)
                throw new ArgumentNullException("member");

            GalreToPersistenceUserDefinedMemberAttribute att = (GalreToPersistenceUserDefinedMemberAttribute)Attribute.GetCustomAttribute(member, typeof(GalreToPersistenceUserDefinedMemberAttribute), true);
            return att != null ? att.Ordinal : -1;
        }
    }
}
