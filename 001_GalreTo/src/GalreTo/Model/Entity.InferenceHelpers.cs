using System.Collections.Generic;
using System.Xml;
using GalreTo.Model.Common;

namespace GalreTo.Model
{
    /// <summary>
    /// Entity members the inference and the instances use: sort order counter, key lookups and the
    /// identity check.
    /// </summary>
    public sealed partial class Entity
    {
        /// <summary>
        /// Returns the sort order for the next property added without one and advances the counter
        /// by the project's sort order step.
        /// </summary>
        /// <summary>Attributes a derived property does not take from the base entity's property.</summary>
        internal static readonly string[] NotInheritableAttributes = { ModelAttributeNames.Name };

        /// <summary>The sort order of an entity's instances when it names none.</summary>
        internal const int DefaultInstancesSortOrder = 0;

        /// <summary>The assembly name that stands for the core library (System.String's).</summary>
        internal const string CoreClrAssemblyName = "mscorlib";

        /// <summary>The assembly name that stands for System.Uri's assembly.</summary>
        internal const string UriClrAssemblyName = "System";

        internal int GetNextPropertiesSortOrder()
        {
            int order = _propertySortOrder;
            _propertySortOrder += Project != null ? Project.DefaultSortOrderStep : ModelConstants.DefaultSortOrderStep;
            return order;
        }

        /// <summary>
        /// Gets the entity's first declared key property (the one a relation to the entity points
        /// at when it names none), or null.
        /// </summary>
        internal Property GetDefinedPropertyKey()
        {
            return KeyProperties.Count > 0 ? KeyProperties[0] : null;
        }

        /// <summary>
        /// Gets the key properties whose values make an instance's key.
        /// </summary>
        internal IEnumerable<Property> GetUnfinishedKeyProperties()
        {
            return KeyProperties;
        }

        /// <summary>
        /// Creates the collections an entity loaded from its element doesn't build in its
        /// constructor (interfaces and instances), before its children are loaded.
        /// </summary>
        internal void Construct()
        {
            if (this.Interfaces == null)
                this.Interfaces = new InterfaceCollection(this);
            if (this.Instances == null)
                this.Instances = new InstanceCollection(this);
        }

        /// <summary>
        /// An entity embedded into another one through a relation element: the properties of the
        /// target entity are copied into the host entity as <see cref="EmbeddedProperty"/> nodes,
        /// their names prefixed with <see cref="Namespace"/>; the embedding element is written once
        /// per save, under <see cref="EmbeddedName"/>.
        /// </summary>
        internal sealed class Embedding
        {
            internal readonly List<string> _properties = new List<string>();

            internal Embedding(Entity parent, XmlElement relationNode, string entity, int relationIndex)
            {
                Parent = parent;
                RelationNode = relationNode;
                EmbeddedEntity = relationNode;
                Entity = entity;
                RelationIndex = relationIndex;
                EmbeddedName = relationNode != null ? relationNode.LocalName : entity;
            }

            /// <summary>Gets the entity the properties are embedded into.</summary>
            public Entity Parent { get; private set; }

            /// <summary>Gets the relation element that declares the embedding.</summary>
            public XmlElement RelationNode { get; private set; }

            /// <summary>Gets the element written for the embedding.</summary>
            public XmlElement EmbeddedEntity { get; private set; }

            /// <summary>Gets the name of the embedded (target) entity.</summary>
            public string Entity { get; private set; }

            /// <summary>Gets the index the embedded properties are numbered from.</summary>
            public int RelationIndex { get; private set; }

            /// <summary>Gets the element name the embedding is written under.</summary>
            public string EmbeddedName { get; internal set; }

            /// <summary>Gets the prefix of the embedded properties' names.</summary>
            public string Namespace { get; internal set; }
        }

        /// <summary>
        /// Takes a message or snippet element found under one of the entity's properties: messages
        /// are read by the property's own message collection, snippets become methods of the entity.
        /// </summary>
        internal void LoadMessageElement(XmlElement element)
        {
            if (Node.GetNodeType(element, NodeType.Undefined) == NodeType.Snippet)
                HandleSnippetElement(element);
        }

        /// <summary>
        /// Gets the relations of all the entities derived from this one.
        /// </summary>
        internal IEnumerable<Relation> AllDescendantsRelations
        {
            get
            {
                List<Relation> relations = new List<Relation>();
                foreach (Entity descendant in AllDescendants)
                {
                    foreach (Relation relation in descendant.Relations)
                        relations.Add(relation);
                }
                return relations;
            }
        }

        /// <summary>
        /// Brings the entity's inference up to <paramref name="step"/> before its table is built.
        /// </summary>
        internal void RepairWrapperFromConfiguration(ImportStep step)
        {
            InferTypesStaticSteps(step);
        }

        /// <summary>
        /// The entity's table is built by Table.CreateFromEntity; nothing is prepared before it.
        /// </summary>
        internal void ManageWrapper()
        {
        }

        private void AddCollectionKeyProperty(Property property)
        {
            CollectionKeyProperty = property;
        }

        /// <summary>
        /// Reports an entity with more than one persistence identity property.
        /// </summary>
        private void InferIdentity()
        {
            Property identity = null;
            foreach (Property property in Properties)
            {
                if (!property.IsPersistenceIdentity)
                    continue;

                if (identity != null)
                {
                    Project.Throw(Project, new CodeFluentException(property, MessageFormatter.Format(Strings.GetString("EntityHasSeveralIdentities"), ClrFullTypeName, identity.Name, property.Name)));
                    return;
                }
                identity = property;
            }
        }
    }
}
