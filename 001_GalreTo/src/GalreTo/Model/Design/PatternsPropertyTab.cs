using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using GalreTo.Model.Design.Resources;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Represents the patterns property tab.
	/// </summary>
	public class PatternsPropertyTab : PropertyTab
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PatternsPropertyTab"/> class.
		/// </summary>
		public PatternsPropertyTab()
		{

        }

        /// <summary>
        /// Adds only the descriptors that target the given node type; a null source list adds
        /// nothing.
        /// </summary>
        private static void AddProperties(List<PropertyDescriptor> descriptors, NodeType nodeType, IEnumerable<Descriptor> originalDescriptors)
        {
            if (originalDescriptors == null)
                return;

            foreach (Descriptor d in originalDescriptors)
            {
                if (d.IsTarget(nodeType))
                    descriptors.Add(d.GetPropertyDescriptor(false));
            }
        }

        /// <summary>
        /// Gets the properties for a component with a specified context and an array of property attributes.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="component">The component.</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, System.Attribute[] attributes)
        {
            List<PropertyDescriptor> descriptors = new List<PropertyDescriptor>();

            // Without a context there is no project to read descriptors from, so the tab shows an
            // empty collection.
            if (context != null)
            {
                Project project = TypeNameEditor.GetProject(context);

                if (project != null)
                {
                    Node node = TypeNameEditor.GetNode(component);

                    if (node != null)
                    {
                        // Order in the grid follows insertion: project descriptors, then patterns,
                        // then producers and their sub-producers, then custom namespaces last.
                        AddProperties(descriptors, node.NodeType, project.Descriptors);

                        // patterns

                        foreach (Pattern pattern in project.Patterns)
                        {
                            AddProperties(descriptors, node.NodeType, pattern.Descriptors);
                        }

                        // generators

                        foreach (Producer generator in project.Producers)
                        {
                            // Producers whose instance does not implement IDescribable contribute
                            // nothing, but their sub-producers are still scanned.
                            IDescribable i = generator.Instance as IDescribable;
                            if (i != null)
                                AddProperties(descriptors, node.NodeType, i.Descriptors);

                            foreach (SubProducer subGenerator in generator.SubProducers)
                            {
                                i = subGenerator.Instance as IDescribable;
                                if (i != null)
                                    AddProperties(descriptors, node.NodeType, i.Descriptors);
                            }
                        }

                        // The custom namespaces entry may be null for a node, in which case it is
                        // left out.
                        PropertyDescriptor pd = Descriptor.GetCustomNamespacesPropertyDescriptor(node);
                        if (pd != null)
                            descriptors.Add(pd);
                    }
                }             
            }

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        /// <summary>
        /// Gets the properties for a component with an array of property attributes.
        /// </summary>
        /// <param name="component">Component</param>
        /// <param name="attributes">Attributes</param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(object component, System.Attribute[] attributes)
        {
            // Without a context this overload always returns an empty collection, because the
            // properties are only built when a context is present.
            return GetProperties(null, component, attributes);
        }

        /// <summary>
        /// Gets the name of the tab.
        /// </summary>
        /// <value>The name of the tab.</value>
        public override string TabName
        {
            get
            {
                return SR.PatternsPropertyTab;
            }
        }
    }
}
