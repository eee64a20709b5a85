/*
 * Adapts the generic persistence pipeline to PostgreSQL through Npgsql. It turns a procedure
 * request into a quoted "schema"."name" function call, fills the command's parameters from the
 * server's function signature and defaults, then maps each supplied value onto the matching
 * derived parameter. AfterCreateStoredProcedureCommand must run before BeforeAddParameter, because
 * parameters are looked up by normalized name in the list DeriveParameters built. Derived lists go
 * into the shared PostgreSQLParameterCache, keyed by schema and name. BeforeExecuteReader and
 * BeforeCompleteCommand share the _automaticTransaction flag, so only a transaction this hook
 * began is committed when the command completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

using Npgsql;
using NpgsqlTypes;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.PostgreSQL
{
    public class CodeFluentPostgreSQLPersistenceHook : BasePersistenceHook
    {
        /// <summary>
        /// Composite format applied to each parameter name before the ':' prefix is added; with
        /// this default, "Id" becomes ":#Id".
        /// </summary>
        public const string DefaultParameterNameFormat = "#{0}";
        /// <summary>
        /// Longest identifier kept whole; longer schema, function and parameter names are cut down
        /// to this length by NormalizeIdentifier.
        /// </summary>
        public const int MaxIdentifierLength = 63;

        /// <summary>
        /// The configuration-backed settings below are read lazily. An empty string counts as
        /// unset, so the string settings read configuration again until they hold a non-empty
        /// value.
        /// </summary>
        private string _parameterNameFormat;
        private string _defaultSchema;
        /// <summary>
        /// Nullable so that a false value, whether configured or assigned, is remembered rather
        /// than read again on each access.
        /// </summary>
        private bool? _useParameterCache;
        /// <summary>
        /// True only while the current transaction was opened by BeforeExecuteReader itself;
        /// BeforeCompleteCommand commits only in that case.
        /// </summary>
        private bool _automaticTransaction;

        public CodeFluentPostgreSQLPersistenceHook()
        {
            ConfigurationPrefix = "postgresql-";
            BinaryLargeObjectTypeName = typeof(PostgreSQLBinaryLargeObject).AssemblyQualifiedName;
        }

        public string ParameterNameFormat
        {
            get
            {
                if (string.IsNullOrEmpty(_parameterNameFormat))
                {
                    _parameterNameFormat = GetAttribute("parameterNameFormat", DefaultParameterNameFormat);
                }
                return _parameterNameFormat;
            }
            set
            {
                _parameterNameFormat = value;
            }
        }

        /// <summary>
        /// Schema used when a procedure request gives none; falls back to "public" when
        /// configuration supplies no value.
        /// </summary>
        public string DefaultSchema
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultSchema))
                {
                    _defaultSchema = GetAttribute("defaultSchema", "public");
                }
                return _defaultSchema;
            }
            set
            {
                _defaultSchema = value;
            }
        }

        /// <summary>
        /// When true, DeriveParameters reuses and stores parameter lists in
        /// PostgreSQLParameterCache instead of querying the server each time; defaults to true.
        /// </summary>
        public bool UseParameterCache
        {
            get
            {
                if (!_useParameterCache.HasValue)
                {
                    _useParameterCache = GetAttribute("useParameterCache", true);
                }
                return _useParameterCache.Value;
            }
            set
            {
                _useParameterCache = value;
            }
        }

        public virtual string NormalizeParameterName(string name)
        {
            if (name == null)
            {
                return null;
            }

            if (name.StartsWith("`") && name.EndsWith("`"))
            {
                name = name.Substring(1, name.Length - 2);
            }

            if (name.StartsWith("@"))
            {
                name = name.Substring(1);
            }

            // Formatting happens before shortening, so the format's extra characters count toward
            // the 63-character limit; the ':' added afterward does not.
            name = string.Format(ParameterNameFormat, name);

            name = NormalizeIdentifier(name);

            return ':' + name;
        }

        /// <summary>
        /// Keeps names of up to 63 characters unchanged. A longer name keeps its first 59
        /// characters and gains the CRC-16 of the whole name as at least four uppercase hex digits,
        /// so a 70-character name becomes 59 + 4 = 63 characters. Two long names that share a
        /// 59-character prefix therefore still differ unless their checksums collide.
        /// </summary>
        public static string NormalizeIdentifier(string name)
        {
            if (name == null)
            {
                return name;
            }

            if (name.Length <= MaxIdentifierLength)
            {
                return name;
            }

            return name.Substring(0, MaxIdentifierLength - 4) + Crc16.Compute(name).ToString("X4");
        }

        /// <summary>
        /// Sets a fully quoted function reference as the current command's text and then derives
        /// its parameters. When name is null it is built from package and intraPackageName: package
        /// "Orders" with "Load" gives "Orders_Load", and a null package gives just "Load".
        /// </summary>
        public override void AfterCreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name)
        {
            if (intraPackageName == null)
            {
                throw new ArgumentNullException("intraPackageName", "Inconsistent Generated Code");
            }

            // A command must already exist on the persistence object, because its text and
            // parameters are set here.
            if (Persistence == null || Persistence.BaseCommand == null)
            {
                throw new InvalidOperationException();
            }

            NpgsqlCommand npgsqlCommand = Persistence.BaseCommand as NpgsqlCommand;
            if (npgsqlCommand == null)
            {
                throw new GalreToRuntimeException("Invalid PostgreSQL Provider");
            }

            if (name == null)
            {
                name = string.Empty;
                if (package != null)
                {
                    name += package + '_';
                }
                name += intraPackageName;
            }

            // Square brackets are removed so that a bracket-quoted schema becomes bare; a null or
            // empty schema takes DefaultSchema instead.
            if (!string.IsNullOrEmpty(schema))
            {
                schema = schema.Replace("[", "").Replace("]", "");
            }
            else
            {
                schema = DefaultSchema;
            }

            // The first and last characters are both removed when either one is a double quote, so
            // "\"sales\"" becomes "sales" before the quoting below adds them back.
            if (schema.EndsWith("\"") || schema.StartsWith("\""))
            {
                schema = schema.Substring(1, schema.Length - 2);
            }

            // The shortened values are also passed to DeriveParameters, so the command text, the
            // catalog lookup and the cache key all name the same function.
            name = NormalizeIdentifier(name);
            schema = NormalizeIdentifier(schema);

            // Example: schema "public" and name "Orders_Load" give the command text
            // "\"public\".\"Orders_Load\"".
            string value = string.Format("\"{0}\".\"{1}\"", schema, name);

            Persistence.BaseCommand.CommandText = value;

            DeriveParameters(schema, name, (NpgsqlCommand)Persistence.BaseCommand);
        }

        /// <summary>
        /// Fills command.Parameters for a stored-procedure command, either from a clone of the
        /// cached list or by asking the server. Npgsql derives the argument list, then pg_proc
        /// supplies how many trailing arguments have defaults and their expressions; these are
        /// evaluated and copied into the last parameters. Any other command type is left untouched,
        /// and the result is cached when caching is on.
        /// </summary>
        public virtual void DeriveParameters(string schema, string name, NpgsqlCommand command)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (Persistence.BaseCommand.CommandType != CommandType.StoredProcedure)
            {
                return;
            }

            // A cache hit replaces whatever parameters the command had with fresh clones, so
            // values later set on this command do not reach the cached copy.
            if (UseParameterCache)
            {
                IList<NpgsqlParameter> cachedParameterList = PostgreSQLParameterCache.GetCachedParameterList(schema, name);
                if (cachedParameterList != null)
                {
                    command.Parameters.Clear();
                    foreach (NpgsqlParameter npgsqlParameter in cachedParameterList)
                    {
                        command.Parameters.Add(npgsqlParameter);
                    }
                    return;
                }
            }

            // Derivation runs on a separate, newly opened connection; the command's own connection
            // is remembered here and put back after the defaults are read.
            using (NpgsqlConnection npgsqlConnection = new NpgsqlConnection(Persistence.ConnectionString))
            {
                npgsqlConnection.Open();

                NpgsqlConnection connection = command.Connection;

                command.Connection = npgsqlConnection;

                // Npgsql reads the function signature from the server and fills the command with
                // one parameter per argument.
                NpgsqlCommandBuilder.DeriveParameters(command);

                string text;
                // With a schema, the catalog lookup is limited to that namespace through
                // pg_namespace; without one, any function of that name matches and only the first
                // row read is used.
                if (!string.IsNullOrEmpty(schema))
                {
                    text = "select pronargdefaults, pg_get_expr(proargdefaults, 'pg_catalog.pg_class'::regclass) from pg_catalog.pg_proc p left join pg_namespace n on p.pronamespace = n.oid where proname=:proname and n.nspname=:nspname";
                }
                else
                {
                    text = "select pronargdefaults, pg_get_expr(proargdefaults, 'pg_catalog.pg_class'::regclass) from pg_catalog.pg_proc where proname = :proname";
                }

                // Both values keep these initial settings when no catalog row is found or its
                // columns are null, and then no defaults are applied.
                short defaultCount = 0;
                string defaultExpressions = null;
                List<object> defaultValues = new List<object>();

                using (NpgsqlCommand npgsqlCommand2 = new NpgsqlCommand(text, npgsqlConnection))
                {
                    NpgsqlParameter npgsqlParameter2 = new NpgsqlParameter("proname", NpgsqlDbType.Varchar);
                    npgsqlParameter2.Value = name;
                    npgsqlCommand2.Parameters.Add(npgsqlParameter2);

                    if (!string.IsNullOrEmpty(schema))
                    {
                        NpgsqlParameter npgsqlParameter3 = new NpgsqlParameter("nspname", NpgsqlDbType.Varchar);
                        npgsqlParameter3.Value = schema;
                        npgsqlCommand2.Parameters.Add(npgsqlParameter3);
                    }

                    using (NpgsqlDataReader npgsqlDataReader = npgsqlCommand2.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.SingleRow))
                    {
                        if (npgsqlDataReader.Read())
                        {
                            if (!npgsqlDataReader.IsDBNull(0))
                            {
                                defaultCount = npgsqlDataReader.GetInt16(0);
                            }
                            if (!npgsqlDataReader.IsDBNull(1))
                            {
                                defaultExpressions = npgsqlDataReader.GetString(1);
                            }
                        }
                    }
                }

                if (defaultCount > 0)
                {
                    // pg_get_expr returns the default expressions as one comma-separated list, so
                    // selecting it yields a single row with one column per default, for example
                    // "select 0, 'x'::text;".
                    text = string.Format("select {0};", defaultExpressions);

                    // command.Connection is still the temporary connection at this point, so this
                    // query runs on the same connection as the catalog lookup.
                    using (NpgsqlCommand npgsqlCommand3 = new NpgsqlCommand(text, command.Connection))
                    {
                        using (NpgsqlDataReader npgsqlDataReader2 = npgsqlCommand3.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.SingleRow))
                        {
                            if (npgsqlDataReader2.Read())
                            {
                                // Database NULL defaults are stored as null, which keeps
                                // defaultValues aligned position by position with the trailing
                                // parameters.
                                for (short i = 0; i < defaultCount; i += 1)
                                {
                                    if (npgsqlDataReader2.IsDBNull(i))
                                    {
                                        defaultValues.Add(null);
                                    }
                                    else
                                    {
                                        defaultValues.Add(npgsqlDataReader2.GetValue(i));
                                    }
                                }
                            }
                        }
                    }

                    // Defaults belong to the last arguments. Example: 5 parameters with 2 defaults
                    // means indexes 3 and 4 take defaultValues[0] and defaultValues[1].
                    int firstDefaultIndex = command.Parameters.Count - defaultCount;
                    int index = 0;
                    foreach (IDbDataParameter parameter in command.Parameters)
                    {
                        if (index >= firstDefaultIndex)
                        {
                            parameter.Value = defaultValues[index - firstDefaultIndex];
                        }
                        index++;
                    }
                }

                // Restores the caller's connection; the temporary one is disposed when the using
                // block ends.
                command.Connection = connection;
            }

            // The list is cloned into the cache along with any default values just assigned, and
            // only the first list stored under a key is kept.
            if (UseParameterCache)
            {
                PostgreSQLParameterCache.CacheParameters(schema, name, command.Parameters);
            }
        }

        /// <summary>
        /// Finds the parameter DeriveParameters created for this name and sets its value, so
        /// parameters must be derived first. The value passes through these checks in order: null,
        /// equality with a default, culture, XML argument, non-normal serialization mode, and
        /// finally CoerceValue.
        /// </summary>
        public override IDbDataParameter BeforeAddParameter(string name, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            name = NormalizeParameterName(name);

            var parameter = (IDbDataParameter)Persistence.BaseCommand.Parameters[name];

            if (value == null)
            {
                parameter.Value = null;
                return parameter;
            }

            object defaultValue;

            // A default from the context data takes precedence over the default for the value's
            // type. A value equal to that default is sent as null: if the type default is 0, an
            // int of 0 becomes a database null.
            if (ContextData.TryGetValue("defaultValue", out defaultValue) || GalreToPersistence.TryGetDefaultValue(value.GetType().FullName, out defaultValue))
            {
                if (value.Equals(defaultValue))
                {
                    value = null;
                }
            }

            // A culture is stored as its numeric LCID rather than as the object.
            if (value is CultureInfo)
            {
                parameter.Value = ((CultureInfo)value).LCID;
                return parameter;
            }

            // The DbType checked here is the one Npgsql derived for the argument, so XML arguments
            // are serialized whatever the CLR type of the value.
            if (parameter.DbType == DbType.Xml)
            {
                parameter.Value = Persistence.SerializeParameterXml(value);
                return parameter;
            }

            // Any mode other than Normal hands the value to BeforeAddParameterObject, with the
            // target type taken from the context data.
            PersistenceSerializationMode serializationMode = GetContextData("serializationMode", PersistenceSerializationMode.Normal);
            if (serializationMode != PersistenceSerializationMode.Normal)
            {
                Type type = GetContextData<Type>("type", null);
                BeforeAddParameterObject(parameter, value, type, serializationMode);
                return parameter;
            }

            parameter.Value = CoerceValue(value);
            return parameter;
        }

        /// <summary>
        /// Chooses a serializer by masking the mode. The custom check comes first, then the
        /// string-type check, and every other mode is serialized as a byte array.
        /// </summary>
        public virtual void BeforeAddParameterObject(IDbDataParameter parameter, object value, Type type, PersistenceSerializationMode serializationMode)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            if ((serializationMode & PersistenceSerializationMode.CustomMask) == PersistenceSerializationMode.Custom)
            {
                Persistence.SerializeCustomParameterObject(parameter, value, type, serializationMode);
                return;
            }

            if ((serializationMode & PersistenceSerializationMode.TypeMask) == PersistenceSerializationMode.StringType)
            {
                Persistence.SerializeStringTypeParameterObject(parameter, value, type, serializationMode);
                return;
            }

            Persistence.SerializeArrayOfBytesTypeParameterObject(parameter, value, type, serializationMode);
        }

        /// <summary>
        /// Converts char to a one-character string and casts each integer type listed to the
        /// same-size type of the other sign. In the default unchecked context, uint 4294967295
        /// becomes -1 and sbyte -1 becomes byte 255. Other values are returned as they are.
        /// </summary>
        public virtual object CoerceValue(object value)
        {
            if (value is char)
            {
                return ((char)value).ToString();
            }

            if (value is uint)
            {
                return (int)((uint)value);
            }

            if (value is ushort)
            {
                return (short)((ushort)value);
            }

            if (value is ulong)
            {
                return (long)((ulong)value);
            }

            if (value is sbyte)
            {
                return (byte)((sbyte)value);
            }

            return value;
        }

        /// <summary>
        /// Starts a transaction when the command has none, so a reader command without a
        /// transaction runs inside one opened here. Returns null and creates no reader itself.
        /// </summary>
        public override IDataReader BeforeExecuteReader(CommandBehavior behavior, bool firstTry)
        {
            if (Persistence.BaseCommand.Transaction == null)
            {
                Persistence.BeginTransaction();
                // The flag is cleared when the command completes, so later commands on the same
                // hook that use another transaction are not committed here.
                _automaticTransaction = true;
            }
            return null;
        }

        /// <summary>
        /// A commit failure leads to a rollback, and the commit exception is not rethrown.
        /// Transactions opened by the caller are left alone because the flag is false for them.
        /// </summary>
        public override void BeforeCompleteCommand()
        {
            if (Persistence.BaseCommand.Transaction != null && _automaticTransaction)
            {
                try
                {
                    Persistence.CommitTransaction();
                }
                catch
                {
                    Persistence.RollbackTransaction();
                }
            }
            _automaticTransaction = false;
        }
    }
}
