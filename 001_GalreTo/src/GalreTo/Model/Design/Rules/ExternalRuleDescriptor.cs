using System;
using System.ComponentModel;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Base of the descriptors of rules run by an external engine (workflow, script, custom class); the engine is
    /// named by its runtime type name.
    /// </summary>
    public abstract class ExternalRuleDescriptor : RuleDescriptor
    {
        private string _engineTypeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalRuleDescriptor"/> class.
        /// </summary>
        protected ExternalRuleDescriptor()
        {
        }

        /// <summary>
        /// Gets or sets the runtime type name of the engine that runs the rule.
        /// </summary>
        [Category("Implementation")]
        [DisplayName("Engine Type Name")]
        [Description("The fully qualified runtime type name of the engine that runs the rule.")]
        public virtual string EngineTypeName
        {
            get { return _engineTypeName; }
            set { _engineTypeName = value; }
        }

        protected override string RuleTypeName
        {
            get { return "External"; }
        }

        public override void Read(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            string engine = XmlUtilities.GetAttribute<string>((XmlNode)rule.Element, "engineTypeName", null);
            if (engine != null)
                this.EngineTypeName = engine;
        }

        public override void Write(Rule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            if (!string.IsNullOrEmpty(this.EngineTypeName))
                XmlUtilities.SetAttribute((XmlNode)rule.Element, "engineTypeName", this.EngineTypeName);
        }
    }
}
