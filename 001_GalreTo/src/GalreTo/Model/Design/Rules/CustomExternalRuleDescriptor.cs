/*
 * Declares a rule descriptor that adds only a public parameterless constructor, so all its
 * behaviour comes from ExternalRuleDescriptor.
 */
using GalreTo.Model.Rules;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Rules;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Describes "custom external" rule.
    /// </summary>
    public class CustomExternalRuleDescriptor : ExternalRuleDescriptor
    {
        public CustomExternalRuleDescriptor()
        {
        }
    }
}
