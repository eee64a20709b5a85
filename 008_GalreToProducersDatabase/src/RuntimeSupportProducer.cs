using System.CodeDom.Compiler;

namespace GalreTo.Producers.Database
{
    /// <summary>
    /// Writes the runtime support script (helper functions the generated procedures call).
    /// The generic producer needs none; dialects override <see cref="SubDatabaseProducer.Write"/>.
    /// </summary>
    public class RuntimeSupportProducer : SubDatabaseProducer
    {
        public RuntimeSupportProducer(DatabaseProducer producer)
            : base(producer)
        {
        }

        public override ScriptType ScriptType
        {
            get
            {
                return ScriptType.RuntimeSupport;
            }
        }
    }
}
