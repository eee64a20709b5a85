/*
 * Holds Instance objects for a project or an entity, and converts between the collection and XML
 * fragments of value elements. The XML constructor wraps each top-level element of the fragment in
 * a new "instance" element owned by the entity's document, and adds it with project events
 * switched off until all are added. UpYnm goes the other way, writing key property values out as a
 * flat fragment. Sorting compares a data binder path under Values.Eval, and attaching an instance
 * gives it the project's default instances part when one is set.
 */
using System;
using GalreTo.Runtime;
using System.Xml;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Model
{
	#region InstanceCollection

    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class InstanceCollection : ChildNodeCollection<Instance>
    {
        private Project _project;

        /// <summary>
        /// Gets the entity keys of the instances, separated by the entity key separator.
        /// </summary>
        internal string ToKeysString()
        {
            // The separator goes only between keys, so an empty collection yields an empty string
            // and keys A and B yield A, the separator, then B.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (Instance instance in this)
            {
                if (sb.Length > 0)
                    sb.Append(GalreTo.Runtime.GalreToConfiguration.EntityKeySeparator);
                sb.Append(instance.EntityKey);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same as <see cref="ToKeysString"/> (the text a type converter shows for the collection).
        /// </summary>
        internal string ToKeyString()
        {
            return ToKeysString();
        }
        private Property _parentProperty;

        #region Constructors

        internal InstanceCollection(Project project)
            : base(null)
        {
            _project = project;
        }

        internal InstanceCollection(Entity entity)
            : base(entity)
        {
        }

		/// <summary>
		/// Initializes a new instance collection from XML values.
		/// </summary>
		/// <param name="parent">The parent property.</param>
        /// <param name="entity">The parent entity.</param>
        /// <param name="values">The values as XML elements.</param>
        internal InstanceCollection(Property parent, Entity entity, string values)
            : base(null)
        {
            ParentProperty = parent;

            // With no values the collection stays empty, but ParentProperty is still set.
            if (values == null)
                return;

            XmlDocument document;

            document = new XmlDocument();
			// A root element is loaded first so the values string, which may hold several sibling
			// elements, can be parsed as its inner XML; a multi-root fragment cannot be loaded as
			// a document on its own.
			document.LoadXml("<value>1</value>");
            document.FirstChild.InnerXml = values;

            // events are disabled while instance values are added
            bool eventsOn = entity.Project.EventsOn;
            // The prior setting is kept and restored in the finally block, so an exception while
            // adding cannot leave project events switched off.
            entity.Project.EventsOn = false;
            try
            {
                foreach (XmlNode node in document.FirstChild.ChildNodes)
                {
                    XmlElement value;

                    // Nodes must be imported before they can join the entity's document; the
                    // as-cast yields null for text or whitespace nodes, which are skipped below.
                    value = entity.Element.OwnerDocument.ImportNode(node, true) as XmlElement;
                    if (value != null)
                    {
                        XmlElement instance;
                        Instance iii;

						instance = entity.Element.OwnerDocument.CreateElement("instance");
                        instance.AppendChild(value);

                        iii = new Instance(entity, 0, instance, false, true);
                        Add(iii);
                    }
                }
            }
            finally
            {
                entity.Project.EventsOn = eventsOn;
            }
        }
        #endregion

        protected override SortableBindingCollection<Instance, string> CloneEmptyCollection()
        {
            // The cast picks the entity constructor, since a bare null would match both
            // single-argument constructors.
            return new InstanceCollection((Entity)null);
        }

        public void SortByValues(string propertyName)
        {
            SortByValues(propertyName, ListSortDirection.Ascending);
        }

        public void SortByValues(string propertyName, ListSortDirection direction)
        {
            // For propertyName "Name" the comparer reads each instance through the path
            // "Values.Eval.Name".
            Sort(new DataBinderComparer<Instance>("Values.Eval." + propertyName, direction));
        }

        #region Public Properties

        /// <summary>
        /// Gets the parent property if this instance collection is associated to a a property with 
        /// <see cref="PropertyType.Instance"/> type.
        /// </summary>
        public Property ParentProperty
        {
            get
            {
                return _parentProperty;
            }
            private set
            {
                _parentProperty = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gathers the key values of every instance into one flat fragment, skipping values without
        /// a property or with a non-key property; two instances with key Id values 1 and 2 give
        /// "&lt;Id&gt;1&lt;/Id&gt;&lt;Id&gt;2&lt;/Id&gt;", and an empty collection gives an empty
        /// string.
        /// </summary>
        internal string UpYnm()
        {
            XmlDocument values;

            values = new XmlDocument();
			values.LoadXml("<value></value>");

            foreach (Instance instance in this)
            {
                foreach (InstanceValue value in instance.Values)
                {
                    if (value.Property != null)
                    {
                        if (value.Property.IsKey)
                        {
                            XmlElement element;

                            element = values.CreateElement(value.Property.Name);
                            element.InnerText = value.Value;
                            values.DocumentElement.AppendChild(element);
                        }
                    }
                }
            }

            return values.DocumentElement.InnerXml;
        }

        protected override void AttachingToCollection(Instance instance)
        {
            if (instance == null)
            {
                // The null check runs before the base attach so a null never reaches the base
                // collection logic.
                throw new ArgumentNullException("instance");
            }
            base.AttachingToCollection(instance);
            
            // assign the project's default instances part
            if (Parent != null && Parent.Project != null && Parent.Project.DefaultInstancesPart != null)
            {
                instance.Part = Parent.Project.DefaultInstancesPart;
            }
        }

        #endregion
    }

	#endregion
}
