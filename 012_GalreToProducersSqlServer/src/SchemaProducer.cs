/*
 * Writes a SQL Server script that creates a schema only if it does not exist, then ends the batch
 * with GO. The owning producer's target version picks the form: with the Sql2000 flag the schema
 * becomes a role via sp_addrole, otherwise a CREATE SCHEMA statement.
 */
#region Usings

using System;
using System.Runtime;
using System.IO;
using System.Xml.Serialization;
#endregion

namespace GalreTo.Producers.SqlServer
{
	#region SchemaProducer

	public class SchemaProducer
	{
		private readonly SqlServerProducer _sqlServerProducer;

		public SchemaProducer(SqlServerProducer sqlServerProducer)
		{
			if (sqlServerProducer == null)
				throw new ArgumentNullException("sqlServerProducer");
			this._sqlServerProducer = sqlServerProducer;
		}

		public void ProduceCreate(TextWriter writer, GalreTo.Model.Schema schema)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (schema == null)
				throw new ArgumentNullException("schema");
			string name = SqlServerProducer.GetSchemaName(schema);
			// A masked flag test, so any target value that includes Sql2000 among other flags
			// still takes the role path.
			if ((_sqlServerProducer.TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000)
				writer.WriteLine("IF NOT EXISTS (select * from sysusers where name = N'" + name + "' and (issqlrole = 1 or isapprole = 1)) EXEC sp_addrole @rolename='" + name + "', @ownername='" + SqlServerProducer.GetOwner(schema) + "'");
			else
				writer.WriteLine("IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = N'" + name + "') EXEC('CREATE SCHEMA [" + name + "] AUTHORIZATION [" + SqlServerProducer.GetOwner(schema) + "]');");
			writer.WriteLine("GO");
		}
	}
	#endregion
}
