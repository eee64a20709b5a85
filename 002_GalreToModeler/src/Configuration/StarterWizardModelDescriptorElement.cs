using System;
using System.Configuration;

namespace GalreTo.Modeler.Configuration
{
    /// <summary>
    /// A starter model: the model file (fileName) a new project is made from.
    /// </summary>
    public class StarterWizardModelDescriptorElement : DescriptorElement
    {
        [ConfigurationProperty("fileName", IsRequired = false)]
        public string FileName
        {
            get { return (string)base["fileName"]; }
        }
    }

    [ConfigurationCollection(typeof(StarterWizardModelDescriptorElement), AddItemName = "starterWizardModelDescriptor", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class StarterWizardModelDescriptorElementCollection : DescriptorElementCollection<StarterWizardModelDescriptorElement>
    {
        protected override string ElementName
        {
            get { return "starterWizardModelDescriptor"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
    }
}
