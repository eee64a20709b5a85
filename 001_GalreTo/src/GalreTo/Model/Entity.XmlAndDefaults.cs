/*
 * Supplies computed defaults for the entity's design properties, writes the entity to XML when the
 * project is saved, resolves dotted binding paths into chains of properties across related
 * entities, and runs the entity's part of type inference and import. LoadChildNodes builds the
 * child collections and must run before anything reads them. InferTypesStaticSteps records in
 * InferenceStep how far inference has gone, so repeated requests for the same or an earlier step
 * do nothing. AfterImportObject walks up the BaseEntity chain and copies inheritable load methods
 * down, base first, and marks each entity with _importVerified so it is processed only once.
 * ImportFragment renames pasted children whose names collide before handing them to the same Add
 * methods used during loading.
 */
#pragma warning disable 1591

namespace GalreTo.Model
{
	#region Using directives

	using System;
	using System.Data;
	using System.Data.Common;
	using System.Globalization;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing.Design;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	using GalreTo.Model.Common;
	using GalreTo.Model.Persistence;
	using GalreTo.Model.UI;
	using GalreTo.Model.Code;
	using GalreTo.Runtime;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Model.Security;
	using GalreTo.Model.Packaging;
	using GalreTo.Model.Resources;
	using UniqueConstraint = GalreTo.Model.Persistence.UniqueConstraint;

	#endregion

    /// <summary>Represents an Entity.</summary>
	public sealed partial class Entity : BaseType, GalreTo.Model.Common.Design.IDynamicDefaultValueProvider, IRuleCollectionNode, IFormCollectionNode
	{
		#region Properties

        /// <summary>
        /// Finds the default by comparing propertyName with each SR property-name constant in turn,
        /// so each branch assigns value exactly once. Several branches prefer BaseEntity when the
        /// entity is project-derived, and otherwise fall back to the project-wide default. The
        /// method never returns false: a name that matches no branch throws instead of reporting
        /// that no default exists.
        /// </summary>
        bool GalreTo.Model.Common.Design.IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            if (propertyName == SR.PropDefaultMethodDistinct)
            {
                // A project-derived entity takes the distinct setting of its base entity; any
                // other entity takes the project default.
                if (this.IsProjectDerived)
                {
                    value = this.BaseEntity.DefaultMethodDistinct;
                }
                else
                {
                    value = this.Project.DefaultMethodDistinct;
                }
            }
            else
                if (propertyName == SR.PropDefaultSortable)
                {
                    if (this.IsProjectDerived)
                    {
                        value = this.BaseEntity.DefaultSortable;
                    }
                    else
                    {
                        value = this.Project.DefaultSortable;
                    }
                }
                else
                    if (propertyName == SR.PropEntityValidationModes)
                    {
                        // A lightweight entity always defaults to NoValidation, even when a
                        // project default exists. Only a non-lightweight entity with no project
                        // falls back to AllMessages.
                        if (this.IsLightWeight)
                        {
                            value = EntityValidationModes.NoValidation;
                        }
                        else if (this.Project != null)
                        {
                            value = this.Project.DefaultEntityValidationModes;
                        }
                        else
                        {
                            value = EntityValidationModes.AllMessages;
                        }
                    }
                    else
                        if (propertyName == SR.PropMustTrace)
                        {
                            if (this.IsLightWeight)
                            {
                                value = false;
                            }
                            else
                            {
                                // Tracing defaults to true when there is no project, and is forced
                                // off for lightweight entities before the project is consulted.
                                value = this.Project == null || this.Project.DefaultMustTrace;
                            }
                        }
                        else
                            if (propertyName == SR.PropSetType)
                            {
                                // Checks run in a fixed order: lightweight wins over
                                // project-derived, which wins over the project default. So a
                                // lightweight derived entity gets SetType.None, not its base
                                // entity's set type.
                                if (this.IsLightWeight)
                                {
                                    value = SetType.None;
                                }
                                else if (this.IsProjectDerived)
                                {
                                    value = BaseEntity.SetType;
                                }
                                else
                                {
                                    value = Project.DefaultSetType;
                                }
                            }
                            else
                                if (propertyName == SR.PropSetName)
                                {
                                    // Reads the entity's current SetType, which may itself be a
                                    // computed default from the branch above. Collection,
                                    // ListCollection and List all produce the entity name plus the
                                    // same suffix; every other set type, including None, yields
                                    // null.
                                    switch (SetType)
                                    {
                                        case SetType.Collection:
                                        case SetType.ListCollection:
                                            value = Name + SR.DefaultEntityCollectionSuffix;
                                            break;

                                        case SetType.List:
                                            value = Name + SR.DefaultEntityCollectionSuffix;
                                            break;

                                        default:
                                            value = null;
                                            break;
                                    }
                                }
                                else
                                    if (propertyName == SR.PropConcurrencyMode)
                                    {
                                        // Unlike most branches, a project-derived entity does not
                                        // copy its base's concurrency mode but is forced to None.
                                        if (this.IsProjectDerived)
                                        {
                                            value = ConcurrencyMode.None;
                                        }
                                        else
                                        {
                                            value = this.Project.DefaultConcurrencyMode;
                                        }
                                    }
                                    else
                                        if (propertyName == SR.PropCloneMode)
                                        {
                                            if (this.IsProjectDerived)
                                            {
                                                value = BaseEntity.CloneMode;
                                            }
                                            else if (this.IsExisting)
                                            {
                                                // For an existing type, looks up a public instance
                                                // method named Clone that takes no parameters, on
                                                // the type returned by ExistingType.GetType().
                                                // Finding one makes the default Public, otherwise
                                                // None.
                                                MethodInfo method = ExistingType.GetType().GetMethod("Clone", BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null);

                                                if (method == null)
                                                {
                                                    value = EntityCloneMode.None;
                                                }
                                                else
                                                {
                                                    value = EntityCloneMode.Public;
                                                }
                                            }
                                            else
                                                if (this.IsLightWeight)
                                                {
                                                    value = EntityCloneMode.None;
                                                }
                                                else
                                                {
                                                    // Without a project, a non-lightweight, non-existing
                                                    // entity defaults to Public cloning.
                                                    value = this.Project != null ? this.Project.DefaultEntityCloneMode : EntityCloneMode.Public;
                                                }
                                        }
                                        else
                                            if (propertyName == SR.PropTrackingModes)
                                            {
                                                // For a derived entity the base entity's modes are
                                                // copied, but ModelHistory and PersistenceHistory
                                                // are cleared. Those two bits come back only if one
                                                // of this entity's own properties asks for them.
                                                // Example: the base has ModelHistory and no property
                                                // here has PropertyTrackingModes.ModelHistory, so
                                                // the result lacks ModelHistory.
                                                EntityTrackingModes entityTrackingModes;

                                                if (this.IsProjectDerived)
                                                {
                                                    entityTrackingModes = this.BaseEntity.TrackingModes & ~EntityTrackingModes.ModelHistory & ~EntityTrackingModes.PersistenceHistory;
                                                }
                                                else if (this.Project != null)
                                                {
                                                    entityTrackingModes = this.Project.DefaultEntityTrackingModes;
                                                }
                                                else
                                                {
                                                    entityTrackingModes = EntityTrackingModes.None;
                                                }

                                                // ModelOnly is added for lightweight entities on top
                                                // of whichever source gave the starting value.
                                                if (this.IsLightWeight)
                                                {
                                                    entityTrackingModes |= EntityTrackingModes.ModelOnly;
                                                }

                                                // Each property that tracks model or persistence
                                                // history turns on the matching entity-level bit.
                                                // Bits are only ever OR'd in here, never removed.
                                                if (this.Properties != null)
                                                {
                                                    foreach (Property property in this.Properties)
                                                    {
                                                        if ((property.TrackingModes & PropertyTrackingModes.ModelHistory) != 0)
                                                        {
                                                            entityTrackingModes |= EntityTrackingModes.ModelHistory;
                                                        }

                                                        if ((property.TrackingModes & PropertyTrackingModes.PersistenceHistory) != 0)
                                                        {
                                                            entityTrackingModes |= EntityTrackingModes.PersistenceHistory;
                                                        }
                                                    }
                                                }

                                                value = entityTrackingModes;
                                            }
                                            else
                                                if (propertyName == SR.PropIsPersistent)
                                                {
                                                    // Derived entities inherit persistence from their
                                                    // base. Otherwise only lightweight entities default
                                                    // to non-persistent.
                                                    if (this.IsProjectDerived)
                                                    {
                                                        value = this.BaseEntity.IsPersistent;
                                                    }
                                                    else if (this.IsLightWeight)
                                                    {
                                                        value = false;
                                                    }
                                                    else
                                                    {
                                                        value = true;
                                                    }
                                                }
                                                else
                                                    if (propertyName == SR.PropIsModel)
                                                    {
                                                        if (this.IsProjectDerived)
                                                        {
                                                            value = this.BaseEntity.IsModel;
                                                        }
                                                        else
                                                        {
                                                            value = true;
                                                        }
                                                    }
                                                    else
                                                        if (propertyName == SR.PropPagingMode)
                                                        {
                                                            if (this.IsProjectDerived)
                                                            {
                                                                value = this.BaseEntity.PagingMode;
                                                            }
                                                            else
                                                            {
                                                                value = this.Project.DefaultPagingMode;
                                                            }
                                                        }
                                                        else
                                                            if (propertyName == SR.PropSchema)
                                                            {
                                                                // The project's DefaultSchema is used as a composite
                                                                // format string. {0} is the project default
                                                                // namespace, {1} OriginName, {2} RelativeOriginName
                                                                // and {3} the entity namespace. Example: a default
                                                                // schema of "{3}" yields the entity's namespace. A
                                                                // null or empty project schema, or no project, gives
                                                                // a null default.
                                                                string defaultValue = null;

                                                                if (this.Project != null)
                                                                {
                                                                    if (!string.IsNullOrEmpty(this.Project.DefaultSchema))
                                                                    {
                                                                        defaultValue = this.Project.DefaultSchema;
                                                                    }
                                                                }

                                                                if (defaultValue != null)
                                                                {
                                                                    // string.Format throws FormatException if the
                                                                    // project schema contains a placeholder beyond {3}
                                                                    // or unbalanced braces.
                                                                    defaultValue = string.Format(CultureInfo.CurrentCulture, defaultValue, this.Project == null ? null : this.Project.DefaultNamespace, this.OriginName, this.RelativeOriginName, this.Namespace);
                                                                }

                                                                value = defaultValue;
                                                            }
                                                            else
                                                                if (propertyName == SR.PropSortingMode)
                                                                {
                                                                    if (this.IsProjectDerived)
                                                                    {
                                                                        value = this.BaseEntity.SortingMode;
                                                                    }
                                                                    else
                                                                    {
                                                                        value = this.Project.DefaultSortingMode;
                                                                    }
                                                                }
                                                                else
                                                                    if (propertyName == SR.PropNamespace)
                                                                    {
                                                                        value = this.Project.DefaultNamespace;
                                                                    }
                                                                    else
                                                                    {
                                                                        // Any property name outside the handled set ends
                                                                        // here. That is why callers never see a false
                                                                        // return.
                                                                        throw new CodeFluentInternalException("Unknow property '" + propertyName + "'.");
                                                                    }

            return true;
        }

        #endregion

		#region Methods

        /// <summary>
        /// Writes the identifying attributes used on the parent reference. The name is left out
        /// under free syntax, where the element name carries it; the namespace is always written.
        /// </summary>
        protected override void WriteParentAttributes(XmlWriter writer, ProjectSaveOptions options)
		{
            if (!this.IsFreeSyntax(options))
            {
                writer.WriteAttributeString(SR.AttName, Name);
            }

			writer.WriteAttributeString(SR.AttNamespace, this.Namespace);
		}

		/// <summary>
		/// Writes this entity's own attributes in a fixed order: name (unless free syntax), then
		/// the base-class attributes, schema, store, implemented interfaces, directory type and
		/// unique constraints. Last come the directory user or role attributes, which are written
		/// onto this same element.
		/// </summary>
		protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
		{
			if (!this.IsFreeSyntax(options))
            {
                writer.WriteAttributeString(SR.AttName, Name);
            }

			base.WriteAttributes(writer, options);

            // The schema is copied from the loaded XML element rather than from the computed
            // default above, so a schema that only comes from the project default is not written
            // out.
            WriteAttributeIfNotNull(writer, SR.AttSchema, XmlUtilities.GetAttribute(this.Element, SR.AttSchema, (string)null));

			if (this.IsPersistent)
			{
				// The store attribute is written only for persistent entities, and only when both
				// this entity's store and the project default store exist and their names differ.
				// An entity on the default store therefore stays without the attribute.
				if (this.Store != null && this.Project.DefaultStore  != null)
				{
					if (this.Store.Name != this.Project.DefaultStore.Name)
					{
						writer.WriteAttributeString(SR.AttStore, this.Store.Name);
					}
				}
			}

			if (this.ImplementsInterfaces != null && this.ImplementsInterfaces.Length > 0)
			{
				writer.WriteAttributeString(SR.AttImplements, ConvertUtilities.Concatenate(this.ImplementsInterfaces, ","));
			}

			if (this.DirectoryEntityType != DirectoryEntityType.None)
			{
                writer.WriteAttributeString(SR.AttDirectoryEntityType, this.DirectoryEntityType.ToString());
			}

			if (this.UniqueConstraints != null && this.UniqueConstraints.Length > 0)
			{
				// Builds one string from all unique constraints. Entries are separated by commas.
				// An entry with a PersistenceName becomes ": name;", otherwise it is the
				// constraint Name, and a non-zero Position appends ",position". Example:
				// constraint A at position 0, then B at position 2, gives "A" then "A," then "A,B"
				// then "A,B,2".
				string constraints = null;

				foreach (UniqueConstraint constraint in this.UniqueConstraints)
				{
					if (constraints != null)
					{
						constraints += ",";
					}

					if (!string.IsNullOrEmpty(constraint.PersistenceName))
					{
						constraints += ": " + constraint.PersistenceName + ";";
					}
					else
					{
						constraints += constraint.Name;
					}

					if (constraint.Position != 0)
					{
						constraints += "," + constraint.Position.ToString();
					}
				}

				writer.WriteAttributeString(SR.AttUniqueConstraints, constraints);
			}

			// User and UserAndProfile entities both carry the project's directory user attributes.
			// Nothing is written when the project has no DirectoryUser.
			if (this.DirectoryEntityType == DirectoryEntityType.User || this.DirectoryEntityType == DirectoryEntityType.UserAndProfile)
			{
				if (this.Project.DirectoryUser != null)
				{
					this.Project.DirectoryUser.WriteAttributes(writer, options);
				}
			}

			// Role entities carry the project's directory role attributes in the same way.
			if (this.DirectoryEntityType == DirectoryEntityType.Role)
			{
				if (this.Project.DirectoryRole != null)
				{
					this.Project.DirectoryRole.WriteAttributes(writer, options);
				}
			}
		}

		/// <summary>
		/// Resolves a type name against this entity and its project through
		/// Property.ComputeTypeCache, which may rewrite the name through its ref argument. The
		/// DbType, UI type, user type and enum flag it also produces are discarded, and only the
		/// resulting name is returned.
		/// </summary>
		public string ResolveClrFullTypeName(string typeName)
		{
			string name = typeName;

			DbType dbType;
			GalreTo.Runtime.UI.UIType uiType;
			UserType userType;
			bool? isEnum;

			Property.ComputeTypeCache(this.Project, this, true, ref name, out dbType, out uiType, out userType, out isEnum);

			return name;
		}

		/// <summary>
		/// Returns a sort order placed after the highest SortOrder among the entity's properties,
		/// using the project's sort-order step or the model constant when there is no project. With
		/// no properties, or none above zero, the maximum stays 0.
		/// </summary>
		internal int GetSortOrder()
		{
			int order = 0;

			foreach (Property property in this.Properties)
			{
				if (property.SortOrder > order)
				{
					order = property.SortOrder;
				}
			}

			int step = this.Project != null ? this.Project.DefaultSortOrderStep : ModelConstants.DefaultSortOrderStep;
            // Adds the step and then rounds down to a multiple of 10 by integer division. Example:
            // a highest order of 25 and a step of 10 give 10 * (35 / 10) = 30.
            order = 10 * ((order + step) / 10);

			return order;
		}

		/// <summary>
		/// Splits the CLR type name worked out from the element and keeps its namespace part.
		/// </summary>
		public static string GetNamespace(Project project, ProjectPart part, XmlElement element)
		{
			return AssemblyUtilities.GetNamespace(Entity.GetClrTypeName(project, part, element));
		}

		/// <summary>
		/// Splits the same CLR type name and keeps the type name part.
		/// </summary>
		public static string GetName(Project project, ProjectPart part, XmlElement element)
		{
            return AssemblyUtilities.GetName(Entity.GetClrTypeName(project, part, element));
		}

		public static string GetClrTypeName(Project project, ProjectPart part, XmlElement element)
		{
			return Entity.GetClrTypeName(project, part, element, NodeType.Undefined);
		}

		/// <summary>
		/// Passes NodeType.Entity twice to the shared BaseType resolver, along with the node type
		/// the caller expects the element to have.
		/// </summary>
		public static string GetClrTypeName(Project project, ProjectPart part, XmlElement element, NodeType expectedNodeType)
		{
			return BaseType.GetClrTypeName(project, part, NodeType.Entity, NodeType.Entity, element, expectedNodeType);
		}

        /// <summary>
        /// Parses an expression.
        /// </summary>
        /// <param name="expression">The expression to be parsed.</param>
        /// <param name="options">Options.</param>
        /// <param name="properties">Resulted properties for the expression.</param>
		/// <returns>true if the expression can entirely be resolved.</returns>
        public bool ParseBindingPath(string expression, BindingPathOptions options, out Property[] properties)
		{
			string leftOver;
			// The unresolved remainder is computed but thrown away by this overload.
			return this.ParseBindingPath(expression, options, out properties, out leftOver);
		}

		/// <summary>
		/// Parses an expression.
		/// </summary>
		/// <param name="expression">The expression to be parsed.</param>
        /// <param name="options">Options.</param>
		/// <param name="properties">Resulted properties for the expression.</param>
		/// <returns>true if the expression can entirely be resolved.</returns>
		public bool ParseBindingPath(string expression, BindingPathOptions options, out Property[] properties, out string leftOver)
		{
            // The worker fills the list as far as it resolves. The array is returned when the
            // whole path matched, or when PartialMatch was requested, in which case it may hold
            // only the resolved prefix. Otherwise properties is null and the result is false.
            leftOver = string.Empty;
			List<Property> list = new List<Property>();
			bool exact = ParseBindingPath(list, expression, options, out leftOver);
			if (exact || (options & BindingPathOptions.PartialMatch) == BindingPathOptions.PartialMatch)
			{
				properties = list.ToArray();
				return true;
            }
            properties = null;
            return false;
		}

		/// <summary>
		/// Recursive worker. It takes the segment before the first dot, looks it up on this entity
		/// (and on its ascendants unless NoAscendency is set), appends the match to the shared
		/// list, and continues with the rest of the path on the related entity. leftOver holds the
		/// part of the path not yet resolved.
		/// </summary>
		private bool ParseBindingPath(List<Property> properties, string expression, BindingPathOptions options, out string leftOver)
		{
            leftOver = string.Empty;

            // A null or empty path never matches, and leaves leftOver empty.
            if (string.IsNullOrEmpty(expression))
            {
                return false;
            }

			// leftOver starts as the whole remaining path and is cleared only when the final
			// segment resolves.
			leftOver = expression;

			string name = expression;
			int index = expression.IndexOf('.');
			if (index >= 0)
			{
				name = expression.Substring(0, index);
			}

			Property property = this.Properties[name];

			if (property != null)
			{
				// Under PersistentOnly a non-persistent match is not added to the list. It still
				// counts as found, though, for the return value and for descending further.
				if ((options & BindingPathOptions.PersistentOnly) != BindingPathOptions.PersistentOnly || property.IsPersistent)
				{
					properties.Add(property);
				}
			}
			else if ((options & BindingPathOptions.NoAscendency) != BindingPathOptions.NoAscendency)
			{
				// Ascendants are searched in their collection order. The first one whose matching
				// property passes the persistence filter is added, and the search stops.
				foreach (Entity entity in this.Ascendants)
				{
					property = entity.Properties[name];
					if (property != null)
					{
						if ((options & BindingPathOptions.PersistentOnly) != BindingPathOptions.PersistentOnly || property.IsPersistent)
						{
							properties.Add(property);
							break;
						}
					}
				}
			}

			// A path with no dot is the last segment, so success depends only on whether the name
			// resolved.
			if (index < 0)
			{
				bool result = property != null;
				if (result)
				{
					leftOver = string.Empty;
				}
				return result;
			}

			// An unresolved segment that still has segments after it is reported through
			// Project.Throw, with the full path, the failing segment and this entity's type,
			// unless PartialMatch is set. Either way the parse fails.
			if (property == null)
			{
                if ((options & BindingPathOptions.PartialMatch) != BindingPathOptions.PartialMatch)
                {
                    Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(LocalizableMessages.InvalidEntityPath_2, expression, name, this.ClrFullTypeName)));
                }

                return false;
			}

			// Example: for "Customer.Address.City" the segment is "Customer" and both the
			// recursion input and leftOver become "Address.City".
			expression = expression.Substring(index + 1);
			leftOver = expression;

			// The walk continues into the property's related entity, or into the item entity of
			// its set. When the property is neither, the remaining segments are not checked and
			// true is returned. For "Name.Length" on a plain Name property, the result is true
			// with leftOver "Length".
			if (property.ProjectEntity != null)
			{
				if (!property.ProjectEntity.ParseBindingPath(properties, expression, options, out leftOver))
				{
					return false;
				}
			}
			else if (property.ProjectSet != null)
			{
                if (!property.ProjectSet.ItemEntity.ParseBindingPath(properties, expression, options, out leftOver))
                {
                    return false;
                }
			}
            return true;
		}


		/// <summary>
		/// Steps are compared as integers, so a request at or below the recorded InferenceStep
		/// returns at once. Otherwise the static work runs when the request reaches Static, the
		/// dynamic work when it reaches Dynamic, and the requested step is recorded at the end.
		/// </summary>
		internal void InferTypesStaticSteps(ImportStep step)
		{
			int intStep = (int)step;
			int intCurrentStep = (int)this.InferenceStep;

			if (intCurrentStep >= intStep)
			{
				return;
			}

			if (intStep >= (int)ImportStep.Static)
			{
                // Duplicate sets and interfaces are checked against the project before any of this
                // entity's own inference runs.
                this.Project.CheckForDuplicatedSetsAndInterfaces(this);

				InferIdentity();
				PartialInitializeEntity();
                PartialInitializeLevel();
                CheckCollectionKeyIsNotSet();
				InferRelationshipNames();
                PartialInitializeCollectPropertiesFirstOrderShortNames();

                Relation relation;

                foreach (Property property in this.Properties)
                {
                    // Each declared relation that has no symmetric counterpart gets an implicit
                    // system relation created and linked.
                    relation = property.GetDeclaredRelation(false, false);

					if (relation != null && relation.SymmetricRelation == null)
					{
						relation.CreateSystemRelationAndLink(RelationOrigin.Implicit);
					}

					// Any property with the same name returned by Property.GetProperty for this
					// entity is reported as a duplicate. The error names the entity that owns the
					// other property.
					Property parentProperty = Property.GetProperty(this, property.Name);

					if (parentProperty != null)
					{
						Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(LocalizableMessages.PropertyDuplicateInEntities_3, property.Name, this.ClrFullTypeName, parentProperty.Entity.ClrFullTypeName)));
                    }
                }

                LoadMethodsTypes();
            }

			// Dynamic steps are skipped when the project disables inference. The requested step is
			// still recorded, so a later call at the same level will not run them.
			if (intStep >= (int)ImportStep.Dynamic && !this.Project.DisableInference)
			{
                this.InferTypesDynamicSteps();
			}

            this.InferenceStep = step;
		}

        #region Children

		/// <summary>
		/// Creates fresh child collections every time it runs, so loading twice discards everything
		/// loaded before. It then dispatches each enabled child element to the matching Add method.
		/// Unique constraint names are kept in a hashtable keyed case-insensitively under the
		/// current culture.
		/// </summary>
		protected internal override void LoadChildNodes()
		{
            this._uniqueConstraints = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            // The property sort-order counter starts at one step, from the project or the model
            // constant.
            this._propertySortOrder = this.Project != null ? this.Project.DefaultSortOrderStep : ModelConstants.DefaultSortOrderStep;

            #region New lists

            this.Methods = new MethodCollection(this);
            this.derivedEntities = new EntityCollection(null);
            this.Views = new ViewCollection(this);

			#region UI

            this.forms = new GalreTo.Model.UI.FormCollection(this);

			#endregion

            this.Rules = new RuleCollection(this);
            this.Instances = new InstanceCollection(this);

			#region UI

            this.renderers = new GalreTo.Model.UI.RendererCollection(this);
            this.SetRenderers = new GalreTo.Model.UI.RendererCollection(this);

			#endregion

            this.Interfaces = new InterfaceCollection(this);
            #endregion

            foreach (XmlNode node in this.Element)
            {
                XmlElement element = node as XmlElement;

                // Non-element nodes, such as comments and text, and elements not enabled for
                // design are skipped.
                if (element == null || !Project.IsDesignEnabled(this.Project, element))
                {
                    continue;
                }

                // Property is passed as the fallback node type for the child element.
                NodeType nodeType = GetNodeType(element, NodeType.Property);

                switch (nodeType)
                {
                    case NodeType.Property:
                        this.AddProperty(element);
                        break;

                    case NodeType.Method:
                        this.AddMethod(element);
                        break;

                    case NodeType.Set:
                        // Sets and conditions share one childIndex counter, which is incremented
                        // after each use, so their indices interleave in document order.
                        this.AddSet(element, this.childIndex++);
                        break;

                    case NodeType.Condition:
                        this.AddCondition(element, this.childIndex++);
                        break;

                    case NodeType.Rule:
                        this.AddRule(element);
                        break;

                    // These child kinds are accepted here without being loaded by this loop.
                    case NodeType.Entity:
                    case NodeType.Trigger:
                    case NodeType.Index:
                    case NodeType.View:
                    case NodeType.Form:
                    case NodeType.Instance:
                    case NodeType.Renderer:
                    case NodeType.SetRenderer:
                    case NodeType.Interface:
                        break;

                    default:
                        // Any other child kind is reported as an invalid child. CloneNode(false)
                        // puts only the element's own tag and attributes, without its children,
                        // into the message.
                        Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format(LocalizableMessages.InvalidNodeChild_2, element.Name, element.CloneNode(false).OuterXml)));
                        break;
                }
            }

            this.Views.Sort();


            // Only entities that do not wrap an existing type read the base type name attribute,
            // after passing it through ConvertUtilities.Nullify.
            if (!this.IsExisting)
			{
                this._internalErrorEntityName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.BaseTypeName, (string)null), true);
			}
		}

		/// <summary>
		/// Adds one child element after the entity is loaded. A null element throws, and the base
		/// class always runs first. When Paste is set, a property, method, view or form whose name
		/// collides with an existing one is renamed to a unique name before it is added. Indexes
		/// and triggers are added as they are, and every other kind returns false.
		/// </summary>
		public override bool ImportFragment(XmlElement element, ImportFragmentOptions options)
		{
			if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            
            base.ImportFragment(element, options);

            NodeType nodeType = GetNodeType(element, NodeType.Property);

            bool paste = (options & ImportFragmentOptions.Paste) == ImportFragmentOptions.Paste;

            string name, uniqueName;
            List<string> names = new List<string>();

			switch (nodeType)
            {
                case NodeType.Property:
					if (paste)
					{
                        PackageSaveOption ps;
                        name = Property.GetName(element, out ps);

						// Collisions are checked against AllProperties. The new name starts from
						// the project's default property name for the pasted name and is made
						// unique against all property names, ignoring case.
						if (this.AllProperties[name] != null)
						{
							uniqueName = Project.GetDefaultPropertyName(this.Project ,name);

							foreach (Property property in this.AllProperties)
							{
								names.Add(property.Name);
							}

							uniqueName = ConvertUtilities.GetUniqueName(names, uniqueName, StringComparison.OrdinalIgnoreCase);

							// With free package syntax the element name carries the property name,
							// so the element itself is replaced by a renamed copy. Otherwise only
							// the name attribute is changed.
							if (ps == PackageSaveOption.Free)
							{
								element = Node.ResetElementName(element, uniqueName);
							}
							else
							{
								XmlUtilities.SetAttribute(element, SR.AttName, uniqueName);
							}
						}
					}

                    this.AddProperty(element);
                    return true;

				case NodeType.Method:
					if (paste)
					{
						// A method with a blank or missing name is added without any rename check.
						name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, SR.AttName, null), true);
						if (name != null)
						{
							// Collision is detected by name, and the unique candidate is then
							// chosen from the names of all methods on this entity, ignoring case.
							if (this.Methods.GetMethod(name) != null)
							{
								uniqueName = Project.GetDefaultPropertyName(this.Project, name);

								foreach (GalreTo.Model.Code.Method method in this.Methods)
								{
									names.Add(method.Name);
								}

								uniqueName = ConvertUtilities.GetUniqueName(names, uniqueName, StringComparison.OrdinalIgnoreCase);

								XmlUtilities.SetAttribute(element, SR.AttName, uniqueName);
							}
						}
					}

					this.AddMethod(element);
					return true;

                case NodeType.View:
					if (paste)
					{
						name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, SR.AttName, null), true);
						if (name != null)
						{
							// Views follow the same rename rule, against this entity's view names.
							if (this.Views[name] != null)
							{
								uniqueName = Project.GetDefaultPropertyName(this.Project, name);

								foreach (View view in this.Views)
								{
									names.Add(view.Name);
								}

								uniqueName = ConvertUtilities.GetUniqueName(names, uniqueName, StringComparison.OrdinalIgnoreCase);

								XmlUtilities.SetAttribute(element, SR.AttName, uniqueName);
							}
						}
					}

                    this.AddView(element);
                    return true;

                case NodeType.Form:
					if (paste)
					{
						name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, SR.AttName, null), true);
						if (name != null)
						{
							// Forms follow the same rename rule, but are merged into the form
							// collection rather than added.
							if (this.Forms[name] != null)
							{
								uniqueName = Project.GetDefaultPropertyName(this.Project, name);

								foreach (GalreTo.Model.UI.Form form in this.Forms)
								{
									names.Add(form.Name);
								}

								uniqueName = ConvertUtilities.GetUniqueName(names, uniqueName, StringComparison.OrdinalIgnoreCase);

								XmlUtilities.SetAttribute(element, SR.AttName, uniqueName);
							}
						}
					}

                    this.MergeForm(element);
                    return true;

                case NodeType.Index:
                    this.AddIndex(element);
                    return true;

                case NodeType.Trigger:
                    this.AddTrigger(element);
                    return true;

                default:
                    return false;
            }
		}

		#endregion

        #region Methods

        #region Methods (2)

        /// <summary>
        /// Runs the dynamic inference passes in a fixed order: well-known methods are ensured
        /// first, then method attributes, long CLR type names and linked properties are inferred
        /// over the resulting method set.
        /// </summary>
        internal void InferTypesDynamicSteps()
        {
            Method.EnsureWellKnownMethods(this);
            MethodCollection.InferMethodsAttributes(this);
            MethodCollection.InferLongClrTypeNames(this);
            MethodCollection.InferLinkedProperties(this);
        }

        #endregion

        #endregion

        #region Methods

        #region Methods (1)

        /// <summary>Verifications after elements have been inported.</summary>
        internal void AfterImportObject()
        {
			// An entity that is its own base would otherwise recurse forever.
			if (this == this.BaseEntity)
			{
				return;
			}

			// _importVerified makes the copy below happen once per entity, however many derived
			// entities trigger it.
			if (this._importVerified)
			{
				return;
			}

			// An entity with no base has nothing to inherit. It returns without setting
			// _importVerified.
			if (this.BaseEntity == null)
			{
				return;
			}

			// process base entities first
            this.BaseEntity.AfterImportObject();

			// Each inheritable load method of the base that has no method here with the same
			// SignatureKey is copied. A base whose own load methods were inherited in the
			// recursive call passes those on too.
			foreach (GalreTo.Model.Code.Method method in this.BaseEntity.LoadMethods)
			{
				if (method.IsInheritable)
				{
                    if (this.Methods[method.SignatureKey] == null)
					{
						// A copied method's PersistenceName must contain the {0} placeholder;
						// otherwise the error is reported through Project.Throw with the method
						// and this entity.
						if (method.PersistenceName != null && method.PersistenceName.IndexOf("{0}") < 0)
						{
							Project.Throw(this.Project, new CodeFluentException(method, MessageFormatter.Format(LocalizableMessages.WrongValueForPersistenceNameProperty_3, method.PersistenceName, method.DisplayName, this.DisplayName)));
						}

                        // The copy is built from the base method's XML element with this entity's
                        // next method index, and shares the base method's Relation.
                        GalreTo.Model.Code.Method newMethod = new GalreTo.Model.Code.Method(this, this.methodIndex++, method.Element);
                        newMethod.Relation = method.Relation;
                        this.Methods.Add(newMethod);
					}
				}
			}

			// Set only after all copies are made. The early returns above leave the flag unset.
			this._importVerified = true;
        }


        #endregion

		#endregion

        #endregion
	}
}
