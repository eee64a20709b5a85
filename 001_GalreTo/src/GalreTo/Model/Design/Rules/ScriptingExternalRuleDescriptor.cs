/*
 * Describes an external rule whose engine type is pinned to ScriptingRule.
 */
using GalreTo.Model.Rules;
using GalreTo.Runtime.Rules;
using System.ComponentModel;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Design.Rules
{
	public class ScriptingExternalRuleDescriptor : ExternalRuleDescriptor
	{
		public ScriptingExternalRuleDescriptor()
            : base()
		{

		}

        [ReadOnly(true)]
        public override string EngineTypeName
        {
            get { return typeof(ScriptingRule).AssemblyQualifiedName; }
            // Assignments are discarded, so the engine type name stays the assembly-qualified name
            // of ScriptingRule.
            set { }
        }		
	}
}
