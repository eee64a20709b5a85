using System;
using System.Data;
using System.Xml;
using GalreTo.Model.Persistence;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;

namespace GalreTo.Producers.Database.Oracle
{
	/// <summary>
	/// Represents a producer of <see cref="InstanceBatch"/>'s.
	/// </summary>
	public class OracleInstancesProducer : InstancesProducer
	{
		private bool _writingMetaData;

		/// <summary>
		/// Initializes a new instance of the <see cref="OracleInstancesProducer"/> class.
		/// </summary>
		/// <param name="producer">The instances producer.</param>
		public OracleInstancesProducer(OracleProducer producer)
			: base(producer)
		{
		}

		/// <summary>
		/// Gets the Oracle producer.
		/// </summary>
		public new OracleProducer Producer
		{
			get
			{
				return (OracleProducer)base.Producer;
			}
		}

		/// <summary>
		/// Writes the specified xml value.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="document">The document.</param>
		/// <param name="unicode">The unicode flag.</param>
		public override void WriteXmlValue(IndentedTextWriter writer, System.Xml.XmlDocument document, bool? unicode)
		{
			// A null document is passed to the base writer unwrapped, so it is not given the
			// XMLTYPE(...) constructor.
			if (document == null)
			{
				base.WriteXmlValue(writer, document, unicode);
				return;
			}

			writer.Write("XMLTYPE(");
			base.WriteXmlValue(writer, document, unicode);
			writer.Write(")");
		}

		/// <summary>
		/// Writes the specified array of bytes value.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="instanceValue">The instance value.</param>
		/// <param name="bytes">The array of bytes.</param>
		/// <param name="unicode">The unicode flag.</param>
		public override void WriteBlobValue(IndentedTextWriter writer, InstanceValue instanceValue, byte[] bytes, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (bytes == null)
			{
				writer.Write("NULL");
				return;
			}
			writer.Write('\'');
			writer.Write(ConvertUtilities.ToHexa(bytes));
			writer.Write('\'');
		}

		/// <summary>
		/// Writes the specified value when the type of the value is unknown or not supported.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="instanceValue">The instance value.</param>
		/// <param name="value">The value.</param>
		/// <param name="unicode">The Unicode flag.</param>
		public override void WriteUnknownTypeValue(IndentedTextWriter writer, InstanceValue instanceValue, object value, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (WriteBlob(writer, instanceValue, value, unicode))
				return;

			base.WriteUnknownTypeValue(writer, instanceValue, value, unicode);
		}

		/// <summary>
		/// Writes the value of a meta data.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="instanceValue">The value.</param>
		/// <param name="property">The property.</param>
		/// <param name="value">The value.</param>
		/// <exception cref="System.ArgumentNullException">The 
		/// 		<paramref name="writer"/> cannot be null.</exception>
		public override void WriteMetaDataValue(IndentedTextWriter writer, MetaDataInstanceValue instanceValue, MetaDataProperty property, object value)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (instanceValue == null)
				throw new ArgumentNullException("instanceValue");
			if (property == null)
				throw new ArgumentNullException("property");

			// The flag makes WriteBlob skip column-type formatting for everything written while
			// the base class emits this metadata value; the finally block clears it even if
			// writing throws.
			this._writingMetaData = true;

			try
			{
				base.WriteMetaDataValue(writer, instanceValue, property, value);
			}
			finally
			{
				this._writingMetaData = false;
			}
		}

		/// <summary>
		/// Writes the specified value when the type of the value is unknown or not supported.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="instanceValue">The instance value.</param>
		/// <param name="value">The value.</param>
		/// <param name="unicode">The Unicode flag.</param>
		public virtual bool WriteBlob(IndentedTextWriter writer, InstanceValue instanceValue, object value, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Metadata values never take the column-type path: while the flag is set, values go to
			// the base writers even if the property maps to a BLOB, RAW, CLOB or NCLOB column.
			// Only the first mapped column decides the Oracle type.
			if (!this._writingMetaData && instanceValue != null && instanceValue.Property != null && instanceValue.Property.Columns.Count > 0)
			{
				string type = this.Producer.GetDataType(instanceValue.Property.Columns[0]);

				if (type == "BLOB" || type == "RAW")
				{
					// A GUID in a BLOB or RAW column is written as its 16 bytes in hex, the same
					// form WriteValue uses for GUIDs in other columns.
					if (value is Guid)
					{
						WriteGuidValue(writer, instanceValue, (Guid)value, unicode);
						return true;
					}

					byte[] bytes = value as byte[];
					// Any value that is not already a byte array, including null, is serialized to
					// bytes first, so a BLOB or RAW column always gets a hex literal or NULL.
					if (bytes == null)
						bytes = GalreToPersistence.SerializeArrayOfBytesTypeObject(value, (value == null ? null : value.GetType()), PersistenceSerializationMode.Xml | PersistenceSerializationMode.ArrayOfBytes);

					// A BLOB column wraps the hex literal in TO_BLOB(...); a RAW column takes the
					// quoted hex string as it is.
					if (type == "BLOB")
						writer.Write("TO_BLOB(");
					WriteBlobValue(writer, instanceValue, bytes, unicode);
					if (type == "BLOB")
						writer.Write(")");
					return true;
				}

				if (type == "CLOB" || type == "NCLOB")
				{
					string s = value as string;
					// Non-string values for CLOB or NCLOB columns are serialized to a string, and
					// the result is escaped before it goes between the quotes.
					if (s == null)
						s = GalreToPersistence.SerializeStringTypeObject(value, (value == null ? null : value.GetType()), PersistenceSerializationMode.Xml | PersistenceSerializationMode.String);

					// The N prefix makes an NCLOB literal a national-character string.
					if (type == "NCLOB")
						writer.Write('N');
					writer.Write('\'');
					writer.Write(this.Producer.EscapeSql(s));
					writer.Write('\'');
					return true;
				}
			}

			// False tells the caller that no column-type handling applied and the value must still
			// be written by the normal path.
			return false;
		}

		/// <summary>
		/// Writes the specified GUID value.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="instanceValue">The instance value.</param>
		/// <param name="value">The value.</param>
		/// <param name="unicode">The Unicode flag.</param>
		public virtual void WriteGuidValue(IndentedTextWriter writer, InstanceValue instanceValue, Guid value, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// A GUID is written as Guid.ToByteArray() in hex. That byte order is not the same as
			// the order of the GUID's usual string form.
			WriteBlobValue(writer, instanceValue, value.ToByteArray(), unicode);
		}

		/// <summary>
		/// Gets the schema of the specified procedure.
		/// </summary>
		/// <param name="procedure">The procedure.</param>
		/// <returns></returns>
		public override string GetSchema(Procedure procedure)
		{
			if (procedure == null)
				throw new ArgumentNullException("procedure");

			// A package with no schema falls back to the producer's default schema.
			if (string.IsNullOrEmpty(procedure.Package.Schema))
				return this.Producer.DefaultSchema;
			return procedure.Package.Schema;
		}

		/// <summary>
		/// Writes the specified instance value.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="instanceValue">The instance value.</param>
		/// <param name="value">The value.</param>
		/// <param name="unicode">The Unicode flag.</param>
		public override void WriteValue(IndentedTextWriter writer, InstanceValue instanceValue, object value, bool? unicode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Null and DBNull skip every Oracle-specific branch, so a null never reaches
			// WriteBlob's serialization.
			if (value == null || Convert.IsDBNull(value))
			{
				base.WriteValue(writer, instanceValue, value, unicode);
				return;
			}

			// The column type is checked before the .NET type, so a BLOB, RAW, CLOB or NCLOB
			// column decides the literal form whatever the value's own type is.
			if (WriteBlob(writer, instanceValue, value, unicode))
				return;

			TypeCode tc = Type.GetTypeCode(value.GetType());

			switch (tc)
			{
				case TypeCode.Object:
					if (value is Guid)
					{
						WriteGuidValue(writer, instanceValue, (Guid)value, unicode);
						return;
					}
					break;
				// The date is normalized first and then written as an ANSI timestamp literal with
				// millisecond precision. For example, 5 March 2021 at 14:07:09.045 becomes
				// TIMESTAMP '2021-03-05 14:07:09.045'.
				case TypeCode.DateTime:
					value = this.NormalizeValue(value);
					DateTime date = (DateTime)value;
					writer.Write("TIMESTAMP '");
					writer.Write(date.Year.ToString("D4"));
					writer.Write('-');
					writer.Write(date.Month.ToString("D2"));
					writer.Write('-');
					writer.Write(date.Day.ToString("D2"));
					writer.Write(' ');
					writer.Write(date.Hour.ToString("D2"));
					writer.Write(':');
					writer.Write(date.Minute.ToString("D2"));
					writer.Write(':');
					writer.Write(date.Second.ToString("D2"));
					writer.Write('.');
					writer.Write(date.Millisecond.ToString("D3"));
					writer.Write('\'');
					return;
			}
			base.WriteValue(writer, instanceValue, value, unicode);
		}

		/// <summary>
		/// Writes the start of the batch.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> cannot be null.</exception>
		public override void WriteBatchStart(IndentedTextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Every batch is one anonymous PL/SQL block. "#_rv" has room for a 16-byte row
			// version, and one cursor variable is declared for each schema. WriteBatchEnd must
			// follow to close the block.
			writer.WriteLine("DECLARE");
			writer.Indent++;

			writer.WriteLine("\"#_rv\" RAW(16);");
			writer.WriteLine("\"#_u\" NVARCHAR2(64);");
			foreach (string s in this.Producer.AllSchemas)
			{
				writer.WriteLine("\"#_c_" + s + "\" " + this.Producer.ProceduresProducer.GetFullCursorTypeName(s) + ";");
			}
			writer.Indent--;
			writer.WriteLine("BEGIN");
			writer.Indent++;
		}

		/// <summary>
		/// Writes the end of batch.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> cannot be null.</exception>
		public override void WriteBatchEnd(IndentedTextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// This undoes the indent added after BEGIN in WriteBatchStart.
			writer.Indent--;
			writer.WriteLine("END;");
			this.Producer.WriteBatchEnd(writer);
		}

		/// <summary>
		/// Writes the select row version statement.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="instance">The instance.</param>
		/// <param name="procedure">The procedure.</param>
		public override void WriteSelectRowVersion(IndentedTextWriter writer, Instance instance, Procedure procedure)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (instance == null)
				throw new ArgumentNullException("instance");
			if (procedure == null)
				throw new ArgumentNullException("procedure");
			// A row-version select needs a table whose root table has a row-version column;
			// otherwise the procedure argument is rejected.
			if (procedure.Table == null || procedure.Table.RootTable.RowVersionColumn == null)
				throw new ArgumentException(null, "procedure");

			// "#_rv" is reset before each lookup so that a value from an earlier row cannot carry
			// over when this row is missing.
			writer.WriteLine("\"#_rv\" := NULL;");
			writer.WriteLine("BEGIN");
			writer.Indent++;
			writer.Write("SELECT ");
			this.Producer.ProceduresProducer.WriteColumnName(writer, procedure.Table.RootTable.RowVersionColumn);
			writer.Write(" INTO \"#_rv\" FROM ");
			this.Producer.TablesProducer.WriteTableName(writer, procedure.Table.RootTable);
			WriteSelectRowVersionWhere(writer, instance, procedure);
			writer.WriteLine(";");
			// If no row matches, NO_DATA_FOUND is swallowed and "#_rv" stays NULL, so the script
			// does not abort.
			writer.WriteLine("EXCEPTION WHEN NO_DATA_FOUND THEN NULL;");
			writer.Indent--;
			writer.WriteLine("END;");
		}

		/// <summary>
		/// Writes the specified variable name.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="name">The variable name.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer"/> cannot be null.</exception>
		public override void WriteVariable(IndentedTextWriter writer, string name)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Variables are emitted as quoted identifiers with a "#" prefix, matching the "#_rv"
			// and "#_u" names declared in the batch header.
			writer.Write("\"#");
			base.WriteVariable(writer, name);
			writer.Write("\"");
		}
	}
}
