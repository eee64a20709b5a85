/*
 * Exposes a sequence of objects as a forward-only DbDataReader, where each selected readable,
 * non-indexed property of T becomes a column. The constructor fixes the columns once:
 * GetProperties chooses them, and the order it returns them in becomes ordinals 0, 1, 2 in
 * _properties. Read advances one shared enumerator. Every value getter reads the chosen property
 * from that enumerator's current item through GetValue, and the typed getters pass the result
 * through ConvertUtilities.ChangeType. Close disposes the enumerator.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace GalreTo.Runtime.Utilities
{
	public class EnumerableDbDataReader<T> : DbDataReader
	{
		// Fields
		private IEnumerator<T> _source;
		/// <summary>
		/// Keys run contiguously from 0 in selection order, which lets FieldCount use Count and
		/// lets GetValues loop over 0..Count-1.
		/// </summary>
		private Dictionary<int, PropertyInfo> _properties;

		// Methods
		public EnumerableDbDataReader(IEnumerable<T> source, params string[] propertyNames)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			// The enumerator starts before the first item, so Read must return true before any
			// value getter is called.
			this._source = source.GetEnumerator();
			int index = 0;
			this._properties = new Dictionary<int, PropertyInfo>();
			foreach (PropertyInfo info in this.GetProperties(propertyNames))
			{
				// For example, names "Id" and "Name" give 0 -> Id and 1 -> Name.
				this._properties[index++] = info;
			}
		}

		/// <summary>
		/// Given names, each non-empty name must match a public readable property of T, or an
		/// ArgumentException is thrown; null or empty names and indexers are skipped. Without
		/// names, every public readable non-indexed property of T is returned. Because this is an
		/// iterator, the exception surfaces inside the constructor's foreach.
		/// </summary>
		protected virtual IEnumerable<PropertyInfo> GetProperties(string[] propertyNames)
		{
			if ((propertyNames != null) && (propertyNames.Length > 0))
			{
				foreach (string name in propertyNames)
				{
					if (!string.IsNullOrEmpty(name))
					{
						PropertyInfo property = typeof(T).GetProperty(name);
						if ((property == null) || !property.CanRead)
						{
							throw new ArgumentException(null, "propertyNames");
						}
						if ((property.GetIndexParameters().Length <= 0))
						{
							yield return property;
						}
					}
				}
				// Stops here even if every given name was empty, giving zero columns rather than
				// falling back to all properties.
				yield break;
			}
			foreach (PropertyInfo property in typeof(T).GetProperties())
			{
				if (property.CanRead && (property.GetIndexParameters().Length <= 0))
				{
					yield return property;
				}
			}
		}

		protected IEnumerator<T> Source
		{
			get
			{
				return this._source;
			}
		}

		protected IDictionary<int, PropertyInfo> Properties
		{
			get
			{
				return this._properties;
			}
		}

		/// <summary>
		/// An override that returns null leaves the property out of the schema table, since
		/// GetSchemaTable skips null rows.
		/// </summary>
		protected virtual DataRow BuildDataRow(DataTable table, int ordinal, PropertyInfo property)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}
			DataRow row = table.NewRow();
			row[SchemaTableColumn.IsKey] = false;
			row[SchemaTableColumn.ColumnOrdinal] = ordinal;
			row[SchemaTableColumn.ColumnName] = property.Name;
			row[SchemaTableColumn.ColumnSize] = -1L;

			row[SchemaTableColumn.DataType] = property.PropertyType;
			return row;
		}

		/// <summary>
		/// A new table is built on every call, with one row per entry in _properties.
		/// </summary>
		public override DataTable GetSchemaTable()
		{
			DataTable table = new DataTable();
			table.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
			table.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
			table.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
			table.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
			table.Columns.Add(SchemaTableColumn.ColumnSize, typeof(long));
			foreach (KeyValuePair<int, PropertyInfo> pair in this._properties)
			{
				DataRow row = this.BuildDataRow(table, pair.Key, pair.Value);
				if (row != null)
				{
					table.Rows.Add(row);
				}
			}
			return table;
		}

		public virtual PropertyInfo GetProperty(int ordinal)
		{
			PropertyInfo property;
			// An unknown ordinal yields null, so GetName, GetFieldType and GetValue then throw
			// NullReferenceException.
			this._properties.TryGetValue(ordinal, out property);
			return property;
		}

		public override bool Read()
		{
			return this._source.MoveNext();
		}

		public override bool IsDBNull(int ordinal)
		{
			object o = this.GetValue(ordinal);
			// A null property value also counts as a database null, not just DBNull.Value.
			return ((o == null) || Convert.IsDBNull(o));
		}

		public override void Close()
		{
			try
			{
				// Any exception thrown while disposing the enumerator is swallowed.
				this._source.Dispose();
			}
			catch
			{
			}
		}

		public override int Depth
		{
			get
			{
				return 0;
			}
		}

		public override int FieldCount
		{
			get
			{
				return this._properties.Count;
			}
		}

		public override bool GetBoolean(int ordinal)
		{
			return ConvertUtilities.ChangeType<bool>(this.GetValue(ordinal));
		}

		public override byte GetByte(int ordinal)
		{
			return ConvertUtilities.ChangeType<byte>(this.GetValue(ordinal));
		}

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			byte[] value = ConvertUtilities.ChangeType<byte[]>(this.GetValue(ordinal));
			// A null buffer returns the full length so the caller can size one. Otherwise up to
			// length bytes are copied from dataOffset: with 10 bytes, offset 8 and length 5, this
			// copies 2 and returns 2.
			if (value == null)
			{
				return 0L;
			}
			if (buffer == null)
			{
				return value.Length;
			}
			if (dataOffset >= value.Length)
			{
				return 0L;
			}
			int n = Math.Min(length, value.Length - (int)dataOffset);
			Array.Copy(value, (int)dataOffset, buffer, bufferOffset, n);
			return n;
		}

		public override char GetChar(int ordinal)
		{
			return ConvertUtilities.ChangeType<char>(this.GetValue(ordinal));
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			string value = this.GetString(ordinal);
			if (value == null)
			{
				return 0L;
			}
			if (dataOffset >= value.Length)
			{
				return 0L;
			}
			// With "hello", offset 3 and length 10, n = min(10, 2) = 2, so "lo" is copied and 2 is
			// returned.
			int n = Math.Min(length, value.Length - (int)dataOffset);
			char[] c = value.ToCharArray((int)dataOffset, n);
			Array.Copy(c, 0, buffer, bufferOffset, c.Length);
			return c.Length;
		}

		public override string GetDataTypeName(int ordinal)
		{
			return this.GetProperty(ordinal).PropertyType.FullName;
		}

		public override DateTime GetDateTime(int ordinal)
		{
			return ConvertUtilities.ChangeType<DateTime>(this.GetValue(ordinal));
		}

		public override decimal GetDecimal(int ordinal)
		{
			return ConvertUtilities.ChangeType<decimal>(this.GetValue(ordinal));
		}

		public override double GetDouble(int ordinal)
		{
			return ConvertUtilities.ChangeType<double>(this.GetValue(ordinal));
		}

		public override System.Collections.IEnumerator GetEnumerator()
		{
			// This returns the same enumerator that Read advances, so iterating it also moves the
			// reader.
			return this._source;
		}

		public override Type GetFieldType(int ordinal)
		{
			return this.GetProperty(ordinal).PropertyType;
		}

		public override float GetFloat(int ordinal)
		{
			return ConvertUtilities.ChangeType<float>(this.GetValue(ordinal));
		}

		public override Guid GetGuid(int ordinal)
		{
			return ConvertUtilities.ChangeType<Guid>(this.GetValue(ordinal));
		}

		public override short GetInt16(int ordinal)
		{
			return ConvertUtilities.ChangeType<short>(this.GetValue(ordinal));
		}

		public override int GetInt32(int ordinal)
		{
			return ConvertUtilities.ChangeType<int>(this.GetValue(ordinal));
		}

		public override long GetInt64(int ordinal)
		{
			return ConvertUtilities.ChangeType<long>(this.GetValue(ordinal));
		}

		public override string GetName(int ordinal)
		{
			return this.GetProperty(ordinal).Name;
		}

		public override int GetOrdinal(string name)
		{
			// The search is linear and uses exact, case-sensitive matching. It returns -1 when no
			// name matches, which the string indexer turns into null.
			foreach (KeyValuePair<int, PropertyInfo> pair in this._properties)
			{
				if (pair.Value.Name == name)
				{
					return pair.Key;
				}
			}
			return -1;
		}

		public override string GetString(int ordinal)
		{
			return ConvertUtilities.ChangeType<string>(this.GetValue(ordinal));
		}

		public override object GetValue(int ordinal)
		{
			// Reads from the current item, which is only meaningful after Read has returned true.
			return this.GetProperty(ordinal).GetValue(this._source.Current, null);
		}

		public override int GetValues(object[] values)
		{
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}
			// Collects the current row in ordinal order. The values array must hold at least
			// FieldCount entries, because all of them are copied into it.
			object[] values2 = new object[this._properties.Count];
			for (int i = 0; i < values2.Length; i++)
			{
				values2[i] = this.GetValue(i);
			}
			Array.Copy(values2, values, values2.Length);
			return values.Length;
		}

		public override bool HasRows
		{
			get
			{
				return true;
			}
		}

		public override bool IsClosed
		{
			get
			{
				return false;
			}
		}

		public override bool NextResult()
		{
			return false;
		}

		public override int RecordsAffected
		{
			get
			{
				return 0;
			}
		}

		public override object this[string name]
		{
			get
			{
				int ordinal = this.GetOrdinal(name);
				if (ordinal < 0)
				{
					return null;
				}
				return this.GetValue(ordinal);
			}
		}

		public override object this[int ordinal]
		{
			get
			{
				return this.GetValue(ordinal);
			}
		}
	}
}
