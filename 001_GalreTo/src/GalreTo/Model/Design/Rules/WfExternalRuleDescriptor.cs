/*
 * Fixes the engine type of an external rule to a single workflow method type name.
 */
using GalreTo.Runtime.Rules;
#region

using GalreTo.Model;
using GalreTo.Model.Design.Rules;
using System.ComponentModel;

#endregion

namespace GalreTo.Model.Design.Rules
{
    public class WfExternalRuleDescriptor : ExternalRuleDescriptor
	{
        public WfExternalRuleDescriptor()
        {
        }

        [ReadOnly( true )]
        public override string EngineTypeName 
        {
            get
            {
                return "CodeFluent.Runtime.Rules.WfMethod";
            }
            // Assignments are ignored, so the name cannot be changed.
            set { }
        }
    }
}
