/*
 * Writes the PostgreSQL-specific SQL text for instance data scripts. Batches are wrapped in
 * anonymous code blocks. The full batch declares `_u` (current user) and `_rv` (row version)
 * variables before its body. Values are written as PostgreSQL literals, with casts where needed,
 * and procedure calls get comma-separated parameters. Each start method opens the block, and the
 * matching end method closes it in reverse order, so start and end calls must be paired.
 */
using System;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;

namespace GalreTo.Producers.PostgreSQL
{
	public class PostgreSQLInstancesProducer : InstancesProducer
	{
		public PostgreSQLInstancesProducer(PostgreSQLProducer producer) : base(producer)
		{
		}

		/// <summary>
		/// Casts the base producer back to the PostgreSQL type, so the base must hold the
		/// `PostgreSQLProducer` given to the constructor.
		/// </summary>
		public new PostgreSQLProducer Producer => (PostgreSQLProducer)base.Producer;

		public override void WriteBatchStart(IndentedTextWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// The DECLARE section is written between opening the anonymous block and the body's
			// begin, because PL/pgSQL requires declarations to precede BEGIN.
			this.Producer.ProceduresProducer.WriteBeginAnonymousBlock(writer);

			writer.WriteLine(@"DECLARE");
			writer.Indent++;
			// `_rv` is typed with the producer's row version type and is filled by
			// `WriteSelectRowVersion`.
			writer.WriteLine(@"_u VARCHAR = CURRENT_USER;");

			writer.Write(@"_rv ");
			writer.Write(this.Producer.RowVersionDataType);
			writer.WriteLine(@";");

			writer.Indent--;
			this.Producer.WriteBegin(writer);
		}

		public override void WriteBatchEnd(IndentedTextWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// Closes in the reverse order of `WriteBatchStart`, then lets the producer write its
			// batch terminator.
			this.Producer.WriteEnd(writer);
			this.Producer.ProceduresProducer.WriteEndAnonymousBlock(writer);
			this.Producer.WriteBatchEnd(writer);
		}

		public override void WriteRowsBatchStart(IndentedTextWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// Unlike `WriteBatchStart`, this writes no DECLARE section, so statements in a rows
			// batch cannot use `_u` or `_rv`.
			this.Producer.ProceduresProducer.WriteBeginAnonymousBlock(writer);
			this.Producer.WriteBegin(writer);
		}

		public override void WriteRowsBatchEnd(IndentedTextWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			this.Producer.WriteEnd(writer);
			this.Producer.ProceduresProducer.WriteEndAnonymousBlock(writer);
		}

		public override void WriteValue(IndentedTextWriter writer, InstanceValue instanceValue, object value, bool? unicode)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// Null and DBNull are handled by the base before any type-specific formatting or cast.
			if (value == null || Convert.IsDBNull(value))
			{
				base.WriteValue(writer, instanceValue, value, unicode);
				return;
			}

			if (instanceValue != null && instanceValue.Property != null && instanceValue.Property.Column != null)
			{
				// The column's data type is lowercased so "XML" or "xml" both match, and only that
				// type gets the `::xml` cast after the base literal.
				string tsqlDataType = this.Producer.GetDataType(instanceValue.Property.Column).ToLowerInvariant();
				switch (tsqlDataType)
				{
					case "xml":
						base.WriteValue(writer, instanceValue, value, unicode);
						writer.Write("::xml");
						return;
				}
			}

			if (value is bool)
			{
				// Booleans are written as bare TRUE/FALSE keywords, without quotes.
				writer.Write((bool)value ? "TRUE" : "FALSE");
				return;
			}

			if (value is Guid)
			{
				base.WriteValue(writer, instanceValue, value, unicode);
				writer.Write("::uuid");
				return;
			}

			if (value is DateTime)
			{
				// After normalizing, each date part is zero-padded. For example, year 5, month 3,
				// millisecond 7 give '0005-03-…' and '.007'.
				value = NormalizeValue(value);

				DateTime dt = (DateTime)value;
				writer.Write("'");

				writer.Write(dt.Year.ToString("D4"));
				writer.Write('-');
				writer.Write(dt.Month.ToString("D2"));
				writer.Write('-');
				writer.Write(dt.Day.ToString("D2"));
				writer.Write(' ');

				writer.Write(dt.Hour.ToString("D2"));
				writer.Write(':');
				writer.Write(dt.Minute.ToString("D2"));
				writer.Write(':');
				writer.Write(dt.Second.ToString("D2"));
				writer.Write('.');
				writer.Write(dt.Millisecond.ToString("D3"));

				writer.Write('\'');
				return;
			}

			if (value is TimeSpan)
			{
				TimeSpan ts = (TimeSpan)value;
				writer.Write("'");
				// For example, 1 day 2 h 3 min 4 s 5 ms is written as '1 days 2 hours 3 minutes 4
				// seconds 5 milliseconds'::interval.
				writer.Write(ts.Days);
				writer.Write(" days ");
				writer.Write(ts.Hours);
				writer.Write(" hours ");
				writer.Write(ts.Minutes);
				writer.Write(" minutes ");
				writer.Write(ts.Seconds);
				writer.Write(" seconds ");
				writer.Write(ts.Milliseconds);
				writer.Write(" milliseconds'");
				writer.Write("::interval");
				return;
			}

			// Any other type is formatted by the base.
			base.WriteValue(writer, instanceValue, value, unicode);
		}

		public override void WriteSelectRowVersion(IndentedTextWriter writer, Instance instance, Procedure procedure)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			if (procedure == null)
			{
				throw new ArgumentNullException(nameof(procedure));
			}

			// The procedure must have a table whose root table has a row version column; otherwise
			// this throws `ArgumentException`.
			if (procedure.Table == null || procedure.Table.RootTable.RowVersionColumn == null)
			{
				throw new ArgumentException(null, nameof(procedure));
			}

			// Clears `_rv`, then selects the root table's row version column into it, filtered by
			// the clause from `WriteSelectRowVersionWhere`.
			writer.WriteLine("SELECT NULL INTO _rv;");

			writer.Write("SELECT ");

			this.Producer.ProceduresProducer.WriteColumnName(writer, procedure.Table.RootTable.RowVersionColumn);
			writer.Write(" INTO _rv FROM ");
			this.Producer.TablesProducer.WriteTableName(writer, procedure.Table.RootTable);

			this.WriteSelectRowVersionWhere(writer, instance, procedure);

			writer.WriteLine(";");
		}

		public override void WriteProcedureCall(IndentedTextWriter writer, Entity entity, Procedure procedure, Instance instance)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			if (entity == null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			if (procedure == null)
			{
				throw new ArgumentNullException(nameof(procedure));
			}

			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			this.Producer.ProceduresProducer.WriteProcedureCallBegin(writer, procedure);

			int i = 0;
			Property lastProperty = null;
			object[] lastInstances = null;
			int lastInstanceIndex = -1;
			// Parameters are written in sorted order, with ", " before every one except the first.
			// The last* variables are passed by ref so that `WriteParameter` can carry state from
			// one parameter to the next within the same call.
			foreach (Parameter parameter in this.Producer.ProceduresProducer.SortParameterCollection(procedure.Parameters))
			{
				if (i > 0)
				{
					writer.Write(", ");
				}
				i++;
				this.WriteParameter(writer, entity, parameter, instance, ref lastProperty, ref lastInstances, ref lastInstanceIndex);
			}

			this.Producer.ProceduresProducer.WriteProcedureCallEnd(writer, procedure);
		}
	}
}
