/*
 * Writes T-SQL that adds or drops the foreign-key constraints of one table. For each constraint
 * that the shared SqlServerProducer says must be produced and that is a foreign key,
 * IsValidConstraint checks it first. A failing check raises a warning event and writes the warning
 * into the script as a SQL comment in place of the statement. A passing check leads to
 * ProduceForeignKey when adding, or to TableProducer.ProduceConstraintDrop when dropping.
 */
using System;
using GalreTo.Model.Persistence;
using System.Collections.Specialized;
using System.IO;

namespace GalreTo.Producers.SqlServer
{
	public class RelationProducer
	{
		/// <summary>
		/// Supplies the MustProduce filter, owner and constraint naming, the column limit and the
		/// channel for warning events.
		/// </summary>
		private readonly SqlServerProducer _sqlServerProducer;

		public RelationProducer(SqlServerProducer sqlServerProducer)
		{
			if (sqlServerProducer == null)
			{
				throw new ArgumentNullException("sqlServerProducer");
			}

			_sqlServerProducer = sqlServerProducer;
		}

		public virtual void ProduceRelationsAdd(TextWriter writer, Table table)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (table == null)
			{
				throw new ArgumentNullException("table");
			}

			foreach (Constraint constraint in table.Constraints)
			{
				if (_sqlServerProducer.MustProduce(constraint))
				{
					if (constraint.ConstraintType == ConstraintType.ForeignKey)
					{
						// A null result means the constraint passed; otherwise it holds the reason
						// it failed.
						string w = IsValidConstraint(constraint);

						if (w != null)
						{
							w += " It will not be created.";

							_sqlServerProducer._producer.OnInstanceProduction(this, GalreTo.Model.ProductionEventArgs.CreateWarningEvent(w, _sqlServerProducer.Producer.DisplayName));

							// The warning goes in as a block comment, so the script still runs and
							// shows why the constraint is absent.
							writer.WriteLine("/* WARNING: " + w + " */");
						}
						else
						{
							ProduceForeignKey(writer, constraint);
						}
					}
				}
			}
		}

		public virtual void ProduceRelationsDrop(TextWriter writer, Table table)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (table == null)
			{
				throw new ArgumentNullException("table");
			}

			foreach (Constraint constraint in table.Constraints)
			{
				if (_sqlServerProducer.MustProduce(constraint))
				{
					if (constraint.ConstraintType == ConstraintType.ForeignKey)
					{

						string w = IsValidConstraint(constraint);

						if (w != null)
						{
							w += " It will not be dropped.";

							_sqlServerProducer._producer.OnInstanceProduction(this, GalreTo.Model.ProductionEventArgs.CreateWarningEvent(w, _sqlServerProducer.Producer.DisplayName));

							writer.WriteLine("/* WARNING: " + w + " */");
						}
						else
						{
							// The drop statement needs both the table's owner and name and the
							// constraint's owner and name, which can differ.
							TableProducer.ProduceConstraintDrop(writer, _sqlServerProducer, SqlServerProducer.GetOwner(table), table.Name, SqlServerProducer.GetOwner(constraint), SqlServerProducer.GetConstraintName(constraint));
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when valid, otherwise the first problem found. The column count is checked
		/// before duplicates. For example, with a limit of 16, a constraint with 17 columns fails
		/// at once. Referenced columns A, B, A fail on the second A.
		/// </summary>
		private string IsValidConstraint(Constraint constraint)
		{
			if (constraint.Columns.Count > _sqlServerProducer.MaximumColumnsPerConstraint)
			{
				return "Two many columns (" + constraint.Columns.Count + " ) declared in constraint '" + constraint.DisplayName + "' (short name:" + constraint.ShortName + "). Maximum is configured at " + _sqlServerProducer.MaximumColumnsPerConstraint + " .";
			}

			// Used only as a set of referenced column names seen so far; the stored values stay
			// null.
			HybridDictionary nc = new HybridDictionary();

			foreach (Column column in constraint.ReferencedColumns)
			{
				if (nc.Contains(column.Name))
				{
					return "Column " + column.DisplayName + " is referenced more than once in constraint '" + constraint.DisplayName + "' (short name:" + constraint.ShortName + ").";
				}
				else
				{
					nc.Add(column.Name, null);
				}
			}

			return null;
		}

		protected virtual void ProduceForeignKey(TextWriter writer, Constraint constraint)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (constraint == null)
			{
				throw new ArgumentNullException("constraint");
			}

			// When it stays null, the concatenation below adds nothing, giving a plain ALTER
			// TABLE.
			string n = null;

			if (constraint.MustNotCheck)
			{
				n = " WITH NOCHECK";
			}

			writer.Write("ALTER TABLE [" + SqlServerProducer.GetOwner(constraint.Table) + "].[" + constraint.Table.Name + "]" + n + " ADD CONSTRAINT [" + SqlServerProducer.GetConstraintName(constraint) + "] FOREIGN KEY (");

			int ccount = 0;

			foreach (Column column in constraint.Columns)
			{
				// The comma goes before the line break, so a pair A, B comes out as a line for
				// [A], a line holding only the comma, then a line for [B].
				if (ccount > 0)
				{
					writer.Write(",");
				}

				ccount++;

				writer.WriteLine();

				writer.WriteLine(" [" + column.Name + "]");
			}

			writer.WriteLine(") REFERENCES [" + SqlServerProducer.GetOwner(constraint.ReferencedTable) + "].[" + constraint.ReferencedTable.Name + "](");

			ccount = 0;

			foreach (Column column in constraint.ReferencedColumns)
			{
				if (ccount > 0)
				{
					writer.Write(",");
				}

				ccount++;

				writer.WriteLine();
				writer.WriteLine(" [" + column.Name + "]");
			}

			// Reads an optional "hint" attribute from the constraint's XML elements; a non-null
			// result is appended after the closing parenthesis, separated by a space.
			string hint = GalreTo.Runtime.Utilities.ConvertUtilities.Nullify(Utilities.GetXmlAttribute<string>(constraint.Elements, "hint", null), true);

			if (hint != null)
			{
				hint = " " + hint;
			}

			writer.WriteLine(")" + hint);

			// WITH NOCHECK only skips checking rows already present; NOCHECK CONSTRAINT also
			// leaves the constraint disabled for later inserts and updates.
			if (constraint.MustNotCheck)
			{
				writer.WriteLine("ALTER TABLE [" + SqlServerProducer.GetOwner(constraint.Table) + "].[" + constraint.Table.Name + "] NOCHECK CONSTRAINT [" + SqlServerProducer.GetConstraintName(constraint) + "]");
			}
		}
	}
}
