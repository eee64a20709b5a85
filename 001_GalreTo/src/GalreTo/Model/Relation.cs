using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a relation between a property of an entity and a property of a related entity.
    /// A relation and its symmetric relation (the same link seen from the other side) are kept
    /// together, so removing or persisting one side can reach the other.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Relation : IKeyable<string>, IDisplayNamedObject, IEquivalent<Relation>, INodeInfo, IComponentNameObject
    {
        private readonly Property _property;
        private readonly Property _relatedProperty;
        private readonly XmlElement[] _elements;
        private readonly bool _mustPersistenceEnforce;
        private RelationType _relationType;
        private RelationOrigin _relationOrigin;
        private Relation _symmetricRelation;
        private Relation _parentRelation;
        private Relation _linkedRelation;
        private Table _table;
        private string _persistenceName;
        private ConstraintCollection _constraints;

        /// <summary>
        /// The UI type name read from the foreign property, else from the property.
        /// </summary>
        internal string uiTypeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="Relation"/> class.
        /// </summary>
        /// <param name="property">The property that declares the relation.</param>
        /// <param name="relatedProperty">The property on the related entity.</param>
        /// <param name="relationType">The relation multiplicity.</param>
        /// <param name="mustPersistenceEnforce">Whether the persistence layer enforces the relation.</param>
        /// <param name="elements">The model elements the relation was declared by.</param>
        public Relation(Property property, Property relatedProperty, RelationType relationType, bool mustPersistenceEnforce, XmlElement[] elements)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            if (relatedProperty == null)
                throw new ArgumentNullException("relatedProperty");

            _property = property;
            _relatedProperty = relatedProperty;
            _relationType = relationType;
            _mustPersistenceEnforce = mustPersistenceEnforce;
            _elements = elements ?? new XmlElement[0];
        }

        /// <summary>
        /// Occurs when the key changed.
        /// </summary>
        public event EventHandler<KeyChangedEventArgs<string>> KeyChanged;

        /// <summary>
        /// Gets the property that declares the relation.
        /// </summary>
        public Property Property
        {
            get { return _property; }
        }

        /// <summary>
        /// Gets the property on the related entity.
        /// </summary>
        public Property RelatedProperty
        {
            get { return _relatedProperty; }
        }

        /// <summary>
        /// Gets the entity that declares the relation.
        /// </summary>
        public Entity Entity
        {
            get { return _property.Entity; }
        }

        /// <summary>
        /// Gets the related entity.
        /// </summary>
        public Entity RelatedEntity
        {
            get { return _relatedProperty.Entity; }
        }

        /// <summary>
        /// Gets the relation multiplicity.
        /// </summary>
        public RelationType RelationType
        {
            get { return _relationType; }
        }

        /// <summary>
        /// Gets the way the relation came into the model.
        /// </summary>
        public RelationOrigin RelationOrigin
        {
            get { return _relationOrigin; }
        }

        /// <summary>
        /// Gets a value indicating whether the persistence layer enforces the relation.
        /// </summary>
        public bool MustPersistenceEnforce
        {
            get { return _mustPersistenceEnforce; }
        }

        /// <summary>
        /// Gets the model elements the relation was declared by (zero, one or two).
        /// </summary>
        [Browsable(false)]
        public XmlElement[] Elements
        {
            get { return _elements; }
        }

        /// <summary>
        /// Gets the same link seen from the related entity, or null when none was made.
        /// </summary>
        [Browsable(false)]
        public Relation SymmetricRelation
        {
            get { return _symmetricRelation; }
        }

        /// <summary>
        /// Gets the relation this indirect relation was derived from, or null.
        /// </summary>
        [Browsable(false)]
        public Relation ParentRelation
        {
            get { return _parentRelation; }
            internal set { _parentRelation = value; }
        }

        /// <summary>
        /// Gets the other relation that shares the many-to-many table with this one, or null.
        /// </summary>
        [Browsable(false)]
        public Relation LinkedRelation
        {
            get { return _linkedRelation; }
            internal set { _linkedRelation = value; }
        }

        /// <summary>
        /// Gets the table that stores a many-to-many relation, or null.
        /// </summary>
        [Browsable(false)]
        public Table Table
        {
            get { return _table; }
            internal set { _table = value; }
        }

        /// <summary>
        /// Gets the persistence schema of the relation, which is the declaring entity's.
        /// </summary>
        public string Schema
        {
            get { return Entity != null ? Entity.Schema : null; }
        }

        /// <summary>
        /// Gets or sets the procedure that saves a many-to-many relation.
        /// </summary>
        [Browsable(false)]
        public Procedure SaveProcedure { get; set; }

        /// <summary>
        /// Gets or sets the procedure that deletes a many-to-many relation.
        /// </summary>
        [Browsable(false)]
        public Procedure DeleteProcedure { get; set; }

        /// <summary>
        /// Gets the constraints that implement the relation.
        /// </summary>
        [Browsable(false)]
        public ConstraintCollection Constraints
        {
            get
            {
                if (_constraints == null)
                {
                    _constraints = new ConstraintCollection(null);
                }
                return _constraints;
            }
        }

        /// <summary>
        /// Gets or sets the persistence name. Unless set (from the model's constraint name), it is
        /// made of both ends, in an order that does not depend on the side, so a many-to-many
        /// relation and its symmetric relation share it.
        /// </summary>
        public string PersistenceName
        {
            get
            {
                if (_persistenceName != null)
                    return _persistenceName;

                if (_symmetricRelation != null && _symmetricRelation._persistenceName != null)
                    return _symmetricRelation._persistenceName;

                string left = Entity.Name + "_" + Property.Name;
                string right = RelatedEntity.Name + "_" + RelatedProperty.Name;
                if (_relationType == RelationType.ManyToMany && string.CompareOrdinal(left, right) > 0)
                {
                    return right + "_" + left;
                }
                return left + "_" + right;
            }
            set
            {
                _persistenceName = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the persistence name was given rather than made.
        /// </summary>
        public bool PersistenceNameSpecified
        {
            get { return _persistenceName != null; }
        }

        /// <summary>
        /// Gets the short constraint name given in the model, or null.
        /// </summary>
        public string ConstraintShortName { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether both ends are the same entity.
        /// </summary>
        public bool IsSelf
        {
            get { return Entity != null && Entity.IsEquivalent(RelatedEntity); }
        }

        /// <summary>
        /// Gets a value indicating whether both ends are persistent.
        /// </summary>
        public bool IsPersistent
        {
            get
            {
                return Entity != null && RelatedEntity != null && Entity.IsPersistent && RelatedEntity.IsPersistent
                    && Property.IsPersistent && (RelatedProperty.IsUnspecified || RelatedProperty.IsPersistent);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the two ends are persisted in different stores.
        /// </summary>
        public bool IsCrossStore
        {
            get
            {
                return Entity != null && RelatedEntity != null && Entity.Store != null && RelatedEntity.Store != null
                    && !Entity.Store.IsEquivalent(RelatedEntity.Store);
            }
        }

        /// <summary>
        /// Gets a value indicating whether a one-to-one relation must keep the related row in step:
        /// that is when both ends are declared and both are persistent.
        /// </summary>
        public bool MustSynchronize
        {
            get
            {
                return _relationType == RelationType.OneToOne && !RelatedProperty.IsUnspecified && IsPersistent;
            }
        }

        /// <summary>
        /// Gets the full name of the relation, which is also its key.
        /// </summary>
        public string FullName
        {
            get
            {
                return Entity.ClrFullTypeName + "." + Property.Name + ":" + _relationType + ":" + RelatedEntity.ClrFullTypeName + "." + RelatedProperty.Name;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return Entity.Name + "." + Property.Name + " " + _relationType + " " + RelatedEntity.Name + "." + RelatedProperty.Name;
            }
        }

        /// <summary>
        /// Gets the name the model gives the relation (its constraint name), or null.
        /// </summary>
        [Browsable(false)]
        public string Name
        {
            get { return _persistenceName; }
        }

        string IComponentNameObject.ComponentName
        {
            get { return DisplayName; }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key
        {
            get { return FullName; }
        }

        /// <summary>
        /// Determines whether the relation links the same properties with the same multiplicity.
        /// </summary>
        public bool IsEquivalent(Relation relation)
        {
            if (relation == null)
                return false;

            if (ReferenceEquals(this, relation))
                return true;

            return _relationType == relation._relationType
                && Property.IsEquivalent(relation.Property)
                && RelatedProperty.IsEquivalent(relation.RelatedProperty);
        }

        /// <summary>
        /// Sets the way the relation came into the model.
        /// </summary>
        internal void SetOrigin(RelationOrigin origin)
        {
            _relationOrigin = origin;
        }

        /// <summary>
        /// Changes the multiplicity; the key changes with it.
        /// </summary>
        internal void SetRelationType(RelationType relationType)
        {
            if (_relationType == relationType)
                return;

            string oldKey = Key;
            _relationType = relationType;
            OnKeyChanged(oldKey);
        }

        private void OnKeyChanged(string oldKey)
        {
            EventHandler<KeyChangedEventArgs<string>> handler = KeyChanged;
            if (handler != null)
            {
                handler(this, new KeyChangedEventArgs<string>(oldKey, Key));
            }
        }

        /// <summary>
        /// Gets the multiplicity of the same link seen from the other side.
        /// </summary>
        private RelationType SymmetricRelationType
        {
            get
            {
                switch (_relationType)
                {
                    case RelationType.OneToMany:
                        return RelationType.ManyToOne;

                    case RelationType.ManyToOne:
                        return RelationType.OneToMany;

                    default:
                        return _relationType;
                }
            }
        }

        private static void Link(Relation relation, Relation symmetricRelation)
        {
            relation._symmetricRelation = symmetricRelation;
            symmetricRelation._symmetricRelation = relation;
            if (relation._relationType == RelationType.ManyToMany)
            {
                relation._linkedRelation = symmetricRelation;
                symmetricRelation._linkedRelation = relation;
            }
        }

        /// <summary>
        /// Creates the symmetric relation (the other side of this link) with the given origin,
        /// links both and enlists the new one with the related entity and the project.
        /// </summary>
        /// <returns>The symmetric relation.</returns>
        internal Relation CreateSystemRelationAndLink(RelationOrigin origin)
        {
            if (_symmetricRelation != null)
                return _symmetricRelation;

            Relation symmetricRelation = new Relation(RelatedProperty, Property, SymmetricRelationType, MustPersistenceEnforce, Elements);
            symmetricRelation.SetOrigin(origin);
            symmetricRelation.uiTypeName = uiTypeName;
            symmetricRelation._persistenceName = _persistenceName;
            symmetricRelation._parentRelation = _parentRelation != null ? _parentRelation._symmetricRelation : null;
            Link(this, symmetricRelation);

            if (RelatedEntity != null && RelatedEntity.Relations[symmetricRelation.FullName] == null)
            {
                RelatedEntity.Relations.Add(symmetricRelation);
            }

            Project project = Entity != null ? Entity.Project : null;
            if (project != null && project.Relations[symmetricRelation.FullName] == null)
            {
                project.Relations.Add(symmetricRelation);
            }
            return symmetricRelation;
        }

        /// <summary>
        /// Links the relation to its symmetric relation among the relations of the related entity,
        /// if one was declared or inferred.
        /// </summary>
        internal void ResolveRelation()
        {
            if (_symmetricRelation != null || RelatedEntity == null)
                return;

            foreach (Relation relation in RelatedEntity.Relations)
            {
                if (!ReferenceEquals(relation, this)
                    && relation.Property.IsEquivalent(RelatedProperty)
                    && relation.RelatedProperty.IsEquivalent(Property)
                    && relation._relationType == SymmetricRelationType)
                {
                    Link(this, relation);
                    return;
                }
            }
        }

        /// <summary>
        /// Resolves every relation of the collection against the others, then gives each one
        /// still alone a symmetric relation of the given origin.
        /// </summary>
        internal static void SetType(RelationCollection relations, RelationOrigin origin)
        {
            if (relations == null)
                throw new ArgumentNullException("relations");

            foreach (Relation relation in relations.ToArray())
            {
                relation.ResolveRelation();
            }

            foreach (Relation relation in relations.ToArray())
            {
                if (relation._symmetricRelation == null)
                {
                    relation.CreateSystemRelationAndLink(origin);
                }
            }
        }

        /// <summary>
        /// Removes the relation and its symmetric relation from the properties, entities and
        /// project that hold them.
        /// </summary>
        public void Delete()
        {
            Relation symmetricRelation = _symmetricRelation;
            Remove(this);
            if (symmetricRelation != null)
            {
                Remove(symmetricRelation);
                symmetricRelation._symmetricRelation = null;
            }
            _symmetricRelation = null;
        }

        private static void Remove(Relation relation)
        {
            relation.Property.Relations.Remove(relation);
            if (!relation.RelatedProperty.IsUnspecified)
            {
                relation.RelatedProperty.Relations.Remove(relation);
            }

            if (relation.Entity != null)
            {
                relation.Entity.Relations.Remove(relation);
                if (relation.Entity.Project != null)
                {
                    relation.Entity.Project.Relations.Remove(relation);
                }
            }

            if (relation.RelatedEntity != null)
            {
                relation.RelatedEntity.Relations.Remove(relation);
            }
        }

        /// <summary>
        /// Detaches the relation from the related side after the related entity went away: the
        /// related property no longer points back and the relation no longer has a symmetric one.
        /// </summary>
        internal void MakeUnspecified()
        {
            if (_symmetricRelation != null)
            {
                _symmetricRelation._symmetricRelation = null;
                _symmetricRelation = null;
            }
            _linkedRelation = null;
            _table = null;
            _relationOrigin = RelationOrigin.Implicit;
        }

        /// <summary>
        /// Returns the display name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        #region INodeInfo

        // A relation is located where its property is declared.
        private INodeInfo Location
        {
            get { return Property; }
        }

        Guid INodeInfo.Id
        {
            get { return Location == null ? Guid.Empty : Location.Id; }
        }

        string INodeInfo.FilePath
        {
            get { return Location == null ? null : Location.FilePath; }
        }

        bool IXmlLineInfo.HasLineInfo()
        {
            return Location != null && Location.HasLineInfo();
        }

        int IXmlLineInfo.LineNumber
        {
            get { return Location == null ? 0 : Location.LineNumber; }
        }

        int IXmlLineInfo.LinePosition
        {
            get { return Location == null ? 0 : Location.LinePosition; }
        }

        #endregion
    }
}
