using System;
using System.Collections;
using System.Configuration;
using GalreTo.Model;
using GalreTo.Modeler.Design.Producers;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Configuration
{
    /// <summary>
    /// A producer the modeler offers: its type is instantiated on demand by LoadInstance; a type
    /// that cannot be found gives an UnresolvedProducer. An entry with a codeDomSubProducer
    /// attribute is a sub producer of the code generation producers.
    /// </summary>
    public class ProducerDescriptorElement : DescriptorElement
    {
        [ConfigurationProperty("codeDomSubProducer", IsRequired = false)]
        public string CodeDomSubProducer
        {
            get { return (string)base["codeDomSubProducer"]; }
        }

        /// <summary>
        /// The instance made by LoadInstance, or null before.
        /// </summary>
        public object InternalInstance { get; private set; }

        public object Instance
        {
            get { return InternalInstance; }
        }

        public IProducer Producer
        {
            get { return InternalInstance as IProducer; }
        }

        /// <summary>
        /// Creates the producer; a licence failure in its constructor reaches the caller (wrapped
        /// by reflection).
        /// </summary>
        public void LoadInstance(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            Type type = string.IsNullOrEmpty(TypeName) ? null : AssemblyUtilities.GetType(TypeName, false);
            if (type == null)
            {
                UnresolvedProducer unresolved = new UnresolvedProducer();
                unresolved.Element = this;
                InternalInstance = unresolved;
                return;
            }

            InternalInstance = Activator.CreateInstance(type);
        }

        /// <summary>
        /// Initializes a code generation sub producer the way its parent producer does before
        /// producing (the parent must be initialized already).
        /// </summary>
        public static void Initialize(GalreTo.Model.SubProducer subProducer)
        {
            if (subProducer == null)
                throw new ArgumentNullException("subProducer");

            CodeDomBaseProducer parent = subProducer.Parent == null ? null : subProducer.Parent.Instance as CodeDomBaseProducer;
            if (parent == null)
                return;

            foreach (GalreTo.Producers.CodeDom.SubProducer codeDomSubProducer in parent.SubProducers)
            {
                if (codeDomSubProducer.ModelSubProducer != subProducer)
                    continue;

                if (parent.Context == null)
                {
                    parent.Context = new Hashtable();
                }
                codeDomSubProducer.Instance.Initialize(parent, codeDomSubProducer, parent.Context);
            }
        }
    }

    [ConfigurationCollection(typeof(ProducerDescriptorElement), AddItemName = "producerDescriptor", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ProducerDescriptorElementCollection : DescriptorElementCollection<ProducerDescriptorElement>
    {
        protected override string ElementName
        {
            get { return "producerDescriptor"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
    }
}
