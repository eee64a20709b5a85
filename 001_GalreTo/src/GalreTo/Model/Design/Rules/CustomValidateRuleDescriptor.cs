/*
 * Describes a custom validation rule whose only setting is the CLR type name of the class that
 * implements it. Unlike the compare and email descriptors, the constructor sets no runtime type.
 * Read loads RuntimeTypeName from one attribute of the rule element, Write stores it back when it
 * is not null, and Validate reports an error while the name is empty.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;

using GalreTo.Model.Rules;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using SytaRa.License;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Describes "custom validate" rule.
    /// </summary>
    public class CustomValidateRuleDescriptor : TypedObjectValidateRuleDescriptor
    {
        /// <summary>
        /// Stays null until Read finds the attribute or a caller assigns a name.
        /// </summary>
        private string _typeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomValidateRuleDescriptor"/> class.
        /// </summary>
        public CustomValidateRuleDescriptor()
        {
        }

        protected override string RuleTypeName
        {
            get { return "CustomValidate"; }
        }

        protected override TypedObjectValidationType ValidationType
        {
            get { return TypedObjectValidationType.Custom; }
        }

        protected override void Read(TypedObjectValidateRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));
            if (rule.Rule == null)
                throw new ArgumentException(null, Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));

            // The default of null means an element without the attribute clears any earlier name
            // rather than keeping it.
            this.RuntimeTypeName = XmlUtilities.GetAttribute<string>((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2650, Assembly.GetExecutingAssembly()), null);
        }

        protected override void Write(TypedObjectValidateRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));
            if (rule.Rule == null)
                throw new ArgumentException(null, Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));

            // Only null is skipped; an empty string is still written as an empty attribute.
            if (this.RuntimeTypeName != null)
                XmlUtilities.SetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2650, Assembly.GetExecutingAssembly()), this.RuntimeTypeName);
        }

        /// <summary>
        /// The check runs when memberName is null or empty, meaning the whole object, or when it
        /// equals the one member name obtained from Handler; otherwise nothing is added.
        /// </summary>
        protected override void Validate(IList<string> errors, string memberName)
        {
            if (string.IsNullOrEmpty(memberName) || memberName == Handler.GetValue<string>(1224, Assembly.GetExecutingAssembly()))
            {
                // Failure is reported by adding a formatted message to errors rather than by
                // throwing, so the caller collects every problem.
                if (string.IsNullOrEmpty(this.RuntimeTypeName))
                    errors.Add(ValidationMessages.Format(Handler.GetValue<string>(1277, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1642, Assembly.GetExecutingAssembly())));
            }
        }

        /// <summary>
        /// Overrides the base property, and ReadOnly(false) lets the property grid edit it.
        /// </summary>
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Runtime Type Name")]
        [Category("Configuration")]
        [Description("Defines the CLR type name of the class that will implement the custom rule.")]
        [ReadOnly(false)]
        public override string RuntimeTypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }
    }
}
