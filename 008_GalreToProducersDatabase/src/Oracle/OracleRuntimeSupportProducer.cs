using System;
using System.CodeDom.Compiler;

namespace GalreTo.Producers.Database.Oracle
{
    /// <summary>
    /// Writes the runtime package of every schema: it declares the ref cursor type that the
    /// generated procedures return their rows through.
    /// </summary>
    public class OracleRuntimeSupportProducer : RuntimeSupportProducer
    {
        /// <summary>
        /// The name of the cursor type declared in the runtime package.
        /// </summary>
        public const string CursorTypeName = "#Cursor";

        public OracleRuntimeSupportProducer(OracleProducer producer)
            : base(producer)
        {
        }

        public new OracleProducer Producer
        {
            get
            {
                return (OracleProducer)base.Producer;
            }
        }

        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (subType != ScriptSubType.Create)
                return false;

            foreach (string schema in Producer.AllSchemas)
            {
                writer.WriteLine("CREATE OR REPLACE PACKAGE " + Producer.EscapeIdentifier(schema) + "." + Producer.EscapeIdentifier(Producer.RuntimePackageName) + " AS");
                writer.Indent++;
                writer.WriteLine("TYPE " + Producer.EscapeIdentifier(CursorTypeName) + " IS REF CURSOR;");
                writer.Indent--;
                writer.WriteLine("END;");
                Producer.WriteBatchEnd(writer);
            }
            return true;
        }
    }
}
