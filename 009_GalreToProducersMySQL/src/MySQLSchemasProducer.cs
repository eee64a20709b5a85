/*
 * Writes the create script for a model schema as a MySQL database, since MySQL treats schemas as
 * databases; the name comes from the base GetFullName and is quoted by the producer's
 * EscapeIdentifier.
 */
using System;
using System.CodeDom.Compiler;

using GalreTo.Model;
using GalreTo.Producers.Database;

namespace GalreTo.Producers.MySQL
{
	public class MySQLSchemasProducer : SchemasProducer
	{
		public MySQLSchemasProducer(MySQLProducer mysqlProducer) : base(mysqlProducer)
		{

        }

        public MySQLProducer Producer
        {
            get { return (MySQLProducer)base.Producer; }
        }

        public override void WriteCreate(IndentedTextWriter writer, Schema schema)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            // IF NOT EXISTS lets the script run again against a server that already has the
            // database.
            writer.Write("CREATE DATABASE IF NOT EXISTS ");
            writer.Write(Producer.EscapeIdentifier(GetFullName(schema)));
            writer.WriteLine(";");
            writer.WriteLine();
        }
	}
}
