using System;
using System.Data;
using System.Globalization;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using MySql.Data.MySqlClient;

namespace GalreTo.Runtime.MySQL
{
    public class CodeFluentMySQLPersistenceHook : BasePersistenceHook
    {
        public const string DefaultParameterNameFormat = "p_{0}";
        public const int MaxIdentifierLength = 64;

        public CodeFluentMySQLPersistenceHook()
        {
            this.ConfigurationPrefix = "mysql-";
            this.BinaryLargeObjectTypeName = typeof(MySQLBinaryLargeObject).AssemblyQualifiedName;
        }

        protected string _parameterNameFormat;
        public string ParameterNameFormat
        {
            get
            {
                if (String.IsNullOrEmpty(this._parameterNameFormat))
                    this._parameterNameFormat = this.GetAttribute<string>("parameterNameFormat", DefaultParameterNameFormat);
                return _parameterNameFormat;
            }
            set
            {
                this._parameterNameFormat = value;
            }
        }

       protected string _procedureBodyLabel;

       protected Nullable<bool> _useSchemas;
       public bool UseSchemas
       {
           get
           {
               if (!this._useSchemas.HasValue)
                   this._useSchemas = this.GetAttribute<bool>("useSchemas", true);
               return this._useSchemas.Value;
           }
           set
           {
               this._useSchemas = value;
           }
       }

       protected Nullable<bool> _foreignKeyChecks;
       public bool ForeignKeyChecks
       {
           get
           {
               if (!this._foreignKeyChecks.HasValue)
                   this._foreignKeyChecks = this.GetAttribute<bool>("foreignKeyChecks", false);
               return this._foreignKeyChecks.Value;
           }
           set
           {
               this._foreignKeyChecks = value;
           }
       }

       protected Nullable<bool> _useDefaultValue;
       public bool UseDefaultValue
       {
           get
           {
               if (!this._useDefaultValue.HasValue)
                   this._useDefaultValue = this.GetAttribute<bool>("useDefaultValue", false);
               return this._useDefaultValue.Value;
           }
           set
           {
               this._useDefaultValue = value;
           }
       }

       protected GalreTo.Runtime.MySQL.Management.Database _database;
       public virtual GalreTo.Runtime.MySQL.Management.Database Database
       {
           get
           {
               if (this._database == null)
                   this._database = new GalreTo.Runtime.MySQL.Management.Database(this.Persistence.ConnectionString);
               return this._database;
           }
       }

       public override void AfterCreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name)
       {
           if (intraPackageName == null)
               throw new ArgumentNullException("intraPackageName", "Inconsistent Generated Code");

           if (this.Persistence == null || this.Persistence.BaseCommand == null)
               throw new InvalidOperationException();
           MySqlCommand mySqlCommand = this.Persistence.BaseCommand as MySqlCommand;
           if (mySqlCommand == null)
               throw new CodeFluentRuntimeMySQLException("Invalid MySQL Provider");

           if (name == null)
           {
               name = String.Empty;
               if (package != null)
                   name += package + '_';
               name += intraPackageName;
           }

           if (this.UseSchemas && !String.IsNullOrEmpty(schema))
           {
               schema = schema.Replace("[", "").Replace("]", "");
           }
           else
               schema = mySqlCommand.Connection.Database;

           if (schema.EndsWith("`") || schema.StartsWith("`"))
               schema = schema.Substring(1, schema.Length - 2);

           if (this.Database.IsServerWindows)
               schema = schema.ToLowerInvariant();

           string escapedName = String.Format("`{0}`.`{1}`", NormalizeIdentifier(schema), NormalizeIdentifier(name));

           this.Persistence.BaseCommand.CommandText = escapedName;
           this.DeriveParameters((MySqlCommand)this.Persistence.BaseCommand);
       }

       public virtual void DeriveParameters(MySqlCommand mySqlCommand)
       {
           if (mySqlCommand == null)
               throw new ArgumentNullException("mySqlCommand");
           if (mySqlCommand.CommandType != CommandType.StoredProcedure)
               return; // not stored proc!

           using (MySqlConnection cnx = new MySqlConnection(this.Persistence.ConnectionString))
           {
               cnx.Open();
               MySqlConnection existingCnx = mySqlCommand.Connection;

               mySqlCommand.Connection = cnx;
               MySqlCommandBuilder.DeriveParameters(mySqlCommand);
               foreach (MySqlParameter mySqlParameter in mySqlCommand.Parameters)
               {
                   mySqlParameter.Value = null;
               }
               mySqlCommand.Connection = existingCnx;

               cnx.Close();
           }
       }

       public override IDbDataParameter BeforeAddParameter(string name, object value)
       {
           if (name == null)
               throw new ArgumentNullException("name");

           name = this.NormalizeParameterName(name);
           System.Data.IDbDataParameter parameter = (System.Data.IDbDataParameter)this.Persistence.BaseCommand.Parameters[name];
           if (value == null)
           {
               parameter.Value = null;
               return parameter;
           }

           object defaultValue;
           if (this.UseDefaultValue && (this.ContextData.TryGetValue("defaultValue", out defaultValue) || GalreToPersistence.TryGetDefaultValue(value.GetType().FullName, out defaultValue)) && value.Equals(defaultValue))
           {
               value = null;
           }

           if (value is CultureInfo)
           {
               parameter.Value = ((CultureInfo)value).LCID;
               return parameter;
           }

           if (this.GetContextData<DbType>("dbType", DbType.Object) == DbType.Xml)
           {
               parameter.Value = this.Persistence.SerializeParameterXml(value);
               return parameter;
           }

           PersistenceSerializationMode serializationMode = this.GetContextData<PersistenceSerializationMode>("serializationMode", PersistenceSerializationMode.None);
           if (serializationMode != PersistenceSerializationMode.None)
           {
               Type type = this.GetContextData<Type>("type", null);
               this.BeforeAddParameterObject(parameter, value, type, serializationMode);
               return parameter;
           }

           parameter.Value = this.CoerceValue(value);
           return parameter;
       }

       public virtual void BeforeAddParameterObject(IDbDataParameter parameter, object value, Type type, PersistenceSerializationMode serializationMode)
       {
           if (parameter == null)
               throw new ArgumentNullException("parameter");
           if ((serializationMode & PersistenceSerializationMode.ModeMask) == PersistenceSerializationMode.Custom)
           {
               this.Persistence.SerializeCustomParameterObject(parameter, value, type, serializationMode);
           }
           else if ((serializationMode & PersistenceSerializationMode.TypeMask) == PersistenceSerializationMode.AnyString)
           {
               this.Persistence.SerializeStringTypeParameterObject(parameter, value, type, serializationMode);
           }
           else
           {
               this.Persistence.SerializeArrayOfBytesTypeParameterObject(parameter, value, type, serializationMode);
           }
       }

       public virtual object CoerceValue(object value)
       {
           if (value is bool)
               return ((bool)value) ? 1 : 0;
           if (value is Guid)
               return ((Guid)value).ToByteArray();
           if (value is TimeSpan)
               return ((TimeSpan)value).Ticks;
           if (value is char)
               return ((char)value).ToString();
           if (value is uint)
               return unchecked((int)(uint)value);
           if (value is ushort)
               return unchecked((short)(ushort)value);
           if (value is ulong)
               return unchecked((long)(ulong)value);
           if (value is sbyte)
               return unchecked((byte)(sbyte)value);
           return value;
       }

       public override void AfterOpenConnection(IDbConnection connection)
       {
           this.SetForeignKeyChecks((MySqlConnection)connection);
       }

       public virtual void SetForeignKeyChecks(MySqlConnection mySqlConnection)
       {
           if (mySqlConnection == null) throw new ArgumentNullException("mySqlConnection");

           string q = String.Format("SET foreign_key_checks = {0};", this.ForeignKeyChecks ? 1 : 0);
           MySqlCommand cmd = new MySqlCommand(q, mySqlConnection);
           cmd.ExecuteNonQuery();
       }

       public virtual string NormalizeParameterName(string name)
       {
           if (name == null)
               return null;

           if (name.StartsWith("`") && name.EndsWith("`"))
               name = name.Substring(1, name.Length - 2);

           if (name.StartsWith("@"))
               name = name.Substring(1);

           name = String.Format(this.ParameterNameFormat, name);
           name = GalreTo.Runtime.MySQL.CodeFluentMySQLPersistenceHook.NormalizeIdentifier(name);
           return '@' + name;
       }

       public static string NormalizeIdentifier(string name)
       {
           if (name == null)
               return name;
           if (name.Length <= MaxIdentifierLength)
               return name; // no normalization
           // (truncate to 60 chars + CRC16 in hex);
           return name.Substring(0, MaxIdentifierLength - 4) + Crc16.Compute(name).ToString("X4");
       }
    }
    [Serializable()]
    public class CodeFluentRuntimeMySQLException : GalreTo.Runtime.Database.GalreToRuntimeDatabaseException
    {
       public CodeFluentRuntimeMySQLException() : base(GalreTo.Runtime.MySQL.Resources.SR.GetString("codeFluentRuntimeMySQLException"))
       {
       }
       public CodeFluentRuntimeMySQLException(string message) : base(message)
       {
       }
       public CodeFluentRuntimeMySQLException(string message, Exception innerException) : base(message, innerException)
       {
       }
       public CodeFluentRuntimeMySQLException(Exception innerException) : base(innerException)
       {
       }
#if !NETCF
        protected CodeFluentRuntimeMySQLException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
       {
        }
#endif
    }
}
