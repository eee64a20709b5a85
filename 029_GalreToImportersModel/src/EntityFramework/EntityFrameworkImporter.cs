/*
 * Reads an Entity Framework EDMX file and turns its conceptual entity types into project entities,
 * properties and relations in the target part. ImportProject loads the XML and finds the
 * conceptual, storage and mapping sections, trying each namespace version in turn. It then calls
 * ImportEntity for each EntityType element. ImportEntity adds the entity and its properties
 * through ImportProperty, queues every navigation property and marks key properties. Only after
 * all entities exist does HandleNavigationProperty run on the queued navigation properties,
 * because it looks up both ends in a dictionary that ImportEntity fills and needs the opposite
 * property to exist. If SaveParts is set, the part is saved with the model path and the detected
 * version written as project attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model;
using GalreTo.Model.Import;
using System.IO;
using System.Xml.XPath;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using GalreTo.Importers.Model.Resources;

namespace GalreTo.Importers.Model.EntityFramework
{
    [DisplayName("ADO.NET Entity Framework 2008 or higher model")]
    public class EntityFrameworkImporter : ModelImporter
    {
        /// <summary>
        /// Pairs a property created from a NavigationProperty element with that element, so
        /// relation building can wait until every entity has been imported.
        /// </summary>
        protected sealed class NavProp
        {
            internal NavProp(Property property, XmlElement element)
            {
                this.Property = property;
                this.Element = element;
            }

            public Property Property { get; private set; }

            public XmlElement Element { get; private set; }
        }

        string _modelPath;

        /// <summary>
        /// Path of the EDMX file. ImportProject throws if it is null or empty, and when saving it
        /// writes the full path as a project attribute.
        /// </summary>
        public string ModelPath
        {
            get { return _modelPath; }
            set { _modelPath = value; }
        }

        bool _schemaIsNamespace;

        /// <summary>
        /// When true (the constructor default), a storage schema other than dbo is appended to
        /// DefaultNamespace for entities in that schema. The entity's Schema is set whether this is
        /// true or false.
        /// </summary>
        public virtual bool SchemaIsNamespace
        {
            get { return _schemaIsNamespace; }
            set { _schemaIsNamespace = value; }
        }
        
        /// <summary>
        /// Filled by ImportEntity in document order and walked by ImportProject once every
        /// EntityType has been imported.
        /// </summary>
        List<NavProp> _navigationProperties = new List<NavProp>();

        protected IList<NavProp> NavigationProperties
        {
            get { return _navigationProperties; }
        }

        /// <summary>
        /// Resolved through TargetPart on every access, so it only works once TargetPart is set.
        /// ImportProject checks TargetPart before it first uses this.
        /// </summary>
        public Project Project
        {
            get { return this.TargetPart.Package.Project; }
        }

        /// <summary>
        /// Hidden from property grids. The override only forwards to the base member.
        /// </summary>
        [Browsable(false)]
        public override bool AddProducerToProject
        {
            get { return base.AddProducerToProject; }
            set { base.AddProducerToProject = value; }
        }

        /// <summary>
        /// Set from the Alias attribute of the conceptual Schema and null when that attribute is
        /// absent or empty. Where it is non-null it replaces DefaultNamespace when conceptual type
        /// names are qualified.
        /// </summary>
        protected string DefaultNamespaceAlias
        {
            get;
            private set;
        }

        /// <summary>
        /// Namespace attribute of the storage Schema. It is used to qualify storage entity type
        /// names when there is no storage alias.
        /// </summary>
        protected string StorageNamespace
        {
            get;
            private set;
        }

        /// <summary>
        /// Alias attribute of the storage Schema. When non-null it is preferred over
        /// StorageNamespace for qualifying storage type names.
        /// </summary>
        protected string StorageNamespaceAlias
        {
            get;
            private set;
        }

        /// <summary>
        /// Starts at 1.0 in the constructor, and ImportProject raises it to 2.0 and then 3.0 until
        /// the conceptual schema is found. It selects the namespace manager and the EDM namespace
        /// URI for every later XPath query.
        /// </summary>
        protected EntityFrameworkVersion Version
        {
            get;
            private set;
        }

        protected virtual XmlDocument Document
        {
            get;
            set;
        }

        /// <summary>
        /// The conceptual edm:Schema element. ImportProject sets it and throws before any import if
        /// it cannot be found.
        /// </summary>
        protected virtual XmlElement ConceptualSchemaElement
        {
            get;
            set;
        }

        /// <summary>
        /// The storage ssdl:Schema element. Storage entity sets are looked up under it.
        /// </summary>
        protected virtual XmlElement StorageSchemaElement
        {
            get;
            set;
        }

        /// <summary>
        /// The edmx:Mappings element. It is used only to translate a conceptual container name into
        /// a storage container name.
        /// </summary>
        protected virtual XmlElement MappingsElement
        {
            get;
            set;
        }

        public EntityFrameworkImporter()
        {
            this.SchemaIsNamespace = true;
            this.Version = EntityFrameworkVersion.Version1_0;
        }

        /// <summary>
        /// Maps a qualified conceptual type name, such as "Model.Person", to the entity imported
        /// for it. Add throws on a duplicate name, and the End Type values read in
        /// HandleNavigationProperty must match these keys exactly.
        /// </summary>
        Dictionary<string, Entity> _entitiesByTypeName = new Dictionary<string, Entity>();

        /// <summary>
        /// Imports the project.
        /// </summary>
        public override bool ImportProject()
        {
            this.OnImporting(VerbosityLevel.High, "Importing from mode path '" + this.ModelPath + "'");

            if (string.IsNullOrEmpty(this.ModelPath))
                throw new CodeFluentModelImporterException(SR.GetString("unspecifiedParameter", "ModelPath"));

            try
            {
                // With XmlResolver set to null, external resources such as DTDs are not resolved
                // during the load. Any load failure is rethrown as an importer exception that
                // keeps the original as inner exception.
                this.Document = new XmlDocument();
                this.Document.XmlResolver = null;
                this.Document.Load(this.ModelPath);
            }
            catch (Exception e)
            {
                throw new CodeFluentModelImporterException(SR.GetString("invalidModelPath", this.ModelPath), e);
            }

            // Version detection: for a 2.0 file the first lookup, using 1.0 namespaces, returns
            // null, so Version becomes 2.0 and the second lookup succeeds. A file that matches
            // none of the three versions throws after the 3.0 attempt.
            this.ConceptualSchemaElement = Document.SelectSingleNode("edmx:Edmx/edmx:Runtime/edmx:ConceptualModels/edm:Schema", Constants.EdmxNamespaceManager(Version)) as XmlElement;
            if (this.ConceptualSchemaElement == null)
            {
                this.Version = EntityFrameworkVersion.Version2_0;
                this.ConceptualSchemaElement = Document.SelectSingleNode("edmx:Edmx/edmx:Runtime/edmx:ConceptualModels/edm:Schema", Constants.EdmxNamespaceManager(Version)) as XmlElement;
            }
            if (this.ConceptualSchemaElement == null)
            {
                this.Version = EntityFrameworkVersion.Version3_0;
                this.ConceptualSchemaElement = Document.SelectSingleNode("edmx:Edmx/edmx:Runtime/edmx:ConceptualModels/edm:Schema", Constants.EdmxNamespaceManager(Version)) as XmlElement;
                if (this.ConceptualSchemaElement == null)
                    throw new CodeFluentModelImporterException(SR.GetString("cannotFindConceptualSchemaElement"));
            }

            // The storage and mapping lookups reuse the version fixed by the conceptual lookup, so
            // all three sections must use the same namespace version.
            this.StorageSchemaElement = Document.SelectSingleNode("edmx:Edmx/edmx:Runtime/edmx:StorageModels/ssdl:Schema", Constants.EdmxNamespaceManager(Version)) as XmlElement;
            if (this.StorageSchemaElement == null)
                throw new CodeFluentModelImporterException(SR.GetString("cannotFindStorageSchemaElement"));

            // Unlike the conceptual values, these are not passed through Nullify. They are read as
            // the attributes stand.
            this.StorageNamespace = this.StorageSchemaElement.GetAttribute<string>("Namespace");
            this.StorageNamespaceAlias = this.StorageSchemaElement.GetAttribute<string>("Alias");

            this.MappingsElement = Document.SelectSingleNode("edmx:Edmx/edmx:Runtime/edmx:Mappings", Constants.EdmxNamespaceManager(Version)) as XmlElement;
            if (this.MappingsElement == null)
                throw new CodeFluentModelImporterException(SR.GetString("cannotFindMappingsElement"));

            // DefaultNamespace is required because it prefixes every entity namespace and is
            // checked first in GetAssociation.
            DefaultNamespace = ConvertUtilities.Nullify(this.ConceptualSchemaElement.GetAttribute<string>("Namespace"), true);
            this.DefaultNamespaceAlias = ConvertUtilities.Nullify(this.ConceptualSchemaElement.GetAttribute<string>("Alias"), true);
            if (DefaultNamespace == null)
                throw new CodeFluentModelImporterException(SR.GetString("cannotFindSchemaNamespace"));

            // Checked only after the file has been parsed, so file errors are reported before a
            // missing target part.
            if (this.TargetPart == null)
                throw new InvalidOperationException();

            this.OnImporting(VerbosityLevel.High, Environment.NewLine);
            this.OnImporting(VerbosityLevel.High, "* Input parameters *");
            this.OnImporting(VerbosityLevel.High, "ModelPath: " + ModelPath);
            this.OnImporting(VerbosityLevel.High, "Entity Framework Version: " + this.Version);
            this.OnImporting(VerbosityLevel.High, "DefaultNamespace: " + DefaultNamespace);
            this.OnImporting(VerbosityLevel.High, "SchemaIsNamespace: " + SchemaIsNamespace);
            this.OnImporting(VerbosityLevel.High, Environment.NewLine + "* Output parameters *");
            this.OnImporting(VerbosityLevel.High, "SchemaIsNamespace: " + SchemaIsNamespace);
            this.OnImporting(VerbosityLevel.High, "Verbosity: " + Verbosity);
            this.OnImporting(VerbosityLevel.High, Environment.NewLine);

            // Only direct children in the EDM namespace of the detected version are considered,
            // and only EntityType is imported here. Associations are read on demand by
            // GetAssociation, and EntityContainer elements are read through the container helpers.
            foreach (XmlNode entityTypeNode in this.ConceptualSchemaElement.ChildNodes)
            {
                XmlElement entityTypeElement = entityTypeNode as XmlElement;
                if (entityTypeElement == null || entityTypeElement.NamespaceURI != Constants.EdmNamespaceUri(this.Version))
                    continue;

                switch (entityTypeNode.LocalName)
                {
                    case "EntityType":
                        ImportEntity(entityTypeElement);
                        break;
                }
            }

            // Second pass: every entity now exists, so both ends of each association can be
            // resolved.
            foreach (NavProp item in _navigationProperties)
            {
                HandleNavigationProperty(item.Property, item.Element);
            }

            if (SaveParts)
            {
                // Nodes.Length is reported before saving and counts the nodes already present in
                // the target part.
                this.OnImporting(VerbosityLevel.High, "Saving to target part (" + (this.TargetPart.Nodes.Length) + " nodes) at '" + this.TargetPart.AbsoluteFilePath + "'");

                // The handler makes sure the importer's namespace prefix is declared when the
                // project element is written. It is subscribed on every save.
                this.Project.WritingAttributes += OnModelProjectWritingAttributes;
                // Both attributes are written in the importer namespace, so they do not collide
                // with the project's own attributes.
                XmlUtilities.SetAttribute(this.Project.Element, "modelPath", Constants.EntityFrameworkImporterNamespaceUri, System.IO.Path.GetFullPath(this.ModelPath));
                XmlUtilities.SetAttribute(this.Project.Element, "version", Constants.EntityFrameworkImporterNamespaceUri, this.Version.ToString());

                this.TargetPart.Save(null, null, ProjectSaveOptions.UpdateModelDate | ProjectSaveOptions.SetCodeFluentVersion | ProjectSaveOptions.ProducerIsLatest);
            }
            return true;
        }

        /// <summary>
        /// Declares the importer namespace prefix on the element being written, but only when the
        /// writer has no prefix bound for it yet, so the declaration is not written twice.
        /// </summary>
        protected virtual void OnModelProjectWritingAttributes(object sender, XmlWriteEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Writer.LookupPrefix(Constants.EntityFrameworkImporterNamespacePrefix)))
            {
                e.Writer.WriteAttributeString("xmlns", Constants.EntityFrameworkImporterNamespacePrefix, null, Constants.EntityFrameworkImporterNamespaceUri);
            }
        }

        /// <summary>
        /// Returns the EntitySet in the named storage EntityContainer whose EntityType equals the
        /// qualified storage type name, or null when there is none.
        /// </summary>
        protected XmlElement GetStorageEntitySet(string storageEntityTypeName, string storageContainer)
        {
            if (storageEntityTypeName == null)
                throw new ArgumentNullException("entitySetName");
            if (storageContainer == null)
                throw new ArgumentNullException("storageContainer");

            return StorageSchemaElement.SelectSingleNode("ssdl:EntityContainer[@Name = '" + storageContainer + "']/ssdl:EntitySet[@EntityType = '" + storageEntityTypeName + "']", Constants.EdmxNamespaceManager(Version)) as XmlElement;
        }

        /// <summary>
        /// Conceptual counterpart of GetStorageEntitySet: it searches the named edm:EntityContainer
        /// for an EntitySet of the given qualified type, returning null when none matches.
        /// </summary>
        protected XmlElement GetConceptualEntitySet(string entityTypeName, string container)
        {
            if (entityTypeName == null)
                throw new ArgumentNullException("entityTypeName");
            if (container == null)
                throw new ArgumentNullException("container");

            return ConceptualSchemaElement.SelectSingleNode("edm:EntityContainer[@Name = '" + container + "']/edm:EntitySet[@EntityType = '" + entityTypeName + "']", Constants.EdmxNamespaceManager(Version)) as XmlElement;
        }

        /// <summary>
        /// Reads the StorageEntityContainer attribute of the EntityContainerMapping whose
        /// CdmEntityContainer equals the given name. For example, "ModelEntities" maps to whatever
        /// store container name the mapping declares.
        /// </summary>
        protected string GetStorageContainerName(string conceptualContainerName)
        {
            if (conceptualContainerName == null)
                throw new ArgumentNullException("conceptualContainerName");

            return this.MappingsElement.SelectSingleNode("map:Mapping/map:EntityContainerMapping[@CdmEntityContainer = '" + conceptualContainerName + "']/@StorageEntityContainer", Constants.EdmxNamespaceManager(Version)).Value;
        }

        /// <summary>
        /// Finds the name of the EntityContainer that holds an EntitySet for this type. For a type
        /// "Person" in a schema with Namespace "Model" and no Alias, it searches for EntityType =
        /// 'Model.Person' and returns the Name attribute of that set's parent container.
        /// </summary>
        protected string GetContainerName(XmlElement typeElement)
        {
            string schemaNamespace = typeElement.ParentNode.Attributes["Namespace"].Value;
            string schemaAlias = typeElement.ParentNode.GetAttribute<string>("Alias");
            string typeName = (schemaAlias ?? schemaNamespace) + "." + typeElement.Attributes["Name"].Value;
            // The prefix comes from the element's own namespace rather than a fixed "edm", so the
            // query matches whichever namespace the schema uses.
            string effectiveXmlNamespace = Constants.EdmxNamespaceManager(Version).LookupPrefix(typeElement.NamespaceURI);
            return typeElement.ParentNode.SelectSingleNode(effectiveXmlNamespace + ":EntityContainer/" + effectiveXmlNamespace + ":EntitySet[@EntityType = '" + typeName + "']/../@Name", Constants.EdmxNamespaceManager(Version)).Value;
        }

        /// <summary>
        /// Creates one entity from an EntityType element, adds it to the project and registers it
        /// by qualified conceptual name. It returns null and adds nothing when the name is empty or
        /// no storage entity set matches.
        /// </summary>
        protected virtual Entity ImportEntity(XmlElement entityTypeElement)
        {
            string conceptualEntityName = entityTypeElement.GetAttribute<string>("Name");
            if (string.IsNullOrEmpty(conceptualEntityName))
                return null;

            string containerName = GetContainerName(entityTypeElement);
            string storageContainerName = GetStorageContainerName(containerName);

            // The conceptual and storage type names are built from the same entity name. With
            // namespace "Model", store namespace "Model.Store" and entity "Person", they are
            // "Model.Person" and "Model.Store.Person".
            string conceptualEntityTypeName = (DefaultNamespaceAlias ?? DefaultNamespace) + "." + conceptualEntityName;
            string entitySetName = GetConceptualEntitySet(conceptualEntityTypeName, containerName).GetAttribute<string>("Name");
            string storageEntityTypeName = (StorageNamespaceAlias ?? StorageNamespace) + "." + conceptualEntityName;
            XmlElement storageEntitySet = GetStorageEntitySet(storageEntityTypeName, storageContainerName);
            // In this case the entity is neither added to the project nor registered, so its
            // navigation properties are never queued. Relations that point at it cannot be
            // resolved later.
            if (storageEntitySet == null)
            {
                this.OnImporting(VerbosityLevel.Normal, "EntitySet name '" + entitySetName + "' has no matching storage element.");
                return null;
            }
            string storageSchemaName = ConvertUtilities.Nullify(storageEntitySet.GetAttribute<string>("Schema"), true);
            // "dbo" in any letter case counts as no schema, so such entities keep DefaultNamespace
            // and get no Schema value.
            if (storageSchemaName != null && string.Compare(storageSchemaName, "dbo", StringComparison.OrdinalIgnoreCase) == 0)
            {
                storageSchemaName = null;
            }
            string @namespace = this.DefaultNamespace;
            // Example: DefaultNamespace "Acme" with storage schema "Sales" gives namespace
            // "Acme.Sales", whereas schema "dbo" or a missing schema gives "Acme".
            if (storageSchemaName != null && this.SchemaIsNamespace)
            {
                @namespace = this.DefaultNamespace + "." + storageSchemaName;
            }
            
            Entity entity = new Entity();
            entity.Name = conceptualEntityName;
            if (storageSchemaName != null)
            {
                entity.Schema = storageSchemaName;
            }
            entity.Namespace = @namespace;
            this.Project.Entities.Add(entity);
            entity.SetType = SetType.Normal;

            // Key elements are collected and processed after all properties, so a PropertyRef can
            // name a property declared after the Key element.
            List<XmlElement> keys = new List<XmlElement>();

            // first phase, import properties and keys
            foreach (XmlNode entityTypeNode in entityTypeElement.ChildNodes)
            {
                XmlElement elementNode = entityTypeNode as XmlElement;
                // Only children in the entity type's own namespace are read. Text, comments and
                // foreign-namespace elements are skipped.
                if (elementNode == null || elementNode.NamespaceURI != entityTypeElement.NamespaceURI)
                    continue;

                string propertyName = null;
                switch (entityTypeNode.LocalName)
                {
                    case "Property":
                    case "NavigationProperty":
                        propertyName = elementNode.GetAttribute<string>("Name");
                        break;
                    case "Key":
                        keys.Add(elementNode);
                        break;
                }

                if (propertyName != null)
                {
                    // Navigation properties go through ImportProperty too. They usually have no
                    // Type attribute, so HandleNavigationProperty sets their type later.
                    Property prop = ImportProperty(entity, propertyName, elementNode);
                    if (prop != null && entityTypeNode.LocalName == "NavigationProperty")
                    {
                        NavProp navProp = new NavProp(prop, elementNode);
                        // The element is stored in the property's Data under an
                        // importer-namespaced key. HandleNavigationProperty uses it to find the
                        // opposite navigation property on the other entity.
                        prop.Data[Constants.EntityFrameworkImporterNamespaceUri + ":element"] = elementNode;
                        _navigationProperties.Add(navProp);
                    }
                }
            }

            foreach (XmlElement keyElement in keys)
            {
                foreach (XmlNode propertyRef in keyElement.ChildNodes)
                {
                    XmlElement propertyRefElement = propertyRef as XmlElement;
                    if (propertyRefElement == null || propertyRefElement.NamespaceURI != keyElement.NamespaceURI)
                        continue;

                    switch (propertyRef.LocalName)
                    {
                        case "PropertyRef":
                            // A PropertyRef without a name is ignored. One that names no imported
                            // property is only logged, and the entity is kept without that key.
                            string propertyName = ConvertUtilities.Nullify(propertyRefElement.GetAttribute<string>("Name"), true);
                            if (propertyName != null)
                            {
                                Property property = entity.Properties[propertyName];
                                if (property == null)
                                {
                                    this.OnImporting(VerbosityLevel.Normal, "PropertyRef name '" + propertyName + "' for entity '" + conceptualEntityTypeName + "' has no matching property.");
                                }
                                else
                                {
                                    property.IsKey = true;
                                }
                            }
                            break;
                    }
                }
            }

            // The entity is registered only after its properties and keys are complete.
            _entitiesByTypeName.Add(conceptualEntityTypeName, entity);

            return entity;
        }

        /// <summary>
        /// Gets the role element for an association.
        /// </summary>
        /// <param name="association">The association.</param>
        /// <param name="name">The name of the role.</param>
        protected XmlElement GetRole(XmlElement association, string name)
        {
            if (association == null)
                throw new ArgumentNullException("association");
            if (name == null)
                throw new ArgumentNullException("name");
            return association.SelectSingleNode("edm:End[@Role = '" + name + "']", Constants.EdmxNamespaceManager(Version)) as XmlElement;
        }

        /// <summary>
        /// Gets the association from its CSDM name.
        /// </summary>
        protected XmlElement GetAssociation(string relationship)
        {
            if (relationship == null)
                throw new ArgumentNullException("relationship");

            // A relationship that starts with neither the namespace nor the alias throws
            // NotSupportedException instead of returning null.
            if (!relationship.StartsWith(DefaultNamespace) && !relationship.StartsWith(this.DefaultNamespaceAlias))
                throw new NotSupportedException();

            // The prefix length comes from the namespace when the value is qualified by it,
            // otherwise from the alias. For example, "Model.FK_Person_Organization" with namespace
            // "Model" gives "FK_Person_Organization".
            string prefix = relationship.StartsWith(DefaultNamespace + ".") ? DefaultNamespace : (this.DefaultNamespaceAlias ?? DefaultNamespace);
            string associationName = relationship.Substring((prefix + ".").Length);

            return this.ConceptualSchemaElement.SelectSingleNode("edm:Association[@Name = '"+associationName+"']", Constants.EdmxNamespaceManager(Version)) as XmlElement;
        }

        /// <summary>
        /// Zero stands for the "0..1" multiplicity, One for "1" and Many for "*".
        /// </summary>
        protected enum Multiplicity
        {
            Zero, One, Many
        }

        /// <summary>
        /// Any text other than "0..1" or "1", including null, is treated as Many.
        /// </summary>
        protected static Multiplicity ParseMultiplicity(string text)
        {
            switch (text)
            {
                case "0..1":
                    return Multiplicity.Zero;
                case "1":
                    return Multiplicity.One;
                case "*":
                default:
                    return Multiplicity.Many;
            }
        }

        /// <summary>
        /// Handles a CSDM navigation property element.
        /// </summary>
        /// <remarks>
        /// A CSDM relation has the form:
        /// <code>
        /// <![CDATA[
        /// <NavigationProperty Name="RefOrganizationType" Relationship="Model.FK_Person_Organization" FromRole="Organization" ToRole="Person" />
        /// ]]>
        /// </code>
        /// With an associated association:
        /// <code>
        /// <![CDATA[
        /// <Association Name="FK_Person_Organization">
        ///     <End Role="Organization" Type="Model.Organization" Multiplicity="1" />
        ///     <End Role="Person" Type="Model.Person" Multiplicity="*" />
        /// </Association>
        /// ]]>
        /// </code>
        /// </remarks>
        protected virtual Relation HandleNavigationProperty(Property property, XmlElement propertyElement)
        {
            // A navigation element without Relationship, FromRole or ToRole yields null without a
            // log message. Failed lookups further on are logged.
            string relationshipAttributeValue = propertyElement.GetAttribute<string>("Relationship");
            if (relationshipAttributeValue == null)
                return null;

            string fromRoleAttributeValue = propertyElement.GetAttribute<string>("FromRole");
            string toRoleAttributeValue = propertyElement.GetAttribute<string>("ToRole");
            if (fromRoleAttributeValue == null || toRoleAttributeValue == null)
                return null;

            XmlElement associationElement = GetAssociation(relationshipAttributeValue);
            if (associationElement == null)
            {
                this.OnImporting(VerbosityLevel.Normal, "Association name '" + relationshipAttributeValue + "' for property '" + property.Name + "' of entity '" + property.Entity.ClrFullTypeName + "' cannot be found.");
                return null;
            }
            XmlElement fromElement = GetRole(associationElement, fromRoleAttributeValue);
            XmlElement toElement = GetRole(associationElement, toRoleAttributeValue);
            if (fromElement == null)
            {
                this.OnImporting(VerbosityLevel.Normal, "Role '"+fromRoleAttributeValue+"' for association name '" + relationshipAttributeValue + "' for property '" + property.Name + "' of entity '" + property.Entity.ClrFullTypeName + "' cannot be found.");
                return null;
            }
            if (toElement == null)
            {
                this.OnImporting(VerbosityLevel.Normal, "Role '"+toRoleAttributeValue+"' for association name '" + relationshipAttributeValue + "' for property '" + property.Name + "' of entity '" + property.Entity.ClrFullTypeName + "' cannot be found.");
                return null;
            }

            // The From end is the entity declaring the property and the To end is the entity it
            // navigates to. Their multiplicities decide the relation type below.
            Multiplicity fromMultiplicity = ParseMultiplicity(fromElement.GetAttribute<string>("Multiplicity"));
            Multiplicity toMultiplicity = ParseMultiplicity(toElement.GetAttribute<string>("Multiplicity"));

            string fromRoleTypeAttributeValue = fromElement.GetAttribute<string>("Type");
            string toRoleTypeAttributeValue = toElement.GetAttribute<string>("Type");
            if (fromRoleTypeAttributeValue == null || toRoleTypeAttributeValue == null)
                return null;

            // The End Type values must equal the qualified names used as keys in ImportEntity. If
            // one names no registered entity, the Dictionary indexer throws KeyNotFoundException.
            Entity fromEntity = this._entitiesByTypeName[fromRoleTypeAttributeValue];
            Entity toEntity = this._entitiesByTypeName[toRoleTypeAttributeValue];

            // find the related property
            Property relatedProperty = null;
            // The related property is the first other property on the target entity whose stored
            // element has the same Relationship value.
            foreach (Property prop in toEntity.Properties)
            {
                // Skipping the property itself matters for self-referencing associations, where
                // both navigation properties sit on the same entity.
                if (prop == property)
                    continue;
                object propertyElementObject;
                // Only navigation properties carry the stored element, so scalar properties of the
                // target entity are passed over.
                if (prop.Data.TryGetValue(Constants.EntityFrameworkImporterNamespaceUri + ":element", out propertyElementObject))
                {
                    XmlElement pElement = (XmlElement)propertyElementObject;

                    string propRelationshipAttribute = pElement.GetAttribute<string>("Relationship");
                    if (relationshipAttributeValue == propRelationshipAttribute)
                    {
                        relatedProperty = prop;
                        break;
                    }
                }
            }

            if (relatedProperty == null)
            {
                this.OnImporting(VerbosityLevel.Normal, "Related Property for association name '" + relationshipAttributeValue + "' for property '" + property.Name + "' of entity '" + property.Entity.ClrFullTypeName + "' cannot be found.");
                return null;
            }

            // Each navigation property is handled from its own side, so the opposite property
            // later gets its own RelationPropertyName when it is processed.
            property.RelationPropertyName = relatedProperty.Name;

            RelationType relationType;

            // Example from the remarks: for a property with FromRole Organization ("1") and ToRole
            // Person ("*"), toMultiplicity is Many and fromMultiplicity is One. That gives
            // ManyToOne, a non-nullable related property typed as Organization, and this property
            // typed as the Person set.
            switch (toMultiplicity)
            {
                case Multiplicity.One:
                    switch (fromMultiplicity)
                    {
                        case Multiplicity.One:
                            relationType = RelationType.OneToOne;
                            // A single required From end makes the opposite property a
                            // non-nullable reference to the From entity.
                            relatedProperty.IsNullable = false;
                            relatedProperty.TypeName = fromEntity.ClrFullTypeName;
                            break;
                        case Multiplicity.Zero:
                            relationType = RelationType.OneToOne;
                            // A "0..1" From end makes the opposite property nullable but still a
                            // single reference.
                            relatedProperty.IsNullable = true;
                            relatedProperty.TypeName = fromEntity.ClrFullTypeName;
                            break;
                        case Multiplicity.Many:
                        default:
                            relationType = RelationType.OneToMany;
                            // A many From end types the opposite property as the From entity's
                            // set. Its nullability is left as ImportProperty set it.
                            relatedProperty.TypeName = fromEntity.Set.ClrFullTypeName;
                            break;
                    }
                    // A To end of exactly one makes this property a required single reference.
                    property.IsNullable = false;
                    property.TypeName = toEntity.ClrFullTypeName;
                    break;
                case Multiplicity.Zero:
                    switch (fromMultiplicity)
                    {
                        case Multiplicity.One:
                            relationType = RelationType.OneToOne;
                            relatedProperty.IsNullable = false;
                            relatedProperty.TypeName = fromEntity.ClrFullTypeName;
                            break;
                        case Multiplicity.Zero:
                            relationType = RelationType.OneToOne;
                            relatedProperty.IsNullable = true;
                            relatedProperty.TypeName = fromEntity.ClrFullTypeName;
                            break;
                        case Multiplicity.Many:
                        default:
                            relationType = RelationType.OneToMany;
                            relatedProperty.TypeName = fromEntity.Set.ClrFullTypeName;
                            break;
                    }
                    // A "0..1" To end makes this property a nullable single reference.
                    property.IsNullable = true;
                    property.TypeName = toEntity.ClrFullTypeName;
                    break;
                case Multiplicity.Many:
                default:
                    switch (fromMultiplicity)
                    {
                        case Multiplicity.One:
                            relationType = RelationType.ManyToOne;
                            relatedProperty.IsNullable = false;
                            relatedProperty.TypeName = fromEntity.ClrFullTypeName;
                            break;
                        case Multiplicity.Zero:
                            relationType = RelationType.ManyToOne;
                            relatedProperty.IsNullable = true;
                            relatedProperty.TypeName = fromEntity.ClrFullTypeName;
                            break;
                        case Multiplicity.Many:
                        default:
                            relationType = RelationType.ManyToMany;
                            relatedProperty.TypeName = fromEntity.Set.ClrFullTypeName;
                            break;
                    }
                    // A many To end makes this property the To entity's set, and its IsNullable is
                    // left unchanged.
                    property.TypeName = toEntity.Set.ClrFullTypeName;
                    break;
            }

            // The relation is created from this property's side using the type chosen above, and
            // the result is what the method returns.
            return property.SetRelation(relatedProperty, relationType);
        }

        /// <summary>
        /// Creates a property from a Property or NavigationProperty element, copies its type and
        /// facets, and adds it to the entity. It always returns the new property.
        /// </summary>
        protected virtual Property ImportProperty(Entity entity, string name, XmlElement propertyElement)
        {
            Property property = new Property();
            
            property.Name = name;

            string typeAttributeValue = ConvertUtilities.Nullify(propertyElement.GetAttribute<string>("Type"), true);
            if (typeAttributeValue != null)
            {
                // The Type attribute is copied verbatim as TypeName. When it is absent or empty,
                // TypeName is left unset for HandleNavigationProperty to fill in.
                property.TypeName = typeAttributeValue;
            }

            // Nullable is read with false as the default value passed to GetAttribute.
            property.IsNullable = propertyElement.GetAttribute("Nullable", false);

            // Unicode is set only when the attribute exists, so the property's own default stands
            // otherwise.
            if (propertyElement.HasAttribute("Unicode"))
            {
                property.IsPersistenceUnicode = propertyElement.GetAttribute("Unicode", true);
            }

            if (propertyElement.HasAttribute("MaxLength"))
            {
                // "max" in any letter case is stored as int.MaxValue. Other values are read as
                // integers with int.MaxValue as the default, and MaxLength is set only when the
                // result differs from it. For example, "50" gives 50.
                if (string.Compare(propertyElement.Attributes["MaxLength"].Value, "max", StringComparison.OrdinalIgnoreCase) == 0)
                    property.MaxLength = int.MaxValue;
                else
                {
                    int maxLength = propertyElement.GetAttribute<int>("MaxLength", int.MaxValue);
                    if (maxLength != int.MaxValue)
                    {
                        property.MaxLength = maxLength;
                    }
                }
            }
            
            // The property is added to the entity only after its facets are set.
            entity.Properties.Add(property);

            return property;
        }
    }
}
