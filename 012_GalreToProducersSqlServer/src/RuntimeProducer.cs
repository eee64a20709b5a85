/*
 * Writes the support script that the generated database code relies on, with each object in its
 * own batch ended by GO. It can first re-register a server error message for concurrency failures.
 * It then drops and recreates the cf_quotename, cf_SplitString and cf_modelVersion functions.
 * Flags in the shared producer's TargetVersion and ProductionFlags choose between variants.
 */
using System;
using System.IO;
using GalreTo.Model;
using GalreTo.Producers.SqlServer.Resources;

namespace GalreTo.Producers.SqlServer
{
	public class RuntimeProducer
	{
		private readonly SqlServerProducer _sqlServerProducer;

		public RuntimeProducer(SqlServerProducer sqlServerProducer)
		{
			if (sqlServerProducer == null)
			{
				throw new ArgumentNullException("sqlServerProducer");
			}

			_sqlServerProducer = sqlServerProducer;
		}

		private Project Project
		{
			get
			{
				return _sqlServerProducer.Project;
			}
		}

		public void ProduceSupport(TextWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			writer.WriteLine();

			// Skipped when the SqlAzure bit is set or runtime messages are turned off. Any
			// existing message is dropped first because sp_addmessage fails for a number that
			// already exists unless asked to replace it.
			if ((_sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) != TargetVersion.SqlAzure && _sqlServerProducer.AddRuntimeMessages)
			{
				writer.WriteLine("DECLARE @error int");
				writer.WriteLine("SELECT @error = error FROM master..sysmessages where error = " + Project.PersistenceConcurrencyErrorNumber);
				writer.WriteLine("IF @@ROWCOUNT = 1 EXEC sp_dropmessage @msgnum = " + Project.PersistenceConcurrencyErrorNumber + ", @lang = 'us_english'");
				writer.WriteLine("EXEC sp_addmessage @msgnum = " + Project.PersistenceConcurrencyErrorNumber + ", @severity = 16, @msgtext = 'Concurrency error in procedure %s', @lang = 'us_english'");
				writer.WriteLine("GO");
				writer.WriteLine();
			}

			string m, s;

			// m sizes the input and s the result and locals. With the Sql2000 bit the lengths are
			// fixed: a 1998-character input made only of quotes doubles to 3996, plus two wrapping
			// quotes, making 3998, which fits in 4000.
			if ((_sqlServerProducer.TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000)
			{
				m = "1998";
				s = "4000";
			}
			else
			{
				m = "max";
				s = "max";
			}

			// CREATE FUNCTION must start its own batch, hence the GO after the conditional drop.
			writer.WriteLine("IF  EXISTS (SELECT * FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'FUNCTION' AND ROUTINE_NAME = 'cf_quotename')");
			writer.WriteLine("DROP FUNCTION [dbo].[cf_quotename]");
			writer.WriteLine("GO");
			writer.WriteLine("CREATE FUNCTION [dbo].[cf_quotename](@s nvarchar(" + m + ")) RETURNS nvarchar(" + s + ") AS");
			writer.WriteLine("BEGIN");
			writer.WriteLine("  DECLARE @r nvarchar(" + s + "), @c  char(1)");
			// @c holds one single quote, so O'Neil becomes 'O''Neil'.
			writer.WriteLine("  SELECT @c = ''''");
			writer.WriteLine("  SELECT @r = replace(@s, @c, @c + @c)");
			writer.WriteLine("  RETURN (@c + @r + @c)");
			writer.WriteLine("END");
			writer.WriteLine("GO");
			writer.WriteLine();

			writer.WriteLine("IF  EXISTS (SELECT * FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'FUNCTION' AND ROUTINE_NAME = 'cf_SplitString')");
			writer.WriteLine("DROP FUNCTION [dbo].[cf_SplitString]");
			writer.WriteLine("GO");

			// The Sql2000 variant takes no separator argument; it declares @c itself below. Other
			// targets pass the separator as the second parameter.
			if ((_sqlServerProducer.TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000)
			{
				writer.WriteLine("CREATE FUNCTION [dbo].[cf_SplitString](@s nvarchar(" + s + ")) RETURNS @t TABLE (Item nvarchar(" + s + ")) AS");
			}
			else
			{
				writer.WriteLine("CREATE FUNCTION [dbo].[cf_SplitString](@s nvarchar(" + s + "), @c nchar) RETURNS @t TABLE (Item nvarchar(" + s + ")) AS");
			}

			writer.WriteLine("BEGIN");
			// A NULL input returns an empty table.
			writer.WriteLine("  IF @s IS NULL RETURN");

			writer.WriteLine("  DECLARE @p int, @current int");
			writer.WriteLine("  SET @current = 1");

			if ((_sqlServerProducer.TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000)
			{
				writer.WriteLine("  DECLARE @c nchar");
				// The separator setting is written into the script verbatim, so it must already be
				// a valid T-SQL expression.
				writer.WriteLine("  SELECT @c = " + _sqlServerProducer.SplitStringSeparator);
			}

			// Each found separator emits the text before it, so 'a,,b' gives 'a', '' and 'b'. Text
			// after the last separator is emitted only if non-empty, so 'a,b,' gives just 'a' and
			// 'b'.
			writer.WriteLine("  WHILE (1 = 1)");
			writer.WriteLine("  BEGIN");
			writer.WriteLine("      SET @p = charindex(@c, @s, @current)");
			writer.WriteLine("      IF (@p = 0)");
			writer.WriteLine("      BEGIN");
			writer.WriteLine("          IF ((LEN(@s) - @current + 1) > 0)");
			writer.WriteLine("          BEGIN");
			writer.WriteLine("              INSERT INTO @t VALUES(substring(@s, @current, LEN(@s) - @current + 1))");
			writer.WriteLine("          END");

			writer.WriteLine("          RETURN");
			writer.WriteLine("      END");
			writer.WriteLine("      ELSE");
			writer.WriteLine("      BEGIN");
			writer.WriteLine("          INSERT INTO @t VALUES(substring(@s, @current, @p - @current))");
			writer.WriteLine("          SET @current = @p + 1");
			writer.WriteLine("      END");

			writer.WriteLine("  END");

			writer.WriteLine("  RETURN");
			writer.WriteLine("END");
			writer.WriteLine("GO");
			writer.WriteLine();

			writer.WriteLine("IF  EXISTS (SELECT * FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'FUNCTION' AND ROUTINE_NAME = 'cf_modelVersion')");
			writer.WriteLine("DROP FUNCTION [dbo].[cf_modelVersion]");
			writer.WriteLine("GO");
			writer.WriteLine("CREATE FUNCTION [dbo].[cf_modelVersion]() RETURNS int AS");
			writer.WriteLine("BEGIN");

			// With DoNotProduceModelVersion set the function returns 0; otherwise it returns the
			// project's model checksum cast to int.
			if ((_sqlServerProducer.ProductionFlags & ProductionFlags.DoNotProduceModelVersion) == ProductionFlags.DoNotProduceModelVersion)
			{
				writer.WriteLine("  RETURN 0");
			}
			else
			{
				writer.WriteLine("  RETURN " + (int)((Node)Project).ModelCheckSum);
			}

			writer.WriteLine("END");
			writer.WriteLine("GO");
			writer.WriteLine();
		}
	}
}
