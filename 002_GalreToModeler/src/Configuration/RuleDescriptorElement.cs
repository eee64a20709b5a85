using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing.Design;
using GalreTo.Model;
using GalreTo.Model.Design.Rules;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Configuration
{
    /// <summary>
    /// The kinds of model nodes a custom rule applies to.
    /// </summary>
    [Flags]
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum RuleTarget
    {
        None = 0,
        Entity = 0x1,
        Collection = 0x2,
        Method = 0x4,
        Project = 0x8,
        Property = 0x10,
    }

    /// <summary>
    /// A custom rule the new rule dialog offers under its category and targets; LoadInstance makes
    /// the rule descriptor from the type name.
    /// </summary>
    public class RuleDescriptorElement : DescriptorElement
    {
        [ConfigurationProperty("targets", IsRequired = false, DefaultValue = RuleTarget.None)]
        public RuleTarget Targets
        {
            get { return (RuleTarget)base["targets"]; }
        }

        public RuleDescriptor Instance { get; private set; }

        public void LoadInstance(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            Type type = AssemblyUtilities.GetType(TypeName, true);
            Instance = (RuleDescriptor)Activator.CreateInstance(type);
            Instance.Project = project;
        }
    }

    [ConfigurationCollection(typeof(RuleDescriptorElement), AddItemName = "ruleDescriptor", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class RuleDescriptorElementCollection : DescriptorElementCollection<RuleDescriptorElement>
    {
        protected override string ElementName
        {
            get { return "ruleDescriptor"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
    }
}
