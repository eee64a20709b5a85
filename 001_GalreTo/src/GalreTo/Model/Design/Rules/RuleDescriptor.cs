using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Base of the rule descriptors shown in the new-rule dialog: the grid edits the descriptor, which is then
    /// written to a new rule element added to the chosen node.
    /// </summary>
    public abstract class RuleDescriptor : IDataErrorInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RuleDescriptor"/> class.
        /// </summary>
        protected RuleDescriptor()
        {
        }

        /// <summary>
        /// Gets the errors of a rule instance: a rule without its element or runtime type name.
        /// </summary>
        public static IEnumerable<string> ValidateRule(GalreTo.Model.Rules.BaseRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");

            if (rule.Rule == null)
                yield return "the rule has no model element";
            else if (rule.RuntimeTypeName == null)
                yield return "the rule has no runtime type name";
        }

        /// <summary>
        /// Gets or sets the project the rule is created in.
        /// </summary>
        [Browsable(false)]
        public Project Project { get; set; }

        /// <summary>
        /// Gets the type name written in the new rule element.
        /// </summary>
        protected abstract string RuleTypeName { get; }

        /// <summary>
        /// Reads the descriptor's values from an existing rule.
        /// </summary>
        public abstract void Read(Rule rule);

        /// <summary>
        /// Writes the descriptor's values to a rule.
        /// </summary>
        public abstract void Write(Rule rule);

        /// <summary>
        /// Adds the errors of a member, or of all members when memberName is null or empty.
        /// </summary>
        protected virtual void Validate(IList<string> errors, string memberName)
        {
        }

        /// <summary>
        /// Creates the rule element under the parent node, adds the rule to the node's rules and writes the
        /// descriptor's values to it.
        /// </summary>
        public virtual Rule AddToParent(Node parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            IRuleCollectionNode holder = parent as IRuleCollectionNode;
            if (holder == null || parent.Element == null)
                throw new ArgumentException(null, "parent");

            XmlElement element = parent.Element.OwnerDocument.CreateElement("rule", parent.Element.NamespaceURI);
            XmlUtilities.SetAttribute(element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), this.RuleTypeName);
            parent.Element.AppendChild(element);

            Rule rule = new Rule(parent, holder.Rules.Count, element);
            holder.Rules.Add(rule);
            this.Write(rule);
            return rule;
        }

        private string GetErrors(string memberName)
        {
            List<string> errors = new List<string>();
            this.Validate(errors, memberName);
            if (errors.Count == 0)
                return null;

            return string.Join(Environment.NewLine, errors.ToArray());
        }

        string IDataErrorInfo.Error
        {
            get { return this.GetErrors(null); }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get { return this.GetErrors(columnName); }
        }
    }
}
