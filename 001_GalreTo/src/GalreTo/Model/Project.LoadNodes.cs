/*
 * Builds the project's model from XML elements and then runs whole-project passes over the loaded
 * entities. Each single-element loader creates one node, gives it the current value of a per-kind
 * counter as its index, and adds it to the matching collection, sometimes after a duplicate check.
 * LoadTypeNode handles entities, enumerations and producers, and tracks schema-qualified
 * persistence names in a table the caller passes in. The later passes do several things: attach
 * entities and enumerations to categories, initialize keys with non-derived entities before
 * derived ones, infer default views, forms, light-weight entities and service interfaces, and walk
 * the node tree once to load messages. Errors are routed through the static Throw, which either
 * rethrows them or records them in the project's Errors list.
 */
namespace GalreTo.Model;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model.Security;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using SytaRa.License;

/// <summary>
/// Represents a CodeFluent project.
/// </summary>
public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode
{
	private void LoadSurface(XmlElement element)
	{
		// Elements that do not resolve to a part of type Surface are skipped without error.
		ProjectPart part = Node.FindPart(this, element);
		if (part == null || part.PartType != ProjectPartType.Surface)
		{
			return;
		}
		SurfaceCollection surfaces = this.surfaces;
		int indexGen;
		// The field is post-incremented. For example, if surfaceIndex is 3, the new surface gets
		// index 3 and the field becomes 4.
		this.surfaceIndex = (indexGen = this.surfaceIndex) + 1;
		Surface item = new Surface(this, indexGen, element);
		surfaces.Add(item);
		return;
	}

	private void LoadPattern(XmlElement element)
	{
		int indexGen;
		// The counter advances before the pattern is checked, so a dropped pattern still uses up
		// an index and later patterns get gapped indexes.
		this.patternIndex = (indexGen = this.patternIndex) + 1;
		Pattern pattern = new Pattern(this, indexGen, element);
		// A pattern with no namespace URI is dropped. A pattern whose URI is already registered is
		// also dropped, so the first pattern with a given URI wins.
		if (pattern.NamespaceUri == null || this.Patterns[pattern.NamespaceUri] != null)
		{
			return;
		}
		this.Patterns.Add(pattern);
		return;
	}

	private void LoadReference(XmlElement element)
	{
		int indexGen;
		this.referenceIndex = (indexGen = this.referenceIndex) + 1;
		Reference reference = new Reference(this, indexGen, element);
		this.References.Add(reference);
		if (!reference.CanBeProject)
		{
			// The property is read and its value discarded, so any work its getter does happens
			// during load, for references that cannot be projects.
			_ = reference.ReferencedAssembly;
		}
		return;
	}

	private void LoadDescriptor(XmlElement element)
	{
		int indexGen;
		this.descriptorIndex = (indexGen = this.descriptorIndex) + 1;
		Descriptor descriptor = new Descriptor(this, indexGen, element);
		this.Descriptors.Add(descriptor);
		return;
	}

	private void LoadRendererDescriptor(XmlElement element)
	{
		int indexGen;
		this.rendererDescriptorIndex = (indexGen = this.rendererDescriptorIndex) + 1;
		RendererDescriptor descriptor = new RendererDescriptor(this, indexGen, element);
		this.RendererDescriptors.Add(descriptor);
		return;
	}

	private void LoadHint(XmlElement element)
	{
		// The return value is not used. Every hint element is built as an
		// AutoPropertyTypeNameHint.
		Hint.GetHintType(element);
		int indexGen;
		this.hintIndex = (indexGen = this.hintIndex) + 1;
		AutoPropertyTypeNameHint value = new AutoPropertyTypeNameHint(this, indexGen, element);
		this.hints.Add(value);
		// Reports loading progress, with the hint's display name inserted between two message
		// fragments.
		OnLoadingEvent(Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(271, Assembly.GetExecutingAssembly()) + value.DisplayName + Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
	}

	private void CreateAllMessagesAndAttributes()
	{
		this.CreateMessagesAndAttributes(this);
	}

	/// <summary>
	/// Walks the node tree depth-first and calls LoadMessages once per node id. lookupTable records
	/// the ids already handled. Surfaces and detached nodes are skipped together with their whole
	/// subtree. A node without a ModelUniqueId stops the walk with an internal exception.
	/// </summary>
	internal void CreateMessagesAndAttributes(Node instance)
	{
		Node node;
		List<Node>.Enumerator enumerator;
		OnLoadingEvent(Handler.GetValue<int>(1702, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2393, Assembly.GetExecutingAssembly()));
		if (instance.NodeType == NodeType.Surface || instance.IsDetached)
		{
			return;
		}
		if (instance.ModelUniqueId == null)
		{
			throw new CodeFluentInternalException("User node require a model unique id: " + instance);
		}
		// An id already in the table ends the call at once, so repeated calls over the same nodes
		// do not reload their messages.
		if (this.lookupTable.ContainsKey(instance.ModelUniqueId))
		{
			return;
		}
		instance.LoadMessages();
		// The loop runs over a copy of ChildNodes, so changes that LoadMessages makes to the child
		// collection do not disturb this enumeration.
		using (enumerator = new List<Node>(instance.ChildNodes).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				node = enumerator.Current;
				this.CreateMessagesAndAttributes(node);
			}
		}
		// The id is recorded only after all its children have been processed. The stored value is
		// null because only the presence of the key is checked.
		this.lookupTable[instance.ModelUniqueId] = null;
		return;
	}

	private void CreateDefaultApplication()
	{
		// The default application is created only when MustCreateDefaultApplication is set and no
		// application named "Default Application" exists yet.
		if (this.MustCreateDefaultApplication && this.Applications["Default Application"] == null)
		{
			// Events are disabled while the generated application is added and enabled again
			// afterwards.
			EventsController.Disable();
			OnLoadingEvent(Handler.GetValue<int>(1044, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1328, Assembly.GetExecutingAssembly()));
			ApplicationCollection applications = this.Applications;
			int indexGen;
			this.applicationIndex = (indexGen = this.applicationIndex) + 1;
			applications.Add(GalreTo.Model.UI.Application.CreateAutoGeneratedCodeFluent(this, indexGen));
			EventsController.Enable();
		}
	}

	/// <summary>
	/// Finds the reference that contains the named assembly and loads that assembly's XML document
	/// from the reference's path, using the assembly's full name. Returns null when no reference
	/// contains it.
	/// </summary>
	internal XmlDocument ScanDocument(string assemblyName)
	{
		Reference reference = this.References.GetContainingReference(assemblyName);
		if (reference != null)
		{
			string fullName = AssemblyUtilities.GetFullName(assemblyName);
			return ProjectPackage.LoadReferencedDocument(reference.ReferencedPath, fullName);
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Stored exactly as given. Browsable(false) hides this property and the next three from
	/// property grids.
	/// </summary>
	[Browsable(false)]
	public int SearchEngineMaxTokenSize
	{
		get
		{
			return this._searchEngineMaxTokenSize;
		}
		set
		{
			this._searchEngineMaxTokenSize = value;
		}
	}

	[Browsable(false)]
	public int SearchEngineMinTokenSize
	{
		get
		{
			return this._searchEngineMinTokenSize;
		}
		set
		{
			this._searchEngineMinTokenSize = value;
		}
	}

	[Browsable(false)]
	public bool SearchEngineFullWords
	{
		get
		{
			return this._searchEngineFullWords;
		}
		set
		{
			this._searchEngineFullWords = value;
		}
	}

	[Browsable(false)]
	public SearchEngineOptions SearchEngineOptions
	{
		get
		{
			return this.searchEngineOptions;
		}
		set
		{
			this.searchEngineOptions = value;
		}
	}

	public IEnumerable<Node> Search(string text)
	{
		// Uses default options, the default minimum token size and no upper bound.
		return Search(text, ProjectSearchOptions.Default, ModelSearchIndex.DefaultMinTokenSize, int.MaxValue);
	}

	/// <summary>
	/// Loads each entity's child nodes first, because its directory role is read from them. If
	/// several entities resolve to the same directory kind, the last one overwrites the earlier
	/// ones. Default and unknown kinds are ignored.
	/// </summary>
	private void LoadDirectoryEntities()
	{
		DirectoryEntityType entityType;
		foreach (Entity current in this.Entities)
		{
			current.LoadChildNodes();
			entityType = current.GetDirectoryEntityType();
			switch (entityType)
			{
				case DirectoryEntityType.User:
				{
					this.DirectoryUser = new DirectoryUser(current, false);
					continue;
				}
				case DirectoryEntityType.Role:
				{
					this.DirectoryRole = new DirectoryRole(current);
					continue;
				}
				case DirectoryEntityType.UserAndProfile:
				{
					this.DirectoryUser = new DirectoryUser(current, true);
					continue;
				}
				case DirectoryEntityType.UserRole:
				{
					this.DirectoryUserRole = new DirectoryUserRole(current);
					continue;
				}
				default:
				{
					continue;
				}
			}
		}
		// The user entity's kind is written back from HasProfile rather than from the switch. An
		// entity found as User whose DirectoryUser has a profile ends up marked UserAndProfile.
		if (this.DirectoryUser != null)
		{
			if (this.DirectoryUser.HasProfile)
			{
				this.DirectoryUser.Entity.DirectoryEntityType = DirectoryEntityType.UserAndProfile;
			}
			else
			{
				this.DirectoryUser.Entity.DirectoryEntityType = DirectoryEntityType.User;
			}
		}
		if (this.DirectoryRole != null)
		{
			this.DirectoryRole.Entity.DirectoryEntityType = DirectoryEntityType.Role;
		}
	}

	/// <summary>
	/// An element without an explicit node type is treated as an entity. The method returns null
	/// for duplicates that are recorded rather than thrown, for producers that are not loaded, and
	/// for any other node type.
	/// </summary>
	private Node LoadTypeNode(XmlElement element, Hashtable persistenceNames)
	{
		Node node = null;
		NodeType nodeType = Node.GetNodeType(element, NodeType.Entity);
		switch (nodeType)
		{
			case NodeType.Entity:
			{
				Entity entity = new Entity(this, this.entityIndex, element);
				// Here the index is incremented after construction. The effect matches the
				// post-increment used by the other loaders.
				this.entityIndex++;
				// Duplicate check by full CLR type name. If Throw records the error instead of
				// throwing, the method returns null and the entity is never added.
				Entity existingEntity = this.Entities[entity.ClrFullTypeName];
				if (existingEntity != null)
				{
					Throw(base.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), NodeMessages.ErrorEntityAlreadyExists(entity.ClrFullTypeName)));
					return node;
				}
				if (entity.IsPersistent && persistenceNames != null)
				{
					// The key is Schema + "." + PersistenceName. For example, schema "dbo" and
					// name "Customer" give "dbo.Customer", while a null or empty schema gives
					// ".Customer". The first entity with a given key registers it and later ones
					// report an error.
					if (persistenceNames.ContainsKey(entity.Schema + "." + entity.PersistenceName))
					{
						// The error names the schema only when one is set.
						if (string.IsNullOrEmpty(entity.Schema))
						{
							this.Throw(new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), NodeMessages.ErrorPersistentNameFound(entity.ClrFullTypeName, entity.PersistenceName)));
						}
						else
						{
							this.Throw(new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), NodeMessages.ErrorPersistentNameSchemaFound(entity.ClrFullTypeName, entity.PersistenceName, entity.Schema)));
						}
					}
					else
					{
						persistenceNames.Add(entity.Schema + "." + entity.PersistenceName, null);
					}
				}
				// Checks against the project-wide Types collection, so an entity cannot reuse the
				// full name of a type of another kind.
				this.CheckTypeNotExists(entity);
				this.Entities.Add(entity);
				// Marks the freshly loaded entity as not dirty.
				entity.IsDirty = false;
				OnLoadingEvent(Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2486, Assembly.GetExecutingAssembly()) + entity.Name + Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
				node = entity;
				return node;
			}
			case NodeType.Enumeration:
			{
				Enumeration enumeration = new Enumeration(this, this.enumerationIndex, element);
				this.enumerationIndex++;
				if (this.Enumerations[enumeration.ClrFullTypeName] != null)
				{
					Throw(base.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), NodeMessages.ErrorEnumerationAlreadyExists(enumeration.ClrFullTypeName)));
					return node;
				}
				this.CheckTypeNotExists(enumeration);
				this.Enumerations.Add(enumeration);
				// Registers the enumeration under its namespace and namespace type name.
				enumeration.Project.SetNodeNamespace(enumeration, enumeration.Namespace, enumeration.NamespaceTypeName);
				OnLoadingEvent(Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3132, Assembly.GetExecutingAssembly()) + enumeration.Name + Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
				node = enumeration;
				return node;
			}
		}
		// A producer is loaded only when DisableProducers is absent from LoadOptions and the
		// loading-node event returns true. Otherwise null is returned.
		if (nodeType == NodeType.Producer && (this.LoadOptions & ProjectLoadOptions.DisableProducers) != ProjectLoadOptions.DisableProducers && OnLoadingNodeEvent(element, this, NodeType.Producer))
		{
			Producer producer = new Producer(this, this.producerIndex, element);
			this.producerIndex++;
			this.Producers.Add(producer);
			OnLoadingEvent(Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1193, Assembly.GetExecutingAssembly()) + producer.Name + Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
			node = producer;
		}
		return node;
	}

	/// <summary>
	/// Each entity and enumeration whose path resolves to a category other than the root is added
	/// to that category. Anything without a path, or resolving to the root or null, is assigned to
	/// RootCategory. Category elements written directly under the project element are then created
	/// from their own paths.
	/// </summary>
	private void LoadCategories()
	{
		string text;
		OnLoadingEvent(Handler.GetValue<int>(2123, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3383, Assembly.GetExecutingAssembly()));
		foreach (Entity entity in this.Entities)
		{
			if (entity.CategoryPath != null)
			{
				Category category = CategoryCollection.CreateCategory(this.RootCategory, entity.CategoryPath, null);
				if (category != null && category != this.RootCategory)
				{
					category.Entities.Add(entity);
					entity.Category = category;
					continue;
				}
			}
			entity.Category = this.RootCategory;
		}
		foreach (Enumeration enumeration in this.Enumerations)
		{
			if (enumeration.CategoryPath != null)
			{
				Category category2 = CategoryCollection.CreateCategory(this.RootCategory, enumeration.CategoryPath, null);
				if (category2 != null && category2 != this.RootCategory)
				{
					category2.Enumerations.Add(enumeration);
					enumeration.Category = category2;
					continue;
				}
			}
			enumeration.Category = this.RootCategory;
		}
		foreach (XmlNode xmlNode in this.Element.ChildNodes)
		{
			XmlElement xmlElement = xmlNode as XmlElement;
			if (xmlElement != null && IsDesignEnabled(this, xmlElement))
			{
				NodeType nodeType = Node.GetNodeType(xmlElement, NodeType.Undefined);
				if (nodeType == NodeType.Category)
				{
					text = Category.GetCategoryPath(xmlElement, null);
					if (text == null)
					{
						// A category element without a path is reported with a shallow clone of
						// the element. CloneNode(false) keeps the tag and attributes but drops the
						// children.
						Throw(base.Project, new CodeFluentException(Node.CreateNodeInfo(this, xmlElement as IXmlLineInfo), NodeMessages.ErrorCategoryPathAttribute(xmlElement.CloneNode(false).OuterXml)));
					}
					else
					{
						CategoryCollection.CreateCategory(this.RootCategory, text, xmlElement);
					}
				}
			}
		}
	}

	/// <summary>
	/// When inference is on, a first pass runs the Tables step, adds the standard load methods and
	/// gives view-less entities a default view, all before relations are loaded. The later passes
	/// depend on those relations.
	/// </summary>
	private void InferEntities()
	{
		OnLoadingEvent(Handler.GetValue<int>(485, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1284, Assembly.GetExecutingAssembly()));
		if (!this.DisableInference)
		{
			foreach (Entity current in this.Entities)
			{
				current.InferTypesStaticSteps(ImportStep.Tables);
				current.CreateStandardLoadMethods();
				if (current.Views.Count == 0 && this.MustCreateDefaultViews)
				{
					current.Views.Add(current.CreateDefaultView());
				}
			}
		}
		this.LoadEntityRelations();
		// Light-weight entities and views are gathered into lists and added only after the loop,
		// so Entities is not changed while it is being enumerated.
		List<Entity> lightWeightEntities = new List<Entity>();
		List<View> lightWeightViews = new List<View>();
		foreach (Entity entity in this.Entities)
		{
			entity.InferTypesStaticSteps(ImportStep.Tables);
			entity.LoadMethodsRulesViewsForms();
			entity.LoadTypedObjectsDeclaredFields();
			entity.Project.SetNodeNamespace(entity, entity.Namespace, entity.NamespaceTypeName);
			if (!this.DisableInference)
			{
				if (!entity.IsProjectDerived && entity.DefaultForm == null && this.MustCreateDefaultForms)
				{
					GalreTo.Model.UI.Form form = GalreTo.Model.UI.Form.Create(entity);
					form.IsAutoGenerated = true;
					entity.Forms.Add(form);
				}
				if (!entity.IsProjectDerived)
				{
					// The property is read and its value discarded, so its getter runs for every
					// non-derived entity.
					_ = entity.DefaultView;
				}
				if (this.MustCreateDefaultMethodForms)
				{
					foreach (GalreTo.Model.Code.Method current in entity.Methods)
					{
						if (current.CreateDefaultForm)
						{
							GalreTo.Model.UI.Form form2 = GalreTo.Model.UI.Form.Create(current);
							form2.IsAutoGenerated = true;
							current.Forms.Add(form2);
						}
					}
				}
				if (this.MustCreateDefaultViewForms)
				{
					foreach (View view in entity.Views)
					{
						if (view.CreateDefaultForm)
						{
							GalreTo.Model.UI.Form form3 = GalreTo.Model.UI.Form.Create(view);
							form3.IsAutoGenerated = true;
							view.Forms.Add(form3);
						}
					}
				}
			}
			foreach (View entityView in entity.Views)
			{
				if (entityView.IsAutoLightWeight)
				{
					entityView.CreateAutoLightWeight();
					lightWeightViews.Add(entityView);
					lightWeightEntities.Add(entityView.AutoLightWeightEntity);
				}
			}
			// With inference disabled, the final pass below is skipped, so the inference step is
			// set to Methods here instead.
			if (this.DisableInference)
			{
				entity.InferenceStep = ImportStep.Methods;
			}
		}
		// The new light-weight entities join Entities first and get their sets and interfaces.
		// Only then is each source view prepared.
		this.Entities.AddRange(lightWeightEntities);
		foreach (Entity lightWeightEntity in lightWeightEntities)
		{
			this.Project.CreateUndefinedSetsAndInterfaces(lightWeightEntity);
		}
		foreach (View lightWeightView in lightWeightViews)
		{
			lightWeightView.PrepareAutoLightWeight();
		}
		if (!this.DisableInference)
		{
			// In the final pass, derived entities first inherit methods, rules and views from
			// their base. Forms are renumbered for every entity, and every entity's inference step
			// ends at Methods.
			foreach (Entity current3 in this.Entities)
			{
				if (!current3.IsProjectDerived)
				{
					foreach (GalreTo.Model.UI.Form current4 in current3.Forms)
					{
						current4.Renumber();
					}
					current3.InferenceStep = ImportStep.Methods;
				}
				else
				{
					current3.LoadInheritedMethods();
					Entity.InheritBaseRules(current3);
					Entity.InheritBaseViews(current3);
					foreach (GalreTo.Model.UI.Form current5 in current3.Forms)
					{
						current5.Renumber();
					}
					current3.InferenceStep = ImportStep.Methods;
				}
			}
		}
	}

	/// <summary>
	/// Set is read first so that its getter runs even when inference is disabled. Among the
	/// interfaces flagged as services, the first one becomes ServiceInterface and each later one is
	/// cleared with FixIsService(false). Proxy-service flags are handled the same way.
	/// </summary>
	internal void CreateUndefinedSetsAndInterfaces(Entity entity)
	{
		_ = entity.Set;
		if (this.DisableInference)
		{
			return;
		}
		foreach (Interface item in entity.Interfaces)
		{
			if (item.IsService)
			{
				if (entity.ServiceInterface == null)
				{
					entity.ServiceInterface = item;
				}
				else
				{
					item.FixIsService(false);
				}
			}
			if (item.IsProxyService)
			{
				if (entity.ProxyServiceInterface == null)
				{
					entity.ProxyServiceInterface = item;
				}
				else
				{
					item.FixIsProxyService(false);
				}
			}
		}
		// num numbers only the interfaces created here, in creation order. For example, if an
		// entity already has a service interface but no proxy, its new proxy interface gets 0 and
		// a missing set proxy gets 1.
		int num = 0;
		if (entity.ServiceInterface == null)
		{
			// The format receives the default namespace as {0}, the entity namespace as {1}, the
			// name as {2} and the full CLR type name as {3}. For example, a format "I{2}Service"
			// for entity Customer yields "ICustomerService".
			string format = string.Format(CultureInfo.CurrentCulture, entity.ServiceInterfaceFormat, this.Project.DefaultNamespace, entity.Namespace, entity.Name, entity.ClrFullTypeName);
			entity.ServiceInterface = Interface.NewInterface(entity, num++, format);
			entity.ServiceInterface.IsAutoGenerated = true;
			entity.ServiceInterface.ImplementationName = string.Format(CultureInfo.CurrentCulture, entity.ServiceImplementationFormat, this.Project.DefaultNamespace, entity.Namespace, entity.Name, entity.ClrFullTypeName);
			entity.ServiceInterface.FixIsService(true);
			entity.ServiceInterface.FixIsProxyService(false);
			entity.Interfaces.Add(entity.ServiceInterface);
			this.Interfaces.Add(entity.ServiceInterface);
		}
		if (entity.ProxyServiceInterface == null)
		{
			string format2 = string.Format(CultureInfo.CurrentCulture, entity.ProxyServiceInterfaceFormat, this.Project.DefaultNamespace, entity.Namespace, entity.Name, entity.ClrFullTypeName);
			entity.ProxyServiceInterface = Interface.NewInterface(entity, num++, format2);
			entity.ProxyServiceInterface.IsAutoGenerated = true;
			entity.ProxyServiceInterface.FixIsService(false);
			entity.ProxyServiceInterface.FixIsProxyService(true);
			entity.Interfaces.Add(entity.ProxyServiceInterface);
			this.Interfaces.Add(entity.ProxyServiceInterface);
		}
		// The set's proxy interface is built with the entity's proxy format but the set's own
		// names. It is added only to the project's Interfaces collection.
		if (entity.Set != null && entity.Set.ProxyServiceInterface == null)
		{
			string format3 = string.Format(CultureInfo.CurrentCulture, entity.ProxyServiceInterfaceFormat, this.Project.DefaultNamespace, entity.Set.Namespace, entity.Set.Name, entity.Set.ClrFullTypeName);
			entity.Set.ProxyServiceInterface = Interface.NewInterface(entity.Set, num++, format3);
			entity.Set.ProxyServiceInterface.IsAutoGenerated = true;
			entity.Set.ProxyServiceInterface.FixIsService(false);
			entity.Set.ProxyServiceInterface.FixIsProxyService(true);
			this.Interfaces.Add(entity.Set.ProxyServiceInterface);
		}
	}

	private void CreateAllUndefinedSetsAndInterfaces()
	{
		foreach (Entity current in this.Entities)
		{
			this.CreateUndefinedSetsAndInterfaces(current);
		}
	}

	/// <summary>
	/// Runs PartialInitializeInheritance on every entity in a single pass.
	/// </summary>
	private void DetermineDerivedEntities()
	{
		foreach (Entity current in this.Entities)
		{
			current.PartialInitializeInheritance();
		}
	}

	/// <summary>
	/// All non-derived entities are initialized before any derived entity, whatever their order in
	/// Entities.
	/// </summary>
	private void FindEntityKeys()
	{
		OnLoadingEvent(Handler.GetValue<int>(1318, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2607, Assembly.GetExecutingAssembly()));
		foreach (Entity current in this.Entities)
		{
			if (!current.IsProjectDerived)
			{
				current.PartialInitializeEntity();
			}
		}
		foreach (Entity current2 in this.Entities)
		{
			if (current2.IsProjectDerived)
			{
				current2.PartialInitializeEntity();
			}
		}
	}

	/// <summary>
	/// Runs four initialization steps on each entity in a fixed order, finishing one entity before
	/// starting the next.
	/// </summary>
	private void PrepareEntityProperties()
	{
		OnLoadingEvent(Handler.GetValue<int>(2944, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(551, Assembly.GetExecutingAssembly()));
		foreach (Entity current in this.Entities)
		{
			current.PartialInitializeLevel();
			current.CheckCollectionKeyIsNotSet();
			current.PartialInitializeSpecialProperties();
			current.PartialInitializeCollectPropertiesFirstOrderShortNames();
		}
	}

	/// <summary>
	/// Looks the name up in the project-wide Types collection. The message argument uses one text
	/// for an existing entity or enumeration and the literal "object" for any other type.
	/// </summary>
	private void CheckTypeNotExists(BaseType type)
	{
		BaseType baseType = this.Types[type.ClrFullTypeName];
		if (baseType != null)
		{
			string text;
			if (baseType is Enumeration || baseType is Entity)
			{
				text = Handler.GetValue<string>(1291, Assembly.GetExecutingAssembly());
			}
			else
			{
				text = "object";
			}
			Throw(this, new CodeFluentException(baseType, NodeMessages.ErrorTypeAlreadyExists(type.GetType().Name, type.ClrFullTypeName, text, baseType.GetType().Name)));
		}
	}

	/// <summary>
	/// Project must be the source of each CodeFluent exception occuring on it or under its hierarchy to respect the <see cref="Project.DisableInference"/> property behavior.
	/// </summary>
	/// <param name="project"></param>
	/// <param name="exception"></param>
	public static void Throw(Project project, CodeFluentException exception)
	{
		// A null exception is rejected before the project is consulted.
		if (exception == null)
		{
			throw new ArgumentNullException("exception");
		}
		if (project != null)
		{
			// With inference disabled and ThrowErrors not set, errors are collected instead of
			// thrown, and messages are compared as plain text. For example, two exceptions with
			// the same message leave one entry in Errors, and the second returns silently.
			if (project.DisableInference && (project.LoadOptions & ProjectLoadOptions.ThrowErrors) != ProjectLoadOptions.ThrowErrors)
			{
				foreach (System.Exception current in project.Errors)
				{
					if (current.Message == exception.Message)
					{
						return;
					}
				}
				project.Errors.Add(exception);
				return;
			}
		}
		// A null project, or a project that keeps inference or asks for errors to be thrown,
		// always rethrows the exception to the caller.
		throw exception;
	}
}
