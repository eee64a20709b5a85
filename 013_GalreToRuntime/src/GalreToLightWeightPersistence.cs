using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Represents a class to fill lightweight object.
    /// </summary>
    public sealed class GalreToLightWeightPersistence : IDataReader, IDataRecord
    {
        /// <summary>
        /// Initializes a new instant of the <see cref="GalreToLightWeightPersistence"/> class.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="transposeFormat">The transpose format.</param>
        /// <param name="mappings">Maps lightweight object properties or fields to their corresponding data column.</param>
        /// <exception cref="ArgumentNullException">'reader' is null.</exception>
        public GalreToLightWeightPersistence(IDataReader reader, string transposeFormat, params Pair<string, string>[] mappings)
        {
            // The map ignores case, so "Name" and "NAME" count as one key both when adding and
            // when looking up.
            Mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // The map is built before the null check, so an exception here leaves no half-built
            // instance in use.
            if (reader == null)
                throw new ArgumentNullException("reader");

            this.BaseReader = reader;
            this.TransposeFormat = transposeFormat;

            if (mappings != null)
            {
                foreach (Pair<string, string> pair in mappings)
                {
                    // Pairs whose first value is null are skipped rather than rejected; a null
                    // second value is kept and stored as given.
                    if (pair.First != null)
                    {
                        // A duplicate key, compared without case, fails the whole construction
                        // instead of letting a later pair override an earlier one.
                        if (Mappings.ContainsKey(pair.First))
                        {
                            throw new GalreToRuntimeException(SR.GetString("lwPersistenceKeyAlreadyAdded", pair.First, pair.Second));
                        }

                        Mappings.Add(pair.First, pair.Second); // can be null
                    }
                }
            }
        }

        /// <summary>
        /// Gets the mappings.
        /// </summary>
        /// <value>The mappings.</value>
        public Dictionary<string, string> Mappings { get; private set; }

        /// <summary>
        /// Gets the base data reader.
        /// </summary>
        /// <value>The base reader.</value>
        public IDataReader BaseReader { get; private set; }

        /// <summary>
        /// Gets the transpose format.
        /// </summary>
        /// <value>The transpose format.</value>
        public string TransposeFormat { get; private set; }

        /// <summary>
        /// Implements the <see cref="System.Data.IDataReader.Close()"/> method and closes the underlying <see cref="IDataReader"/>.
        /// </summary>
        public void Close()
        {
            // Close forwards to the wrapped reader; this wrapper never owns other resources.
            if (this.BaseReader != null)
            {
                this.BaseReader.Close();
            }
        }

        /// <summary>
        /// Gets the depth.
        /// </summary>
        /// <value>The depth.</value>
        public int Depth
        {
            get
            {
                return this.BaseReader.Depth;
            }
        }

        /// <summary>
        /// Gets a <see cref="T:System.Data.DataTable"/> that describes the column metadata of the <see cref="T:System.Data.IDataReader"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Data.DataTable"/> that describes the column metadata.
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">The <see cref="T:System.Data.IDataReader"/> is closed. </exception>
        public DataTable GetSchemaTable()
        {
            return this.BaseReader.GetSchemaTable();
        }

        /// <summary>
        /// Gets a value indicating whether the data reader is closed.
        /// </summary>
        /// <value><c>true</c> if this instance is closed; otherwise, <c>false</c>.</value>
        public bool IsClosed
        {
            get
            {
                return this.BaseReader.IsClosed;
            }
        }

        /// <summary>
        /// Advances the reader to the next result when reading the results of a batch of statements.
        /// </summary>
        /// <returns>
        /// true if there are more result sets; otherwise false.
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">The <see cref="T:System.Data.IDataReader"/> is closed. </exception>
        public bool NextResult()
        {
            return this.BaseReader.NextResult();
        }

        /// <summary>
        /// Advances the data reader to the next record.
        /// </summary>
        /// <returns>
        /// true if there are more records; otherwise false.
        /// </returns>
        /// <exception cref="T:System.InvalidOperationException">The <see cref="T:System.Data.IDataReader"/> is closed.</exception>
        public bool Read()
        {
            return this.BaseReader.Read();
        }

        /// <summary>
        /// Gets a value indicating the number of rows changed, inserted, or deleted by execution of the SQL statement.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The number of rows changed, inserted, or deleted. -1 for SELECT statements; 0 if no rows were affected or the statement failed.
        /// </returns>
        public int RecordsAffected
        {
            get
            {
                return this.BaseReader.RecordsAffected;
            }
        }

        /// <summary>
        /// Implements the <see cref="M:System.IDisposable.Dispose"/> method. Disposes the wrapped <see cref="IDataReader"/>.
        /// </summary>
        public void Dispose()
        {
            // Disposing the wrapper disposes the wrapped reader, so the caller must not keep using
            // that reader afterwards.
            this.BaseReader.Dispose();
        }

        #region IDataRecord

        /// <summary>
        /// Gets a value indicating the number of columns in the current row.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// When not positioned in a valid recordset, 0; otherwise the number of columns in the current record. The default is -1.
        /// </returns>
        public int FieldCount
        {
            get
            {
                return this.BaseReader.FieldCount;
            }
        }

        /// <summary>
        /// Gets the Boolean value of the specified column.
        /// </summary>
        /// <param name="i">The zero-based column ordinal.</param>
        /// <returns>
        /// The Boolean value of the specified column.
        /// </returns>
        public bool GetBoolean(int i)
        {
            return this.BaseReader.GetBoolean(i);
        }

        /// <summary>
        /// Gets the 8-bit unsigned integer value of the specified column.
        /// </summary>
        /// <param name="i">The zero-based column ordinal.</param>
        /// <returns>
        /// The 8-bit unsigned integer value of the specified column.
        /// </returns>
        public byte GetByte(int i)
        {
            return this.BaseReader.GetByte(i);
        }

        /// <summary>
        /// Reads a stream of bytes from the specified column, starting at location indicated by fieldOffset, into the buffer, starting at the location indicated by bufferoffset.
        /// </summary>
        /// <param name="i">The zero-based column ordinal.</param>
        /// <param name="fieldOffset">The index within the field from which to begin the read operation.</param>
        /// <param name="buffer">The buffer into which to read the stream of bytes.</param>
        /// <param name="bufferoffset">The index for buffer to begin the read operation.</param>
        /// <param name="length">The number of bytes to read.</param>
        /// <returns>
        /// The actual number of bytes read.
        /// </returns>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return this.BaseReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        /// <summary>
        /// Gets the character value of the specified column.
        /// </summary>
        /// <param name="i">The zero-based column ordinal.</param>
        /// <returns>
        /// The character value of the specified column.
        /// </returns>
        public char GetChar(int i)
        {
            return this.BaseReader.GetChar(i);
        }

        /// <summary>
        /// Reads a stream of characters from the specified column, starting at location indicated by fieldoffset, into the buffer, starting at the location indicated by bufferoffset.
        /// </summary>
        /// <param name="i">The zero-based column ordinal.</param>
        /// <param name="fieldoffset">The index within the row from which to begin the read operation.</param>
        /// <param name="buffer">The buffer into which to read the stream of bytes.</param>
        /// <param name="bufferoffset">The index for buffer to begin the read operation.</param>
        /// <param name="length">The maximum length to copy into the buffer.</param>
        /// <returns>
        /// The actual number of characters read.
        /// </returns>
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return this.BaseReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        /// <summary>
        /// Returns an IDataReader for the specified column ordinal.
        /// </summary>
        /// <param name="i">The zero-based column ordinal.</param>
        /// <returns>
        /// An <see cref="T:System.Data.IDataReader"/>.
        /// </returns>
        public IDataReader GetData(int i)
        {
            return this.BaseReader.GetData(i);
        }

        /// <summary>
        /// Gets the data type information for the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The data type information for the specified field.
        /// </returns>
        public string GetDataTypeName(int i)
        {
            return this.BaseReader.GetDataTypeName(i);
        }

        /// <summary>
        /// Gets the date and time data value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The date and time data value of the specified field.
        /// </returns>
        public DateTime GetDateTime(int i)
        {
            return this.BaseReader.GetDateTime(i);
        }

        /// <summary>
        /// Gets the fixed-position numeric value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The fixed-position numeric value of the specified field.
        /// </returns>
        public decimal GetDecimal(int i)
        {
            return this.BaseReader.GetDecimal(i);
        }

        /// <summary>
        /// Gets the double-precision floating point number of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The double-precision floating point number of the specified field.
        /// </returns>
        public double GetDouble(int i)
        {
            return this.BaseReader.GetDouble(i);
        }

        /// <summary>
        /// Gets the <see cref="T:System.Type"/> information corresponding to the type of <see cref="T:System.Object"/> that would be returned from <see cref="M:System.Data.IDataRecord.GetValue(System.Int32)"/>.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The <see cref="T:System.Type"/> information corresponding to the type of <see cref="T:System.Object"/> that would be returned from <see cref="M:System.Data.IDataRecord.GetValue(System.Int32)"/>.
        /// </returns>
        public Type GetFieldType(int i)
        {
            return this.BaseReader.GetFieldType(i);
        }

        /// <summary>
        /// Gets the single-precision floating point number of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The single-precision floating point number of the specified field.
        /// </returns>
        public float GetFloat(int i)
        {
            return this.BaseReader.GetFloat(i);
        }

        /// <summary>
        /// Gets the GUID value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The GUID value of the specified field.
        /// </returns>
        public Guid GetGuid(int i)
        {
            return this.BaseReader.GetGuid(i);
        }

        /// <summary>
        /// Gets the 16-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The 16-bit signed integer value of the specified field.
        /// </returns>
        public short GetInt16(int i)
        {
            return this.BaseReader.GetInt16(i);
        }

        /// <summary>
        /// Gets the 32-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The 32-bit signed integer value of the specified field.
        /// </returns>
        public int GetInt32(int i)
        {
            return this.BaseReader.GetInt32(i);
        }

        /// <summary>
        /// Gets the 64-bit signed integer value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The 64-bit signed integer value of the specified field.
        /// </returns>
        public long GetInt64(int i)
        {
            return this.BaseReader.GetInt64(i);
        }

        /// <summary>
        /// Gets the name for the field to find.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The name of the field or the empty string (""), if there is no value to return.
        /// </returns>
        public string GetName(int i)
        {
            return this.BaseReader.GetName(i);
        }

        /// <summary>
        /// Return the index of the named field.
        /// </summary>
        /// <param name="name">The name of the field to find.</param>
        /// <returns>
        /// The index of the named field.
        /// </returns>
        public int GetOrdinal(string name)
        {
            // Name lookups go through the same pipeline as the string indexer: format first, then
            // remap, then ask the wrapped reader.
            if (name == null)
                throw new ArgumentNullException("name");

            // The format is applied before the mapping, so mapping keys must match the formatted
            // name; for example a format "P_{0}" turns "Id" into "P_Id", and only a key "P_Id"
            // will remap it.
            if (this.TransposeFormat != null)
                name = String.Format(this.TransposeFormat, name);

            string newName;

            // A name with no mapping passes through unchanged; a mapping whose value is null hands
            // null to the wrapped reader.
            if (!Mappings.TryGetValue(name, out newName))
                newName = name;

            return this.BaseReader.GetOrdinal(newName);
        }

        /// <summary>
        /// Gets the string value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The string value of the specified field.
        /// </returns>
        public string GetString(int i)
        {
            return this.BaseReader.GetString(i);
        }

        /// <summary>
        /// Gets the value of the specified field.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// The value of the specified field.
        /// </returns>
        public object GetValue(int i)
        {
            return this.BaseReader.GetValue(i);
        }

        /// <summary>
        /// Gets all the attribute fields in the collection for the current record.
        /// </summary>
        /// <param name="values">An array of <see cref="T:System.Object"/> to copy the attribute fields into.</param>
        /// <returns>
        /// The number of instances of <see cref="T:System.Object"/> in the array.
        /// </returns>
        public int GetValues(object[] values)
        {
            return this.BaseReader.GetValues(values);
        }

        /// <summary>
        /// Return whether the specified field is set to null.
        /// </summary>
        /// <param name="i">The index of the field to find.</param>
        /// <returns>
        /// true if the specified field is set to null; otherwise, false.
        /// </returns>
        public bool IsDBNull(int i)
        {
            return this.BaseReader.IsDBNull(i);
        }

        /// <summary>
        /// Gets the value of a column as an object.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <returns>
        /// A <see cref="T:System.Object"/> that represents the value of the column.
        /// </returns>
        public object this[string name]
        {
            get
            {
                if (name == null)
                    throw new ArgumentNullException("name");

                // Keep this sequence identical to GetOrdinal so ordinal and indexer lookups
                // resolve to the same column.
                if (this.TransposeFormat != null)
                    name = String.Format(this.TransposeFormat, name);

                string newName;

                if (!Mappings.TryGetValue(name, out newName))
                    newName = name;

                return this.BaseReader[newName];
            }
        }

        /// <summary>
        /// Gets the value of a column as an object.
        /// </summary>
        /// <param name="i">The index of the column.</param>
        /// <returns>
        /// A <see cref="T:System.Object"/> that represents the value of the column.
        /// </returns>
        public object this[int i]
        {
            get
            {
                // Access by ordinal bypasses the format and the mappings entirely.
                return this.BaseReader[i];
            }
        }

        #endregion

        /// <summary>
        /// Reads a list of light weight entities from the specified <see cref="IDataReader"/> object.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="list">The list.</param>
        /// <param name="type">The system type.</param>
        /// <param name="properties">The properties.</param>
        /// <exception cref="ArgumentNullException">'list' is null.</exception>
        /// <exception cref="ArgumentNullException">'type' is null.</exception>
        /// <remarks>
        /// If the type implements IGalreToLightEntity or IGalreToEntity, an object is created for each row and its ReadRecord() method is called.
        /// 
        /// Otherwise, values are loaded into writable properties, based on the explicit mappings or on their data column name.
        /// If no mapping is given and the reader has a single column, each value is converted directly to the type when possible.
        /// </remarks>
        public static void ReadList(IDataReader reader, IList list, Type type, params Pair<string, string>[] properties)
        {
            // A null reader adds nothing and raises nothing, unlike a null list or type.
            if (reader == null)
                return;

            if (list == null)
                throw new ArgumentNullException("list");

            if (type == null)
                throw new ArgumentNullException("type");

            // The reader must already be positioned on a row: each loop consumes the current row
            // before calling Read, so a caller that has not called Read first gets no valid first
            // row, and an empty result still produces one entity.
            if (typeof(IGalreToLightEntity).IsAssignableFrom(type))
            {
                IGalreToLightEntity record;

                // Light entities are checked first, so a type implementing both interfaces is read
                // through IGalreToLightEntity.
                do
                {
                    try
                    {
                        record = (IGalreToLightEntity)Activator.CreateInstance(type);
                    }
                    catch (MissingMethodException ex)
                    {
                        // Only a missing parameterless constructor is translated; other activation
                        // failures propagate unchanged.
                        throw new GalreToRuntimeException(SR.GetString("lightweightWithoutCtor", type.FullName), ex);
                    }

                    record.ReadRecord(reader);
                    list.Add(record);
                }
                while (reader.Read());
                return;
            }

            // Same row loop as above, for the full entity interface.
            if (typeof(IGalreToEntity).IsAssignableFrom(type))
            {
                IGalreToEntity record;

                do
                {
                    try
                    {
                        record = (IGalreToEntity)Activator.CreateInstance(type);
                    }
                    catch (MissingMethodException ex)
                    {
                        throw new GalreToRuntimeException(SR.GetString("lightweightWithoutCtor", type.FullName), ex);
                    }

                    record.ReadRecord(reader);
                    list.Add(record);
                }
                while (reader.Read());
                return;
            }

            // Keys are column names and values are target properties; with explicit pairs, the
            // second value of a pair is the column and the first value is the property.
            Dictionary<string, PropertyInfo> propertyInfos = null; // field name, property info
            if (properties != null && properties.Length > 0)
            {
                propertyInfos = new Dictionary<string, PropertyInfo>();

                foreach (Pair<string, string> pair in properties)
                {
                    if (pair.First != null)
                    {
                        // Properties are matched without case, but the dictionary itself is
                        // case-sensitive, and an unknown or read-only property is silently
                        // dropped.
                        PropertyInfo prop = type.GetProperty(pair.First, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);

                        if (prop != null && prop.CanWrite)
                        {
                            if (pair.Second == null)
                            {
                                // With no column name given, the property name doubles as the
                                // column name. Two pairs that target the same column make Add
                                // throw.
                                propertyInfos.Add(pair.First, prop);
                            }
                            else
                            {
                                propertyInfos.Add(pair.Second, prop);
                            }
                        }
                    }
                }
            }

            object val, value;

            do
            {
                // When explicit pairs were given, this branch is skipped. If none of those pairs
                // resolved to a writable property, the dictionary is empty but not null, so
                // entities are created and left unfilled.
                if (propertyInfos == null)
                {
                    if (properties == null || properties.Length == 0)
                    {
                        // With a single column, each value is converted straight to the type, so
                        // the reader can fill a list of scalars such as int or string.
                        if (reader.FieldCount == 1)
                        {
                            object o = reader.GetValue(0);

                            if (ConvertUtilities.TryChangeType(o, type, null, out val))
                            {
                                list.Add(val);
                                // continue in a do-while still evaluates reader.Read(), so this
                                // moves on to the next row. propertyInfos stays null, so the
                                // single-column test runs again on that row.
                                continue;
                            }
                        }

                        // This is built once, on the first row that is not converted directly, and
                        // reused for every later row because it is no longer null.
                        propertyInfos = new Dictionary<string, PropertyInfo>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = reader.GetName(i);
                            PropertyInfo pr = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);

                            if (pr != null && pr.CanWrite)
                            {
                                propertyInfos.Add(name, pr);
                            }
                        }
                    }
                }

                object entity;

                try
                {
                    entity = Activator.CreateInstance(type);
                }
                catch (MissingMethodException ex)
                {
                    throw new GalreToRuntimeException(SR.GetString("lightweightWithoutCtor", type.FullName), ex);
                }

                if (propertyInfos != null)
                {
                    foreach (KeyValuePair<string, PropertyInfo> kv in propertyInfos)
                    {
                        // Each key is resolved by name through GetOrdinal on every row. Conversion
                        // errors here propagate; only failures in the setter are swallowed.
                        val = reader.GetValue(reader.GetOrdinal(kv.Key));
                        value = ConvertUtilities.ChangeType(val, kv.Value.PropertyType);

                        try
                        {
                            // A value the setter rejects leaves that property at its default, and
                            // the rest of the row is still read.
                            kv.Value.SetValue(entity, value, null);
                        }
                        catch
                        {
                        }
                    }
                }
                list.Add(entity);
            }
            while (reader.Read());
        }

        /// <summary>
        /// Reads a record into the specified <see cref="IGalreToLightEntity"/> entity.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="transposeFormat">The transpose format.</param>
        /// <param name="mappings">The mappings.</param>
        /// <returns>The read entity.</returns>
        public static IGalreToLightEntity ReadRecord(IDataReader reader, IGalreToLightEntity entity, string transposeFormat, params Pair<string, string>[] mappings)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (entity == null)
                throw new ArgumentNullException("entity");

            // The wrapper is not disposed here, because disposing it would dispose the caller's
            // reader.
            GalreToLightWeightPersistence wrapped = new GalreToLightWeightPersistence(reader, transposeFormat, mappings);

            entity.ReadRecord(wrapped);
            return entity; // friendly usage
        }

        /// <summary>
        /// Reads a record into the specified <see cref="IGalreToEntity"/> entity.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="transposeFormat">The transpose format.</param>
        /// <param name="mappings">The mappings.</param>
        /// <returns>The read entity.</returns>
        public static IGalreToEntity ReadRecord(IDataReader reader, IGalreToEntity entity, string transposeFormat, params Pair<string, string>[] mappings)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (entity == null)
                throw new ArgumentNullException("entity");

            GalreToLightWeightPersistence wrapped = new GalreToLightWeightPersistence(reader, transposeFormat, mappings);

            entity.ReadRecord(wrapped);
            return entity; // friendly usage
        }
    }
}
