using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Collections;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Templating;
using System.Collections.Generic;
using SytaRa.License;
using System.Windows.Forms;

namespace GalreTo.Model
{
  /// <summary>
  /// Represents an entity.
  /// </summary>
  public sealed partial class Entity : BaseType, IDynamicDefaultValueProvider, IRuleCollectionNode, IFormCollectionNode
  {
    /// <summary>
    /// Validates and completes the entity's keys and collection key. Lightweight entities skip key
    /// checks but must declare at least one property.
    /// </summary>
    internal void PartialInitializeEntity()
    {
      if (IsLightWeight)
      {
        if (Properties.Count == 0)
          Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatLightWeightEntityShouldHavePublicProperties(ClrFullTypeName)));
        return;
      }

      // With no declared key, a non-derived entity takes the first property that can be a key; if
      // the entity is persistent, that property must also be persistent. Project-derived entities
      // skip this because their keys are copied from the root entity.
      if (KeyProperties.Count == 0)
      {
        if (!IsProjectDerived)
        {
          if (!IsPersistent)
          {
            foreach (Property property in Properties)
            {
              if (property.CanBeKey)
              {
                property.InternalSetKey(true);
                KeyProperties.Add(property);
                // Only one key is inferred; the loop stops at the first match, so the property's
                // order in Properties decides which one wins.
                break;
              }
            }
          }
          else
          {
            foreach (Property property in Properties)
            {
              if (property.IsPersistent && property.CanBeKey)
              {
                property.InternalSetKey(true);
                KeyProperties.Add(property);
                break;
              }
            }
          }

          // Failing to infer a key is reported here, but execution still continues through
          // Project.Throw to the collection key checks.
          if (KeyProperties.Count == 0)
            Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatMissingKeyForEntity(ClrFullTypeName)));
        }
      }
      else
      {
        foreach (Property keyproperty in KeyProperties)
        {
          if (keyproperty.IsKey && !keyproperty.CanBeKey)
            Project.Throw(new CodeFluentException(keyproperty, CodeFluentModelResources.FormatPropertyCannotBeJoinKeyTypeHasToBe(keyproperty.Name, Name, keyproperty.ClrFullTypeName, keyproperty.UIType.ToString())));
          // A declared key property whose ProjectEntity is this entity is rejected, with the same
          // message used for a property that cannot be a key.
          if (keyproperty.ProjectEntity == this)
            Project.Throw(new CodeFluentException(keyproperty, CodeFluentModelResources.FormatPropertyCannotBeJoinKeyTypeHasToBe(keyproperty.Name, Name, keyproperty.ClrFullTypeName, keyproperty.UIType.ToString())));
        }

        // A project-derived entity that still has entries in OwnKeyProperties after its keys are
        // set is reported as missing an extend.
        if (IsProjectDerived && OwnKeyProperties.Count != 0)
          Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatMissingExtendForEntity(ClrFullTypeName)));
      }

      // checks collection key semantic.
      Entity root;
      // Derived entities inherit the root's collection key. If the root's set is a collection but
      // defines no collection key, the derived entity cannot supply one of its own.
      if (IsProjectDerived)
      {
        // init from base entity.
        root = GetRootEntity(this);
        CollectionKeyProperty = root.CollectionKeyProperty;
        if (CollectionKeyProperty == null && root.Set != null && root.Set.IsCollection)
          Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatCollectionKeyNotDefinedInBase(this.BaseEntity.Name, this.Name)));
      }

      // Collection and list-collection sets need a unique identifier. It can be inferred only when
      // there is exactly one key and that key is not itself a set.
      if (CollectionKeyProperty == null)
      {
        if (SetType == SetType.Collection || SetType == SetType.ListCollection)
        {
          if (KeyProperties.Count == 1 && !KeyProperties[0].IsSet)
            SetCollectionKeyProp(KeyProperties[0]);
          else
          {
            // A derived entity whose inherited collection key is null is not reported again here,
            // because the root-level check above already covers it.
            if (!IsProjectDerived)
              Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatSetMustContainUniqueIDentifier(ClrFullTypeName)));
          }
        }
      }

      // With a composite key (more than one key property), the collection key must not be one of
      // those key parts.
      if ((CollectionKeyProperty != null) && (KeyProperties.Count > 1) && (CollectionKeyProperty.IsKey))
        Project.Throw(new CodeFluentException(CollectionKeyProperty, CodeFluentModelResources.FormatPropertyCannotBeKeyAndCollectionKey(CollectionKeyProperty.DisplayName)));

      // The comparer property falls back to the collection key only when none was chosen;
      // ComparerProperty later falls back further to the first key.
      if (_displayProperty == null && CollectionKeyProperty != null)
        _displayProperty = CollectionKeyProperty;
    }

    /// <summary>
    /// Walks up the base chain to the first entity that is not project-derived. This relies on
    /// cyclic inheritance having been rejected first, or the recursion never ends.
    /// </summary>
    private static Entity GetRootEntity(Entity entity)
    {
      if (!entity.IsProjectDerived)
        return entity;

      return GetRootEntity(entity._baseEntity);
    }

    /// <summary>
    /// Clears the flag on every property first so that at most one property carries the collection
    /// key mark.
    /// </summary>
    private void SetCollectionKeyProp(Property prop)
    {
      // Clear all ids.
      foreach (Property child in Properties)
        child.SetCollectionKey(false);

      prop.SetCollectionKey(true);
      CollectionKeyProperty = prop;
    }

    internal void CheckCollectionKeyIsNotSet()
    {
      if ((this.CollectionKeyProperty != null) && (this.CollectionKeyProperty.IsSet))
        Project.Throw(new CodeFluentException(this.CollectionKeyProperty, CodeFluentModelResources.FormatPropertyCannotBeIdSet(this.CollectionKeyProperty.DisplayName)));
    }

    /// <summary>
    /// A property in a derived entity that repeats a base property's name is converted into an
    /// overriding DerivedProperty, keeping its inheritable attributes, and removed from Properties.
    /// </summary>
    internal void PartialInitializeSpecialProperties()
    {
      if (!this.IsProjectDerived)
        return;

      // Removals are collected in a list and applied after the loop, because Properties cannot be
      // modified while it is being enumerated.
      List<Property> toRemove = new List<Property>();
      foreach (Property p in Properties)
      {
        Property bprop = BaseEntity != null ? BaseEntity.Properties[p.Name] : null;
        if (bprop != null)
        {
          // When derived properties are not allowed, the first name clash stops the whole pass,
          // and no properties are removed.
          if (!AllowDerivedProperties)
          {
            Project.Throw(new CodeFluentException(p, CodeFluentModelResources.FormatPropertyNameConflictWithBaseEntityOrBaseEntityMember(p.Name, ClrFullTypeName)));
            return;
          }
          DerivedProperty derived = new DerivedProperty();
          derived.Override = true;
          derived.Name = p.Name;
          DerivedProperties.Add(derived);

          XmlUtilities.MergeAttributes(p.Element, derived.Element, NotInheritableAttributes);
          toRemove.Add(p);
        }
      }

      Properties.RemoveRange(toRemove);
    }

    /// <summary>
    /// Sets RootEntity, rejects abstract entities that have no descendants, and detects cycles in
    /// the base chain.
    /// </summary>
    internal void PartialInitializeLevel()
    {
      if (IsAbstract && Descendants.Count == 0)
        Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatAbstractEntityMustHaveAtLeatOneDescendant(ClrFullTypeName)));
      else if (!IsProjectDerived)
        RootEntity = this;
      else
      {
        // to hold cyclic inheritance.
        Entity cur = _baseEntity;
        // Each base entity seen on the walk is recorded; meeting one a second time means the chain
        // loops.
        Hashtable bases = new Hashtable();
        while (cur.IsProjectDerived)
        {
          if (bases.ContainsKey(cur))
          {
            Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatCyclicInheritanceDetectedForEntities(ClrFullTypeName, cur.ClrFullTypeName)));
            return;
          }

          bases.Add(cur, null);
          cur = cur._baseEntity;
        }

        // cur is now the root. A lightweight root requires the derived entity to be lightweight
        // too.
        if (cur.IsLightWeight && !this.IsLightWeight)
        {
          Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatMustBeLightWeightBecauseBaseEntityIsLightWeight(ClrFullTypeName, cur.ClrFullTypeName)));
          return;
        }

        RootEntity = cur;

        // Copy key properties.
        KeyProperties = (PropertyCollection)cur.KeyProperties.Clone();
      }
    }
    
    protected override void AttachedToDom()
    {
      base.AttachedToDom();
      PartialInitializeInheritance();
    }

    /// <summary>
    /// Resolves the base entity from the base type name, first by full CLR type name and then by
    /// simple name. It also registers this entity as a descendant, only once, keyed by
    /// ClrFullTypeName.
    /// </summary>
    internal void PartialInitializeInheritance()
    {
      if (IsDetached)
        return;

      // The base is cleared first so a stale link never survives a failed lookup on re-attach.
      _baseEntity = null;
      if (_internalErrorEntityName != null)
      {
        // search by type name.
        string name = this.GetRealClrBaseTypeName();
        foreach (Entity entity in Project.Entities)
        {
          if (entity.ClrFullTypeName == name)
          {
            UpdateBaseEntityLevel(this, entity);
            _baseEntity = entity;
            if (_baseEntity.Descendants[ClrFullTypeName] == null)
            {
              _baseEntity.Descendants.Add(this);
            }
            break;
          }
        }

        if (_baseEntity == null)
        {
          // Not by type name, by class name (should not be)
          foreach (Entity ent in Project.Entities)
          {
            if (ent.Name == name)
            {
              UpdateBaseEntityLevel(this, ent);
              _baseEntity = ent;
              if (_baseEntity.Descendants[ClrFullTypeName] == null)
              {
                _baseEntity.Descendants.Add(this);
              }
              break;
            }
          }
        }

        // IsDerived is set to true when a base type name exists but no project entity matches it,
        // meaning the base is an external type.
        IsDerived = _baseEntity == null;

        // The link is undone when the base is lightweight but this entity is not. A non-derived
        // entity always points to itself as its base.
        if ((_baseEntity != null) && (_baseEntity.IsLightWeight) && (!this.IsLightWeight))
        {
          Project.Throw(new CodeFluentException(this, CodeFluentModelResources.FormatMustBeLightWeightBecauseBaseEntityIsLightWeight(ClrFullTypeName, this._baseEntity.ClrFullTypeName)));
          _baseEntity = this;
          IsDerived = false;
          IsProjectDerived = false;
          return;
        }

        IsProjectDerived = _baseEntity != null;
      }
      else
      {
        // A non-derived entity's base is itself; other members compare this == BaseEntity to
        // detect that case.
        _baseEntity = this;
        IsDerived = false;
        IsProjectDerived = false;
      }
    }

    // Builds short names for persistence.
    internal void PartialInitializeCollectPropertiesFirstOrderShortNames()
    {
      ArrayList names = new ArrayList();
      // Persistence names are compared without regard to case, so "Name" and "NAME" count as a
      // clash.
      Hashtable persistenceNames = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

      // Keep track of ensuring that each modeling name is unique
      DistinctDictionary<string> cnames = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);

      foreach (Property prop in Properties)
      {
        if (prop.IsModel)
        {
          // The property name and the private member name share one namespace, so a property's
          // name must also not equal another property's private member name.
          if ((cnames.Contains(prop.Name)) || (cnames.Contains(prop.PrivateMemberName)))
          {
            Project.Throw(new CodeFluentException(prop, CodeFluentModelResources.FormatPropertyNameConflictsWithExtensionPropertyName(prop.Name, ClrFullTypeName)));
            continue;
          }
          cnames.Add(prop.Name);
          cnames.Add(prop.PrivateMemberName);
        }

        if (prop.IsPersistent)
        {
          // A duplicate persistence name is still added to names even though it is reported, so
          // the short-name builder sees every persistent property.
          names.Add(prop.PersistenceName);
          if (persistenceNames.ContainsKey(prop.PersistenceName))
            Project.Throw(new CodeFluentException(prop, CodeFluentModelResources.FormatTwoPropertiesCannotBePersistedWithSameName(prop.PersistenceName, prop.Name, ClrFullTypeName)));
          else
            persistenceNames.Add(prop.PersistenceName, prop);
        }
      }

      // The result maps each short name to its persistence name; the lookup then finds the owning
      // property without regard to case.
      Hashtable shortNames = ShortNameUtilities.BuildShortNames(names, Project.PersistenceShortNameLength);
      foreach (DictionaryEntry s in shortNames)
      {
        string shortName = (string)s.Key;
        string persistenceName = (string)s.Value;
        ((Property)persistenceNames[persistenceName]).PersistenceShortName = shortName;
      }
    }

    // search in all ascendants relations & local relations.

    /// <summary>
    /// Gets an <see cref="RelationCollection"/> containing all relations in the ascendants and locals relations.
    /// </summary>
    [Category("Model")]
    public RelationCollection AllRelations
    {
      get
      {
        // Built once and cached; the ascendants' relations are added first, then the local ones. A
        // detached entity returns null when nothing is cached.
        if (allRelations == null && !IsDetached)
        {
          allRelations = new RelationCollection();
          foreach (Entity entity in Ascendants)
          {
            foreach (Relation relation in entity.AllRelations)
              allRelations.Add(relation);
          }

          foreach (Relation relation in Relations)
            allRelations.Add(relation);
        }

        return allRelations;
      }
    }

    /// <summary>
    /// Gets an <see cref="MethodParameterCollection"/> containing all ambient parameters.
    /// </summary>
    [DisplayName("Ambient Parameters")]
    [Category("Model")]
    [Description("Defines a collection of ambient parameters.")]
    [ModelLevel(ModelLevel.IsModelProperty)]
    public MethodParameterCollection AmbientParameters
    {
      get
      {
        return ambientParameters;
      }
      private set
      {
        ambientParameters = value;
      }
    }

    /// <summary>
    /// Gets or sets an <see cref="RelationCollection"/> containing all local relations.
    /// </summary>
    [ModelLevel(ModelLevel.IsDataObjectProperty)]
    [DisplayName("Relations")]
    [Description("Defines the list of relations for this entity.")]
    [Category("Model")]
    public RelationCollection Relations
    {
      get
      {
        return relations;
      }
      private set
      {
        relations = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of the <see cref="IComparer"/> interface to use when comparing instances of this entity and when comparing collections of this entity.
    /// </summary>
    [DisplayName("CollectionKey Comparer")]
    [ModelLevel(ModelLevel.IsEditorProperty)]
    [ModelValue(null)]
    [Description("Defines the type of comparer to use for collections of this entity.")]
    [Category("Model")]
    public string CollectionKeyComparer
    {
      get
      {
        return XmlUtilities.GetAttribute(this.Element, "collectionKeyComparer", (string)null);
      }
      set
      {
        XmlUtilities.SetAttribute(this.Element, "collectionKeyComparer", value);
      }
    }

    /// <summary>
    /// Gets the <see cref="Property"/> that represents an unique identifier for collections of this entity.
    /// </summary>
    /// <remarks>
    /// The property must be part of the keys of the entity (i.e. <see cref="Property.IsKey"/> must be set to <b>true</b>).
    /// </remarks>
    [Category("Model")]
    public Property CollectionKeyProperty
    {
      get
      {
        return _collectionKeyProperty;
      }
      private set
      {
        _collectionKeyProperty = value;
      }
    }

    // update properties details.
    internal void UpdateDisplayProperty(Property displayProp, bool raise)
    {
      // A display property that belongs to another entity gives a chained expression: the property
      // name, the separator, then that entity's own display expression. The display property then
      // becomes that entity's display property.
      _displayPropertyExpression = displayProp.Name;
      if (displayProp.ProjectEntity != null && displayProp.ProjectEntity != this)
      {
        _displayPropertyExpression += CodeFluentModelResources.PropertyListSeparator + displayProp.ProjectEntity.DisplayPropertyExpression;
        _displayPropertyValue = displayProp.ProjectEntity.DisplayProperty;
      }
      else
      {
        _displayPropertyValue = displayProp;
      }

      if (raise)
        OnPropertyChanged("DisplayProperties");
    }

    /// <summary>
    /// Gets the renderers associated to this model node.
    /// </summary>
    [ModelLevel(ModelLevel.IsEditorProperty)]
    [Category("UI")]
    [DisplayName("Renderers")]
    [Description("Defines a list of renderers to use for this entity.")]
    public override RendererCollection Renderers { [DebuggerStepThrough] get { return renderers; } }

    /// <summary>
    /// Gets or sets the renderers for set of this entity.
    /// </summary>
    [Description("Defines a list of renderer to use for collections of this entity.")]
    [ModelLevel(ModelLevel.IsEditorProperty)]
    [Category("UI")]
    [DisplayName("Collection Renderers")]
    public RendererCollection SetRenderers
    {
      get
      {
        return _setRenderers;
      }

      private set
      {
        _setRenderers = value;
      }
    }

    /// <summary>
    /// Gets or sets the format to display the entity.
    /// </summary>
    [Description("Defines format to use for the display property of this entity.")]
    [Category("UI")]
    [DisplayName("Display Property Format")]
    [ModelLevel(ModelLevel.IsEditorProperty)]
    public string DisplayPropertyFormat
    {
      get
      {
        TryUpdateDisplayProperties(false, false);
        // Reading this triggers display-property resolution, so the default format comes from the
        // resolved property when no attribute is set.
        return XmlUtilities.GetAttribute(Element, "displayPropertyFormat", _displayPropertyValue != null ? _displayPropertyValue.Format : null);
      }
      set
      {
        XmlUtilities.SetAttribute(Element, "displayPropertyFormat", value);
      }
    }

    /// <summary>
    /// Gets a value containing display property expression for this entity.
    /// </summary>
    [Browsable(false)]
    public string DisplayPropertyExpression
    {
      get
      {
        TryUpdateDisplayProperties(false, false);
        return _displayPropertyExpression;
      }
    }

    /// <summary>
    /// Gets or sets the element name that represents this entity.
    /// </summary>
    [Description("Defines the property that will be used when this entity will be represented visually.")]
    [Category("UI")]
    [ModelLevel(ModelLevel.IsEditorProperty)]
    [DisplayName("Display Property")]
    public Property DisplayProperty
    {
      get
      {
        TryUpdateDisplayProperties(false, false);
        return _displayPropertyValue;
      }
    }

    // find a property marked as an entity display, name or first key... otherwise throw an exception.
    internal void TryUpdateDisplayProperties(bool force, bool raise)
    {
      if ((_displayPropertyValue != null) && (!force))
        return;

      if (IsDetached)
        return;

      if (Properties.Count == 0)
        return;

      // First: search for a explicit display property.
      foreach (Property prop in Properties)
      {
        if (prop.IsModel && prop.IsEntityDisplay)
        {
          // A property flagged for display that is a set is reported, and resolution stops with no
          // display property assigned.
          if (prop.IsSet)
          {
            Project.Throw(new CodeFluentException(prop, CodeFluentModelResources.FormatDisplayPropertyCannotBeSet(prop.DisplayName)));
            return;
          }

          UpdateDisplayProperty(prop, raise);
          return;
        }
      }

      // Second: look if derived entity contains a display property.
      if (IsProjectDerived && BaseEntity.DisplayProperty != null)
      {
        UpdateDisplayProperty(BaseEntity.DisplayProperty, raise);
        return;
      }

      // Third: look for a collection key.
      if (CollectionKeyProperty != null && !CollectionKeyProperty.IsSet && CollectionKeyProperty.ClrFullTypeName == typeof(string).FullName &&
        Property.CanBeEntityDisplay(CollectionKeyProperty.UIType))
      {
        this.UpdateDisplayProperty(CollectionKeyProperty, raise);
        return;
      }

      if (_displayProperty != null && !_displayProperty.IsSet && _displayProperty.ClrFullTypeName == typeof(string).FullName &&
        Property.CanBeEntityDisplay(_displayProperty.UIType))
      {
        UpdateDisplayProperty(_displayProperty, raise);
        return;
      }

      foreach (Property prop in Properties)
      {
        if (prop.IsModel && prop.ClrFullTypeName == typeof(string).FullName && Property.CanBeEntityDisplay(prop.UIType))
        {
          UpdateDisplayProperty(prop, raise);
          return;
        }
      }

      // Fourth: look for an id set property
      if (CollectionKeyProperty != null && !CollectionKeyProperty.IsSet && Property.CanBeEntityDisplay(CollectionKeyProperty.UIType))
      {
        UpdateDisplayProperty(CollectionKeyProperty, raise);
        return;
      }

      if (_displayProperty != null && !_displayProperty.IsSet && Property.CanBeEntityDisplay(_displayProperty.UIType))
      {
        UpdateDisplayProperty(_displayProperty, raise);
        return;
      }

      // Finaly look at key.
      if (KeyProperties.Count > 0)
      {
        if (Property.CanBeEntityDisplay(KeyProperties[0].UIType) || KeyProperties[0].IsEntity)
        {
          UpdateDisplayProperty(KeyProperties[0], raise);
          return;
        }
      }
    }

    /// <summary>
    /// Gets a property to be used by this entity for comparsion.
    /// </summary>
    [Category("Model")]
    [Description("Defines the property to use when comparing instances of this entity.")]
    [DisplayName("Comparer Property")]
    [ModelLevel(ModelLevel.IsEditorProperty)]
    public Property ComparerProperty
    {
      [DebuggerStepThrough]
      get
      {
        // The comparer property is resolved lazily. Derived entities use their base's choice, and
        // others use the first key; with no keys the result is null and nothing is cached.
        if (_displayProperty == null && !IsDetached)
        {
          if (IsProjectDerived)
            _displayProperty = BaseEntity.ComparerProperty;
          else
          {
            if (KeyProperties.Count == 0)
              return null;

            _displayProperty = KeyProperties[0];
          }
        }

        return _displayProperty;
      }
    }

    /// <summary>
    /// Gets a list of <see cref="DerivedPropertyCollection"/> for this entity.
    /// </summary>
    [Browsable(false)]
    public DerivedPropertyCollection DerivedProperties
    {
      get
      {
        return derivedProperties;
      }
      private set
      {
        derivedProperties = value;
      }
    }

    /// <summary>
    /// Gets a <see cref="PropertyCollection"/> containing all properties defined for this entity.
    /// </summary>
    [Category("Model")]
    [ModelLevel(ModelLevel.IsDataObjectProperty)]
    [Description("Defines the list of properties for this entity.")]
    [DisplayName("Properties")]
    public PropertyCollection Properties
    {
      get
      {
        return properties;
      }
      private set
      {
        properties = value;
      }
    }

    /// <summary>
    /// Gets a <see cref="PropertyCollection"/> containing all properties for this entity and its ascendants.
    /// </summary>
    [Category("Model")]
    public PropertyCollection AllProperties
    {
      get
      {
        // Not cached; a new collection is built on every call. The base properties come first, and
        // a local property whose name already appears among them is skipped.
        if (this == BaseEntity || BaseEntity == null || IsDetached)
          return this.Properties;

        PropertyCollection all = new PropertyCollection(null, true);

        // Copy all properties from base type. (Could be improved).
        foreach (Property prop in BaseEntity.AllProperties)
        {
          if (all[prop.Name] == null)
            all.Add(prop);
        }

        // add the derived properties at the end since they override the base properties
        foreach (Property prop in Properties)
        {
          if (all[prop.Name] == null)
            all.Add(prop);
        }

        return all;
      }
    }

    /// <summary>
    /// Gets a <see cref="MethodCollection"/> containing all methods for this entity and its ascendants.
    /// </summary>
    [Category("Model")]
    public MethodCollection AllMethods
    {
      get
      {
        // A non-derived entity is its own base, so this returns the local methods directly and
        // avoids recursing into itself.
        if (this == BaseEntity)
          return Methods;

        if (_allMethods == null && !IsDetached)
        {
          _allMethods = new MethodCollection(null);

          // Copy all methods from base type. (Could be improved).
          if (BaseEntity != null)
          {
            foreach (Method method in BaseEntity.AllMethods)
            {
              // Methods are de-duplicated by signature key, so a local method with the same
              // signature as an inherited one is not added.
              if (_allMethods[method.SignatureKey] == null)
                _allMethods.Add(method);
            }
          }

          // add the derived properties at the end since they override the base properties
          foreach (Method method in Methods)
          {
            if (_allMethods[method.SignatureKey] == null)
              _allMethods.Add(method);
          }
        }

        return _allMethods;
      }
    }

    /// <summary>
    /// Gets a <see cref="ViewCollection"/> containing all views for this entity and its ascendants.
    /// </summary>
    [Category("Model")]
    public ViewCollection AllViews
    {
      get
      {
        if (this == BaseEntity)
          return Views;

        if (allViews == null && !IsDetached)
        {
          allViews = new ViewCollection(null);

          // Copy all views from base type. (Could be improved).
          if (BaseEntity != null)
          {
            foreach (View view in BaseEntity.AllViews)
            {
              // Unnamed views are left out because they cannot be keyed by name.
              if (view.Name != null && allViews[view.Name] == null)
                allViews.Add(view);
            }
          }

          // add the derived properties at the end since they override the base properties
          foreach (View view in Views)
          {
            if (view.Name != null && allViews[view.Name] == null)
              allViews.Add(view);
          }
        }

        return allViews;
      }
    }

    /// <summary>
    /// Gets the CLR <see cref="Type"/> corresponding to the type name for this entity.
    /// </summary>
    [Category("Model")]
    public Type ClrBaseType
    {
      get
      {
        // The base type is resolved only for non-project bases. The loaded assemblies are searched
        // first, then the template types; the result is cached once found.
        if (_clrBaseType == null && !IsProjectDerived && BaseTypeName != null && !IsDetached)
        {
          _clrBaseType = AssemblyUtilities.GetType(this.GetRealClrBaseTypeName(), false);
          if (_clrBaseType == null)
            _clrBaseType = Template.GetTemplateType(this.GetRealClrBaseTypeName());
        }

        return _clrBaseType;
      }
    }

    /// <summary>
    /// Gets or sets the base entity for this entity.
    /// </summary>
    [Category("Model")]
    [Editor(typeof(BaseTypeNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Description("Defines the base entity if this entity is derived.")]
    [ModelLevel(ModelLevel.IsDataObjectProperty)]
    [DisplayName("Base Entity")]
    [DefaultValue(null)]
    public Entity EditorBaseEntity
    {
      get
      {
				string baseTypeName = EditorBaseTypeName;
				if (baseTypeName != null && Project != null)
					return Project.Entities[baseTypeName];

				return null;
      }
      set
      {
				// Setting null clears the base type name; any other value stores the entity's full
				// CLR type name.
				if (value == null)
				{
					this.SetBaseTypeNameAttribute(null);
					return;
				}

				this.SetBaseTypeNameAttribute(value.ClrFullTypeName);
      }
    }
	}
}
