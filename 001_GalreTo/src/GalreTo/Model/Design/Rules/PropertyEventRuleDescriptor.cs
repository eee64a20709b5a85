/*
 * Moves a property event rule's event type and method name between the new-rule dialog's grid and
 * the rule's PropertyEventRule instance. Read copies both values into the descriptor, and Write
 * copies them back; the base AddToParent calls Write after creating the rule element. Both throw
 * on a null rule and do nothing when the instance is not a PropertyEventRule.
 */
using System;
using System.ComponentModel;
using GalreTo.Model.Rules;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Descriptor of a rule that calls a method on an event of property (the new-rule dialog sets the event).
    /// </summary>
    public class PropertyEventRuleDescriptor : RuleDescriptor
    {
        public PropertyEventRuleDescriptor()
        {
        }

        protected override string RuleTypeName
        {
            // AddToParent writes this short class name, not the full name, into the new rule
            // element.
            get { return typeof(PropertyEventRule).Name; }
        }

        [Category("Configuration")]
        [DisplayName("Event Type")]
        [Description("The event that runs the rule.")]
        public PropertyEventType EventType { get; set; }

        [Category("Configuration")]
        [DisplayName("Method Name")]
        [Description("The name of the method the rule calls; empty keeps the default name.")]
        [DefaultValue(null)]
        public string MethodName { get; set; }

        public override void Read(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            PropertyEventRule eventRule = rule.Instance as PropertyEventRule;
            if (eventRule == null)
                return;

            this.EventType = eventRule.EventType;
            this.MethodName = eventRule.MethodName;
        }

        public override void Write(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            PropertyEventRule eventRule = rule.Instance as PropertyEventRule;
            if (eventRule == null)
                return;

            eventRule.EventType = this.EventType;
            // A null or empty name leaves the instance's current method name as it is.
            if (!string.IsNullOrEmpty(this.MethodName))
                eventRule.MethodName = this.MethodName;
        }
    }
}
