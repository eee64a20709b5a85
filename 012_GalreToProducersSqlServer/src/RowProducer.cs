/*
 * Writes an upsert script for the rows declared on a table. Each row becomes an UPDATE that sets
 * its non-key cells and matches on its key cells. It is followed by an INSERT of all cells that
 * runs only when the UPDATE touched no row. Cell values are rendered by
 * InstanceProducer.ProduceValue with the shared producer.
 */
using System;
using GalreTo.Model.Persistence;
using System.IO;

namespace GalreTo.Producers.SqlServer
{
	public class RowProducer
	{
		private readonly SqlServerProducer _sqlServerProducer;

		public RowProducer(SqlServerProducer sqlServerProducer)
		{
			if (sqlServerProducer == null)
			{
				throw new ArgumentNullException("sqlServerProducer");
			}

			_sqlServerProducer = sqlServerProducer;
		}

		public void ProduceRows(TextWriter writer, Table table)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (table == null)
			{
				throw new ArgumentNullException("table");
			}

			// Counts rows only so the error for a row without keys can say which one it is.
			int rowIndex = 0;

			foreach (Row row in table.Rows)
			{
				// With no key cells the WHERE clause would be empty, and the UPDATE could not
				// match a single row.
				if (row.KeyCells.Count == 0)
				{
					throw new GalreToSqlServerProducerException(Resources.SR.GetString("noKeyCell", rowIndex, table.Name));
				}

				writer.Write("UPDATE ");
				writer.Write(SqlServerProducer.GetOwnerPrefix(table));
				writer.Write(table.Name);
				writer.Write(" SET ");

				// Reused below as a "first item already written" flag for each separated list.
				bool insertFirstComma = false;

				// Key cells are left out of SET because they only select the row. If every cell is
				// a key, the first key cell is assigned to itself so SET is never empty.
				foreach (Cell cell in row.Cells)
				{
					if (!cell.IsKey)
					{
						if (insertFirstComma)
						{
							writer.Write(',');
						}
						else
						{
							insertFirstComma = true;
						}

						writer.Write("[");
						writer.Write(cell.Name);
						writer.Write("] = ");

						InstanceProducer.ProduceValue(_sqlServerProducer, writer, null, cell.Value, true);
					}
				}

				if (!insertFirstComma)
				{
					foreach (Cell keyCell in row.KeyCells)
					{
						writer.Write("[");
						writer.Write(keyCell.Name);
						writer.Write("] = [");
						writer.Write(keyCell.Name);
						writer.Write("]");
						break;
					}
				}

				writer.Write(" WHERE ");

				insertFirstComma = false;

				foreach (Cell cell in row.KeyCells)
				{
					if (insertFirstComma)
					{
						writer.Write(" AND ");
					}
					else
					{
						insertFirstComma = true;
					}

					writer.Write("[");
					writer.Write(cell.Name);
					writer.Write("] = ");

					InstanceProducer.ProduceValue(_sqlServerProducer, writer, null, cell.Value, true);
				}

				writer.WriteLine();

				// @@ROWCOUNT here reflects the UPDATE just above. Unlike SET, the INSERT lists key
				// cells too: a row with key Id = 1 and Name 'x' yields an UPDATE of Name where Id
				// matches, then an INSERT of both Id and Name.
				writer.Write("IF (@@ROWCOUNT = 0) INSERT INTO ");
				writer.Write(SqlServerProducer.GetOwnerPrefix(table));
				writer.Write(table.Name);
				writer.Write(" (");

				insertFirstComma = false;

				foreach (Cell cell in row.Cells)
				{
					if (insertFirstComma)
					{
						writer.Write(',');
					}
					else
					{
						insertFirstComma = true;
					}

					writer.Write("[");
					writer.Write(cell.Name);
					writer.Write("]");
				}

				writer.Write(") VALUES (");

				insertFirstComma = false;

				foreach (Cell cell in row.Cells)
				{
					if (insertFirstComma)
					{
						writer.Write(',');
					}
					else
					{
						insertFirstComma = true;
					}

					InstanceProducer.ProduceValue(_sqlServerProducer, writer, null, cell.Value, true);
				}

				writer.Write(")");

				writer.WriteLine();

				rowIndex++;
			}
		}
	}
}
