using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using Constraint = GalreTo.Model.Persistence.Constraint;

namespace GalreTo.Producers.CodeDom
{
    [DisplayName("ADO.NET Entity Framework")]
    [Category("Utility Producers")]
    public class EntityFrameworkProducer : BaseProducer
    {
        #region Constants

        /// <summary>
        /// EDMX root namespace
        /// </summary>
        public const string EdmxNamespace = "http://schemas.microsoft.com/ado/2008/10/edmx";

        /// <summary>
        /// EDMX root prefix
        /// </summary>
        public const string EdmxPrefix = "edmx";

        /// <summary>
        /// SSDL namespaces.
        /// </summary>
        public const string SsdlNamespace = "http://schemas.microsoft.com/ado/2009/02/edm/ssdl";

        /// <summary>
        /// CSDL namespace.
        /// </summary>
        public const string CsdlNamespace = "http://schemas.microsoft.com/ado/2008/09/edm";

        /// <summary>
        /// Store namespace.
        /// </summary>
        public const string StoreNamespace = "http://schemas.microsoft.com/ado/2007/12/edm/EntityStoreSchemaGenerator";

        /// <summary>
        /// Store prefix.
        /// </summary>
        public const string StorePrefix = "store";

        /// <summary>
        /// Annotation namespace.
        /// </summary>
        public const string AnnotationNamespace = "http://schemas.microsoft.com/ado/2009/02/edm/annotation";

        /// <summary>
        /// Annotation prefix.
        /// </summary>
        public const string AnnotationPrefix = "annotation";

        /// <summary>
        /// Mapping namespace.
        /// </summary>
        public const string MappingNamespace = "http://schemas.microsoft.com/ado/2008/09/mapping/cs";

        #region UnicodeMaxLengthLimit

        /// <summary>
        /// Maximum allowed length for unicode data. A length bigger than this value
        /// must be specified a MAX.
        /// </summary>
        public const int UnicodeMaxLengthLimit = 4000;

        #endregion;

        #region AnsiMaxLengthLimit

        /// <summary>
        /// Maximum allowed length for ANSI data. A length bigger than this value
        /// must be specified a MAX.
        /// </summary>
        public const int AnsiMaxLengthLimit = 8000;

        #endregion;

        #endregion

        #region BaseProducable specific

        /// <summary>
        /// Gets the producer namespaces.
        /// </summary>
        protected override string NamespaceUri
        {
            get { return "http://www.sytara.com/codefluent/producers.ef/2010/1"; }
        }

        /// <summary>
        /// Gets the producer prefix.
        /// </summary>
        protected override string PreferredPrefix
        {
            get { return "cfef"; }
        }

        #endregion

        #region Xml Private Properties

        private XmlNamespaceManager Manager { get; set; }

        private XmlDocument Document { get; set; }

        private XmlElement Root { get; set; }

        private XmlElement RuntimeElement { get; set; }

        private XmlElement StorageModelsElement { get; set; }

        private XmlElement ConceptualModelsElement { get; set; }

        private XmlElement MappingsElement { get; set; }

        private XmlElement DesignerElement { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Produces the EDMX file.
        /// </summary>
        public override void Produce()
        {
            base.Produce();
            RaiseParameterValue("BodyLanguage", BodyLanguage);
            RaiseParameterValue("ConceptualEntityContainerName", ConceptualEntityContainerName);
            RaiseParameterValue("ConceptualModelNamespace", ConceptualModelNamespace);
            RaiseParameterValue("LazyLoadingEnabled", LazyLoadingEnabled);
            RaiseParameterValue("ModelName", ModelName);
            RaiseParameterValue("MustProduceAssociations", MustProduceAssociations);
            RaiseParameterValue("MustProduceConceptualModels", MustProduceConceptualModels);
            RaiseParameterValue("MustProduceDesignerSection", MustProduceDesignerSection);
            RaiseParameterValue("MustProduceMappings", MustProduceMappings);
            RaiseParameterValue("MustProduceStorageModels", MustProduceStorageModels);
            RaiseParameterValue("OutputFileName", OutputFileName);
            RaiseParameterValue("StorageEntityContainerName", StorageEntityContainerName);
            RaiseParameterValue("StorageModelNamespace", StorageModelNamespace);

            Manager = new XmlNamespaceManager(new NameTable());
            Manager.AddNamespace(EdmxPrefix, EdmxNamespace);

            Document = new XmlDocument(Manager.NameTable);
            XmlDeclaration declaration = Document.CreateXmlDeclaration("1.0", "utf-8", null);

            Document.AppendChild(declaration);

            string s = Environment.NewLine + "<auto-generated>" + Environment.NewLine +
                       "    This code was generated by a tool." + Environment.NewLine +
                       "    Runtime Version:" + Environment.Version + Environment.NewLine + Environment.NewLine +
                       "    Changes to this file may cause incorrect behavior and will be lost if" + Environment.NewLine +
                       "    the code is regenerated." + Environment.NewLine + "</auto-generated>" + Environment.NewLine + GetSignature();

            XmlComment comment = Document.CreateComment(s);

            Document.AppendChild(comment);

            Root = Document.CreateElement(EdmxPrefix, "Edmx", EdmxNamespace);
            Root.SetAttribute("Version", "2.0");
            Document.AppendChild(Root);

            string path = Path.Combine(FullTargetDirectory, OutputFileName);
            IOUtilities.PathCreateDirectory(path);
            PathUnprotect(path, this);

            ProduceRuntimeSection();
            ProduceDesignerSection();

            try
            {
                IOUtilities.WrapSharingViolations(delegate()
                {
                    using (var file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        Document.Save(file);
                    }
                });

                Producer.AddToGeneratedFiles(path);
            }
            catch (Exception ex)
            {
                GalreToRuntimeException sharingViolationException = IOUtilities.GetSharingViolationException(path, ex);

                if (sharingViolationException != null)
                    throw sharingViolationException;

                throw;
            }

            RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "EDMX file"));
        }

        #endregion

        #region Runtime Section

        private void ProduceRuntimeSection()
        {
            RuntimeElement = Document.CreateElement(EdmxPrefix, "Runtime", EdmxNamespace);
            Root.AppendChild(RuntimeElement);

            ProduceStorageModels();
            ProduceConceptualModels();
            ProduceMappings();
        }

        #region Storage Models

        [DefaultValue(true), ModelLevel(ModelLevel.Type), Category("Source Production"), DisplayName("Produce Storage Models"), Description("Determines if the Storage Models must be produced.")]
        public bool MustProduceStorageModels
        {
            get { return XmlUtilities.GetAttribute((XmlNode) Element, "produceStorageModels", true); }
            set { XmlUtilities.SetAttribute((XmlNode)Element, "produceStorageModels", value.ToString().ToLowerInvariant()); }
        }

        [ModelLevel(ModelLevel.Type), Category("Source Production"), DisplayName("Storage Model Namespace"), Description("Defines the storage model namespace.")]
        public string StorageModelNamespace
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "storageModelNamespace", ModelName + "Model.Store"); }
            set
            {
                if (StorageModelNamespace != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "storageModelNamespace", value);
                    OnPropertyChanged("StorageModelNamespace");
                }
            }
        }

        [ModelLevel(ModelLevel.Type), Category("Source Production"), DisplayName("Storage Entity Container Name"), Description("Defines the storage entity container Name.")]
        public string StorageEntityContainerName
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "storageEntityContainerName", ModelName + "ModelStoreContainer"); }
            set
            {
                if (StorageEntityContainerName != value)
                {
                    XmlUtilities.SetAttribute((XmlNode) Element, "storageEntityContainerName", value);
                    OnPropertyChanged("StorageEntityContainerName");
                }
            }
        }

        private void ProduceStorageModels()
        {
            if (!MustProduceStorageModels)
                return;

            StorageModelsElement = Document.CreateElement(EdmxPrefix, "StorageModels", EdmxNamespace);
            RuntimeElement.AppendChild(StorageModelsElement);

            XmlElement schemaElement = Document.CreateElement("Schema", SsdlNamespace);
            schemaElement.SetAttribute("Namespace", StorageModelNamespace);
            schemaElement.SetAttribute("Alias", "Self");
            schemaElement.SetAttribute("Provider", "System.Data.SqlClient");
            schemaElement.SetAttribute("ProviderManifestToken", "2008");
            schemaElement.SetAttribute("xmlns:store", StoreNamespace);
            StorageModelsElement.AppendChild(schemaElement);

            XmlElement entityContainerElement = Document.CreateElement("EntityContainer", SsdlNamespace);
            entityContainerElement.SetAttribute("Name", StorageEntityContainerName);
            schemaElement.AppendChild(entityContainerElement);

            AddStorageEntitySets(entityContainerElement);

            if (MustProduceAssociations)
                AddStorageAssociationSets(entityContainerElement);

            AddStorageEntityTypes(schemaElement);

            if (MustProduceAssociations)
                AddStorageAssociations(schemaElement);

            if (MustProduceFunctions)
                AddStorageFunctions(schemaElement);
        }

        private void AddStorageEntitySets(XmlElement entityContainer)
        {
            foreach (Table table in Project.Database.Tables)
            {
                XmlElement entitySetElement = Document.CreateElement("EntitySet", SsdlNamespace);
                entitySetElement.SetAttribute("Name", table.Name);
                entitySetElement.SetAttribute("EntityType", StorageModelNamespace + "." + table.Name);
                entitySetElement.SetAttribute("Type", StoreNamespace, "Tables");

                if (!string.IsNullOrEmpty(table.Schema))
                {
                    entitySetElement.SetAttribute("Schema", table.Schema);
                }
                else
                {
                    entitySetElement.SetAttribute("Schema", "dbo");
                }

                entityContainer.AppendChild(entitySetElement);
            }
        }

        private void AddStorageEntityTypes(XmlElement schemaElement)
        {
            foreach (Table table in Project.Database.Tables)
            {
                XmlElement entityTypeElement = Document.CreateElement("EntityType", SsdlNamespace);
                entityTypeElement.SetAttribute("Name", table.Name);

                if (table.PrimaryKey != null)
                {
                    XmlElement key = Document.CreateElement("Key", SsdlNamespace);

                    foreach (Column column in table.PrimaryKey.Columns)
                    {
                        key.AppendChild(CreateStoragePropertyRef(column.Name));
                    }

                    entityTypeElement.AppendChild(key);
                }

                foreach (Column column in table.Columns)
                {
                    XmlElement property = CreatePropertyElement(column);
                    entityTypeElement.AppendChild(property);
                }

                schemaElement.AppendChild(entityTypeElement);
            }
        }

        private XmlElement CreatePropertyElement(Entity entity, Model.Property property)
        {
            return CreatePropertyElement(entity, property, null, property.IsPersistenceNullable);
        }

        private XmlElement CreatePropertyElement(Entity entity, Model.Property property, string name, bool nullable)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (property == null)
                throw new ArgumentNullException("property");

            if (name == null)
                name = property.Name;

            XmlElement element = Document.CreateElement("Property", CsdlNamespace);

            element.SetAttribute("Name", name);
            element.SetAttribute("Type", GetConceptualType(property).ToString());

            if (!nullable)
                element.SetAttribute("Nullable", property.IsPersistenceNullable.ToString().ToLowerInvariant());

            if (property.ClrFullTypeName != typeof(DateTimeOffset).FullName) // DateTimeOffset has illegal Lenght/HasVariableLength
            {
                SetMaxLength(element, property.DbType, property.MaxLength);

                if (Model.Property.HasTypeVariableLength(property.DbType))
                    element.SetAttribute("FixedLength", "false");
            }

            if (property.ClrFullTypeName == typeof(String).FullName && property.IsPersistenceUnicode)
                element.SetAttribute("Unicode", "true");

            if (property.IsPersistenceIdentity && ReferenceEquals(property.Entity, entity))
                element.SetAttribute("StoreGeneratedPattern", AnnotationNamespace, "Identity");

            return element;
        }

        static void SetMaxLength(XmlElement element, DbType dbType, int length)
        {
            if (!Model.Property.HasTypeVariableLength(dbType))
                return;

            string value;
            int limit;

            if (IsUnicode(dbType))
            {
                limit = UnicodeMaxLengthLimit;
            }
            else
            {
                limit = AnsiMaxLengthLimit;
            }

            if (length > limit)
            {
                value = "Max";
            }
            else
            {
                value = length.ToString();
            }

            element.SetAttribute("MaxLength", value);
        }

        private static bool IsUnicode(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.String:
                case DbType.StringFixedLength:
                    return true;
                case DbType.Xml:
                    return true;
                default:
                    return false;
            }
        }

        private enum EntityFrameworkConceptualType
        {
            Binary,
            Boolean,
            Byte,
            DateTime,
            DateTimeOffset,
            Decimal,
            Double,
            Guid,
            Int16,
            Int32,
            Int64,
            SByte,
            Single,
            String,
            Time
        }

        private XmlElement CreateConceptualPropertyElement(Column column, EntityFrameworkConceptualType type, string name)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (name == null)
                name = column.Name;

            XmlElement element = Document.CreateElement("Property", CsdlNamespace);

            element.SetAttribute("Name", name);
            element.SetAttribute("Type", type.ToString());

            if (!column.IsNullable)
                element.SetAttribute("Nullable", column.IsNullable.ToString().ToLowerInvariant());

            if (column.Size != int.MaxValue)
            {
                SetMaxLength(element, column.DbType, column.Size);
            }

            if (column.IsRowVersion)
            {
                element.SetAttribute("FixedLength", "true");
            }
            else if (Model.Property.HasTypeVariableLength(column.DbType))
            {
                element.SetAttribute("FixedLength", "false");
            }

            if (IsUnicode(column.DbType))
                element.SetAttribute("Unicode", "true");

            if (column.IsIdentity)
            {
                element.SetAttribute("StoreGeneratedPattern", AnnotationNamespace, "Identity");
            }
            else if(column.IsRowVersion)
            {
                element.SetAttribute("StoreGeneratedPattern", AnnotationNamespace, "Computed");
            }

            return element;
        }

        private XmlElement CreatePropertyElement(Column column)
        {
            return CreatePropertyElement(column, null);
        }

        private XmlElement CreatePropertyElement(Column column, string name)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (name == null)
                name = column.Name;

            XmlElement element = Document.CreateElement("Property", SsdlNamespace);
            element.SetAttribute("Name", name);

            string typeName = GetStorageTypeName(column);
            element.SetAttribute("Type", typeName);

            if (!column.IsNullable)
                element.SetAttribute("Nullable", column.IsNullable.ToString().ToLowerInvariant());

            if (column.Size != int.MaxValue)
            {
                SetMaxLength(element, column.DbType, column.Size);
            }

            if (column.IsIdentity)
            {
                element.SetAttribute("StoreGeneratedPattern", "Identity");
            }
            else if (column.IsRowVersion)
            {
                element.SetAttribute("StoreGeneratedPattern", "Computed");
            }

            return element;
        }

        private void AddStorageAssociationSets(XmlElement entityContainer)
        {
            DistinctDictionary<Constraint> processedConstraints = new DistinctDictionary<Constraint>();

            foreach (Table table in Project.Database.Tables)
            {
                foreach (Constraint constraint in table.ForeignKeys)
                {
                    if (processedConstraints.Contains(constraint))
                        continue;

                    XmlElement associationSetElement = Document.CreateElement("AssociationSet", SsdlNamespace);
                    associationSetElement.SetAttribute("Name", constraint.ShortName);
                    associationSetElement.SetAttribute("Association", StorageModelNamespace + "." + constraint.ShortName);

                    XmlElement sourceEnd = Document.CreateElement("End", SsdlNamespace);
                    sourceEnd.SetAttribute("EntitySet", constraint.Table.Name);

                    XmlElement targetEnd = Document.CreateElement("End", SsdlNamespace);
                    targetEnd.SetAttribute("EntitySet", constraint.ReferencedTable.Name);
                    SetStorageRoles(constraint, targetEnd, sourceEnd);

                    associationSetElement.AppendChild(sourceEnd);
                    associationSetElement.AppendChild(targetEnd);

                    entityContainer.AppendChild(associationSetElement);

                    if (constraint.Relation != null && constraint.Relation.RelationType == RelationType.OneToOne && constraint.Relation.SymmetricRelation.Constraints.Count > 0)
                        processedConstraints.Add(constraint.Relation.SymmetricRelation.Constraints[0]);
                }
            }
        }

        [Conditional("DEBUG")]
        static void AddComment(XmlElement element, string comment)
        {
            element.SetAttribute("comment", AnnotationNamespace, comment);
        }

        private static bool AreAllColumnsNullable(IEnumerable<Column> columns)
        {
            foreach (Column column in columns)
            {
                if (!column.IsNullable)
                    return false;
            }

            return true;
        }

        private static void SetStorageRoles(Constraint constraint, XmlElement source, XmlElement target)
        {
            if (constraint.Relation != null)
            {
                source.SetAttribute("Role", constraint.Relation.Property.Name);
                target.SetAttribute("Role", constraint.Relation.RelatedProperty.Name);
                return;
            }

            source.SetAttribute("Role", constraint.Table.Name);
            target.SetAttribute("Role", constraint.ReferencedTable.Name);
        }

        private static void SetStorageMultiplicity(Constraint constraint, XmlElement source, XmlElement target)
        {
            if (constraint.Relation != null)
            {
                switch (constraint.Relation.RelationType)
                {
                    case RelationType.ManyToOne:
                        target.SetAttribute("Multiplicity", "*");

                        if (AreAllColumnsNullable(constraint.Columns))
                        {
                            source.SetAttribute("Multiplicity", "0..1");
                        }
                        else
                        {
                            source.SetAttribute("Multiplicity", "1");
                        }

                        return;
                    case RelationType.OneToOne:
                        if (AreAllColumnsNullable(constraint.Columns))
                        {
                            target.SetAttribute("Multiplicity", "0..1");
                        }
                        else
                        {
                            target.SetAttribute("Multiplicity", "1");
                        }

                        if (constraint.Relation.Property.IsKey && constraint.Table.Entity != null)
                        {
                            source.SetAttribute("Multiplicity", "0..1");
                        }
                        else
                        {
                            source.SetAttribute("Multiplicity", "*");
                        }

                        return;
                    case RelationType.OneToMany:
                    case RelationType.ManyToMany:
                        if (AreAllColumnsNullable(constraint.Columns))
                        {
                            target.SetAttribute("Multiplicity", "0..1");
                        }
                        else
                        {
                            target.SetAttribute("Multiplicity", "1");
                        }

                        source.SetAttribute("Multiplicity", "*");
                        return;
                    default:
                        return;
                }
            }

            ForeignKeyFlags flags = constraint.ForeignKeyFlags;

            if ((flags & ForeignKeyFlags.Ascendant) == ForeignKeyFlags.Ascendant && (flags & ForeignKeyFlags.Indirect) != ForeignKeyFlags.Indirect)
            {
                target.SetAttribute("Multiplicity", "1");
                source.SetAttribute("Multiplicity", "0..1");
                return;
            }

            source.SetAttribute("Multiplicity", "*");
            SetMultiplicity(target, GetZeroOrOneMultiplicity(constraint));
        }

        private static Multiplicity GetZeroOrOneMultiplicity(Constraint constraint)
        {
            if (constraint.JoinType == ProcedureJoinType.Default || constraint.JoinType == ProcedureJoinType.Inner)
                return Multiplicity.One;

            foreach (Column column in constraint.Columns)
            {
                if (column.IsPrimaryKey)
                    return Multiplicity.One;
            }

            return Multiplicity.ZeroOne;
        }

        private void AddStorageAssociations(XmlElement schemaElement)
        {
            DistinctDictionary<Constraint> processedConstraints = new DistinctDictionary<Constraint>();

            foreach (Table table in Project.Database.Tables)
            {
                foreach (Constraint constraint in table.ForeignKeys)
                {
                    if (processedConstraints.Contains(constraint))
                        continue;

                    XmlElement associationElement = Document.CreateElement("Association", SsdlNamespace);
                    associationElement.SetAttribute("Name", constraint.ShortName);

                    XmlElement sourceEnd = Document.CreateElement("End", SsdlNamespace);
                    sourceEnd.SetAttribute("Type", StorageModelNamespace + "." + constraint.Table.Name);

                    XmlElement targetEnd = Document.CreateElement("End", SsdlNamespace);
                    targetEnd.SetAttribute("Type", StorageModelNamespace + "." + constraint.ReferencedTable.Name);
                    SetStorageRoles(constraint, targetEnd, sourceEnd);
                    SetStorageMultiplicity(constraint, sourceEnd, targetEnd);

                    associationElement.AppendChild(sourceEnd);
                    associationElement.AppendChild(targetEnd);

                    XmlElement referentialConstraint = Document.CreateElement("ReferentialConstraint", SsdlNamespace);

                    XmlElement principal = Document.CreateElement("Principal", SsdlNamespace);
                    XmlElement dependent = Document.CreateElement("Dependent", SsdlNamespace);

                    foreach (Column column in constraint.ReferencedColumns)
                    {
                        principal.AppendChild(CreateStoragePropertyRef(column.Name));
                    }

                    referentialConstraint.AppendChild(principal);

                    foreach (Column column in constraint.Columns)
                    {
                        dependent.AppendChild(CreateStoragePropertyRef(column.Name));
                    }

                    referentialConstraint.AppendChild(dependent);

                    SetStorageRoles(constraint, principal, dependent);

                    associationElement.AppendChild(referentialConstraint);

                    schemaElement.AppendChild(associationElement);

                    if (constraint.Relation != null && constraint.Relation.RelationType == RelationType.OneToOne && constraint.Relation.SymmetricRelation.Constraints.Count > 0)
                        processedConstraints.Add(constraint.Relation.SymmetricRelation.Constraints[0]);
                }
            }
        }

        private XmlElement CreateStoragePropertyRef(string name)
        {
            XmlElement element = Document.CreateElement("PropertyRef", SsdlNamespace);
            element.SetAttribute("Name", name);
            return element;
        }

        private XmlElement CreateConceptualPropertyRef(string name)
        {
            XmlElement element = Document.CreateElement("PropertyRef", CsdlNamespace);
            element.SetAttribute("Name", name);
            return element;
        }

        [DisplayName("Produce Functions"), ModelLevel(ModelLevel.Advanced), DefaultValue(true), Category("Source Production"), Description("Determines if functions should be produced.")]
        public bool MustProduceFunctions
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "produceFunctions", true); }

            set
            {
                if (MustProduceFunctions != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "produceFunctions", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("MustProduceFunctions");
                }
            }
        }

        private void AddStorageFunctions(XmlElement schemaElement)
        {
            foreach (Procedure procedure in Project.Database.GetProcedures(BodyLanguage))
            {
                XmlElement functionElement = Document.CreateElement("Function", SsdlNamespace);
                functionElement.SetAttribute("Name", procedure.Name);
                functionElement.SetAttribute("IsComposable", "false");

                foreach (Parameter parameter in procedure.Parameters)
                {
                    XmlElement e = Document.CreateElement("Parameter", SsdlNamespace);
                    e.SetAttribute("Name", parameter.Name);
                    e.SetAttribute("Type", GetStorageTypeName(parameter));

                    string mode;

                    switch (parameter.Direction)
                    {
                        case ParameterDirection.Output:
                            mode = "Out";
                            break;
                        case ParameterDirection.InputOutput:
                            mode = "InOut";
                            break;
                        default:
                            mode = "In";
                            break;
                    }

                    e.SetAttribute("Mode", mode);

                    if (parameter.Column != null && parameter.Column.Size != int.MaxValue)
                    {
                        SetMaxLength(e, parameter.DbType, parameter.Column.Size);
                    }


                    functionElement.AppendChild(e);
                }

                schemaElement.AppendChild(functionElement);
            }
        }

        #endregion

        #region Conceptual Models

        [ModelLevel(ModelLevel.Type), DefaultValue(true), Category("Source Production"), DisplayName("Produce Conceptual Models"), Description("Determines if the Conceptual Models must be produced.")]
        public bool MustProduceConceptualModels
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "produceConceptualModels", true); }

            set
            {
                if (MustProduceConceptualModels != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "produceConceptualModels", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("MustProduceConceptualModels");
                }
            }
        }

        [ModelLevel(ModelLevel.Type), Category("Source Production"), DisplayName("Conceptual Model Namespace"), Description("Defines the conceptual model namespace.")]
        public string ConceptualModelNamespace
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "conceptualModelNamespace", ModelName + "Model"); }
            set
            {
                if (ConceptualModelNamespace != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "conceptualModelNamespace", value);
                    OnPropertyChanged("ConceptualModelNamespace");
                }
            }
        }

        [ModelLevel(ModelLevel.Type), Category("Source Production"), DisplayName("Conceptual Entity Container Name"), Description("Defines the conceptual entity container Name.")]
        public string ConceptualEntityContainerName
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "conceptualEntityContainerName", ModelName + "Entities"); }
            set
            {
                if (ConceptualEntityContainerName != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "conceptualEntityContainerName", value);
                    OnPropertyChanged("ConceptualEntityContainerName");
                }
            }
        }

        private void ProduceConceptualModels()
        {
            if (!MustProduceConceptualModels)
                return;

            ConceptualModelsElement = Document.CreateElement(EdmxPrefix, "ConceptualModels", EdmxNamespace);
            RuntimeElement.AppendChild(ConceptualModelsElement);

            XmlElement schemaElement = Document.CreateElement("Schema", CsdlNamespace);
            schemaElement.SetAttribute("Namespace", ConceptualModelNamespace);
            schemaElement.SetAttribute("Alias", "Self");
            schemaElement.SetAttribute("xmlns:annotation", AnnotationNamespace);
            ConceptualModelsElement.AppendChild(schemaElement);

            XmlElement entityContainerElement = Document.CreateElement("EntityContainer", CsdlNamespace);
            entityContainerElement.SetAttribute("Name", ConceptualEntityContainerName);
            entityContainerElement.SetAttribute("LazyLoadingEnabled", AnnotationNamespace, LazyLoadingEnabled.ToString().ToLowerInvariant());
            schemaElement.AppendChild(entityContainerElement);

            AddConceptualEntitySets(entityContainerElement);

            DistinctDictionary<Relation> associations = null;

            if (MustProduceAssociations)
            {
                associations = AddConceptualAssociationSets(entityContainerElement);
            }

            AddConceptualEntityTypes(schemaElement, associations);

            if (associations != null)
            {
                AddConceptualAssociations(schemaElement, associations);
            }
        }

        static bool IsValidConceptualEntity(Entity entity)
        {
            if (!entity.IsPersistent || entity.IsLightWeight)
                return false;

            if (entity.Set == null)
                return false;

            return true;
        }

        private DistinctDictionary<Relation> AddConceptualAssociationSets(XmlElement entityContainer)
        {
            DistinctDictionary<Relation> processedRelations = new DistinctDictionary<Relation>();

            foreach (Entity entity in Project.Entities)
            {
                if (!IsValidConceptualEntity(entity))
                    continue;

                foreach (Relation relation in entity.Relations)
                {
                    if (processedRelations.Contains(relation))
                        continue;

                    if (processedRelations.Contains(relation.SymmetricRelation))
                        continue;

                    if (relation.RelationOrigin != RelationOrigin.CodeFluentEntities)
                        continue;

                    if (!relation.IsPersistent)
                        continue;

                    XmlElement associationSetElement = Document.CreateElement("AssociationSet", CsdlNamespace);
                    associationSetElement.SetAttribute("Name", relation.PersistenceName);
                    associationSetElement.SetAttribute("Association", ConceptualModelNamespace + "." + relation.PersistenceName);

                    XmlElement sourceEnd = Document.CreateElement("End", CsdlNamespace);
                    sourceEnd.SetAttribute("Role", relation.Property.Name);
                    sourceEnd.SetAttribute("EntitySet", relation.Entity.RootEntity.Set.Name);

                    XmlElement targetEnd = Document.CreateElement("End", CsdlNamespace);
                    targetEnd.SetAttribute("Role", relation.RelatedProperty.Name);
                    targetEnd.SetAttribute("EntitySet", relation.RelatedEntity.RootEntity.Set.Name);

                    associationSetElement.AppendChild(sourceEnd);
                    associationSetElement.AppendChild(targetEnd);

                    entityContainer.AppendChild(associationSetElement);

                    processedRelations.Add(relation);
                }
            }

            return processedRelations;
        }

        static string[] GetConceptualPropertiesNames(Relation relation)
        {
            if (relation.Property.IsUnspecified)
            {
                return new string[] { };
            }
            else
            {
                List<string> names = new List<string>();

                foreach (string name in relation.RelatedEntity.AllKeyPropertiesNames)
                {
                    names.Add(relation.Property.Name + name);
                }

                return names.ToArray();
            }
        }

        private void AddConceptualEntityTypes(XmlElement schemaElement, DistinctDictionary<Relation> relations)
        {
            foreach (Entity entity in Project.Entities)
            {
                if (!IsValidConceptualEntity(entity))
                    continue;


                XmlElement entityTypeElement = Document.CreateElement("EntityType", CsdlNamespace);
                entityTypeElement.SetAttribute("Name", entity.Name);

                if (entity.IsProjectDerived)
                {
                    entityTypeElement.SetAttribute("BaseType", ConceptualModelNamespace + "." + entity.BaseEntity.Name);
                }
                else
                {

                    XmlElement key = Document.CreateElement("Key", CsdlNamespace);

                    foreach (string name in entity.AllKeyPropertiesNames)
                    {
                        key.AppendChild(CreateConceptualPropertyRef(name));
                    }

                    entityTypeElement.AppendChild(key);

                    string[] names = entity.AllKeyPropertiesNames;

                    for (int i = 0; i < entity.AllKeyProperties.Length; i++)
                    {
                        Model.Property property = entity.AllKeyProperties[i];

                        XmlElement element = CreatePropertyElement(entity, property);

                        element.SetAttribute("Name", names[i]);

                        entityTypeElement.AppendChild(element);
                    }
                }

                #region Other Properties

                foreach (Model.Property property in entity.Properties)
                {
                    if (!ReferenceEquals(property.Entity, entity))
                        continue;

                    if (property.IsKey)
                        continue; // done

                    if (property.Columns.Count == 0)
                        continue;

                    if (property.ProjectRelation != null && property.ProjectRelation.IsPersistent && property.ProjectRelation.RelationType != RelationType.Unknown)
                    {
                        if (property.ProjectRelation.RelationType == RelationType.OneToMany || property.ProjectRelation.RelationType == RelationType.OneToOne)
                        {
                            string[] names2 = GetConceptualPropertiesNames(property.ProjectRelation);
                            Model.Property[] keyProperties = property.ProjectRelation.RelatedEntity.AllKeyProperties;

                            for (int i = 0; i < names2.Length; i++)
                            {
                                XmlElement element = CreatePropertyElement(entity, keyProperties[i], names2[i], property.IsPersistenceNullable);
                                entityTypeElement.AppendChild(element);
                            }
                        }
                    }
                    else
                    {
                        XmlElement element = CreatePropertyElement(entity, property);
                        entityTypeElement.AppendChild(element);
                    }
                }

                #endregion

                #region System properties

                if (entity.Table.TrackLastWriteTimeColumn != null)
                    entityTypeElement.AppendChild(CreateConceptualPropertyElement(entity.Table.TrackLastWriteTimeColumn, EntityFrameworkConceptualType.DateTime, "TrackLastWriteTime"));

                if (entity.Table.TrackCreationTimeColumn != null)
                    entityTypeElement.AppendChild(CreateConceptualPropertyElement(entity.Table.TrackCreationTimeColumn, EntityFrameworkConceptualType.DateTime, "TrackCreationTime"));

                if (entity.Table.TrackCreationUserColumn != null)
                    entityTypeElement.AppendChild(CreateConceptualPropertyElement(entity.Table.TrackCreationUserColumn, EntityFrameworkConceptualType.String, "TrackCreationUser"));

                if (entity.Table.TrackLastWriteUserColumn != null)
                    entityTypeElement.AppendChild(CreateConceptualPropertyElement(entity.Table.TrackLastWriteUserColumn, EntityFrameworkConceptualType.String, "TrackLastWriteUser"));

                if (entity.Table.RowVersionColumn != null)
                    entityTypeElement.AppendChild(CreateConceptualPropertyElement(entity.Table.RowVersionColumn, EntityFrameworkConceptualType.Binary, "RowVersion"));

                if (entity.Table.TypeNameColumn != null)
                    entityTypeElement.AppendChild(CreateConceptualPropertyElement(entity.Table.TypeNameColumn, EntityFrameworkConceptualType.String, "TypeName"));

                #endregion

                if (relations != null)
                {
                    // create navigationProperty elements

                    foreach (Relation relation in entity.Relations)
                    {
                        if (relation.RelationOrigin != RelationOrigin.CodeFluentEntities)
                            continue;

                        if (!relation.IsPersistent)
                            continue;

                        if (relations.Contains(relation))
                        {
                            AddNavigationPropertyElement(entityTypeElement, relation, relation.PersistenceName);
                        }
                        else
                        {
                            AddNavigationPropertyElement(entityTypeElement, relation, relation.SymmetricRelation.PersistenceName);
                        }
                    }
                }

                schemaElement.AppendChild(entityTypeElement);
            }
        }

        private void AddConceptualAssociations(XmlElement schemaElement, DistinctDictionary<Relation> relations)
        {
            foreach (Relation relation in relations)
            {
                // create associations

                XmlElement associationElement = Document.CreateElement("Association", CsdlNamespace);
                associationElement.SetAttribute("Name", relation.PersistenceName);

                XmlElement sourceEnd = Document.CreateElement("End", CsdlNamespace);
                sourceEnd.SetAttribute("Role", relation.Property.Name);
                sourceEnd.SetAttribute("Type", ConceptualModelNamespace + "." + relation.Entity.Name);

                XmlElement targetEnd = Document.CreateElement("End", CsdlNamespace);
                targetEnd.SetAttribute("Role", relation.RelatedProperty.Name);
                targetEnd.SetAttribute("Type", ConceptualModelNamespace + "." + relation.RelatedEntity.Name);

                associationElement.AppendChild(targetEnd);
                associationElement.AppendChild(sourceEnd);

                schemaElement.AppendChild(associationElement);

                relations.Add(relation);

                if (relation.RelationType != RelationType.ManyToMany)
                {
                    XmlElement referentialConstraint = Document.CreateElement("ReferentialConstraint", CsdlNamespace);

                    XmlElement principal = Document.CreateElement("Principal", CsdlNamespace);
                    XmlElement dependent = Document.CreateElement("Dependent", CsdlNamespace);

                    switch (relation.RelationType)
                    {
                        case RelationType.OneToMany:
                        case RelationType.OneToOne:
                            dependent.SetAttribute("Role", relation.Property.Name);
                            principal.SetAttribute("Role", relation.RelatedProperty.Name);

                            foreach (string name in GetConceptualPropertiesNames(relation))
                            {
                                dependent.AppendChild(CreateConceptualPropertyRef(name));
                            }

                            foreach (string name in relation.RelatedEntity.AllKeyPropertiesNames)
                            {
                                principal.AppendChild(CreateConceptualPropertyRef(name));
                            }

                            if (relation.RelationType == RelationType.OneToOne && relation.Property.IsKey)
                            {
                                SetMultiplicity(sourceEnd, Multiplicity.One);
                            }
                            else
                            {
                                SetMultiplicity(sourceEnd, Multiplicity.Many);
                            }

                            if (relation.Property.IsPersistenceNullable && !relation.Property.IsKey)
                            {
                                SetMultiplicity(targetEnd, Multiplicity.ZeroOne);
                            }
                            else
                            {
                                SetMultiplicity(targetEnd, Multiplicity.One);
                            }

                            break;
                        case RelationType.ManyToOne:
                            principal.SetAttribute("Role", relation.Property.Name);
                            dependent.SetAttribute("Role", relation.RelatedProperty.Name);

                            foreach (string name in GetConceptualPropertiesNames(relation.SymmetricRelation))
                            {
                                dependent.AppendChild(CreateConceptualPropertyRef(name));
                            }

                            foreach (string name in relation.Entity.AllKeyPropertiesNames)
                            {
                                principal.AppendChild(CreateConceptualPropertyRef(name));
                            }

                            if (relation.Property.IsPersistenceNullable && !relation.RelatedProperty.IsKey)
                            {
                                SetMultiplicity(sourceEnd, Multiplicity.ZeroOne);
                            }
                            else
                            {
                                SetMultiplicity(sourceEnd, Multiplicity.One);
                            }

                            SetMultiplicity(targetEnd, Multiplicity.Many);

                            break;
                    }

                    referentialConstraint.AppendChild(principal);
                    referentialConstraint.AppendChild(dependent);

                    associationElement.AppendChild(referentialConstraint);

                    schemaElement.AppendChild(associationElement);
                }
                else
                {
                    SetMultiplicity(sourceEnd, Multiplicity.Many);
                    SetMultiplicity(targetEnd, Multiplicity.Many);
                }
            }
        }

        private enum Multiplicity
        {
            Many,
            One,
            ZeroOne
        }

        private static void SetMultiplicity(XmlElement element, Multiplicity multiplicity)
        {
            switch (multiplicity)
            {
                case Multiplicity.Many:
                    element.SetAttribute("Multiplicity", "*");
                    break;
                case Multiplicity.One:
                    element.SetAttribute("Multiplicity", "1");
                    break;
                default:
                    element.SetAttribute("Multiplicity", "0..1");
                    break;
            }
        }

        private void AddConceptualEntitySets(XmlElement entityContainer)
        {
            foreach (Entity entity in Project.Entities)
            {
                if (!IsValidConceptualEntity(entity))
                    continue;

                if (entity.IsProjectDerived)
                    continue;

                XmlElement entitySetElement = Document.CreateElement("EntitySet", CsdlNamespace);
                entitySetElement.SetAttribute("Name", entity.Set.Name);
                entitySetElement.SetAttribute("EntityType", ConceptualModelNamespace + "." + entity.Name);

                entityContainer.AppendChild(entitySetElement);
            }
        }

        [ModelLevel(ModelLevel.Type), DefaultValue(true), Category("Source Production"), DisplayName("Produce Associations"), Description("Determines if associations should be produced.")]
        public bool MustProduceAssociations
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "produceAssociations", true); }

            set
            {
                if (MustProduceAssociations != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "produceAssociations", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("MustProduceAssociations");
                }
            }
        }

        private void AddNavigationPropertyElement(XmlElement parent, Relation relation, string relationship)
        {
            XmlElement element = Document.CreateElement("NavigationProperty", CsdlNamespace);

            element.SetAttribute("Name", relation.Property.Name);
            element.SetAttribute("Relationship", ConceptualModelNamespace + "." + relationship);
            element.SetAttribute("FromRole", relation.Property.Name);
            element.SetAttribute("ToRole", relation.RelatedProperty.Name);

            parent.AppendChild(element);
        }

        #endregion

        #region Mappings

        [ModelLevel(ModelLevel.Type), DefaultValue(true), Category("Source Production"), DisplayName("Produce Mappings"), Description("Determines if the Mappings must be produced.")]
        public bool MustProduceMappings
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "produceMappings", true); }

            set
            {
                if (MustProduceMappings != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "produceMappings", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("MustProduceMappings");
                }
            }
        }

        private void ProduceMappings()
        {
            if (!MustProduceMappings)
                return;

            MappingsElement = Document.CreateElement(EdmxPrefix, "Mappings", EdmxNamespace);
            RuntimeElement.AppendChild(MappingsElement);

            XmlElement mainMapping = Document.CreateElement("Mapping", MappingNamespace);
            mainMapping.SetAttribute("Space", "C-S");
            MappingsElement.AppendChild(mainMapping);

            XmlElement entityContainerMapping = Document.CreateElement("EntityContainerMapping", MappingNamespace);
            entityContainerMapping.SetAttribute("StorageEntityContainer", StorageEntityContainerName);
            entityContainerMapping.SetAttribute("CdmEntityContainer", ConceptualEntityContainerName);
            mainMapping.AppendChild(entityContainerMapping);

            AddEntitySetMappings(entityContainerMapping);

            if (MustProduceAssociations)
                AddAssociationSetMappings(entityContainerMapping);
        }

        private void AddEntitySetMappings(XmlElement mapping)
        {
            foreach (Entity entity in Project.Entities)
            {
                if (!IsValidConceptualEntity(entity))
                    continue;

                if (entity.IsProjectDerived)
                    continue;

                XmlElement entitySetMappingElement = Document.CreateElement("EntitySetMapping", MappingNamespace);
                entitySetMappingElement.SetAttribute("Name", entity.Set.Name);

                AddEntityTypeMapping(entity, entitySetMappingElement);

                foreach (Entity derived in entity.AllDescendants)
                {
                    AddEntityTypeMapping(derived, entitySetMappingElement);
                }

                mapping.AppendChild(entitySetMappingElement);
            }
        }

        private void AddEntityTypeMapping(Entity entity, XmlElement entitySetMapping)
        {
            XmlElement entityTypeMapping = Document.CreateElement("EntityTypeMapping", MappingNamespace);

            string typeName = "IsTypeOf(" + ConceptualModelNamespace + "." + entity.Name + ")";
            entityTypeMapping.SetAttribute("TypeName", typeName);

            AddMappingFragment(entityTypeMapping, entity);

            entitySetMapping.AppendChild(entityTypeMapping);
        }

        private XmlElement CreateScalarProperty(string propertyName, string columnName)
        {
            XmlElement scalarProperty = Document.CreateElement("ScalarProperty", MappingNamespace);
            scalarProperty.SetAttribute("Name", propertyName);
            scalarProperty.SetAttribute("ColumnName", columnName);
            return scalarProperty;
        }

        private void AddMappingFragment(XmlElement entityTypeMapping, Entity entity)
        {
            XmlElement mappingFragment = Document.CreateElement("MappingFragment", MappingNamespace);
            mappingFragment.SetAttribute("StoreEntitySet", entity.PersistenceName);

            string[] names = entity.AllKeyPropertiesNames;

            #region Keys

            for (int i = 0; i < entity.AllKeyProperties.Length; i++)
            {
                Model.Property keyProperty = entity.AllKeyProperties[i];

                Column column = null;

                foreach (Column col in entity.Table.Columns)
                {
                    if (object.ReferenceEquals(col.KeyProperty, keyProperty))
                    {
                        column = col;
                        break;
                    }
                }

                mappingFragment.AppendChild(CreateScalarProperty(names[i], column.Name));
            } 
            #endregion

            foreach (GalreTo.Model.Property property in entity.Properties)
            {
                if (property.IsKey)
                    continue; // done in keys

                if (property.ProjectRelation != null && property.ProjectRelation.IsPersistent && property.ProjectRelation.RelationType != RelationType.Unknown)
                {
                    // built on a relation association (a key normally mapped to several columns)

                    if (property.ProjectRelation.RelationType == RelationType.OneToMany || property.ProjectRelation.RelationType == RelationType.OneToOne)
                    {
                        string[] names2 = GetConceptualPropertiesNames(property.ProjectRelation);

                        for (int i = 0; i < names2.Length; i++)
                        {
                            mappingFragment.AppendChild(CreateScalarProperty(names2[i], property.Columns[i].Name));
                        }
                    }
                }
                else
                {
                    foreach (Column column in property.Columns) // SQL Server target, CLR types so one column per property
                    {
                        mappingFragment.AppendChild(CreateScalarProperty(property.Name, column.Name));
                    }
                }
            }

            // system columns if present

            if (entity.Table.TrackCreationTimeColumn != null)
                mappingFragment.AppendChild(CreateScalarProperty("TrackCreationTime", entity.Table.TrackCreationTimeColumn.Name));

            if (entity.Table.TrackCreationUserColumn != null)
                mappingFragment.AppendChild(CreateScalarProperty("TrackCreationUser", entity.Table.TrackCreationUserColumn.Name));

            if (entity.Table.TrackLastWriteTimeColumn != null)
                mappingFragment.AppendChild(CreateScalarProperty("TrackLastWriteTime", entity.Table.TrackLastWriteTimeColumn.Name));

            if (entity.Table.TrackLastWriteUserColumn != null)
                mappingFragment.AppendChild(CreateScalarProperty("TrackLastWriteUser", entity.Table.TrackLastWriteUserColumn.Name));

            if (entity.Table.TypeNameColumn != null)
                mappingFragment.AppendChild(CreateScalarProperty("TypeName", entity.Table.TypeNameColumn.Name));

            if (entity.Table.RowVersionColumn != null)
                mappingFragment.AppendChild(CreateScalarProperty("RowVersion", entity.Table.RowVersionColumn.Name));

            entityTypeMapping.AppendChild(mappingFragment);
        }

        private void AddAssociationSetMappings(XmlElement entityContainerMapping)
        {
            DistinctDictionary<Relation> processedRelations = new DistinctDictionary<Relation>();

            foreach (Entity entity in Project.Entities)
            {
                if (!IsValidConceptualEntity(entity))
                    continue;

                foreach (Relation relation in entity.Relations)
                {
                    if (processedRelations.Contains(relation))
                        continue;

                    if (processedRelations.Contains(relation.SymmetricRelation))
                        continue;

                    if (relation.RelationOrigin != RelationOrigin.CodeFluentEntities)
                        continue;

                    if (!relation.IsPersistent)
                        continue;

                    if (relation.RelationType != RelationType.ManyToMany)
                        continue;

                    XmlElement mapping = Document.CreateElement("AssociationSetMapping", MappingNamespace);
                    mapping.SetAttribute("Name", relation.PersistenceName);
                    mapping.SetAttribute("TypeName", ConceptualModelNamespace + "." + relation.PersistenceName);

                    XmlElement sourceEnd = Document.CreateElement("EndProperty", MappingNamespace);

                    mapping.AppendChild(sourceEnd);

                    XmlElement targetEnd = Document.CreateElement("EndProperty", MappingNamespace);

                    mapping.AppendChild(targetEnd);

                    sourceEnd.SetAttribute("Name", relation.Property.Name);
                    targetEnd.SetAttribute("Name", relation.RelatedProperty.Name);

                    int keyPropertiesIndex = 0;

                    switch (relation.RelationType)
                    {
                        case RelationType.ManyToMany:
                            mapping.SetAttribute("StoreEntitySet", relation.Table.Name);

                            foreach (Column column in relation.Table.RelationKeyColumns)
                            {
                                sourceEnd.AppendChild(CreateScalarProperty(column.KeyProperty.Name, column.Name));
                            }

                            foreach (Column column in relation.Table.RelationRelatedKeyColumns)
                            {
                                targetEnd.AppendChild(CreateScalarProperty(column.KeyProperty.Name, column.Name));
                            }

                            break;
                        case RelationType.OneToMany:
                        case RelationType.OneToOne:

                            mapping.SetAttribute("StoreEntitySet", relation.Entity.Table.Name);

                            Constraint constraint = relation.Constraints[0];

                            string[] keyNames = constraint.Table.Entity.AllKeyPropertiesNames;

                            foreach (Column column in constraint.Table.PrimaryKey.Columns)
                            {
                                sourceEnd.AppendChild(CreateScalarProperty(keyNames[keyPropertiesIndex++], column.Name));
                            }

                            foreach (Column column in constraint.Columns)
                            {
                                targetEnd.AppendChild(CreateScalarProperty(column.KeyProperty.Name, column.Name));
                            }

                            AddConditions(mapping, constraint.Columns);

                            break;
                        case RelationType.ManyToOne:
                            mapping.SetAttribute("StoreEntitySet", relation.RelatedEntity.Table.Name);

                            constraint = relation.SymmetricRelation.Constraints[0];

                            foreach (Column column in constraint.Columns)
                            {
                                sourceEnd.AppendChild(CreateScalarProperty(column.KeyProperty.Name, column.Name));
                            }

                            keyNames = constraint.Table.Entity.AllKeyPropertiesNames;

                            foreach (Column column in constraint.Table.PrimaryKey.Columns)
                            {
                                targetEnd.AppendChild(CreateScalarProperty(keyNames[keyPropertiesIndex++], column.Name));
                            }

                            AddConditions(mapping, constraint.Columns);

                            break;
                        default:
                            continue;
                    }

                    entityContainerMapping.AppendChild(mapping);

                    processedRelations.Add(relation);
                }
            }
        }

        private void AddConditions(XmlElement associationSetMapping, IEnumerable<Column> columns)
        {
            foreach (Column column in columns)
            {
                XmlElement element = Document.CreateElement("Condition", MappingNamespace);
                element.SetAttribute("ColumnName", column.Name);
                element.SetAttribute("IsNull", "false");

                associationSetMapping.AppendChild(element);
            }
        }

        #endregion

        #endregion

        #region Designer Section

        [ModelLevel(ModelLevel.Type), DefaultValue(true), Category("Source Production"), DisplayName("Produce Designer section"), Description("Determines if the Designer section must be produced.")]
        public bool MustProduceDesignerSection
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "produceDesignerSection", true); }

            set
            {
                if (MustProduceDesignerSection != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "produceDesignerSection", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("MustProduceDesignerSection");
                }
            }
        }

        private void ProduceDesignerSection()
        {
            if (!MustProduceDesignerSection)
                return;

            DesignerElement = Document.CreateElement("Designer", EdmxNamespace);
            Root.InsertAfter(DesignerElement, RuntimeElement);

            XmlElement connectionElement = Document.CreateElement("Connection", EdmxNamespace);
            DesignerElement.AppendChild(connectionElement);

            AddConnectionElement(connectionElement);

            XmlElement optionsElement = Document.CreateElement("Options", EdmxNamespace);
            DesignerElement.AppendChild(optionsElement);

            AddOptionsElement(optionsElement);

            XmlElement diagramsElement = Document.CreateElement("Diagrams", EdmxNamespace);
            DesignerElement.AppendChild(diagramsElement);

            AddDiagramsElement(diagramsElement);
        }

        private void AddConnectionElement(XmlElement connection)
        {
            XmlElement propertySet = Document.CreateElement("DesignerInfoPropertySet", EdmxNamespace);
            connection.AppendChild(propertySet);

            XmlElement designerProperty = Document.CreateElement("DesignerProperty", EdmxNamespace);
            designerProperty.SetAttribute("Name", "MetadataArtifactProcessing");
            designerProperty.SetAttribute("Value", "EmbedInOutputAssembly");

            propertySet.AppendChild(designerProperty);
        }

        private void AddOptionsElement(XmlElement options)
        {
            XmlElement propertySet = Document.CreateElement("DesignerInfoPropertySet", EdmxNamespace);
            options.AppendChild(propertySet);

            XmlElement p1 = Document.CreateElement("DesignerProperty", EdmxNamespace);
            p1.SetAttribute("Name", "ValidateOnBuild");
            p1.SetAttribute("Value", "true");

            XmlElement p2 = Document.CreateElement("DesignerProperty", EdmxNamespace);
            p2.SetAttribute("Name", "EnablePluralization");
            p2.SetAttribute("Value", "False");

            XmlElement p3 = Document.CreateElement("DesignerProperty", EdmxNamespace);
            p3.SetAttribute("Name", "IncludeForeignKeysInModel");
            p3.SetAttribute("Value", "False");

            propertySet.AppendChild(p1);
            propertySet.AppendChild(p2);
            propertySet.AppendChild(p3);
        }

        private void AddDiagramsElement(XmlElement diagrams)
        {
            XmlElement diagram = Document.CreateElement("Diagram", EdmxNamespace);
            diagram.SetAttribute("Name", Path.GetFileNameWithoutExtension(OutputFileName));

            int index = 0;

            CultureInfo culture = new CultureInfo(1033);

            foreach (Entity entity in Project.Entities)
            {
                if (!entity.IsPersistent)
                    continue;

                XmlElement element = Document.CreateElement("EntityTypeShape", EdmxNamespace);
                element.SetAttribute("EntityType", ConceptualModelNamespace + "." + entity.Name);
                element.SetAttribute("Width", 1.5.ToString(culture));
                element.SetAttribute("PointX", (0.75 + 2.25 * index).ToString(culture));
                element.SetAttribute("IsExpanded", "true");

                diagram.AppendChild(element);

                index++;
            }

            if (MustProduceAssociations)
            {
                Dictionary<string, Relation> processedRelations = new Dictionary<string, Relation>();

                foreach (Relation relation in Project.Relations)
                {
                    if (relation.RelationOrigin != RelationOrigin.CodeFluentEntities)
                        continue;

                    if (!relation.IsPersistent)
                        continue;

                    if (processedRelations.ContainsKey(relation.SymmetricRelation.FullName))
                        continue;

                    Constraint constraint = GetRelationForeignKey(relation);

                    if (constraint == null)
                        continue;

                    XmlElement element = Document.CreateElement("AssociationConnector", EdmxNamespace);
                    element.SetAttribute("Association", ConceptualModelNamespace + "." + constraint.ShortName);
                    element.SetAttribute("ManuallyRouted", "false");

                    XmlElement p1 = Document.CreateElement("ConnectorPoint", EdmxNamespace);
                    p1.SetAttribute("PointX", "0");
                    p1.SetAttribute("PointY", "0");

                    element.AppendChild(p1);

                    XmlElement p2 = Document.CreateElement("ConnectorPoint", EdmxNamespace);
                    p2.SetAttribute("PointX", "0");
                    p2.SetAttribute("PointY", "0");

                    element.AppendChild(p2);

                    diagram.AppendChild(element);

                    processedRelations.Add(relation.FullName, relation);
                }
            }

            diagrams.AppendChild(diagram);
        }

        private static Constraint GetRelationForeignKey(Relation relation)
        {
            foreach (Constraint constraint in relation.Constraints)
            {
                if (constraint.ConstraintType == ConstraintType.ForeignKey)
                    return constraint;
            }

            return null;
        }

        #endregion

        #region Types

        #region Storage

        private static string GetStorageTypeName(DbType type)
        {
            switch (type)
            {
                case DbType.AnsiString:
                    return "varchar";
                case DbType.String:
                    return "nvarchar";
                case DbType.AnsiStringFixedLength:
                    return "char";
                case DbType.StringFixedLength:
                    return "nchar";
                case DbType.Boolean:
                    return "bit";
                case DbType.Date:
                    return "date";
                case DbType.DateTime:
                    return "datetime";
                case DbType.DateTime2:
                    return "datetime2";
                case DbType.DateTimeOffset:
                    return "datetimeoffset";
                case DbType.Decimal:
                    return "decimal";
                case DbType.Double:
                    return "float";
                case DbType.Guid:
                    return "uniqueidentifier";
                case DbType.Byte:
                case DbType.SByte:
                    return "tinyint";
                case DbType.Currency:
                    return "money";
                case DbType.Int16:
                case DbType.UInt16:
                    return "smallint";
                case DbType.Int32:
                case DbType.UInt32:
                    return "int";
                case DbType.Int64:
                case DbType.UInt64:
                    return "bigint";
                case DbType.Object:
                    return "image";
                case DbType.Single:
                    return "real";
                case DbType.Time:
                    return "time";
                case DbType.VarNumeric:
                    return "numeric";
                case DbType.Xml:
                    return "xml";
                default:
                    return "image";
            }
        }

        private static string GetStorageTypeName(Column column)
        {
            if (column.IsRowVersion)
                return "timestamp";

            if (column.Property != null && column.Property.ClrFullTypeName == typeof(DateTimeOffset).FullName)
            {
                return GetStorageTypeName(DbType.DateTimeOffset);
            }

            return GetStorageTypeName(column.DbType);
        }

        private static string GetStorageTypeName(Parameter parameter)
        {
            if (parameter.IsRowVersion)
                return "timestamp";

            if (parameter.Column != null)
                return GetStorageTypeName(parameter.Column);

            return GetStorageTypeName(parameter.DbType);
        }

        #endregion

        #region Conceptual

        private static EntityFrameworkConceptualType GetConceptualType(Model.Property property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            if (property.ClrFullTypeName == typeof(DateTimeOffset).FullName)
                return EntityFrameworkConceptualType.DateTimeOffset;

            switch (property.DbType)
            {
                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    return EntityFrameworkConceptualType.String;
                case DbType.Binary:
                    return EntityFrameworkConceptualType.Binary;
                case DbType.Boolean:
                    return EntityFrameworkConceptualType.Boolean;
                case DbType.Byte:
                    return EntityFrameworkConceptualType.Byte;
                case DbType.Currency:
                case DbType.Decimal:
                    return EntityFrameworkConceptualType.Decimal;
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                    return EntityFrameworkConceptualType.DateTime;
                case DbType.DateTimeOffset:
                    return EntityFrameworkConceptualType.DateTimeOffset;
                case DbType.Double:
                    return EntityFrameworkConceptualType.Double;
                case DbType.Guid:
                    return EntityFrameworkConceptualType.Guid;
                case DbType.Int16:
                case DbType.UInt16:
                    return EntityFrameworkConceptualType.Int16;
                case DbType.Int32:
                case DbType.UInt32:
                    return EntityFrameworkConceptualType.Int32;
                case DbType.Int64:
                case DbType.UInt64:
                    return EntityFrameworkConceptualType.Int64;
                case DbType.SByte:
                    return EntityFrameworkConceptualType.SByte;
                case DbType.Single:
                    return EntityFrameworkConceptualType.Single;
                case DbType.Time:
                    return EntityFrameworkConceptualType.Time;
                case DbType.VarNumeric:
                    return EntityFrameworkConceptualType.Binary;
                default:
                    return EntityFrameworkConceptualType.Binary;
            }
        }

        #endregion

        #endregion

        #region Settings

        /// <summary>
        /// Gets or sets the ADO.NET Entity Framework model name.
        /// </summary>
        /// <value>The ADO.NET Entity Framework model name.</value>
        [Category("Source Production"), DisplayName("Model Name"), Description("Defines the Entity Framework model name."), ModelLevel(ModelLevel.Type)]
        public string ModelName
        {
            get
            {
                string nullableModelName = XmlUtilities.GetAttribute(Element, "modelName", (string)null).Nullify(true);
                if (nullableModelName == null)
                    nullableModelName = "{0}";
                return string.Format(nullableModelName, Project.DefaultNamespace.Replace('.', '_'), Project);
            }
            set
            {
                if (ModelName != value)
                {
                    XmlUtilities.SetAttribute(Element, "modelName", value);
                    OnPropertyChanged("ModelName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the output file name.
        /// </summary>
        /// <value>The output file name.</value>
        [Category("Source Production"), DisplayName("Output File Name"), Description("Defines the file name of the generated Entity Framework .edmx file."), ModelLevel(ModelLevel.Advanced)]
        public string OutputFileName
        {
            get
            {
                string nullableFileName = XmlUtilities.GetAttribute(Element, "outputFileName", (string)null).Nullify(true);
                if (nullableFileName == null)
                    nullableFileName = "{0}.edmx";
                return string.Format(nullableFileName, ModelName, Project.DefaultNamespace.Replace('.', '_'), Project);
            }
            set
            {
                if (OutputFileName != value)
                {
                    XmlUtilities.SetAttribute(Element, "outputFileName", value);
                    OnPropertyChanged("OutputFileName");
                }
            }
        }

        #region Hidden

        [Browsable(false)]
        public override string EditorTargetFramework
        {
            get
            {
                return base.EditorTargetFramework;
            }

            set
            {
                base.EditorTargetFramework = value;
            }
        }

        [Browsable(false)]
        public override string TargetBaseNamespace
        {
            get
            {
                return base.TargetBaseNamespace;
            }

            set
            {
                base.TargetBaseNamespace = value;
            }
        }

        [Browsable(false)]
        public override bool OutputEncodingEmitIdentifier
        {
            get
            {
                return base.OutputEncodingEmitIdentifier;
            }

            set
            {
                base.OutputEncodingEmitIdentifier = value;
            }
        }

        [Browsable(false)]
        public override Encoding OutputEncoding
        {
            get
            {
                return base.OutputEncoding;
            }

            set
            {
                base.OutputEncoding = value;
            }
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get
            {
                return base.ApplicationName;
            }

            set
            {
                base.ApplicationName = value;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the procedure language.
        /// </summary>
        /// <value>The procedure language.</value>
        [Category("Source Production"), DisplayName("Procedures Body Language"), Description("Defines the procedure language."), DefaultValue("TSql"), ModelLevel(ModelLevel.Type)]
        public string BodyLanguage
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "bodyLanguage", "TSql");
            }
            set
            {
                if (BodyLanguage != value)
                {
                    XmlUtilities.SetAttribute(Element, "bodyLanguage", value);
                    OnPropertyChanged("BodyLanguage");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the object model supports lazy loading (default: true).
        /// </summary>
        /// <value><c>true</c> if lazy loading is enabled; otherwise, <c>false</c>.</value>
        [Category("Source Production"), DisplayName("Lazy Loading Enabled"), Description("Determines if the object model should support Lazy Loading."), DefaultValue(true), ModelLevel(ModelLevel.Type)]
        public bool LazyLoadingEnabled
        {
            get { return XmlUtilities.GetAttribute((XmlNode)Element, "lazyLoadingEnabled", true); }

            set
            {
                if (LazyLoadingEnabled != value)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "lazyLoadingEnabled", value.ToString().ToLowerInvariant());
                    OnPropertyChanged("LazyLoadingEnabled");
                }
            }
        }

        #endregion
    }
}
