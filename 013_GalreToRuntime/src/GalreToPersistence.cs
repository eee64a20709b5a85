using System;
using System.Data;
using System.ComponentModel;
using System.ServiceModel;
using GalreTo.Runtime.Utilities;
using System.Data.SqlClient;

namespace GalreTo.Runtime
{
    public partial class GalreToPersistence : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Adds a %double% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, double value, double defaultValue)
        {
            // Name is checked before any hook runs, so a null name never reaches
            // BeforeAddParameter.
            if (name == null) throw new ArgumentNullException("name");

            // The hook and hook data live on the shared configuration, so Persistence and the hook
            // data are set before every call rather than once.
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Double);

                // A non-null result from the hook replaces the whole method. Nothing is added to
                // the command here, and AfterAddParameter is not called.
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            // BaseCommand creates the parameter, but it is added through _baseCommand. Both must
            // refer to the same command for the parameter to be used.
            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Double;

            // Equality is ==, so NaN never matches any default and is always sent. Also, -0.0
            // equals 0.0, so negative zero is sent as null when the default is 0.
            if (value == defaultValue)
            {
                // The value is null, not DBNull.Value. A parameter equal to its default therefore
                // carries no value rather than an explicit database NULL.
                parameter.Value = null;
            }
            else
            {
                parameter.Value = value;
            }

            // The parameter joins the command only after its value is set, so the After hook
            // always sees a parameter that is already attached.
            _baseCommand.Parameters.Add(parameter);

            // Persistence and the hook data are assigned again, because the Before hook or
            // anything it called may have changed the shared configuration.
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Double);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %double% raw parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddRawParameter(string name, double value)
        {
            if (name == null) throw new ArgumentNullException("name");

            // Raw overloads never set a "defaultValue" hook entry. Any earlier entry left on the
            // shared configuration stays visible to the hook.
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Double);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Double;
            // Raw overloads always send the value, including 0 or any value a default overload
            // would send as null.
            parameter.Value = value;

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Double);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %<see cref="Guid"/>% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, Guid value)
        {
            // This passes DefaultGuidValue as the default, so a Guid equal to it is sent as null.
            return AddParameter(name, value, DefaultGuidValue);
        }

        /// <summary>
        /// Adds a %<see cref="Guid"/>% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, Guid value, Guid defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Guid);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Guid;

            // With the single-argument overload the default is DefaultGuidValue, so only a Guid
            // different from it gets a value.
            if (value == defaultValue)
            {
                parameter.Value = null;
            }
            else
            {
                parameter.Value = value;
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Guid);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %<see cref="Guid"/>% raw parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddRawParameter(string name, Guid value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Guid);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Guid;
            parameter.Value = value;

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Guid);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Int16% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Int16 value)
        {
            // The cast selects the Int16 overload. Without it, 0 is an int and the call would bind
            // to a different overload.
            return AddParameter(name, value, (System.Int16)0);
        }

        /// <summary>
        /// Adds a %System.Int16% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Int16 value, System.Int16 defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Int16);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Int16;

            if (value == defaultValue)
            {
                parameter.Value = null;
            }
            else
            {
                parameter.Value = value;
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Int16);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Int16% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddRawParameter(string name, System.Int16 value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Int16);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Int16;
            parameter.Value = value;

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Int16);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Int32% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Int32 value)
        {
            // A value of 0 is sent as null. Use AddRawParameter to send an actual 0.
            return AddParameter(name, value, 0);
        }

        /// <summary>
        /// Adds a %System.Int32% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Int32 value, System.Int32 defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Int32);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Int32;

            if (value == defaultValue)
            {
                parameter.Value = null;
            }
            else
            {
                parameter.Value = value;
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Int32);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Enum% raw parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddRawParameter(string name, System.Enum value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                // The hook sees DbType.Object for a null enum, even though the parameter built
                // below uses Int32 for null.
                _context.Configuration.SetHookData("dbType", value == null ? DbType.Object : GetEnumDbType(value.GetType()));
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;

            // A null enum is sent as the integer 0, not as a database null.
            if (value == null)
            {
                parameter.DbType = DbType.Int32;
                parameter.Value = 0;
            }
            else
            {
                // The switch uses the enum's underlying type code. Only UInt64 reaches the default
                // branch, because every other integral underlying type has its own case.
                switch (value.GetTypeCode())
                {
                    case TypeCode.Int32:
                        parameter.DbType = DbType.Int32;
                        parameter.Value = Convert.ToInt32(value);
                        break;
                    case TypeCode.Int64:
                        parameter.DbType = DbType.Int64;
                        parameter.Value = Convert.ToInt64(value);
                        break;
                    case TypeCode.Int16:
                        parameter.DbType = DbType.Int16;
                        parameter.Value = Convert.ToInt16(value);
                        break;
                    // UInt32, UInt16 and the default UInt64 branch set unsigned DbTypes directly.
                    // They do not go through SetDbTypeAndValue, so no SQL Server mapping applies
                    // to enums.
                    case TypeCode.UInt32:
                        parameter.DbType = DbType.UInt32;
                        parameter.Value = Convert.ToUInt32(value);
                        break;
                    case TypeCode.UInt16:
                        parameter.DbType = DbType.UInt16;
                        parameter.Value = Convert.ToUInt16(value);
                        break;
                    // A signed-byte enum keeps DbType.SByte here, unlike AddParameter(string,
                    // SByte, SByte), which switches SqlParameter to Byte.
                    case TypeCode.SByte:
                        parameter.DbType = DbType.SByte;
                        parameter.Value = Convert.ToSByte(value);
                        break;
                    case TypeCode.Byte:
                        parameter.DbType = DbType.Byte;
                        parameter.Value = Convert.ToByte(value);
                        break;
                    default:
                        parameter.DbType = DbType.UInt64;
                        parameter.Value = Convert.ToUInt64(value);
                        break;
                }
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                // The dbType is worked out again from value, so the After hook sees the same
                // enum-derived type as the Before hook, not parameter.DbType.
                _context.Configuration.SetHookData("dbType", value == null ? DbType.Object : GetEnumDbType(value.GetType()));
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Int32% raw parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddRawParameter(string name, System.Int32 value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Int32);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Int32;
            parameter.Value = value;

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Int32);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Int64% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Int64 value)
        {
            // The 0L literal keeps the call on the Int64 overload. A value of 0 is sent as null.
            return AddParameter(name, value, 0L);
        }

        /// <summary>
        /// Adds a %System.Int64% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Int64 value, System.Int64 defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Int64);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Int64;

            if (value == defaultValue)
            {
                parameter.Value = null;
            }
            else
            {
                parameter.Value = value;
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Int64);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Int64% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddRawParameter(string name, System.Int64 value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Int64);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Int64;
            parameter.Value = value;

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Int64);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.UInt16% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.UInt16 value)
        {
            // The cast selects the UInt16 overload, although that overload ignores defaultValue
            // when it builds the value.
            return AddParameter(name, value, (System.UInt16)0);
        }

        /// <summary>
        /// Adds a %System.UInt16% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.UInt16 value, System.UInt16 defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.UInt16);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // Unlike the signed overloads, this overload never compares value with defaultValue. A
            // value equal to the default is still sent; defaultValue only reaches the hooks.
            SetDbTypeAndValue(parameter, DbType.UInt16, value);

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.UInt16);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.UInt16% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddRawParameter(string name, System.UInt16 value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.UInt16);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // The raw UInt16 overload goes through the SQL Server mapping, so the value is sent
            // as an Int32 when the parameter is a SqlParameter.
            SetDbTypeAndValue(parameter, DbType.UInt16, value);

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.UInt16);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.UInt32% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.UInt32 value)
        {
            // The literal 0 is an int constant that converts implicitly to UInt32, so this call
            // reaches the (string, UInt32, UInt32) overload.
            return AddParameter(name, value, 0);
        }

        /// <summary>
        /// Maps unsigned types onto signed types (UInt16 onto Int32, the others onto the same width),
        /// but only when the parameter is a SqlParameter; any other provider gets the requested
        /// DbType and the value unchanged.
        /// </summary>
        private void SetDbTypeAndValue(IDbDataParameter parameter, DbType type, object value)
        {
            switch (type)
            {
                // Convert.ToInt32 is checked, so a UInt32 above Int32.MaxValue throws
                // OverflowException instead of wrapping. For example, 3000000000 fails, while
                // 2147483647 passes through.
                case DbType.UInt32:
                    {
                        SqlParameter p = parameter as SqlParameter;
                        if (p != null)
                        {
                            p.DbType = DbType.Int32;
                            p.Value = Convert.ToInt32(value);
                            // Returning here skips the generic assignment below, which would
                            // otherwise overwrite the signed mapping with the unsigned DbType.
                            return;
                        }
                        break;
                    }
                // A UInt16 is sent as an Int32, the int type the SQL Server producer gives such
                // columns and parameters, so a value above 32767 such as 40000 keeps its value.
                case DbType.UInt16:
                    {
                        SqlParameter p = parameter as SqlParameter;
                        if (p != null)
                        {
                            p.DbType = DbType.Int32;
                            p.Value = Convert.ToInt32(value);
                            return;
                        }
                        break;
                    }
                // Convert.ToInt64 throws OverflowException for a UInt64 above Int64.MaxValue.
                case DbType.UInt64:
                    {
                        SqlParameter p = parameter as SqlParameter;
                        if (p != null)
                        {
                            p.DbType = DbType.Int64;
                            p.Value = Convert.ToInt64(value);
                            return;
                        }
                        break;
                    }
            }

            // This is reached for every type without a case above, and for the unsigned cases when
            // the parameter is not a SqlParameter.
            parameter.DbType = type;
            parameter.Value = value;
        }

        /// <summary>
        /// Adds a %System.UInt32% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.UInt32 value, System.UInt32 defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.UInt32);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // As with UInt16, the value is always sent even when it equals defaultValue. A UInt32
            // above Int32.MaxValue throws here for SQL Server.
            SetDbTypeAndValue(parameter, DbType.UInt32, value);

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.UInt32);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.UInt32% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddRawParameter(string name, System.UInt32 value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.UInt32);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // The raw UInt32 overload goes through the SQL Server mapping, so values above
            // Int32.MaxValue throw when the parameter is a SqlParameter.
            SetDbTypeAndValue(parameter, DbType.UInt32, value);

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.UInt32);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.UInt64% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.UInt64 value)
        {
            // The 0UL literal selects the UInt64 overload, which still sends 0 as a value because
            // it does not compare with the default.
            return AddParameter(name, value, 0UL);
        }

        /// <summary>
        /// Adds a %System.UInt64% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.UInt64 value, System.UInt64 defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.UInt64);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // The value is always sent even when it equals defaultValue. A UInt64 above
            // Int64.MaxValue throws here for SQL Server.
            SetDbTypeAndValue(parameter, DbType.UInt64, value);

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.UInt64);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.UInt64% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddRawParameter(string name, System.UInt64 value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.UInt64);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // The raw UInt64 overload goes through the SQL Server mapping, so values above
            // Int64.MaxValue throw when the parameter is a SqlParameter.
            SetDbTypeAndValue(parameter, DbType.UInt64, value);

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.UInt64);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.SByte% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.SByte value)
        {
            // The cast selects the SByte overload. A value of 0 is sent as null.
            return AddParameter(name, value, (System.SByte)0);
        }

        /// <summary>
        /// Adds a %System.SByte% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddParameter(string name, System.SByte value, System.SByte defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.SByte);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // For a SqlParameter the signed byte is declared as DbType.Byte, while other providers
            // keep DbType.SByte.
            SqlParameter sqlParameter = parameter as SqlParameter;
            if (sqlParameter != null)
            {
                sqlParameter.DbType = DbType.Byte;
            }
            else
            {
                parameter.DbType = DbType.SByte;
            }

            // The default comparison uses the original signed value, before any conversion to
            // Byte. With the default of 0, a value of 0 is sent as null.
            if (value == defaultValue)
            {
                parameter.Value = null;
            }
            else if (sqlParameter != null)
            {
                // The unchecked cast keeps the bit pattern, so a negative value changes meaning.
                // For example, -1 is stored as 255 and -128 as 128.
                parameter.Value = (Byte)value;
            }
            else
            {
                parameter.Value = value;
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                // Hooks are told SByte even when the SqlParameter was declared as Byte, so the
                // hook data can differ from parameter.DbType.
                _context.Configuration.SetHookData("dbType", DbType.SByte);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.SByte% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        [CLSCompliant(false)]
        public virtual IDbDataParameter AddRawParameter(string name, System.SByte value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.SByte);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            // Like the default overload, the raw SByte overload declares a SqlParameter as
            // DbType.Byte and keeps the bit pattern of the value.
            SqlParameter sqlParameter = parameter as SqlParameter;
            if (sqlParameter != null)
            {
                sqlParameter.DbType = DbType.Byte;
                parameter.Value = (Byte)value;
            }
            else
            {
                parameter.DbType = DbType.SByte;
                parameter.Value = value;
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.SByte);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Single% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Single value)
        {
            // The 0f literal selects the Single overload. A value of 0 (or -0) is sent as null.
            return AddParameter(name, value, 0f);
        }

        /// <summary>
        /// Adds a %System.Single% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddParameter(string name, System.Single value, System.Single defaultValue)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Single);

                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Single;

            // Float comparison follows the same rules as double: NaN is always sent, and -0f
            // counts as equal to a default of 0f.
            if (value == defaultValue)
            {
                parameter.Value = null;
            }
            else
            {
                parameter.Value = value;
            }

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("defaultValue", defaultValue);
                _context.Configuration.SetHookData("dbType", DbType.Single);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Adds a %System.Single% parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <returns>The <see cref="IDbDataParameter"/> instance.</returns>
        /// <exception cref="ArgumentNullException">
        /// 	<para><paramref name="name"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public virtual IDbDataParameter AddRawParameter(string name, System.Single value)
        {
            if (name == null) throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Single);
                IDbDataParameter result = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);
                if (result != null) return result;
            }

            IDbDataParameter parameter = BaseCommand.CreateParameter();

            parameter.ParameterName = name;
            parameter.DbType = DbType.Single;
            parameter.Value = value;

            _baseCommand.Parameters.Add(parameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Single);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
            }

            return parameter;
        }

        /// <summary>
        /// Tests if the assembly passed in parameter match the assembly built from the model on the database side.
        /// </summary>
        /// <param name="assembly">The assembly to test.</param>
        /// <returns>True if the assembly match the model located on the database; otherwise false.</returns>
        public virtual Boolean CheckModelMatchesDatabase(System.Reflection.Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            // An assembly without the generated attribute is reported as not matching, and the
            // database is never queried.
            Object[] attributes = assembly.GetCustomAttributes(typeof(GalreToGeneratedAttribute), true);

            if (attributes == null || attributes.Length == 0)
                return false;

            // Only the first attribute is compared, even if several are present.
            GalreToGeneratedAttribute attribute = (GalreToGeneratedAttribute)attributes[0];

            // The comparison is exact. Any difference between the stored version and ModelCheckSum
            // returns false.
            return ReadModelVersion() == attribute.ModelCheckSum;
        }

        /// <summary>
        /// Read the version of the underlying database model (UInt32).
        /// </summary>
        /// <returns>The current version UInt32 representation.</returns>
        [CLSCompliant(false)]
        public virtual UInt32 ReadModelVersion()
        {
            // The scalar comes from a database function, so the call fails if that function is not
            // present.
            CreateTextCommand("SELECT dbo.cf_modelVersion()");

            // The finally block runs CompleteCommand even when ExecuteScalar throws, so the text
            // command does not stay open after an error.
            try
            {
                // The first column of the result is read as UInt32.
                return ExecuteScalar<UInt32>(0);
            }
            finally
            {
                CompleteCommand();
            }
        }

        /// <summary>
        /// Gets the <see cref="DbType"/> that corresponds to the type of the value.
        /// </summary>
        /// <param name="value">The value from which to get the type.</param>
        /// <returns>The <see cref="DbType"/> corresponding to the type.</returns>
        public static DbType GetDbType(Object value)
        {
            // Null has no runtime type, so it maps to DbType.Object rather than calling GetType on
            // it.
            if (value == null)
                return DbType.Object;

            return GetDbType(value.GetType());
        }
    }
}
