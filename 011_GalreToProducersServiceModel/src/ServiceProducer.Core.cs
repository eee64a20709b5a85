using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using GalreTo.Model;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using SubProducer = GalreTo.Producers.CodeDom.SubProducer;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// The sub-producer's state and settings, and its run under the business object model
    /// producer: a proxy unit and a service contract unit per unit of the model producer, then,
    /// once the model producer has written its units, the service implementations and the writing
    /// of every unit collected.
    /// </summary>
    public partial class ServiceProducer
    {
        private readonly List<CodeCompileUnit> _units = new List<CodeCompileUnit>();
        private readonly Dictionary<string, Node> _nodePerFile = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Interface, CodeTypeDeclaration> _contracts = new Dictionary<Interface, CodeTypeDeclaration>();
        private readonly List<string> _innerClients = new List<string>();
        private DistinctDictionary<Set> _pagedListCache;
        private bool _unitsProduced;

        protected override string NamespaceUri
        {
            get
            {
                return Constants.ServiceModelProducerNamespaceUri;
            }
        }

        protected override string PreferredPrefix
        {
            get
            {
                return "cfsm";
            }
        }

        /// <summary>
        /// Gets the business object model producer this sub-producer runs under.
        /// </summary>
        protected new CodeDomProducer ParentProducer
        {
            get
            {
                return (CodeDomProducer)base.ParentProducer;
            }
        }

        /// <summary>
        /// Gets the units collected for production.
        /// </summary>
        protected List<CodeCompileUnit> Units
        {
            get
            {
                return _units;
            }
        }

        #region Settings

        /// <summary>Gets a value indicating whether the client proxies are produced.</summary>
        [Browsable(false)]
        public virtual bool MustProduceProxy
        {
            get { return XmlUtilities.GetAttribute(Element, "produceProxy", true); }
        }

        /// <summary>
        /// Gets the namespace format of the proxies: {0} and {1} are the project default namespace.
        /// </summary>
        [Browsable(false)]
        public virtual string ProxyImplementationFormat
        {
            get { return XmlUtilities.GetAttribute(Element, "proxyImplementationFormat", "{0}.Proxy"); }
        }

        /// <summary>Gets the type of the binary large object members of the proxies.</summary>
        [Browsable(false)]
        public virtual string ServiceBinaryLargeObjectTypeName
        {
            get { return XmlUtilities.GetAttribute(Element, "serviceBinaryLargeObjectTypeName", typeof(GalreTo.Runtime.BinaryServices.ServiceBinaryLargeObject).FullName); }
        }

        /// <summary>Gets the JSON options of the services.</summary>
        [Browsable(false)]
        public virtual JsonOptions JsonOptions
        {
            get { return XmlUtilities.GetAttribute<JsonOptions>(Element, "jsonOptions", JsonOptions.NoJson); }
        }

        /// <summary>Gets the Silverlight version the proxies target.</summary>
        [Browsable(false)]
        public virtual SilverlightTargetVersion SilverlightTargetVersion
        {
            get { return XmlUtilities.GetAttribute<SilverlightTargetVersion>(Element, "silverlightTargetVersion", default(SilverlightTargetVersion)); }
        }

        /// <summary>Gets a value indicating whether the proxies compile for Silverlight too.</summary>
        [Browsable(false)]
        public virtual bool MustProduceSilverlightCompatibleCode
        {
            get { return XmlUtilities.GetAttribute(Element, "produceSilverlightCompatibleCode", false); }
        }

        /// <summary>Gets how the serialized names are shortened.</summary>
        [Browsable(false)]
        public virtual SerializationOptimization SerializationOptimization
        {
            get { return XmlUtilities.GetAttribute<SerializationOptimization>(Element, "serializationOptimization", default(SerializationOptimization)); }
        }

        /// <summary>Gets the maximum length of shortened serialized names.</summary>
        [Browsable(false)]
        public virtual int SerializationNamesMaxLength
        {
            get { return XmlUtilities.GetAttribute(Element, "serializationNamesMaxLength", 4, CultureInfo.InvariantCulture); }
        }

        /// <summary>Gets the binary large object methods the services offer.</summary>
        [Browsable(false)]
        public virtual BinaryLargeObjectMethodsOptions BinaryLargeObjectMethodsOptions
        {
            get { return XmlUtilities.GetAttribute<BinaryLargeObjectMethodsOptions>(Element, "binaryLargeObjectMethodsOptions", BinaryLargeObjectMethodsOptions.Default); }
        }

        /// <summary>Gets a value indicating whether the services return exception details to clients.</summary>
        [Browsable(false)]
        public virtual bool IncludeExceptionDetailInFaults
        {
            get { return XmlUtilities.GetAttribute(Element, "includeExceptionDetailInFaults", false); }
        }

        /// <summary>Gets the endpoint name format of the binary services; {0} is the entity type name.</summary>
        [Browsable(false)]
        public virtual string BinaryServicesEndpointNameFormat
        {
            get { return XmlUtilities.GetAttribute(Element, "binaryServicesEndpointNameFormat", "{0}BinaryService"); }
        }

        /// <summary>Gets a value indicating whether the services get a delete-by-key operation.</summary>
        [Browsable(false)]
        public virtual bool MustDeleteByKey
        {
            get { return XmlUtilities.GetAttribute(Element, "deleteByKey", true); }
        }

        /// <summary>Gets a value indicating whether snippets are copied to the proxies unless disabled.</summary>
        [Browsable(false)]
        public virtual bool DefaultEnableAllSnippets
        {
            get { return XmlUtilities.GetAttribute(Element, "enableAllSnippets", false); }
        }

        /// <summary>Gets a value indicating whether rules are copied to the proxies unless disabled.</summary>
        [Browsable(false)]
        public virtual bool DefaultEnableAllRules
        {
            get { return XmlUtilities.GetAttribute(Element, "enableAllRules", false); }
        }

        /// <summary>Gets the suffix of the operations that take an entity by reference.</summary>
        [Browsable(false)]
        public virtual string ByReferenceSuffix
        {
            get { return XmlUtilities.GetAttribute(Element, "byReferenceSuffix", "ByRef"); }
        }

        /// <summary>Gets the suffix of the operations that take an entity key.</summary>
        [Browsable(false)]
        public virtual string ByKeySuffix
        {
            get { return XmlUtilities.GetAttribute(Element, "byKeySuffix", "ByKey"); }
        }

        /// <summary>Gets the name of the proxy method that saves a copy of the entity.</summary>
        [Browsable(false)]
        public virtual string SaveByValueMethodName
        {
            get { return XmlUtilities.GetAttribute(Element, "saveByValueMethodName", "SaveByValue"); }
        }

        /// <summary>
        /// Determines whether the service saves an entity by reference, sending it back saved.
        /// The entity's "saveByRef" attribute wins over the producer's.
        /// </summary>
        public virtual bool MustSaveByRef(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            return XmlUtilities.GetAttribute(entity.Element, "saveByRef", NamespaceUri, XmlUtilities.GetAttribute(Element, "saveByRef", true));
        }

        /// <summary>
        /// Determines whether the proxy's Save saves by reference on its own. The entity's
        /// "autoSaveByRef" attribute wins over the producer's.
        /// </summary>
        public virtual bool MustAutoSaveByRef(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            return MustSaveByRef(entity) && XmlUtilities.GetAttribute(entity.Element, "autoSaveByRef", NamespaceUri, XmlUtilities.GetAttribute(Element, "autoSaveByRef", true));
        }

        /// <summary>
        /// Determines whether the proxy sends the entity arguments of a method as their entity
        /// keys, the service reloading them: the model method's "useByKeyEntityArguments"
        /// attribute, else the producer's (true). A member with no model method sends whole
        /// entities.
        /// </summary>
        protected virtual bool UseByKeyEntityArguments(CodeMemberMethod method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            GalreTo.Model.Code.Method modelMethod = UserData.GetMethod(method);
            if (modelMethod == null)
                return false;

            return XmlUtilities.GetAttribute(modelMethod.Element, "useByKeyEntityArguments", NamespaceUri, XmlUtilities.GetAttribute(Element, "useByKeyEntityArguments", true));
        }

        /// <summary>
        /// Gets the entity a generated parameter stands for: the model parameter's entity, else the
        /// entity recorded on the parameter, else null.
        /// </summary>
        protected Entity GetParameterEntity(CodeParameterDeclarationExpression parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            GalreTo.Model.Code.MethodParameter modelParameter = UserData.GetParameter(parameter);
            if (modelParameter != null && modelParameter.ProjectEntity != null)
                return modelParameter.ProjectEntity;

            return ServiceModelUserData.GetParameterEntity(parameter);
        }

        /// <summary>
        /// Gets the attribute class name of the operations of a contract: "operation" for a
        /// service contract, "proxyOperation" for a proxy service contract.
        /// </summary>
        protected virtual string GetInterfaceAttributeName(Interface serviceInterface)
        {
            if (serviceInterface == null)
                throw new ArgumentNullException("serviceInterface");

            return serviceInterface.IsProxyService ? "proxyOperation" : "operation";
        }

        /// <summary>
        /// Adds to a generated member the node's custom attributes of the given service model
        /// class, i.e. whose class is "_serviceModel:" followed by the name.
        /// </summary>
        protected virtual void AddCustomAttributes(CodeTypeMember member, Node node, string attributeClassName)
        {
            if (member == null)
                throw new ArgumentNullException("member");
            if (node == null)
                throw new ArgumentNullException("node");

            string className = GalreTo.Model.Attribute.ServiceModelPrefix + attributeClassName;
            foreach (GalreTo.Model.Attribute attribute in node.Attributes)
            {
                if (!IsEnabled(attribute.Element) || !string.Equals(attribute.Class, className, StringComparison.Ordinal))
                    continue;

                CodeAttributeDeclaration declaration = new CodeAttributeDeclaration(new CodeTypeReference(attribute.Name));
                foreach (AttributeArgument argument in attribute.Arguments)
                {
                    if (IsEnabled(argument.Element))
                    {
                        declaration.Arguments.Add(new CodeAttributeArgument(argument.Name, argument.CodeExpression));
                    }
                }
                member.CustomAttributes.Add(declaration);
            }
        }

        /// <summary>
        /// Gets the operation a service contract declares for a public model method of the
        /// entity or set type: its signature with the types converted, the node's operation
        /// attributes and an OperationContract. Members that are not enabled, service-enabled model
        /// methods give null.
        /// </summary>
        protected virtual CodeMemberMethod GetServiceInterfaceMethod(Interface serviceInterface, Entity entity, CodeTypeDeclaration interfaceType, CodeMemberMethod method, TypeConversion typeConversion)
        {
            if (serviceInterface == null)
                throw new ArgumentNullException("serviceInterface");
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (method == null || method is CodeConstructor || method is CodeTypeConstructor || method.PrivateImplementationType != null)
                return null;

            if (!CodeDomUtilities.IsPublic(method.Attributes))
                return null;

            GalreTo.Model.Code.Method modelMethod = UserData.GetMethod(method);
            if (modelMethod == null || !IsEnabled(modelMethod) || !Node.IsServiceEnabled(modelMethod.Element) || !MustProduce(modelMethod, NamespaceUri))
                return null;

            CodeMemberMethod operation = CopySignature(ParentProducer.LanguageCode, method);
            ResolveTypes(operation, typeConversion);
            AddCustomAttributes(operation, modelMethod, GetInterfaceAttributeName(serviceInterface));
            CodeDomUtilities.EnsureAttribute(operation, CreateOperationContractAttribute(entity, modelMethod, operation.Name), true);
            return operation;
        }

        /// <summary>
        /// Translates, for the wire, a type the contracts can't carry as it is: a type that is
        /// neither a primitive, an enumeration, an array, serializable nor a data contract, but that
        /// converts to and from text, is carried as a string; the original type is recorded on the
        /// translated reference.
        /// </summary>
        protected virtual bool TryTranslateType(CodeObject parent, CodeTypeReference type, TypeConversion typeConversion, out CodeTypeReference translatedType)
        {
            translatedType = null;
            if ((typeConversion & TypeConversion.Translate) == 0 || type == null || type.ArrayRank > 0 || type.TypeArguments.Count > 0)
                return false;

            Type clrType = AssemblyUtilities.GetType(type.BaseType, false);
            if (clrType == null || clrType.IsPrimitive || clrType.IsEnum || clrType.IsArray || clrType.IsSerializable ||
                clrType == typeof(string) || clrType.IsDefined(typeof(System.Runtime.Serialization.DataContractAttribute), false))
                return false;

            TypeConverter converter = TypeDescriptor.GetConverter(clrType);
            if (!converter.CanConvertTo(typeof(string)) || !converter.CanConvertFrom(typeof(string)))
                return false;

            translatedType = new CodeTypeReference(typeof(string));
            ServiceModelUserData.SetTranslatedType(translatedType, clrType);
            return true;
        }

        /// <summary>
        /// Gets, in a service implementation, the argument of a translated parameter converted back
        /// to its original type.
        /// </summary>
        protected virtual CodeExpression GetTranslatedTypeArgument(CodeMemberMethod method, CodeParameterDeclarationExpression parameter, Type originalType)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (originalType == null)
                throw new ArgumentNullException("originalType");

            return new CodeCastExpression(originalType, new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "ChangeType",
                new CodeArgumentReferenceExpression(parameter.Name), new CodeTypeOfExpression(originalType)));
        }

        /// <summary>
        /// Gets, in a proxy, the argument of a parameter whose contract type is translated,
        /// converted to the type the contract carries (a string).
        /// </summary>
        protected virtual CodeExpression GetTranslateTypeArgument(CodeMemberMethod method, CodeParameterDeclarationExpression parameter, Type originalType)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            return new CodeCastExpression(typeof(string), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "ChangeType",
                new CodeArgumentReferenceExpression(parameter.Name), new CodeTypeOfExpression(typeof(string))));
        }

        /// <summary>
        /// Gets a service argument as the model type its parameter names: a cast to that entity or
        /// set type, so an argument declared with a base type reaches the manager method with the
        /// type it expects. Other arguments are passed as they are.
        /// </summary>
        protected virtual CodeExpression GetArgumentReferenceBaseTypeExpression(CodeExpression argument, CodeTypeReference type)
        {
            if (argument == null)
                throw new ArgumentNullException("argument");

            if (type == null || type.ArrayRank > 0)
                return argument;

            foreach (BaseType baseType in Project.Types)
            {
                if (baseType.ClrFullTypeName == type.BaseType)
                    return new CodeCastExpression(baseType.ClrFullTypeName, argument);
            }
            return argument;
        }

        #endregion

        #region Units and files

        /// <summary>
        /// Gets the service producer declared under the project's model producer, or null.
        /// </summary>
        public static ServiceProducer GetServiceProducer(Project project)
        {
            return GetSubProducer<ServiceProducer>(project);
        }

        /// <summary>
        /// Gets the model node a produced file stands for, or null.
        /// </summary>
        public Node GetNode(string filePath)
        {
            if (filePath == null)
                return null;

            Node node;
            _nodePerFile.TryGetValue(filePath, out node);
            return node;
        }

        /// <summary>
        /// Determines whether a produced file serves the web hosting of the services (.svc,
        /// configuration) rather than being source code.
        /// </summary>
        public virtual bool IsWebType(string filePath)
        {
            if (filePath == null)
                return false;

            return !string.Equals(Path.GetExtension(filePath), FileExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether a unit is a service contract produced for the server.
        /// </summary>
        protected virtual bool IsServiceInterface(CodeCompileUnit unit)
        {
            return ServiceModelUserData.GetServiceInterface(unit) != null;
        }

        /// <summary>
        /// Determines whether a unit is compiled with the model: the service implementations.
        /// </summary>
        protected virtual bool StayInModelAssembly(CodeCompileUnit unit)
        {
            if (UserData.IsRuntimeUnit(unit))
                return false;

            Interface iface = ServiceModelUserData.GetInterface(unit);
            return iface != null && !iface.IsProxyService && ServiceModelUserData.GetServiceInterface(unit) == null;
        }

        /// <summary>
        /// Gets the unit of a service contract, or null.
        /// </summary>
        protected CodeCompileUnit GetServiceInterfaceUnit(Interface serviceInterface)
        {
            foreach (CodeCompileUnit unit in _units)
            {
                if (ServiceModelUserData.GetServiceInterface(unit) == serviceInterface)
                    return unit;
            }
            return null;
        }

        /// <summary>
        /// Gets the implementation type of a service contract, or null.
        /// </summary>
        protected CodeTypeDeclaration GetServiceInterfaceImplementationType(Interface serviceInterface)
        {
            foreach (CodeCompileUnit unit in _units)
            {
                if (ServiceModelUserData.GetInterface(unit) == serviceInterface && StayInModelAssembly(unit))
                    return unit.Namespaces[0].Types[0];
            }
            return null;
        }

        /// <summary>
        /// Gets the path of a unit: the node's "targetDirectory" (or "serviceTargetDirectory" for a
        /// service implementation) in this producer's namespace, formatted with {0} the project
        /// default namespace, {1} the target directory, {2} the directory of the default path and
        /// {3} the name; else the default path.
        /// </summary>
        protected virtual string GetTargetPath(Node node, string name, string path)
        {
            return GetTargetPath(node, name, path, false, false, false, false, false);
        }

        /// <summary>
        /// Gets the path of a unit; a set without its own directory uses its item entity's.
        /// </summary>
        protected virtual string GetTargetPath(Node node, string name, string path, bool isSet)
        {
            return GetTargetPath(node, name, path, isSet, false, false, false, false);
        }

        /// <summary>
        /// Gets the path of a unit.
        /// </summary>
        protected virtual string GetTargetPath(Node node, string name, string path, bool isSet, bool isWebType, bool isRuntime, bool isProxy, bool isServiceImplementation)
        {
            if (node == null || path == null)
                return path;

            string attributeName = isServiceImplementation ? "serviceTargetDirectory" : "targetDirectory";
            string format = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(node.Element, attributeName, NamespaceUri, (string)null), true);
            Set set = node as Set;
            if (format == null && isSet && set != null)
            {
                format = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(set.ItemEntity.Element, attributeName, NamespaceUri, (string)null), true);
            }
            if (format == null)
                return path;

            string directory = string.Format(Project.Culture, format, Project.DefaultNamespace, FullTargetDirectory, Path.GetDirectoryName(path), name);
            if (!Path.IsPathRooted(directory))
            {
                directory = Path.Combine(FullTargetDirectory, directory);
            }
            return Path.Combine(directory, Path.GetFileName(path));
        }

        /// <summary>
        /// Raises a production event of this sub-producer.
        /// </summary>
        /// <returns><c>false</c> if a handler cancelled the step; otherwise, <c>true</c>.</returns>
        protected virtual bool RaiseProduction(CodeDomProductionEventArgs e)
        {
            return RaiseCodeDomProduction(this, e);
        }

        #endregion

        #region Sub-producer

        /// <summary>
        /// Initializes the sub-producer under the business object model producer. The service
        /// units are written when that producer has written its own, so the service contracts and
        /// implementations are compiled with the model.
        /// </summary>
        public override void Initialize(CodeDomBaseProducer baseProducer, SubProducer subProducer, IDictionary context)
        {
            if (!(baseProducer is CodeDomProducer))
                throw new CodeFluentServiceModelProducerException();

            base.Initialize(baseProducer, subProducer, context);
            _units.Clear();
            _nodePerFile.Clear();
            _contracts.Clear();
            _innerClients.Clear();
            _pagedListCache = null;
            _unitsProduced = false;
            baseProducer.CodeDomProduction += OnParentCodeDomProduction;
        }

        /// <summary>
        /// Adds the proxy units and the service contract unit of the types of a unit of the model
        /// producer.
        /// </summary>
        public override void Produce(IDictionary context, CodeCompileUnit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");

            foreach (CodeNamespace ns in unit.Namespaces)
            {
                foreach (CodeTypeDeclaration type in ns.Types)
                {
                    BaseType baseType = UserData.GetBaseType(type);
                    if (baseType == null || !IsEnabled(baseType))
                        continue;

                    Entity entity = baseType as Entity;
                    if (entity != null)
                    {
                        if (MustProduceProxy)
                        {
                            CreateProxyUnit(entity, type);
                        }

                        Interface serviceInterface = entity.ServiceInterface;
                        if (serviceInterface != null && Node.IsServiceEnabled(entity.Element))
                        {
                            string path = BaseType.GetFilePath(Project.DefaultNamespace, serviceInterface.ClrFullTypeName, ParentProducer.FullTargetDirectory) + FileExtension;
                            CreateServiceInterfaceUnit(serviceInterface, type, GetTargetPath(entity, serviceInterface.Name, path));
                        }
                        continue;
                    }

                    Set set = baseType as Set;
                    if (set != null && MustProduceProxy)
                    {
                        CreateProxyUnit(set, type);
                    }
                }
            }
        }

        private void OnParentCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            if (e.EventType != CodeDomProductionEventType.UnitsProduced || _unitsProduced)
                return;

            _unitsProduced = true;
            List<CodeCompileUnit> implementationUnits = new List<CodeCompileUnit>();
            foreach (CodeCompileUnit unit in _units.ToArray())
            {
                Interface serviceInterface = ServiceModelUserData.GetServiceInterface(unit);
                if (serviceInterface != null)
                {
                    CreateServiceInterfaceImplementationUnit(implementationUnits, unit, serviceInterface);
                }
            }
            _units.AddRange(implementationUnits);
            ProduceUnits();
        }

        /// <summary>
        /// Stops listening to the model producer.
        /// </summary>
        public override void Terminate(IDictionary context)
        {
            if (ParentProducer != null)
            {
                ParentProducer.CodeDomProduction -= OnParentCodeDomProduction;
            }
            base.Terminate(context);
        }

        #endregion
    }
}
