using System;
using System.CodeDom.Compiler;

using GalreTo.Model;
using GalreTo.Producers.Database;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.PostgreSQL
{
    /// <summary>
    /// A PostgreSQL script producer that produces technical runtime support code.
    /// </summary>
    public class PostgreSQLRuntimeSupportProducer : RuntimeSupportProducer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PostgreSQLRuntimeSupportProducer"/> class.
        /// </summary>
        /// <param name="producer">The related <see cref="PostgreSQLProducer"/>.</param>
        public PostgreSQLRuntimeSupportProducer(PostgreSQLProducer producer)
            : base(producer)
        {
        }

        /// <summary>
        /// Gets the <see cref="PostgreSQLProducer"/>.
        /// </summary>
        public new PostgreSQLProducer Producer
        {
            get { return (PostgreSQLProducer)base.Producer; }
        }

        /// <summary>
        /// Writes the script code.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/> to use.</param>
        /// <param name="subType">Type of the script, 'on members' or 'individually'.</param>
        /// <returns>true if code was produced, false otherwise.</returns>
        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            // Only the Create script carries these functions; for any other sub-type nothing
            // is written and false tells the caller no code was produced.
            if (subType != ScriptSubType.Create)
                return false;

            // create get guid function
            if (Producer.CreateGetGuidFunction)
            {
                // Binds the text-UUID generator straight to the uuid-ossp C library, so that
                // library must be installed on the server where the script runs.
                writer.WriteLine("CREATE OR REPLACE FUNCTION public.uuid_generate_v4()");
                writer.WriteLine("RETURNS uuid");
                writer.WriteLine("AS '$libdir/uuid-ossp', 'uuid_generate_v4'");
                writer.WriteLine("VOLATILE STRICT LANGUAGE C;");

                Producer.WriteBatchEnd(writer);
            }

            // create get binary guid function
            if (Producer.CreateGetBinaryGuidFunction)
            {
                writer.Write("CREATE OR REPLACE FUNCTION ");
                writer.Write(Producer.GetBinaryGuidFunction);
                writer.WriteLine(" RETURNS BYTEA AS $$");
                writer.Indent++;
                // A UUID cast to text has 36 characters; dropping the four hyphens leaves 32 hex
                // digits, which decode to a 16-byte BYTEA value.
                writer.WriteLine("SELECT DECODE(REPLACE(CAST(" + Producer.GetGuidFunction + " AS VARCHAR), '-', ''), 'hex');");
                writer.Indent--;
                writer.WriteLine("$$ LANGUAGE sql;");

                Producer.WriteBatchEnd(writer);
            }
            
            // True is returned even when both flags are off and only this blank line was written.
            writer.WriteLine();

            return true;
        }
    }
}
