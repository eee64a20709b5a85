using System.CodeDom.Compiler;

using GalreTo.Producers.Database;
using GalreTo.Runtime.Database.Management;

namespace GalreTo.Producers.MySQL
{
	public class MySQLRuntimeSupportProducer : RuntimeSupportProducer
	{
		public MySQLRuntimeSupportProducer(MySQLProducer producer) : base(producer)
		{

		}

        public MySQLProducer Producer
        {
            get { return (MySQLProducer)base.Producer; }
        }

        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            // The helper function is written only in the Create script.
            if(subType!=ScriptSubType.Create)
            {
                return false;
            }

            // We don't have the right to call the CF_BINARY_UUID from all the schemas.
            // To permit GetGuidFunction to produce any script content without schema encapsulation, we create the function in each schema.

            foreach(string schema in Producer.AllSchemas)
            {
                writer.Write("DROP FUNCTION IF EXISTS ");
                writer.Write(Producer.EscapeIdentifier(schema));
                writer.WriteLine(".`CF_BINARY_UUID`;");

                writer.WriteLine();
                writer.Write("CREATE FUNCTION ");
                writer.Write(Producer.EscapeIdentifier(schema));
                writer.WriteLine(".`CF_BINARY_UUID`() RETURNS BINARY(16) DETERMINISTIC");
                writer.Indent++;
                writer.WriteLine("BEGIN");
                writer.Indent++;
                // Removes the dashes from the textual UUID and unhexes it into 16 bytes, which
                // matches the BINARY(16) return type.
                writer.WriteLine("RETURN UNHEX(REPLACE(UUID(), '-',''));");
                writer.Indent--;
                writer.WriteLine("END;");
                writer.Indent--;
                Producer.WriteBatchEnd(writer);

                // When schemas are not produced, only the first schema, which is always the
                // default one, gets the function, so this loop runs only once.
                if(!Producer.MustProduceSchemas)
                {
                    break;
                }
            }

            return true;
        }
	}
}
