using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using GalreTo.Runtime.Utilities;
using Microsoft.SqlServer.Server;
using System.ComponentModel;

namespace GalreTo.Runtime
{
	/// <summary>
	/// Implements CodeFluent Runtime Persistence Layer.
	/// </summary>
	public partial class GalreToPersistence : IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// Serializes the Array Of Bytes type parameter object.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <param name="value">The value.</param>
		/// <param name="type">The type.</param>
		/// <param name="serializationMode">The serialization mode.</param>
		public virtual void SerializeArrayOfBytesTypeParameterObject(IDbDataParameter parameter, object value, Type type, PersistenceSerializationMode serializationMode)
		{
			if (parameter == null)
				throw new ArgumentNullException("parameter");

			// Only the type bits are checked here; the mode bits choose the serializer below.
			if ((serializationMode & PersistenceSerializationMode.TypeMask) != PersistenceSerializationMode.ArrayOfBytesType)
				throw new ArgumentException(null, "serializationMode");

			// store as binary (ArrayOfBytes)
			parameter.DbType = DbType.Binary;

			// A null value is stored as a null parameter value with the binary type already set.
			if (value == null)
			{
				parameter.Value = null;
				return;
			}

			// Values implementing IBinarySerialize write themselves and skip the flag and the
			// formatter selection below.
			IBinarySerialize binarySerializable = value as IBinarySerialize;

			if (binarySerializable != null)
			{
				// The writer is disposed before ToArray so its buffered bytes reach the stream.
				using (MemoryStream stream = new MemoryStream())
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						binarySerializable.Write(writer);
					}

					parameter.Value = stream.ToArray();
				}
			}
			else
			{
				using (MemoryStream stream = new MemoryStream())
				{
					// IsSerializing is set for the whole serializer call and always reset in
					// finally, even when serialization throws.
					IsSerializing = true;

					try
					{
						switch (serializationMode & PersistenceSerializationMode.ModeMask)
						{
							case PersistenceSerializationMode.Xml:
								// Only the XML serializer needs the declared type; SOAP and binary
								// read the runtime type of the value.
								if (type == null)
									throw new ArgumentNullException("type");

								XmlSerializer xmlSerializer = new XmlSerializer(type);
								xmlSerializer.Serialize(stream, value);
								break;

							case PersistenceSerializationMode.Soap:
								SoapFormatter soapFormatter = new SoapFormatter();
								soapFormatter.Serialize(stream, value);
								break;

							case PersistenceSerializationMode.Binary:
								BinaryFormatter binaryFormatter = new BinaryFormatter();
								binaryFormatter.Serialize(stream, value);
								break;

							// A mode outside Xml, Soap and Binary is treated as an internal error,
							// not an argument error.
							default:
								throw new GalreToRuntimeInternalException();
						}

						parameter.Value = stream.ToArray();
					}
					finally
					{
						IsSerializing = false;
					}
				}
			}
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the Object value and a Type parameter.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value to add.</param>
		/// <param name="type">The type of the parameter.</param>
		/// <param name="serializationMode">The serialization mode.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		public virtual IDbDataParameter AddParameterObject(string name, object value, Type type, PersistenceSerializationMode serializationMode)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (type == null)
				throw new ArgumentNullException("type");

			// The hook may supply its own parameter; when it does, nothing is added to the command
			// and the after hook is not run.
			if (_context.Configuration.PersistenceHook != null)
			{
				// Hook data is set again before each hook call, since the before hook or any
				// nested parameter call may change it.
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("type", type);
				_context.Configuration.SetHookData("serializationMode", serializationMode);

				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

				if (hookedParameter != null)
					return hookedParameter;
			}

			// Without a serialization mode, or with a null value, the plain object overload is
			// used and no serialization takes place.
			if ((serializationMode & PersistenceSerializationMode.ModeMask) == 0 || value == null)
			{
				return AddParameterObject(name, value);
			}

			// A CultureInfo is stored as its integer LCID, not serialized.
			if (type == typeof(CultureInfo))
			{
				return AddParameter(name, value.ChangeType<CultureInfo>().LCID);
			}

			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;

			// Custom mode ignores the type bits; otherwise the type bits pick string or byte-array
			// storage.
			if ((serializationMode & PersistenceSerializationMode.ModeMask) == PersistenceSerializationMode.Custom)
			{
				SerializeCustomParameterObject(parameter, value, type, serializationMode);
			}
			else
			{
				if ((serializationMode & PersistenceSerializationMode.TypeMask) == PersistenceSerializationMode.StringType)
				{
					SerializeStringTypeParameterObject(parameter, value, type, serializationMode);
				}
				else // ArrayOfBytesType
				{
					SerializeArrayOfBytesTypeParameterObject(parameter, value, type, serializationMode);
				}
			}

			// The parameter is added to the command before the after hook runs, so the hook sees
			// it in place.
			_baseCommand.Parameters.Add(parameter);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("type", type);
				_context.Configuration.SetHookData("serializationMode", serializationMode);

				_context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
			}

			return parameter;
		}

		#region LoadDataSet

		/// <summary>
		/// Loads a <see cref="DataSet"/> given a <see cref="IDataReader"/>.
		/// </summary>
		/// <param name="reader">The data reader.</param>
		/// <returns>An initialized DataSet.</returns>
		/// <exception cref="T:System.ArgumentNullException"><c>reader</c> is a null reference (Nothing in Visual Basic).</exception>
		/// <remarks>Exceptions are not discarded.</remarks>
		public static DataSet LoadDataSet(IDataReader reader)
		{
			return LoadDataSet(reader, true);
		}

		/// <summary>
		/// Loads a <see cref="DataSet"/> given a <see cref="IDataReader"/>.
		/// </summary>
		/// <param name="reader">The data reader.</param>
		/// <param name="throwOnError">A value indicating whether exceptions must be passed on.</param>
		/// <returns>An initialized DataSet.</returns>
		/// <exception cref="T:System.ArgumentNullException"><c>reader</c> is a null reference (Nothing in Visual Basic).</exception>
		public static DataSet LoadDataSet(IDataReader reader, bool throwOnError)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			DataSet dataSet = new DataSet();

			// Assumes the caller has already called Read once and positioned the reader on the
			// first row; an empty later result set adds no table and loading goes on with the
			// next result set.
			bool onRow = true;
			do
			{
				// new table
				DataTable dataTable = null;
				// Only the first result set's first row is already current; every other row is
				// read before its values are used; the table is created lazily from the first
				// row's schema.
				while (onRow || reader.Read())
				{
					onRow = false;
					if (dataTable == null)
					{
						dataTable = new DataTable();

						for (int i = 0; i < reader.FieldCount; i++)
						{
							DataColumn dataColumn = new DataColumn(reader.GetName(i), reader.GetFieldType(i));
							dataTable.Columns.Add(dataColumn);
						}

						dataSet.Tables.Add(dataTable);
					}

					// fill
					DataRow dataRow = dataTable.NewRow();

					for (int i = 0; i < reader.FieldCount; i++)
					{
						if (throwOnError)
						{
							dataRow[i] = reader.GetValue(i);
						}
						else
						{
							// When throwOnError is false, a column whose value cannot be read or
							// stored is left at its default while the rest of the row is still
							// added.
							try
							{
								dataRow[i] = reader.GetValue(i);
							}
							catch
							{
							}
						}
					}

					dataTable.Rows.Add(dataRow);
				}
			}
			while (reader.NextResult());

			return dataSet;
		}

		#endregion

		/// <summary>
		/// Loads all the content of any <see cref="GalreToGraph"/> that is within a reference.
		/// </summary>
		/// <param name="obj">Either a reference to a <see cref="GalreToGraph"/>, a <see cref="GalreToSet"/>, or anything else.</param>
		public static void LoadContent(object obj)
		{
			// Values that are not IGalreToObject pass null and are ignored.
			LoadContent(obj as IGalreToObject);
		}

		/// <summary>
		/// Loads all the content of any <see cref="GalreToGraph"/> that is within a reference.
		/// </summary>
		/// <param name="obj">Either a reference to a <see cref="GalreToGraph"/>, a <see cref="GalreToSet"/>, or anything else.</param>
		public static void LoadContent(IGalreToObject obj)
		{
			// Graphs load their own content; sets load each entity in turn; anything else is
			// ignored.
			IGalreToGraph graph = obj as IGalreToGraph;

			if (graph != null)
			{
				graph.LoadContent();
			}
			else
			{
				IGalreToSet set = obj as IGalreToSet;

				if (set != null)
				{
					foreach (IGalreToEntity entity in set)
						LoadContent(entity);
				}
			}
		}

		#region AddParameter

		#region fast-lane

		/// <summary>
		/// Adds a parameter to this persistence layer using the provided data type and value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="dbType">Type of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException"><c>name</c> is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameter(string name, DbType dbType, object value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", dbType);

				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

				if (hookedParameter != null)
					return hookedParameter;
			}

			// The fast-lane path sets the given DbType and value as is, with no default-value
			// check.
			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = dbType;
			parameter.Value = value;

			_baseCommand.Parameters.Add(parameter);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", dbType);

				_context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
			}

			return parameter;
		}

		/// <summary>
		/// Builds a string array.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The string array.</returns>
		public static string BuildStringArray(string[] value)
		{
			// A null array yields a null parameter value, not an empty string.
			if (value == null)
				return null;

			StringBuilder sb = new StringBuilder();

			// Null elements add nothing, but a separator is still written between later items; a
			// leading empty string adds no separator because the builder is still empty.
			foreach (string v in value)
			{
				// For example, with a comma separator, {"a","b","c"} gives "a,b,c", and an empty
				// array gives an empty string.
				if (sb.Length > 0)
				{
					sb.Append(GalreToConfiguration.StringArraySeparator);
				}

				sb.Append(v);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using a String array value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException"><c>name</c> is a null reference (Nothing in Visual Basic).</exception>
		[SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods", Justification = "Must not hide implicitly same method from DbCommand.")]
		public virtual IDbDataParameter AddParameter(string name, string[] value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", DbType.String);
				_context.Configuration.SetHookData("isArray", true);

				// The hook receives the original array, while the parameter gets the joined
				// string.
				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

				if (hookedParameter != null)
					return hookedParameter;
			}

			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = DbType.String;
			parameter.Value = BuildStringArray(value);

			_baseCommand.Parameters.Add(parameter);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", DbType.String);
				_context.Configuration.SetHookData("isArray", true);

				_context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
			}

			return parameter;
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the String value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException"><c>name</c> is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameterAsText(string name, object value)
		{
			// A null value formats to an empty string here, so it is passed on as text and never
			// as null.
			return AddParameterAsText(name, String.Format("{0}", value), null);
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the String value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException"><c>name</c> is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameterAsText(string name, object value, object defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			// Null values stay null, so they can match a null default below.
			string stringValue = (value == null ? null : String.Format("{0}", value));
			string stringDefaultValue = (defaultValue == null ? null : String.Format("{0}", defaultValue));

			return AddParameter(name, stringValue, stringDefaultValue);
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the String value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>
		/// Fast-lane method.
		/// If the <c>value</c> equals <c>null</c>, the value of the added parameter will be <c>null</c> instead of <c>DbNull.Value</c>.
		/// </remarks>
		/// <exception cref="T:System.ArgumentNullException"><c>name</c> is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameter(string name, string value)
		{
			return AddParameter(name, value, null);
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the String value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>
		/// Fast-lane method.
		/// If the <c>value</c> equals <c>defaultValue</c>, the value of the added parameter will be <c>null</c> instead of <c>DbNull.Value</c> or the <c>defaultValue</c>.
		/// </remarks>
		/// <exception cref="T:System.ArgumentNullException"><c>name</c> is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameter(string name, string value, string defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("defaultValue", defaultValue);
				_context.Configuration.SetHookData("dbType", DbType.String);

				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

				if (hookedParameter != null)
					return hookedParameter;
			}

			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = DbType.String;

			// This compares the strings by value, since string equality is overloaded; a value
			// equal to the default is sent as null, and a null value with a null default is also
			// sent as null.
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
				_context.Configuration.SetHookData("dbType", DbType.String);

				_context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
			}

			return parameter;
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using the String value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException"><c>name</c> is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddRawParameter(string name, string value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", DbType.String);

				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

				if (hookedParameter != null)
					return hookedParameter;
			}

			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = DbType.String;
			parameter.Value = value;

			_baseCommand.Parameters.Add(parameter);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", DbType.String);

				_context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
			}

			return parameter;
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameterEnumInt32(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			// Conversion throws OverflowException when the enum value does not fit the target
			// width.
			return AddParameter(
				name,
				Convert.ToInt32(value, CultureInfo.CurrentCulture),
				Convert.ToInt32(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		[SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "valueInt*1", Justification = "Checked before.")]
		public virtual IDbDataParameter AddParameterEnumInt16(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			return AddParameter(
				name,
				Convert.ToInt16(value, CultureInfo.CurrentCulture),
				Convert.ToInt16(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		[SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "valueInt*1", Justification = "Checked before.")]
		public virtual IDbDataParameter AddParameterEnumInt64(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			return AddParameter(
				name,
				Convert.ToInt64(value, CultureInfo.CurrentCulture),
				Convert.ToInt64(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddParameterEnumUInt16(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			return AddParameter(
				name,
				Convert.ToUInt16(value, CultureInfo.CurrentCulture),
				Convert.ToUInt16(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddParameterEnumUInt32(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			return AddParameter(
				name,
				Convert.ToUInt32(value, CultureInfo.CurrentCulture),
				Convert.ToUInt32(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddParameterEnumUInt64(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			return AddParameter(
				name,
				Convert.ToUInt64(value, CultureInfo.CurrentCulture),
				Convert.ToUInt64(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameterEnumByte(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			return AddParameter(
				name,
				Convert.ToByte(value, CultureInfo.CurrentCulture),
				Convert.ToByte(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using the <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddParameterEnumSByte(string name, Enum value, Enum defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			return AddParameter(
				name,
				Convert.ToSByte(value, CultureInfo.CurrentCulture),
				Convert.ToSByte(defaultValue, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddRawParameterEnumInt32(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			// Raw enum parameters carry no default, so the value is always sent as is.
			return AddRawParameter(name, Convert.ToInt32(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddRawParameterEnumInt16(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			return AddRawParameter(name, Convert.ToInt16(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddRawParameterEnumInt64(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			return AddRawParameter(name, Convert.ToInt64(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddRawParameterEnumUInt16(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			return AddRawParameter(name, Convert.ToUInt16(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddRawParameterEnumUInt32(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			return AddRawParameter(name, Convert.ToUInt32(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddRawParameterEnumUInt64(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			return AddRawParameter(name, Convert.ToUInt64(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddRawParameterEnumByte(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			return AddRawParameter(name, Convert.ToByte(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Adds a raw parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		[CLSCompliant(false)]
		public virtual IDbDataParameter AddRawParameterEnumSByte(string name, Enum value)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			return AddRawParameter(name, Convert.ToSByte(value, CultureInfo.CurrentCulture));
		}

		/// <summary>
		/// Gets the enum DB type.
		/// </summary>
		/// <param name="underlyingEnumTypeName">The underlying enum type name.</param>
		/// <returns>Returns one of the <see cref="T:System.Data.DbType"/> values.</returns>
		/// <exception cref="T:System.ArgumentNullException"><c>underlyingEnumTypeName</c> is a null reference (Nothing in Visual Basic).</exception>
		public static DbType GetEnumDbType([SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId = "0#", Justification = "It's really a type name.")] Type underlyingEnumTypeName)
		{
			if (underlyingEnumTypeName == null)
				throw new ArgumentNullException("underlyingEnumTypeName");

			// Int32 and any type code not listed fall through to Int32.
			switch (Type.GetTypeCode(underlyingEnumTypeName))
			{
				case TypeCode.Byte:
					return DbType.Byte;
				case TypeCode.SByte:
					return DbType.SByte;
				case TypeCode.Int16:
					return DbType.Int16;
				case TypeCode.UInt16:
					return DbType.UInt16;
				case TypeCode.Int64:
					return DbType.Int64;
				case TypeCode.UInt64:
					return DbType.UInt64;
				case TypeCode.UInt32:
					return DbType.UInt32;
				default:
					return DbType.Int32;
			}
		}

		/// <summary>
		/// Adds a parameter to this persistence layer using an <see cref="Enum"/> value.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter.</param>
		/// <param name="defaultValue">Default value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		/// <exception cref="T:System.ArgumentNullException">One of the arguments is a null reference (Nothing in Visual Basic).</exception>
		public virtual IDbDataParameter AddParameter(string name, Enum value, object defaultValue)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (value == null)
				throw new ArgumentNullException("value");

			if (defaultValue == null)
				throw new ArgumentNullException("defaultValue");

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("defaultValue", defaultValue);
				// The DbType follows the enum's underlying type, so the value is sent with its own
				// width.
				_context.Configuration.SetHookData("dbType", GetEnumDbType(Enum.GetUnderlyingType(value.GetType())));

				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

				if (hookedParameter != null)
					return hookedParameter;
			}

			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;
			parameter.DbType = GetEnumDbType(Enum.GetUnderlyingType(value.GetType()));

			// Both values are compared as Int64; an unsigned 64-bit value above Int64.MaxValue
			// makes this conversion throw.
			if (Convert.ToInt64(value, CultureInfo.CurrentCulture) == Convert.ToInt64(defaultValue, CultureInfo.CurrentCulture))
			{
				parameter.Value = null;
			}
			else
			{
				// The enum object itself is stored as the value; only the DbType reflects the
				// underlying integer type.
				parameter.Value = value;
			}

			_baseCommand.Parameters.Add(parameter);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("defaultValue", defaultValue);
				_context.Configuration.SetHookData("dbType", GetEnumDbType(Enum.GetUnderlyingType(value.GetType())));

				_context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
			}

			return parameter;
		}

		/// <summary>
		/// Adds a converted Object value parameter.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		/// <remarks>Fast-lane method.</remarks>
		public virtual IDbDataParameter AddConvertedParameter(string name, object value, Type targetType)
		{
			// Conversion happens before the hook, so both hooks see the converted value, with the
			// original kept in hook data under "value".
			object convertedValue = value.ChangeType(targetType);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", GetDbType(convertedValue));
				_context.Configuration.SetHookData("value", value);
				_context.Configuration.SetHookData("targetType", targetType);

				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, convertedValue);

				if (hookedParameter != null)
					return hookedParameter;
			}

			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;
			// No DbType is set, so the provider infers it from the converted value.
			parameter.Value = convertedValue;

			_baseCommand.Parameters.Add(parameter);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", GetDbType(convertedValue));
				_context.Configuration.SetHookData("value", value);
				_context.Configuration.SetHookData("targetType", targetType);

				_context.Configuration.PersistenceHook.AfterAddParameter(name, convertedValue, parameter);
			}

			return parameter;
		}

		/// <summary>
		/// Adds a nullable element.
		/// </summary>
		/// <typeparam name="T">The family of the parameter.</typeparam>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value of the parameter.</param>
		/// <returns>A reference to the newly added parameter.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public virtual IDbDataParameter AddParameter<T>(string name, T? value)
			where T : struct
		{
			if (name == null)
				throw new ArgumentNullException("name");

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				// With no value the type is taken from T; the after hook instead reports Object.
				_context.Configuration.SetHookData("dbType", value.HasValue ? GetDbType(value.Value) : GetDbType(typeof(T)));

				IDbDataParameter hookedParameter = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

				if (hookedParameter != null)
					return hookedParameter;
			}

			IDbDataParameter parameter = BaseCommand.CreateParameter();
			parameter.ParameterName = name;

			if (value.HasValue)
			{
				var dbType = GetDbType(value);
				// The value is converted to match the DbType picked for it before it is stored.
				SetDbTypeAndValue(parameter, dbType, ConvertUtilities.ChangeType(value.Value, dbType));
			}
			else
			{
				// An empty nullable becomes a null parameter value with no DbType set.
				parameter.Value = null;
			}

			_baseCommand.Parameters.Add(parameter);

			if (_context.Configuration.PersistenceHook != null)
			{
				_context.Configuration.PersistenceHook.Persistence = this;
				_context.Configuration.SetHookData("dbType", value.HasValue ? GetDbType(value.Value) : DbType.Object);

				_context.Configuration.PersistenceHook.AfterAddParameter(name, value, parameter);
			}

			return parameter;
		}

		#endregion
		
		#endregion

		#region BuildXXXXXX

		#region BuildDataTable

		/// <summary>
		/// Builds a DataTable given a collection of built-in type or GalreToEntity objects. This method is intended to be used for streaming DataTable objects as table-typed parameters to user-defined functions.
		/// </summary>
		/// <param name="enumerable">An Enumerable collection of objects. This must be one of Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, String, Char, Bool, Guid or GalreToEntity.</param>
		/// <returns>A DataTable with the records from the collection.</returns>
		/// <remarks>
		/// <para>See CodeFluent Runtime documentation for more information about GalreToEntity streaming.</para>
		/// <para>See SQL Server 2005 Books Online for more information about user-defined functions.</para>
		/// </remarks>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This complexity is required for code safety.")]
		protected virtual DataTable BuildDataTable(IEnumerable enumerable)
		{
			if (enumerable == null)
				return null;

			Type enumType = enumerable.GetType();

			// A plain object[] takes the array path, giving one string column named c0 instead of
			// reflecting over the element properties.
			if (enumType == typeof(object[]) || (enumType.IsArray && (Type.GetTypeCode(enumType.GetElementType()) != TypeCode.Object || enumType.GetElementType() == typeof(Guid))))
				return BuildDataTable((Array)enumerable);

			DataTable returnValue = new DataTable();
			// Column layout is fixed from the first non-null element only; later elements are read
			// through those same PropertyInfo objects, so a collection mixing types gets columns
			// that fit the first one.
			bool init = false;

			foreach (object entity in enumerable)
			{
				if (entity == null)
					continue;

				if (!init)
				{
					// For entities only properties carrying a non-negative user-defined ordinal
					// become columns, sorted by that ordinal so column order matches the database
					// type; other objects keep reflection order.
					bool isUdt = (entity is IGalreToEntity);

					// ordinal order
					List<PropertyInfo> props = new List<PropertyInfo>();

					foreach (PropertyInfo pi in entity.GetType().GetProperties())
					{
						if (pi.CanRead)
						{
							// Indexers and special-name properties are skipped because they cannot
							// be read with a null index list.
							if (!pi.IsSpecialName && pi.GetIndexParameters().Length <= 0)
							{
								if (!isUdt || GalreToPersistenceUserDefinedMemberAttribute.GetOrdinal(pi) >= 0)
									props.Add(pi);
							}
						}
					}

					if (isUdt)
					{
						props.Sort(new UdtPropComparer());
					}

					foreach (PropertyInfo pi in props)
					{
						Type columnType = pi.PropertyType;

						// upgrade enum type
						if (pi.PropertyType.IsEnum)
						{
							columnType = Enum.GetUnderlyingType(columnType);
						}

						// upgrade nullable type
						if (columnType.IsNullable())
						{
							columnType = columnType.GetNullableArgument();
						}

						DataColumn dc = returnValue.Columns.Add(pi.Name, columnType);
						// The PropertyInfo is kept on the column so each row can be filled without
						// looking the property up again.
						dc.ExtendedProperties.Add("pi", pi);
					}

					init = true;
				}

				DataRow dr = returnValue.NewRow();
				int it = 0;

				foreach (DataColumn dc in returnValue.Columns)
				{
					PropertyInfo pi = (PropertyInfo)dc.ExtendedProperties["pi"];

					// A property getter that throws leaves that column at its default; the row is
					// kept as long as at least one column was read.
					try
					{
						dr[dc] = pi.GetValue(entity, null);

						it++;
					}
					catch
					{
					}
				}

				// Rows where every property read failed are dropped.
				if (it > 0)
					returnValue.Rows.Add(dr);
			}

			// An empty or all-null collection yields null rather than an empty table, so callers
			// must handle a null table.
			if (returnValue.Rows.Count == 0)
				return null;

			return returnValue;
		}

		/// <summary>
		/// Transposes the type of the tagged array element.
		/// </summary>
		/// <param name="arrayElementType">Array type of the tagged element.</param>
		/// <returns>Array type of the tagged element.</returns>
		protected virtual Type TransposeArrayElementType(Type arrayElementType)
		{
			// Enums map to their underlying integer type and object maps to string; every other
			// element type is used unchanged.
			if (arrayElementType.IsEnum)
			{
				return Enum.GetUnderlyingType(arrayElementType);
			}

			if (arrayElementType == typeof(object))
			{
				return typeof(string);
			}

			return arrayElementType;
		}

		/// <summary>
		/// Builds a DataTable given an array of built-in type or GalreToEntity objects. This method is intended to be used for streaming DataTable objects as table-typed parameters to user-defined functions.
		/// </summary>
		/// <param name="array">An array of objects. This must be an array one of Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, String, Char, Bool, Guid or GalreToEntity.</param>
		/// <returns>A DataTable with the records from the collection.</returns>
		/// <remarks>
		/// <para>See CodeFluent Runtime documentation for more information about GalreToEntity streaming.</para>
		/// <para>See SQL Server 2005 Books Online for more information about user-defined functions.</para>
		/// </remarks>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This complexity is required for code safety.")]
		protected virtual DataTable BuildDataTable(Array array)
		{
			if (array == null)
				return null;

			// Gets the element type of the array to pick the column type.
			Type type = array.GetType().GetElementType();
			Type columnType = TransposeArrayElementType(type);

			if (columnType == null)
			{
				columnType = type;
			}

			// Only object arrays, which are turned into strings, get a length limit on their
			// columns.
			bool stringTrunc = (type == typeof(object) && columnType == typeof(string));

			DataTable returnValue = new DataTable();

			// A one-dimensional array becomes one column c0; a two-dimensional array gets one
			// column per index of dimension 1 (c0, c1, ...) and one row per index of dimension 0.
			// Higher ranks are read as if two-dimensional.
			if (array.Rank == 1)
			{
				DataColumn dc = returnValue.Columns.Add("c0", columnType);

				if (stringTrunc)
				{
					// For example, an object[] of three items yields a table with one string
					// column c0, capped at 4000 characters, and three rows.
					dc.MaxLength = 4000;
				}
			}
			else
			{
				for (int i = 0; i < array.GetLength(1); i++)
				{
					DataColumn dc = returnValue.Columns.Add("c" + i, columnType);

					if (stringTrunc)
					{
						dc.MaxLength = 4000;
					}
				}
			}

			for (int i = 0; i < array.GetLength(0); i++)
			{
				DataRow dr = returnValue.NewRow();

				if (array.Rank == 1)
				{
					object j = array.GetValue(i);

					// Elements are converted only when the column type differs from the element
					// type, as for enums or object.
					if (type != columnType)
					{
						dr[0] = j.ChangeType(columnType);
					}
					else
					{
						dr[0] = j;
					}
				}
				else
				{
					for (int j = 0; j < array.GetLength(1); j++)
					{
						object k = array.GetValue(i, j);

						if (type != columnType)
						{
							dr[j] = k.ChangeType(columnType);
						}
						else
						{
							dr[j] = k;
						}
					}
				}

				returnValue.Rows.Add(dr);
			}

			return returnValue;
		}

		#endregion

		#endregion
	}
}
