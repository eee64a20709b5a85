/*
 * Maps between a design-time property set and a Rule whose Instance is a TypedObjectValidateRule.
 * Read and Write each handle the failure handler name, runtime visibility and messages themselves.
 * In between, they call the protected abstract Read or Write overload so a subclass can move its
 * own settings. Subclasses also supply the validation type and fill the failure code list. Both
 * public methods do nothing when the rule's Instance is not a TypedObjectValidateRule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Model.Rules;
using GalreTo.Model.Common.Design;
using System.Drawing.Design;
using System.Xml.Serialization;
using GalreTo.Runtime.Utilities;
using System.Xml;

namespace GalreTo.Model.Design.Rules
{
    public abstract class TypedObjectValidateRuleDescriptor : RuleDescriptor
    {
        public TypedObjectValidateRuleDescriptor()
        {
            Messages = new List<Message>();
            // Protected is the default, so Write leaves a new rule's visibility at its default
            // unless it is changed from this value.
            this.RuntimeVisibility = MemberVisibility.Protected;
        }

        /// <summary>
        /// Marked read-only for property editors; subclasses set it in their constructors, for
        /// example to their validator's assembly-qualified name.
        /// </summary>
        [ReadOnly(true)]
        [ModelLevel(ModelLevel.Runtime)]
        [Category("Implementation"), DisplayName("Runtime Type Name"), Description("The fully qualified runtime type name of the rule implementation class.")]
        public virtual string RuntimeTypeName
        {
            get;
            set;
        }
        [Category("User Interface")]
        [DisplayName("Failure Messages")]
        [Description("The messages used for validation exceptions. Messages names must match one of the corresponding rule failure codes.")]
        [ModelLevel(ModelLevel.Runtime)]
        public virtual List<Message> Messages
        {
            get;
            set;
        }

        public override void Read(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            // A rule whose Instance is some other type is left untouched, and the descriptor keeps
            // its constructor values.
            TypedObjectValidateRule vrule = rule.Instance as TypedObjectValidateRule;
            if (vrule == null)
                return;

            this.FailureHandlerTypeName = vrule.FailureHandlerTypeName;
            this.RuntimeVisibility = vrule.RuntimeVisibility;

            // Calls the protected abstract overload so the subclass reads its own settings from
            // the same rule, after the shared properties are copied.
            Read(vrule);

            // Messages come from the Rule itself, not from its Instance, and are appended to the
            // descriptor's list.
            foreach (Message message in rule.Messages)
                this.Messages.Add(message);
        }

        public override void Write(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            TypedObjectValidateRule vrule = rule.Instance as TypedObjectValidateRule;
            if (vrule == null)
                return;

            // An empty or null handler name clears a value already on the rule, so the default
            // handler is used.
            vrule.FailureHandlerTypeName = ConvertUtilities.Nullify(this.FailureHandlerTypeName, true);

            // Written whatever its value, so setting visibility back to Protected replaces a
            // non-default value already stored on the rule.
            vrule.RuntimeVisibility = this.RuntimeVisibility;

            Write(vrule);

            // Messages go into the Rule's own collection, and entries already on it stay there.
            foreach (Message message in this.Messages)
                rule.Messages.Add(message);
        }

        /// <summary>
        /// The setter is protected because each subclass fills this itself, for example with a
        /// comma-joined list of its validator's failure code names.
        /// </summary>
        [Category("Implementation")]
        [DisplayName("Failure Codes")]
        [ModelLevel(ModelLevel.Runtime)]
        [Description("The list of possible failure code for this validation rule. Failure code names can be used as the corresponding validation message Name property.")]
        public virtual string FailureCodes
        {
            get;
            protected set;
        }

        [Category("Implementation")]
        [DisplayName("Failure Handler Type Name")]
        [Description("The fully qualified runtime type name of the rule failure handler implementation class. An empty string means the default failure handler will be used.")]
        [ModelLevel(ModelLevel.Compiler)]
        [DefaultValue(null)]
        public virtual string FailureHandlerTypeName
        {
            get;
            set;
        }

        [Category("Implementation")]
        [DisplayName("Runtime Visibility")]
        [DefaultValue(MemberVisibility.Protected)]
        [Description("The visibility of the generated runtime type.")]
        [ModelLevel(ModelLevel.Compiler)]
        public virtual MemberVisibility RuntimeVisibility
        {
            get;
            set;
        }

        protected abstract void Write(TypedObjectValidateRule rule);
        protected abstract void Read(TypedObjectValidateRule rule);

        /// <summary>
        /// Each subclass returns the single validation type it describes, for example Url.
        /// </summary>
        protected abstract TypedObjectValidationType ValidationType
        {
            get;
        }
    }
}
