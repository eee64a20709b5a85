using System;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Database;
using GalreTo.Producers.Database;

namespace GalreTo.Producers.MySQL
{
	/// <summary>
	/// Converts UML tables to MySQL tables.
	/// </summary>
	public class MySQLTablesProducer : TablesProducer
	{
		/// <summary>
		/// Creates a new <see cref="MySQLTablesProducer"/> instance.
		/// </summary>
		/// <param name="mysqlProducer">The owner <see cref="MySQLProducer"/>.</param>
		public MySQLTablesProducer(MySQLProducer mysqlProducer)
			: base(mysqlProducer)
		{
		}

		/// <summary>
		/// Gets the owner <see cref="MySQLProducer"/>.
		/// </summary>
		public new MySQLProducer Producer
		{
			// The cast holds because the only constructor hands a MySQLProducer to the base.
			get { return (MySQLProducer)base.Producer; }
		}

		/// <summary>
		/// Gets the full name of the table that reference points to.
		/// </summary>
		/// <param name="table">The table reference.</param>
		/// <returns>The table name.</returns>
		public override string GetFullName(TableRef table)
		{
			// The whole name built by the base is escaped as one identifier.
			return Producer.EscapeIdentifier(base.GetFullName(table));
		}

		/// <summary>
		/// Gets the full name of a table.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <remarks>MySQL only uses one namespace.</remarks>
		public override string GetFullName(Table table)
		{
			if (table == null)
				throw new ArgumentNullException("table");

			string owner;

			// When schemas are not produced, every table goes under DefaultSchema, whatever owner
			// the model gives it.
			if (Producer.MustProduceSchemas)
			{
				// A table with no owner of its own falls back to DefaultSchema.
				owner = GetOwner(table) ?? Producer.DefaultSchema;
			}
			else
			{
				owner = Producer.DefaultSchema;
			}

			// Owner and name are escaped one at a time and joined afterwards, so the dot is never
			// inside either escaped part.
			owner = Producer.EscapeIdentifier(owner);
			string name = Producer.EscapeIdentifier(table.FullName);

			return owner + '.' + name;
		}

		/// <summary>
		/// Gets the full name of a constraint.
		/// </summary>
		/// <param name="constraint">The constraint.</param>
		/// <returns>The constraint name.</returns>
		public override string GetFullName(Constraint constraint)
		{
			if (constraint == null)
				throw new ArgumentNullException("constraint");

			return Producer.EscapeIdentifier(base.GetFullName(constraint));
		}

		/// <summary>
		/// Writes the table drop statement.
		/// </summary>
		/// <param name="writer">The output writer.</param>
		/// <param name="table">The table.</param>
		public override void WriteDrop(IndentedTextWriter writer, Table table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (table == null)
				throw new ArgumentNullException("table");

			// IF EXISTS lets the drop script run even when the table has not been created yet.
			string drop = "DROP TABLE IF EXISTS " + GetFullName(table) + ";";
			writer.WriteLine(drop);

			// Each drop ends its own batch, so the next statement starts a new one.
			Producer.WriteBatchEnd(writer);
		}

		/// <summary>
		/// Writes the default value for the column.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="column">The column.</param>
		public override void WriteColumnDefaultValue(IndentedTextWriter writer, Column column)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (column == null)
				throw new ArgumentNullException("column");

			// A null default writes nothing. An empty result from GetDefaultValue also writes
			// nothing.
			if (column.DefaultValue == null)
				return;

			string defaultValue = GetDefaultValue(column);

			if (!String.IsNullOrEmpty(defaultValue))
			{
				writer.Write(" DEFAULT " + defaultValue);
			}
		}

		/// <summary>
		/// Gets the default value for the column.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns>The default value, or <c>null</c>.</returns>
		public virtual string GetDefaultValue(Column column)
		{
			if (column == null)
				throw new ArgumentNullException("column");

			string defaultValue = Producer.GetDefaultValue(column);

			// A default equal to Producer.GetDateFunction comes back as null, so no DEFAULT clause
			// is written for it.
			if (defaultValue == Producer.GetDateFunction)
				return null;

			return defaultValue;
		}

		/// <summary>
		/// Gets the data base type with the size part.
		/// </summary>
		/// <param name="column">Column.</param>
		/// <returns>Sized data type.</returns>
		public virtual string GetSizedDataType(Column column)
		{
			if (column == null)
				throw new ArgumentNullException("column");

			return Producer.GetSizedDataType(Producer.GetDataType(column), Producer.GetSize(column));
		}

		/// <summary>
		/// Writes a column.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="column">The column.</param>
		public override void WriteColumn(IndentedTextWriter writer, Column column)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (column == null)
				throw new ArgumentNullException("column");

			// When WriteComputedText returns true, the column text is complete and none of the
			// clauses below are added.
			if (WriteComputedText(writer, column))
				return;

			string columnName = Producer.EscapeIdentifier(column.Name);

			// Clause order is name, type, charset and collation, NULL or NOT NULL, AUTO_INCREMENT,
			// then DEFAULT. MySQL expects CHARACTER SET and COLLATE right after the data type.
			Producer.ProceduresProducer.WriteColumnName(writer, columnName);
			writer.Write(" ");
			writer.Write(GetSizedDataType(column));

			WriteCharacterSetAndCollation(writer, column);

			if (column.IsNullable)
			{
				writer.Write(" NULL");
			}
			else
			{
				writer.Write(" NOT NULL");
			}

			if (Producer.IsIdentity(column))
			{
				writer.Write(" AUTO_INCREMENT");
			}
			WriteColumnDefaultValue(writer, column);
		}

		/// <summary>
		/// Writes the table footer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="table">The table.</param>
		public override void WriteFooter(IndentedTextWriter writer, Table table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (table == null)
				throw new ArgumentNullException("table");

			// Closes the column list. The engine, charset and collation follow the parenthesis as
			// table options, before the semicolon.
			writer.Write(")");
			WriteEngine(writer, table);
			WriteCharacterSetAndCollation(writer, table);
			writer.WriteLine(";");
			// Removes one indent level, so that level must have been raised once for this table
			// before the columns were written.
			writer.Indent--;

			Producer.WriteBatchEnd(writer);
		}

		/// <summary>
		/// Writes the table engine.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="table">The table.</param>
		public virtual void WriteEngine(IndentedTextWriter writer, Table table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// GetStorageEngineName already falls back to DefaultStorageEngine. InnoDB is used only
			// when that is empty too, or when the table is null.
			string engine = GetStorageEngineName(table);

			if (String.IsNullOrEmpty(engine))
				engine = "InnoDB";

			writer.Write(" ENGINE = {0}", engine);
		}

		/// <summary>
		/// Writes character set and collation.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="column">The column.</param>
		public virtual void WriteCharacterSetAndCollation(IndentedTextWriter writer, Column column)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (column == null)
				throw new ArgumentNullException("column");

			WriteCharacterSet(writer, column);
			WriteCollate(writer, column);
		}

		/// <summary>
		/// Writes character set and collation.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="table">The table.</param>
		public virtual void WriteCharacterSetAndCollation(IndentedTextWriter writer, Table table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (table == null)
				throw new ArgumentNullException("table");

			WriteCharacterSet(writer, table);
			WriteCollate(writer, table);
		}

		/// <summary>
		/// Writes the charset.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="charset">The charset.</param>
		public virtual void WriteCharacterSet(IndentedTextWriter writer, string charset)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (charset == null)
				throw new ArgumentNullException("charset");

			// The charset is written unquoted, so it must be a bare name.
			writer.Write(" CHARACTER SET " + charset);
		}

		/// <summary>
		/// Writes the charset.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="column">The column.</param>
		public virtual void WriteCharacterSet(IndentedTextWriter writer, Column column)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (column == null)
				throw new ArgumentNullException("column");

			string charset = GetCharsetName(column);

			if (!String.IsNullOrEmpty(charset))
				WriteCharacterSet(writer, charset);
		}

		/// <summary>
		/// Writes the charset.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="table">The table.</param>
		public virtual void WriteCharacterSet(IndentedTextWriter writer, Table table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (table == null)
				throw new ArgumentNullException("table");

			string charset = GetCharsetName(table);

			if (!String.IsNullOrEmpty(charset))
				WriteCharacterSet(writer, charset);
		}

		/// <summary>
		/// Writes the collate.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="collation">The collation.</param>
		public virtual void WriteCollate(IndentedTextWriter writer, string collation)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Null or empty writes nothing, whereas WriteCharacterSet with a string throws on
			// null.
			if (!String.IsNullOrEmpty(collation))
			{
				writer.Write(" COLLATE " + collation);
			}
		}

		/// <summary>
		/// Writes the collate.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="column">The column.</param>
		public virtual void WriteCollate(IndentedTextWriter writer, Column column)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (column == null)
				throw new ArgumentNullException("column");

			string name = GetCollationName(column);

			if (!String.IsNullOrEmpty(name))
				WriteCollate(writer, name);
		}

		/// <summary>
		/// Writes the collate.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="table">The table.</param>
		public void WriteCollate(IndentedTextWriter writer, Table table)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (table == null)
				throw new ArgumentNullException("table");

			string collationName = GetCollationName(table);

			if (!String.IsNullOrEmpty(collationName))
				WriteCollate(writer, collationName);
		}

		/// <summary>
		/// Gets whether the given property can have a charset or a collation.
		/// </summary>
		/// <param name="property">The property.</param>
		/// <returns><c>true</c> if the given property can have a charset or a collation, <c>false</c> otherwise.</returns>
		public static bool CanHaveCharsetAndCollation(Property property)
		{
			// A null property gives false, so the column lookups return null before they touch the
			// property.
			if (property == null)
				return false;

			// Only string types take a charset or collation. Numeric, date and binary columns
			// never get either clause.
			switch (property.DbType)
			{
				case System.Data.DbType.AnsiString:
				case System.Data.DbType.String:
				case System.Data.DbType.AnsiStringFixedLength:
				case System.Data.DbType.StringFixedLength:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the collation name.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns>The collation name, or null.</returns>
		public virtual string GetCollationName(Column column)
		{
			if (column == null)
				throw new ArgumentNullException("column");

			// KeyProperty takes precedence over Property.
			Property property = column.KeyProperty ?? column.Property;

			if (!CanHaveCharsetAndCollation(property))
				return null;

			if (property == null)
				return GetCollationName(column.Table);

			// Only the property's own attribute is read here, with null as the default. No
			// table-level collation is used as a fallback.
			return Producer.GetXmlAttribute<string>(property, "collationName", null);
		}

		/// <summary>
		/// Gets the collation name.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <returns>The collation name, or null.</returns>
		public virtual string GetCollationName(Table table)
		{
			if (table == null)
				return null;

			// A table attribute overrides the project-wide defaultCollationName. When both are
			// absent the result is null and no COLLATE is written.
			string defaultCollationName = Producer.GetXmlAttribute<string>(table.Database.Project.Element, "defaultCollationName", null);
			return Producer.GetXmlAttribute<string>(table, "defaultCollationName", defaultCollationName);
		}

		/// <summary>
		/// Gets the charset name.
		/// </summary>
		/// <param name="column">The column.</param>
		/// <returns>The charset name, or null.</returns>
		public virtual string GetCharsetName(Column column)
		{
			if (column == null)
				throw new ArgumentNullException("column");

			Property property = column.KeyProperty ?? column.Property;

			if (!CanHaveCharsetAndCollation(property))
				return null;

			// Unicode persistence always gives "utf8" and ignores any charsetName set on the
			// property.
			if (property.IsPersistenceUnicode)
				return "utf8";

			return Producer.GetXmlAttribute<string>(property, "charsetName", null);
		}

		/// <summary>
		/// Gets the charset name.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <returns>The charset name, or null.</returns>
		public virtual string GetCharsetName(Table table)
		{
			if (table == null)
				return null;

			// A table attribute overrides the project-wide defaultCharsetName. When both are
			// absent the result is null and no CHARACTER SET is written.
			string defaultCharsetName = Producer.GetXmlAttribute<string>(table.Database.Project.Element, "defaultCharsetName", null);
			return Producer.GetXmlAttribute<string>(table, "defaultCharsetName", defaultCharsetName);
		}

		/// <summary>
		/// Gets the storage engine name.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <returns>The storage engine defined on the table, or <see cref="MySQLProducer.DefaultStorageEngine"/> if this table has no specific engine.</returns>
		public virtual string GetStorageEngineName(Table table)
		{
			if (table == null)
				return null;

			// An empty attribute counts as missing and falls back to DefaultStorageEngine.
			string engine = Producer.GetXmlAttribute<string>(table, "storageEngine", null);

			if (String.IsNullOrEmpty(engine))
			{
				return Producer.DefaultStorageEngine;
			}

			return engine;
		}

		/// <summary>
		/// Writes the table script.
		/// </summary>
		/// <param name="writer">The output writer.</param>
		/// <param name="subType">The script sub type.</param>
		/// <returns>True if some script was output, else false.</returns>
		public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Written ahead of every table script, even when base.Write outputs nothing and
			// returns false.
			Producer.WriteDisableForeignKeyChecks(writer);

			return base.Write(writer, subType);
		}
	}
}
