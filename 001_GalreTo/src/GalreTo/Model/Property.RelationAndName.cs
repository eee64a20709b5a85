/*
 * Works out which relation a property declares toward another entity or set, checks the declared
 * relation type against the property on the other side, and registers the resulting Relation on
 * the property, its entity and the project. The same partial class also manages the property's
 * name. The name is read lazily from the XML element, checked whenever it is set, and carried over
 * to instance values when it changes. Smaller members build display names, report which database
 * types need a length, and write DbType changes back to the element. Validation errors go through
 * Project.Throw; some branches return null right after it, while others carry on with the values
 * they found.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Xml;

using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;

using SytaRa.License;

#endregion

namespace GalreTo.Model
{
	/// <summary>
	/// An entity property.
	/// </summary>
	public partial class Property : KeyNode<string>, IDynamicDefaultValueProvider
	{
		#region Internal Methods

		/// <summary>
		/// Infers the relation type from the property's target. An entity-typed property pairs with
		/// a property on that entity: OneToOne if it points back at this entity, ManyToOne if it is
		/// a set of this entity. A set-typed property gives OneToMany or ManyToMany. Returns the
		/// new Relation, or null when no relation results, when a check returns early, or when the
		/// relation was already built.
		/// </summary>
		internal Relation GetDeclaredRelation(bool isForRule, bool setUnspecifiedPropertyToRelation)
		{
            // Once _relationBuilt is set, later calls return null unless isForRule is true, which
            // forces the relation to be resolved again.
            if ((this._relationBuilt) && ((isForRule) == (false)))
            {
				return null;
            }

			// Stays null unless the element carries the attribute itself, so an inherited value
			// can be chosen further down.
			bool? personEnforce = null;

			if (Element.Attributes[ModelAttributeNames.PersistenceEnforce] != null)
			{
				personEnforce = PersistenceEnforce;
			}

			string foreignName = null;
			// An explicit name of the property on the other side; null means that property is
			// inferred by scanning.
			foreignName = XmlUtilities.GetAttribute(Element, ModelAttributeNames.RelationPropertyName, (string) null);

			RelationType relationType = this.RelationType;
			Property foreignProperty = null;

			if (ProjectEntity != null)
			{
				if (foreignName != null)
				{
					foreignProperty = ProjectEntity.Properties[foreignName];

					if (foreignProperty == null)
					{
						Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.EntityDeclaredWantedMissingProperty, foreignName, ProjectEntity.ClrFullTypeName)));
					}
					else
					{
						if (foreignProperty.ProjectEntity != null)
						{
							if (foreignProperty.ProjectEntity.ClrFullTypeName != this.Entity.ClrFullTypeName)
							{
								Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.EntityDeclaredWantedDoesntPointToEntityDeclaredProperty, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectEntity.ClrFullTypeName, foreignProperty.ProjectEntity.ClrFullTypeName, this.Entity.ClrFullTypeName)));
								return null;
							}

							// Only Undefined or OneToOne is accepted when two entity references
							// point at each other; a declared ManyToOne here, for example, is
							// rejected.
							switch (relationType)
							{
								case RelationType.Undefined:
								case RelationType.OneToOne:
									relationType = RelationType.OneToOne;
									break;

								default:
									Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.InvalidRelationTypeBetween2Entities, relationType, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectEntity.ClrFullTypeName, RelationType.OneToOne)));
									return null;
							}
						}
						else if (foreignProperty.ProjectSet != null)
						{
							if (foreignProperty.ProjectSet.ItemEntity.ClrFullTypeName != this.Entity.ClrFullTypeName)
							{
								Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.EntityDeclaredWantedDoesntPointToEntityDeclaredProperty, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectEntity.ClrFullTypeName, foreignProperty.ProjectSet.ItemEntity.ClrFullTypeName, this.Entity.ClrFullTypeName)));
								return null;
							}

							// The named property is a set of this entity, so this side is the
							// "many" end and the type becomes ManyToOne.
							switch (relationType)
							{
								case RelationType.Undefined:
								case RelationType.ManyToOne:
									relationType = RelationType.ManyToOne;
									break;

								default:
									Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.InvalidRelationTypeBetween2Entities, relationType, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectEntity.ClrFullTypeName, RelationType.ManyToOne)));
									return null;
							}
						}
						else
						{
							// Unlike the two branches above, this one does not return, so
							// processing continues with foreignProperty set and relationType
							// unchanged.
							Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.PropertyDeclaredWantedIsNeitherEntityNorSet, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectEntity.ClrFullTypeName, foreignProperty.ClrFullTypeName)));
						}
					}
				}
				else
				{
					// The first matching property in collection order wins. Properties marked None
					// or Embedded are skipped. For entity references, this property itself is also
					// excluded.
					foreach (Property prop in ProjectEntity.Properties)
					{
						if (prop.ProjectEntity != null)
						{
							if ((relationType == RelationType.Undefined) || (relationType == RelationType.OneToOne))
							{
								if ((prop.ProjectEntity.ClrFullTypeName == this.Entity.ClrFullTypeName) && (prop.RelationType != RelationType.None) && (prop.RelationType != RelationType.Embedded) && (prop != this))
								{
									foreignProperty = prop;
									relationType = RelationType.OneToOne;
									break;
								}
							}
						}

						if (prop.ProjectSet != null)
						{
							if ((relationType == RelationType.Undefined) || (relationType == RelationType.ManyToOne))
							{
								if ((prop.ProjectSet.ItemEntity.ClrFullTypeName == this.Entity.ClrFullTypeName) && (prop.RelationType != RelationType.None) && (prop.RelationType != RelationType.Embedded))
								{
									foreignProperty = prop;
									relationType = RelationType.ManyToOne;
									break;
								}
							}
						}
					}

					// No property points back. The relation then targets the defined key of the
					// referenced entity. It is OneToOne only when this property is the sole key of
					// its entity; otherwise it is ManyToOne.
					if (relationType == RelationType.Undefined)
					{
						foreignProperty = ProjectEntity.GetDefinedPropertyKey();

						if (this.IsKey && Entity.KeyProperties.Count == 1)
						{
							relationType = RelationType.OneToOne;
						}
						else
						{
							relationType = RelationType.ManyToOne;
						}
					}
				}
			}
			else if (ProjectSet != null)
			{
				if (foreignName != null)
				{
					foreignProperty = ProjectSet.ItemEntity.Properties[foreignName];

					if (foreignProperty == null)
					{
						Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.SetDeclaredWantedMissingProperty, foreignName, ProjectSet.ItemEntity.ClrFullTypeName)));
					}
					else if (foreignProperty.ProjectEntity != null)
					{
						if (foreignProperty.ProjectEntity.ClrFullTypeName != this.Entity.ClrFullTypeName)
						{
							Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.EntityDeclaredWantedDoesntPointToSetDeclaredProperty, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectSet.ItemEntity.ClrFullTypeName, foreignProperty.ProjectEntity.ClrFullTypeName, this.Entity.ClrFullTypeName)));
						}

						// A set whose item entity refers back to this entity makes this side the
						// "one" end. After the checks, the type is forced to OneToMany even when
						// an error was reported.
						switch (relationType)
						{
							case RelationType.Undefined:
							case RelationType.OneToMany:
								break;

							default:
								Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.InvalidRelationTypeBetween2Sets, relationType, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectSet.ItemEntity.ClrFullTypeName, RelationType.OneToMany)));
								break;
						}

						relationType = RelationType.OneToMany;
					}
					else if (foreignProperty.ProjectSet != null)
					{
						if (foreignProperty.ProjectSet.ItemEntity.ClrFullTypeName != this.Entity.ClrFullTypeName)
						{
							Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.EntityDeclaredWantedDoesntPointToSetDeclaredProperty, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectSet.ItemEntity.ClrFullTypeName, foreignProperty.ProjectSet.ItemEntity.ClrFullTypeName, this.Entity.ClrFullTypeName)));
						}

						switch (relationType)
						{
							case RelationType.Undefined:
							case RelationType.ManyToMany:
								break;

							default:
								Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.InvalidRelationTypeBetween2Sets, relationType, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectSet.ItemEntity.ClrFullTypeName, RelationType.ManyToMany)));
								break;
						}

						relationType = RelationType.ManyToMany;
					}
					else
					{
						// The named property is neither an entity nor a set, and is still treated
						// as the other end of a ManyToMany.
						switch (relationType)
						{
							case RelationType.Undefined:
							case RelationType.ManyToMany:
								break;

							default:
								Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.InvalidRelationTypeBetween2Sets, relationType, Name, this.Entity.ClrFullTypeName, foreignProperty.Name, ProjectSet.ItemEntity.ClrFullTypeName, RelationType.ManyToMany)));
								break;
						}

						relationType = RelationType.ManyToMany;
					}
				}
				else
				{
					// Scans the item entity for a reference back to this entity; the first match
					// decides the type.
					foreach (Property prop in ProjectSet.ItemEntity.Properties)
					{
						if (prop.ProjectEntity != null)
						{
							if ((relationType == RelationType.Undefined) || (relationType == RelationType.OneToMany))
							{
								if ((prop.ProjectEntity.ClrFullTypeName == this.Entity.ClrFullTypeName) && (prop.RelationType != RelationType.None) && (prop.RelationType != RelationType.Embedded))
								{
									foreignProperty = prop;
									relationType = RelationType.OneToMany;
									break;
								}
							}
							else if ((relationType == RelationType.Undefined) || (relationType == RelationType.ManyToMany))
							{
								if ((prop.ProjectEntity.ClrFullTypeName == this.Entity.ClrFullTypeName) && (prop.RelationType != RelationType.None) && (prop.RelationType != RelationType.Embedded))
								{
									foreignProperty = prop;
									relationType = RelationType.ManyToMany;
									break;
								}
							}
						}

						if (prop.ProjectSet != null)
						{
							if ((relationType == RelationType.Undefined) || (relationType == RelationType.ManyToMany))
							{
								if ((prop.ProjectSet.ItemEntity.ClrFullTypeName == this.Entity.ClrFullTypeName) && (prop.RelationType != RelationType.None) && (prop.RelationType != RelationType.Embedded))
								{
									foreignProperty = prop;
									relationType = RelationType.ManyToMany;
									break;
								}
							}
						}
					}

					// Nothing points back from the item entity, so the relation falls back to
					// ManyToMany against that entity's defined key.
					if (relationType == RelationType.Undefined)
					{
						relationType = RelationType.ManyToMany;
						foreignProperty = ProjectSet.ItemEntity.GetDefinedPropertyKey();
					}
				}
			}
			else
			{
				// Scalar properties cannot name a property on the other side or declare a real
				// relation type.
				if (foreignName != null)
				{
					Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.ForeignPropertyNameDoesNotExistsInEntity, Name, this.Entity.ClrFullTypeName)));
				}

				if ((relationType != RelationType.Undefined) && (relationType != RelationType.None))
				{
					Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.CantPointToUnkownElement, Name, this.Entity.ClrFullTypeName)));
				}
			}

			// Normalised so the later checks only need to test for None.
			if (relationType == RelationType.Undefined)
			{
				relationType = RelationType.None;
			}

			// Precedence for enforcement: this element's attribute first, then the other
			// property's attribute, then the entity default. After this block the value is never
			// null.
			if (personEnforce == null)
			{
				if (foreignProperty != null)
				{
					personEnforce = XmlUtilities.GetAttribute(foreignProperty.Element, ModelAttributeNames.PersistenceEnforce, Entity.DefaultPersistenceEnforce);
				}
				else
				{
					personEnforce = Entity.DefaultPersistenceEnforce;
				}
			}

			if (foreignProperty != null)
			{
				foreignName = foreignProperty.Name;
			}
			else
			{
				foreignName = null;

				// Every relation type except None needs a property on the other side. This mostly
				// triggers when a named lookup found nothing.
				if (relationType != RelationType.None)
				{
					Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.PropertyTypeCannotBeWithoutForeignPropertyDefined, Name, Entity.ClrFullTypeName, relationType)));
				}
			}

			// A lightweight entity on either end suppresses the relation, although all the checks
			// above have already run.
			if ((Entity.IsLightWeight) || ((ProjectEntity != null) && (ProjectEntity.IsLightWeight)) || ((ProjectSet != null) && (ProjectSet.ItemEntity.IsLightWeight)))
			{
				relationType = RelationType.None;
			}

            Relation relation = null;

            {
                if (relationType != RelationType.None && foreignProperty != null)
                {
                    // Collects the XML elements that back the relation; properties flagged
                    // IsUnspecified contribute no element.
                    List<XmlElement> list = new List<XmlElement>();

                    if (!IsUnspecified)
                    {
                        list.Add(this.Element);
                    }

                    if (!foreignProperty.IsUnspecified)
                    {
                        list.Add(foreignProperty.Element);
                    }

                    relation = new Relation(this, foreignProperty, relationType, personEnforce.Value, list.ToArray());
                    relation.SetOrigin(RelationOrigin.Declared);

                    // An explicit constraint name on this element overrides the relation's
                    // persistence name.
                    string physical = XmlUtilities.GetAttribute(Element, ModelAttributeNames.PersistenceConstraintName, (string)null);

                    if (physical != null)
                    {
                        relation.PersistenceName = physical;
                    }

                    // The UI type is taken from the other property first and read through Nullify.
                    // If that yields null, this property's own UIType attribute is used instead.
                    relation.uiTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(foreignProperty.Element, ModelAttributeNames.UIType, (string)null), true);

                    if (relation.uiTypeName == null)
                    {
                        relation.uiTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, ModelAttributeNames.UIType, (string)null), true);
                    }

                    // With the flag set, each collection is checked by FullName before adding, so
                    // repeated resolution does not register the same relation twice. Without it,
                    // the relation is added unconditionally.
                    if (setUnspecifiedPropertyToRelation)
                    {
                        if (this.Relations[relation.FullName] == null)
                        {
                            this.Relations.Add(relation);
                        }

                        if (relation.Entity.Relations[relation.FullName] == null)
                        {
                        relation.Entity.Relations.Add(relation);
                    }

                        if (this.Project.relations[relation.FullName] == null)
                        {
							this.Project.relations.Add(relation);
						}
                    }
                    else
                    {
                        this.Relations.Add(relation);
                        relation.Entity.Relations.Add(relation);

                        this.Project.relations.Add(relation);
					}

                    // A relation from an entity to itself is not allowed on a key property.
                    if (relation.IsSelf)
                    {
                        if (this.IsKey)
                        {
                            Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.CantDeclareSelfElementInKey, Name, this.Entity.ClrFullTypeName)));
                        }
					}

					OnPropertyChanged(ModelPropertyNames.Relation);
                }
                else if (ProjectEntity != null)
                    {
                    OnTypeInformationReset();

                    if (_dbType == DbType.Object)
                    {
                        _dbType = DbType.Binary;
                    }
                }

                // Set even when relation is null, so later calls that are not for a rule return
                // null straight away.
                _relationBuilt = true;

				return relation;
			}
		}

		#endregion

		#region Public Methods

        /// <summary>
        /// Convenience overload that discards the detected save format.
        /// </summary>
        public static string GetName(XmlElement element)
        {
            PackageSaveOption format;
            return GetName(element, out format);
        }

		public static string GetName(XmlElement element, out PackageSaveOption format)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			// If the name attribute exists, the format is MixAttributesAndElements. Otherwise the
			// element's local name serves as the property name and the format is Old; for example,
			// an element named Price with no name attribute yields "Price".
			format = element.HasAttribute(ModelAttributeNames.Name) ? PackageSaveOption.MixAttributesAndElements : PackageSaveOption.Old;
            return XmlUtilities.GetAttribute(element, ModelAttributeNames.Name, element.LocalName);
		}

		/// <summary>
		/// Import an XML fragment.
		/// </summary>
		/// <param name="element">The XML element fragment.</param>
		/// <returns>true if the element have been imported, false otherwise.</returns>
		public override bool ImportFragment(XmlElement element, ImportFragmentOptions options)
		{
			if (element == null)
			{
				throw new ArgumentNullException("element");
			}

			// The base import always runs first, and its result is ignored. Only elements
			// recognised as property nodes are added to the entity.
			base.ImportFragment(element, options);

			if (Node.GetNodeType(element, NodeType.Property) == NodeType.Property)
			{
				Entity.AddProperty(element);

				return true;
			}

			return false;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the Property name.
		/// </summary>
		[DisplayName("Name")]
        [Category("Model"), Description(@"The property name. The name cannot be the same as the entity name."), ModelLevel(ModelLevel.Required)]
        public string Name
        {
            // On first access, the name is read from the element and cached in _name, unique ids
            // are recomputed and SyntaxType is recorded. Errors are reported, but the name is
            // still returned.
            get
            {
                if (_name == null)
                {
					PackageSaveOption format;
                    _name = GetName(Element, out format);
                    RecomputeUniqueIds();
					SyntaxType = format;

                    if (_name == Node.UndefinedName)
                    {
                        Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.HasAnEmptyName, _name, Element.OuterXml)));
                        return _name;
                    }

                    if (Entity != null && _name == Entity.Name)
                    {
                        Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.PropertyHasTheEntityName, _name, Entity.ClrFullTypeName, Element.OuterXml)));
						return _name;
					}
                }

                // The UseReservedNames flag is read once and cached. The reserved-name check
                // itself runs on every get, not only the first.
                if (this._useReservedNames == null)
                {
                    this._useReservedNames = XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.UseReservedNames, false);
                }

                if ((!this._useReservedNames.Value) && IsReservedName(_name))
                {
                    Project.Throw(Project, new CodeFluentException(this, StringUtilities.Format(NodeMessages.ReservedPropertyNameUsed, _name)));
					return _name;
				}

				return _name;
            }

            set
            {
                // Checks run in order: the undefined placeholder name (compared ignoring case),
                // then empty, then invalid identifier, then reserved name, then duplicate. Every
                // failure throws immediately.
                if (string.Compare(Node.UndefinedName, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    throw new CodeFluentException(StringUtilities.Format(NodeMessages.ReservedPropertyNameUsed, Node.UndefinedName));
                }

                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException(ModelAttributeNames.Name, StringUtilities.Format(NodeMessages.InvalidNameCantBeEmpty));
                }

                if (!ConvertUtilities.IsValidIdentifier(value))
                {
                    throw new ArgumentNullException(ModelAttributeNames.Name, StringUtilities.Format(NodeMessages.InvalidNameX, value, NodeType));
                }

                if (IsReservedName(value))
                {
                    throw new ArgumentNullException(ModelAttributeNames.Name, StringUtilities.Format(NodeMessages.ReservedPropertyNameUsed, value));
                }

                if (this.Entity != null)
                {
                    Property otherProperty = this.Entity.Properties[value];

                    // A match on this same property is allowed, so setting the current name again
                    // passes.
                    if ((otherProperty != null) && (otherProperty != this))
                    {
                        throw new ArgumentNullException(ModelAttributeNames.Name, StringUtilities.Format(NodeMessages.DuplicatedNameX, value, NodeType));
                    }
                }

                string oldName = _name;
                // The stored value goes through Nullify, and the XML name attribute is then
                // written from it.
                _name = ConvertUtilities.Nullify(value, true);

                RecomputeUniqueIds();

                XmlUtilities.SetAttribute(Element, ModelAttributeNames.Name, _name);

                // Compares the previous stored name with the raw value. Key-change and
                // property-change notifications, plus the instance rename, happen only when they
                // differ.
                if (oldName != value)
                {
                    OnKeyChanged(oldName);
                    OnPropertyChanged(ModelPropertyNames.Name);

                    UpdateCultureName(oldName);
                }
            }
        }

        /// <summary>
        /// Renames the value keyed by the old name in each instance of the entity. It does nothing
        /// on a first naming (oldName null), without an entity, or for unspecified properties.
        /// </summary>
        private void UpdateCultureName(string oldName)
        {
            if (this.Entity == null)
            {
                return;
            }

            if (oldName == null)
            {
                return;
            }

            if (this.IsUnspecified)
            {
                return;
            }

            foreach (Instance instance in Entity.Instances)
            {
                InstanceValue value = instance.Values[oldName];
                if (value != null)
                {
                    value.Name = Name;
                }
            }
        }

		/// <summary>
		/// Gets a string that can be use as a print name.
		/// </summary>
		[Browsable(false)]
		public string DisplayName
		{
			get
			{
                // ShowFullNamesWithTypes is tested first, so it wins when both flags are set. It
                // gives, for example, "Order.Total(ClrFullTypeName=..., DbType=..., UIType=...)".
                if (Entity != null && Project != null && ((Project.LoadOptions & ProjectLoadOptions.ShowFullNamesWithTypes) == ProjectLoadOptions.ShowFullNamesWithTypes))
				{
					return Entity.Name + @"." + Name + @"(ClrFullTypeName=" + ClrFullTypeName + @", DbType=" + DbType + @", UIType=" + UIType + @")";
				}

				if (Project != null && ((Project.LoadOptions & ProjectLoadOptions.ShowFullNames) == ProjectLoadOptions.ShowFullNames))
				{
					return FullName;
				}

                return Name;
			}
		}

		/// <summary>
		/// Gets a string that can be use as a full name (EntityName.PropertyName).
		/// </summary>
		[Browsable(false)]
		public string FullName
		{
			get
			{
				// Without an owning entity the full name reduces to the bare name.
				if (Entity == null)
				{
					return Name;
				}

				return Entity.Name + @"." + Name;
			}
		}

		/// <summary>
		/// Gets if the property is of variable length or if its length should be specified.
		/// </summary>
		[Browsable(false)]
		public bool HasVariableLength
		{
			get
			{
				return HasTypeVariableLength(DbType);
			}
		}

		/// <summary>
		/// Gets if the property is of variable length or if its length should be specified.
		/// </summary>
		public static bool HasTypeVariableLength(DbType dbType)
		{
			// String kinds (including fixed length), VarNumeric, Xml and Binary need a length and
			// return true; every other type, such as Int32, returns false.
			switch (dbType)
			{
				case DbType.AnsiString:
				case DbType.String:
				case DbType.AnsiStringFixedLength:
				case DbType.StringFixedLength:
				case DbType.VarNumeric:
				case DbType.Xml:
				case DbType.Binary:
					return true;
			}

			return false;
		}

        #region DbType Enhancement

		/// <summary>
		/// Gets or sets the property database type.
		/// </summary>
		/// <value>The property database type.</value>
		[ModelLevel(ModelLevel.Persistence), Category("Persistence"), DisplayName("DbType"), Description("The persistence type of this property data.")]
		public DbType DbType
		{
			get
			{
				return _dbType;
			}

			set
			{
				// The dbtype attribute is written with the enum name (for example "String") only
				// when the value changes. Assigning _dbType directly, as the relation code does,
				// does not touch the attribute.
				if (_dbType != value)
				{
					XmlUtilities.SetAttribute(Element, "dbtype", value.ToString());
					_dbType = value;
				}
			}
		}

        #endregion

        #endregion
    }
}
