/*
 * Holds a connection string as a set of typed properties and converts between text and properties.
 * The constructor and Reset parse text into key/value pairs, map each key to a property through
 * ConnectionStringValueAttribute, and assign it. ToString(bool) walks Properties back into
 * key=value pairs joined by semicolons, and masks password properties unless asked not to.
 * CreateObject and GetDefaultConnectionString dispatch on DatabaseSystem to the concrete
 * subclasses, with SqlServerConnectionStringObject for any unlisted value. Subclasses shape the
 * output through AppendKey and AppendValue and supply TestConnection and SetDefaultNamespace.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Design
{
    [TypeConverter(typeof(ConnectionStringObjectTypeConverter))]
    public abstract class ConnectionStringObject : AutoObject, IFormattable
    {
        internal const string Caption = "Test Connection String";
        public const string Success = "Connected to database successfully.";
        public const string Failure = "Connection to the database failed.";

        /// <summary>
        /// Written in place of password values when they are hidden; SetProperty refuses to store
        /// this exact text, compared ignoring case, into a password property, so the stored
        /// password is kept.
        /// </summary>
        protected const string ProtectedPasswordString = "******";

        /// <summary>
        /// Parsing runs from the base constructor, so an overriding TranslateConnectionString
        /// executes before the derived constructor body; a null string leaves every property at its
        /// default.
        /// </summary>
        protected ConnectionStringObject(string connectionString)
        {
            TranslateConnectionString(connectionString);
        }

        public virtual void SetDefaultNamespace(string defaultNamespace)
        {
        }

        /// <summary>
        /// For example, DatabaseSystem.SQLite yields SQLiteConnectionStringObject; any value not
        /// matched by a case gets SqlServerConnectionStringObject.
        /// </summary>
        public static ConnectionStringObject CreateObject(DatabaseSystem system, string connectionString)
        {
            switch (system)
            {
                case DatabaseSystem.SqlAzure:
                    return new SqlAzureConnectionStringObject(connectionString);

                case DatabaseSystem.Oracle:
                    return new OracleConnectionStringObject(connectionString);

                case DatabaseSystem.MySQL:
                    return new MySQLConnectionStringObject(connectionString);

                case DatabaseSystem.PostgreSQL:
                    return new PostgreSQLConnectionStringObject(connectionString);

                case DatabaseSystem.SQLite:
                    return new SQLiteConnectionStringObject(connectionString);
            }
            return new SqlServerConnectionStringObject(connectionString);
        }

        /// <summary>
        /// Uses the same dispatch as CreateObject, so both switches must list the same systems to
        /// agree on the fallback.
        /// </summary>
        public static string GetDefaultConnectionString(DatabaseSystem system, string defaultNamespace)
        {
            switch (system)
            {
                case DatabaseSystem.SqlAzure:
                    return SqlAzureConnectionStringObject.GetDefaultConnectionString(defaultNamespace);

                case DatabaseSystem.Oracle:
                    return OracleConnectionStringObject.GetDefaultConnectionString(defaultNamespace);

                case DatabaseSystem.MySQL:
                    return MySQLConnectionStringObject.GetDefaultConnectionString(defaultNamespace);

                case DatabaseSystem.PostgreSQL:
                    return PostgreSQLConnectionStringObject.GetDefaultConnectionString(defaultNamespace);

                case DatabaseSystem.SQLite:
                    return SQLiteConnectionStringObject.GetDefaultConnectionString(defaultNamespace);
            }
            return SqlServerConnectionStringObject.GetDefaultConnectionString(defaultNamespace);
        }

        public virtual void TestConnection(IWin32Window owner)
        {
        }

        /// <summary>
        /// Only keys that resolve to a property are assigned and unknown keys are dropped;
        /// properties whose keys are absent keep their current values, so Reset merges rather than
        /// clears.
        /// </summary>
        protected virtual void TranslateConnectionString(string connectionString)
        {
            if (connectionString == null)
            {
                return;
            }

            NameValueCollectionCollection nameValues = new NameValueCollectionCollection(connectionString);
            IDictionary<string, string> dictionary = nameValues.ToDictionary<string>();

            foreach (KeyValuePair<string, string> pair in dictionary)
            {
                string propertyName = ConnectionStringValueAttribute.GetPropertyName(this, pair.Key);

                if (propertyName != null)
                {
                    base.SetProperty(propertyName, (object)pair.Value);
                }
            }
        }

        /// <summary>
        /// Built from the unmasked string, so the test button is enabled only when
        /// ConvertUtilities.Nullify does not reduce that string to null, for example when no
        /// property produced output.
        /// </summary>
        protected internal virtual bool EnableConnectionTest
        {
            get { return ConvertUtilities.Nullify(ToString(true), true) != null; }
        }

        public void Reset(string connectionString)
        {
            TranslateConnectionString(connectionString);
        }

        /// <summary>
        /// A password property given the mask text returns false without reaching the base setter;
        /// every other name or value passes through unchanged.
        /// </summary>
        protected override bool SetProperty(string name, object value, bool setChanged, bool forceRaise, bool trackChanged)
        {
            if (IsPasswordProperty(name))
            {
                string s = value as string;

                if (s != null)
                {
                    // support for GetEditValue that change "password" property setter
                    // with a fake value when feeding the grid property. Don't change properties for those
                    // values.
                    if (string.Compare(s, ProtectedPasswordString, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return false;
                    }
                }
            }

            return base.SetProperty(name, value, setChanged, forceRaise, trackChanged);
        }

        /// <summary>
        /// Looks the property up by its exact name and checks for PasswordPropertyTextAttribute,
        /// including attributes inherited from base declarations.
        /// </summary>
        protected bool IsPasswordProperty(string name)
        {
            object[] attributes = GetType().GetProperty(name).GetCustomAttributes(typeof(PasswordPropertyTextAttribute), true);
            return attributes != null && attributes.Length > 0;
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Lets a subclass omit a key from ToString output; the base keeps every key.
        /// </summary>
        protected virtual bool AppendKey(string keyName)
        {
            return true;
        }

        /// <summary>
        /// Null values and strings that are empty or only whitespace produce no entry, so a value
        /// of "  " never yields a bare "key=".
        /// </summary>
        protected virtual bool AppendValue(string keyName, object value)
        {
            if (value == null)
            {
                return false;
            }

            string s = value as string;
            if (s != null && s.Trim().Length == 0)
            {
                return false;
            }

            return true;
        }

        public IDictionary<string, string> ToDictionary()
        {
            return ToDictionary(false);
        }

        /// <summary>
        /// Round-trips through the string form, so the parse sees masked passwords unless
        /// includePassword is true.
        /// </summary>
        public virtual IDictionary<string, string> ToDictionary(bool includePassword)
        {
            return GalreTo.Runtime.Database.Management.Database.ParseConnectionString(ToString(includePassword));
        }

        /// <summary>
        /// Entries follow the order of Properties, with ';' only between entries and values written
        /// without quoting. For example, Server="db", Pooling=true and Password="x" give
        /// "Server=db;Pooling=true;Password=******" when includePassword is false. The bool check
        /// comes first, and keys come from GetKeyName rather than raw property names.
        /// </summary>
        public virtual string ToString(bool includePassword)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (KeyValuePair<string, object> pair in Properties)
            {
                string key = ConnectionStringValueAttribute.GetKeyName(this, pair.Key);

                if (AppendKey(key) && AppendValue(key, pair.Value))
                {
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(';');
                    }

                    stringBuilder.Append(key);
                    stringBuilder.Append('=');

                    if (GetPropertyType(pair.Key) == typeof(bool))
                    {
                        // lowercase booleans to be consistent across every runtime.
                        stringBuilder.Append(pair.Value.ToString().ToLowerInvariant());
                    }
                    else if (!includePassword && IsPasswordProperty(pair.Key))
                    {
                        stringBuilder.Append(ProtectedPasswordString);
                    }
                    else
                    {
                        stringBuilder.Append(pair.Value);
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only the first character of format is inspected, so "P" or "password" returns the full
        /// string and "H" or "hidden" the masked one. A null or empty format calls AutoObject's
        /// ToString rather than this class's override, and any other format goes to
        /// ConvertUtilities.Format.
        /// </summary>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                return base.ToString();
            }

            if (format[0] == 'p' || format[0] == 'P')
            {
                return ToString(true);
            }

            if (format[0] == 'h' || format[0] == 'H')
            {
                return ToString(false);
            }

            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
