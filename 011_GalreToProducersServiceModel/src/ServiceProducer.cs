/*
 * Writes the CodeDom compile units this producer collects (entity and set proxy classes, and
 * service interface contracts) to disk, and decides whether each file belongs to the proxy output
 * or to the parent producer's output. CreateProxyUnit and CreateServiceInterfaceUnit build a unit,
 * add it to Units and tag it with a path and other user data; ProduceUnits later reads those tags
 * back to pick the target path, description and file owner. ResolveTypeDeclaration caches one
 * contract declaration per interface in _contracts, which PublishService reads through
 * HasOperations. Whenever RaiseProduction returns false for a "Producing" event, that step is
 * skipped. Template embedded files can be deferred until this producer raises UnitsProduced.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.ServiceModel;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers.CodeDom;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Producers;

namespace GalreTo.Producers.ServiceModel
{
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        #region Production
        /// <summary>
        /// Walks Units in order and writes each selected unit to its own file, raising a
        /// Producing/Produced event pair around the whole batch and around each unit.
        /// </summary>
        protected virtual void ProduceUnits()
        {
            // A false result here skips every unit, and UnitsProduced is then not raised either.
            if (!RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.UnitsProducing,
                                                                     Units.ToArray(), true)))
                return;

            foreach (CodeCompileUnit unit in Units)
            {
                // Non-proxy units are always considered for writing; proxy units are written only
                // when MustProduceProxy is set.
                var isProxy = !StayInModelAssembly(unit) && !IsServiceInterface(unit);

                if (!isProxy || MustProduceProxy)
                {
                    if (RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.UnitProducing,
                                                                            unit, true)))
                    {
                        var entity = UserData.GetBaseType(unit);
                        var iface = ServiceModelUserData.GetInterface(unit);
                        var path = ServiceModelUserData.GetPath(unit);

                        // The path stored on the unit is passed through GetProductionTargetPath
                        // together with the base type, the runtime-unit flag and the proxy flag.
                        path = GetProductionTargetPath(entity, path, false, UserData.IsRuntimeUnit(unit), isProxy);

                        string tmp;
                        // With CreateTempFile set, code is written to a ".tmp" sibling first
                        // and copied over the real path afterwards. The temporary file is deleted
                        // in the finally block whether or not the write succeeded.
                        if ((TargetProductionOptions & TargetProductionOptions.CreateTempFile) ==
                            TargetProductionOptions.CreateTempFile)
                        {
                            tmp = path + ".tmp";
                        }
                        else
                            tmp = null;

                        try
                        {
                            IOUtilities.WrapSharingViolationsCallback action = null;
                            // An empty path throws out of the whole loop, so later units are not
                            // written.
                            if (string.IsNullOrEmpty(path))
                            {
                                throw new CodeFluentInternalException("path not set for unit [" + CodeDomUtilities.GetDisplayName(unit) + "]");
                            }

                            {
                                // Without a temp file, the real path's directory is created and
                                // PathUnprotect is applied before writing. In temp mode, only the
                                // temp file's directory is prepared, and the real file is touched
                                // later by FileOverwrite.
                                if (tmp == null)
                                {
                                    CreateFileDirectory(path, this);
                                    PathUnprotect(path, this);
                                }
                                else
                                {
                                    CreateFileDirectory(tmp, this);
                                }

                                bool append = false;
                                // An existing file is appended to only when the producer that owns
                                // it recognizes it as generated: this producer for proxies, the
                                // parent producer for the rest. Any other existing file is
                                // overwritten, because append stays false. In temp mode,
                                // PathOverwrite is called on the two paths before appending, since
                                // the writer then targets tmp.
                                if (File.Exists(path))
                                {
                                    if ((IsGeneratedFile(path) && isProxy) || (ParentProducer.IsGeneratedFile(path) && !isProxy))
                                    {
                                        if (tmp != null)
                                            IOUtilities.PathOverwrite(path, tmp, true);
                                        append = true;
                                    }
                                }

                                string target = (tmp == null) ? path : tmp;

                                try
                                {
                                    // action is always null at this point, so the delegate is
                                    // built here and handed to WrapSharingViolations to run.
                                    if (action == null)
                                        action = delegate
                                                     {
                                                         using (
                                                             var sw =
                                                                 new StreamWriter(target, append,
                                                                                  OutputEncoding))
                                                         {
                                                             IndentedTextWriter it;
                                                             // The RemoveDiffs production flag selects a writer
                                                             // variant in place of the plain IndentedTextWriter.
                                                             if ((ParentProducer.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
                                                                 it = new NoDiffIndentedTextWriter(sw);
                                                             else
                                                                 it = new IndentedTextWriter(sw);
                                                             // The provider writes the unit through the indented
                                                             // writer. Disposing the StreamWriter at the end of
                                                             // the using block flushes the output to target.
                                                             CodeDomProvider.GenerateCodeFromCompileUnit(
                                                                 unit, it,
                                                                 CodeGeneratorOptions);
                                                         }
                                                     };
                                    IOUtilities.WrapSharingViolations(action);
                                }
                                catch (Exception ex)
                                {
                                    // The failure is offered to GetSharingViolationException for
                                    // the target file. When that returns null, the original
                                    // exception is rethrown unchanged; otherwise the mapped
                                    // exception is thrown.
                                    GalreToRuntimeException sve =
                                        IOUtilities.GetSharingViolationException(target, ex);
                                    if (sve == null)
                                        throw;
                                    throw sve;
                                }
                            }

                            // The write event is raised and the file registered only if the write
                            // actually produced a file: tmp in temp mode, otherwise path.
                            if (File.Exists(tmp ?? path))
                            {
                                string dsc;
                                // The description is chosen in this order: runtime unit, then base
                                // type, then interface. A unit built by CreateServiceInterfaceUnit
                                // tags an interface but no base type, so unless it is a runtime
                                // unit it is described as "Interface".
                                if (UserData.IsRuntimeUnit(unit))
                                    dsc = "ProxyRuntimeCode";
                                else if (entity != null)
                                    dsc = "ProxyBaseTypeFile for '" + entity.ClrFullTypeName + "'";
                                else if (iface != null)
                                    dsc = "Interface";
                                else
                                    dsc = "Unknown";

                                // The event reports the real path, not the temp file, and it is
                                // raised before the temp content is copied over.
                                RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, dsc));

                                // The temp content is copied onto the real path here; the finally
                                // block then removes tmp.
                                if (tmp != null)
                                    FileOverwrite(tmp, path, this, false);
                                // Proxy files are registered on this producer and mapped in
                                // _nodePerFile to the entity, or else the interface, they came
                                // from. Every other file is registered on the parent producer.
                                if (isProxy)
                                {
                                    AddFileName(path);
                                    AddToGeneratedFiles(path);

                                    if (entity != null)
                                        _nodePerFile[path] = entity;
                                    else if (iface != null)
                                        _nodePerFile[path] = iface;
                                }
                                else
                                {
                                    ParentProducer.AddFileName(path);
                                    ParentProducer.AddToGeneratedFiles(path);
                                }
                            }
                        }
                        finally
                        {
                            // This runs even when writing throws, so no ".tmp" file is left
                            // behind.
                            if (tmp != null)
                            {
                                if (File.Exists(tmp))
                                    File.Delete(tmp);
                            }
                        }

                        // UnitProduced is raised only for units whose UnitProducing event returned
                        // true and whose write did not throw.
                        RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.UnitProduced,
                                                                            unit, false));
                    }
                }
            }

            // Raised after the loop. This is the event that AddTemplateEmbeddedFileToProduction
            // waits for before adding its deferred templates.
            RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.UnitsProduced,
                                                                Units.ToArray(), true));
        }

        #endregion Production

        /// <summary>
        /// The path is also forwarded to the sub-producer entry registered under this type's full
        /// name in the top-level producer, when one exists, before it is recorded through the base
        /// class.
        /// </summary>
        public override void AddToGeneratedFiles(string filePath)
        {
            var subers = ParentProducer.Producer.SubProducers[GetType().FullName];
            if (subers != null)
                subers.AddToGeneratedFiles(filePath);

            base.AddToGeneratedFiles(filePath);
        }

        public override void AddTemplateEmbeddedFile(Template template, System.Collections.IDictionary context, string filePath, string targetDirectory)
        {
            // Only the presence of the "_isProxy" key counts, not its value. Proxy templates are
            // dropped when MustProduceProxy is not set.
            var isProxy = context != null && context.Contains("_isProxy");

            if (isProxy && !MustProduceProxy)
                return;

            base.AddTemplateEmbeddedFile(template, context, filePath, targetDirectory);
        }

        public static void AddTemplateEmbeddedFileToProduction(Project project, Template template, System.Collections.IDictionary context, string filePath)
        {
            // Same as the overload below, with a null target directory.
            AddTemplateEmbeddedFileToProduction(project, template, context, filePath, null);
        }

        /// <summary>
        /// Defers adding the template until this producer has written all its units. It hooks the
        /// project's SubProducerInitialize event (raised by the CodeDom producer for each of its
        /// sub-producers before it initializes them), then the service producer's UnitsProduced
        /// event. A null context is accepted, but the "_isProxy" marker is only carried when the
        /// context already held it.
        /// </summary>
        public static void AddTemplateEmbeddedFileToProduction(Project project, Template template, System.Collections.IDictionary context, string filePath, string targetDirectory)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (template == null)
                throw new ArgumentNullException("template");
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // Computed once at registration and captured by the handlers below, so later changes
            // to context do not affect it.
            var isProxy = context != null ? context.Contains("_isProxy") : false;

            // Each call adds another handler to the project. The handler ignores every event type
            // except SubProducerInitialize.
            project.Producing += delegate(object sender, ProductionEventArgs e)
            {
                if (e.EventType != ProductionEventType.SubProducerInitialize)
                    return;

                // The event carries the model sub-producer ("subProducer"); it is mapped to its
                // CodeDom counterpart. A CodeDom sub-producer is accepted as is.
                object raised = e.Dictionary["subProducer"];
                var subProducer = raised as GalreTo.Producers.CodeDom.SubProducer;
                if (subProducer == null)
                {
                    subProducer = GalreTo.Producers.CodeDom.SubProducer.GetSubProducer(raised as GalreTo.Model.SubProducer);
                    if (subProducer == null)
                        throw new CodeFluentInternalException();
                }
                // Sub-producers that are not a ServiceProducer are left alone.
                var sm = subProducer.Instance as ServiceProducer;
                if (sm != null)
                {
                    // The handler stays attached, so every UnitsProduced event raised by this
                    // producer adds the template again.
                    sm.CodeDomProduction += delegate(object sender2, CodeDomProductionEventArgs e2)
                    {
                        var arg = e2 as ServiceModelProductionEventArgs;
                        if (arg != null && arg.EventType == ServiceModelProductionEventType.UnitsProduced)
                        {
                            // Writing the marker back is only reached when the context already
                            // held the key, so a null context is never indexed here.
                            if (isProxy)
                                context["_isProxy"] = true;
                            sm.AddTemplateEmbeddedFile(template, context, filePath, targetDirectory);
                        }
                    };
                }
            };
        }

        /// <summary>
        /// After the base class fills the context, "Project.DefaultNamespace" is replaced by
        /// ProxyImplementationFormat, with the project's default namespace supplied for both format
        /// arguments.
        /// </summary>
        protected override void BuildEmbeddedFileTemplate(Template embeddedTemplate, System.Collections.IDictionary context)
        {
            base.BuildEmbeddedFileTemplate(embeddedTemplate, context);

            if (context != null)
                context["Project.DefaultNamespace"] = string.Format(ProxyImplementationFormat, Project.DefaultNamespace, Project.DefaultNamespace);
        }

        private void AddServiceBehaviorAttributes(CodeTypeDeclaration type)
        {
            // The attribute is added only when IncludeExceptionDetailInFaults is set; otherwise
            // the type is left unchanged.
            if (!IncludeExceptionDetailInFaults)
                return;

            var attribute = new CodeAttributeDeclaration(new CodeTypeReference(typeof(ServiceBehaviorAttribute)));
            attribute.Arguments.Add(new CodeAttributeArgument("IncludeExceptionDetailInFaults", new CodePrimitiveExpression(true)));

            CodeDomUtilities.EnsureAttribute(type, attribute, true);
        }

        /// <summary>
        /// Returns null when the parent producer has the interface's base type disabled. Otherwise
        /// it returns the cached declaration, or builds, decorates and caches a new one, so each
        /// interface yields a single contract type.
        /// </summary>
        private CodeTypeDeclaration ResolveTypeDeclaration(Interface iface)
        {
            if (!ParentProducer.IsEnabled(iface.BaseType))
                return (null);

            CodeTypeDeclaration type;
            if (_contracts.TryGetValue(iface, out type))
                return (type);

            // The service and proxy-service branches run the same steps. An interface that is
            // neither kind throws an internal exception.
            if (iface.IsService)
            {
                type = CreateServiceInterfaceTypeDeclaration(iface, (CodeTypeDeclaration)ParentProducer.AllTypes[iface.BaseType]);

                CodeTypeDeclaration setType = null;
                // The base type is cast to Entity, so it must be an entity. Its set's declaration
                // is taken from the parent producer's AllTypes, and set methods are added only
                // when that lookup gives a declaration.
                if (((Entity)iface.BaseType).Set != null)
                    setType = (CodeTypeDeclaration)ParentProducer.AllTypes[((Entity)iface.BaseType).Set];
                if (setType != null)
                {
                    AddServiceInterfaceSetTypeDeclaration(iface, setType);
                    type.UserData.Add("setMethodsAdded", null);
                }

                CheckDuplicateMembersNames(iface, type);

                CodeDomUtilities.EnsureAttribute(type, CreateServiceContractAttribute(iface.Entity), true);
            }
            else if (iface.IsProxyService)
            {
                type = CreateServiceInterfaceTypeDeclaration(iface, (CodeTypeDeclaration)ParentProducer.AllTypes[iface.BaseType]);

                CodeTypeDeclaration setType = null;
                if (((Entity)iface.BaseType).Set != null)
                    setType = (CodeTypeDeclaration)ParentProducer.AllTypes[((Entity)iface.BaseType).Set];
                if (setType != null)
                {
                    AddServiceInterfaceSetTypeDeclaration(iface, setType);
                    type.UserData.Add("setMethodsAdded", null);
                }

                CheckDuplicateMembersNames(iface, type);

                CodeDomUtilities.EnsureAttribute(type, CreateServiceContractAttribute(iface.Entity), true);
            }
            else
                throw new CodeFluentInternalException();
            
            // The declaration is cached only after it is fully decorated. Later calls, including
            // PublishService's lookup, see the finished contract.
            _contracts.Add(iface, type);

            return (type);
        }

        #region Entity Production

        /// <summary>
        /// Builds a unit holding one namespace with the entity's proxy class and appends it to
        /// Units before tagging it. ProduceUnits later writes it from the stored path. When the
        /// Producing event returns false, no unit is added.
        /// </summary>
        private void CreateProxyUnit(Entity entity, CodeTypeDeclaration entityType)
        {
            if (!RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.EntityProxyUnitProducing, entity, true)))
                return;

            var unit = new CodeCompileUnit();
            Units.Add(unit);

            UserData.SetBaseType(unit, entity);

            var proxyNS = AssemblyUtilities.GetNamespace(entity.ProxyClrFullTypeName);
            var proxyName = AssemblyUtilities.GetFullName(entity.ProxyClrFullTypeName);

            var @namespace = AddNamespace(proxyNS);
            var type = CreateProxyTypeDeclaration(entity, entityType);

            @namespace.Types.Add(type);
            unit.Namespaces.Add(@namespace);

            // The initial path comes from the proxy's full name under FullTargetDirectory, using
            // the project default namespace, plus FileExtension; GetTargetPath may then adjust it
            // for the entity.
            var path = BaseType.GetFilePath(Project.DefaultNamespace, proxyName, FullTargetDirectory) + FileExtension;
            path = GetTargetPath(entity, entity.Name, path);

            ServiceModelUserData.SetPath(unit, path);
            ServiceModelUserData.SetProxyType(type);

            CodeDomUtilities.EnsureAttribute(type, new CodeAttributeDeclaration(new CodeTypeReference(typeof(DataContractAttribute)),
                                                                                new CodeAttributeArgument("Namespace", new CodePrimitiveExpression(entity.NamespaceUrl))), true);

            RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.EntityProxyUnitProduced, type, false));
        }

        /// <summary>
        /// Mirrors the entity overload, but for a set: it calls GetTargetPath with an extra true
        /// argument and applies CollectionDataContract, whose ItemName is the item entity's name.
        /// </summary>
        private void CreateProxyUnit(Set set, CodeTypeDeclaration setType)
        {
            if (!RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.SetProxyUnitProducing, set, true)))
                return;

            var unit = new CodeCompileUnit();
            Units.Add(unit);

            UserData.SetBaseType(unit, set);

            var proxyNS = AssemblyUtilities.GetNamespace(set.ProxyClrFullTypeName);
            var proxyName = AssemblyUtilities.GetFullName(set.ProxyClrFullTypeName);

            var @namespace = AddNamespace(proxyNS);
            var type = CreateProxyTypeDeclaration(set, setType);

            @namespace.Types.Add(type);
            unit.Namespaces.Add(@namespace);

            var path = BaseType.GetFilePath(Project.DefaultNamespace, proxyName, FullTargetDirectory) + FileExtension;
            path = GetTargetPath(set, set.Name, path, true);

            ServiceModelUserData.SetPath(unit, path);
            ServiceModelUserData.SetProxyType(type);

            CodeDomUtilities.EnsureAttribute(type, new CodeAttributeDeclaration(new CodeTypeReference(typeof(CollectionDataContractAttribute)),
                                                                                   new CodeAttributeArgument("Namespace", new CodePrimitiveExpression(set.NamespaceUrl)),
                                                                                   new CodeAttributeArgument("ItemName", new CodePrimitiveExpression(set.ItemEntity.Name))), true);

            RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.SetProxyUnitProduced, type, false));
        }

        #endregion Entity Production

        #region Service Methods

        /// <summary>
        /// Works out the default for the "publishService" attribute. The default is true when the
        /// entity is service-enabled, has a service interface, and (when a ServiceProducer is
        /// found) its cached contract has at least one operation. For example, a service-enabled
        /// entity whose contract has no operation methods defaults to false. If no ServiceProducer
        /// is found, the first test alone decides. An explicit attribute on the element takes
        /// precedence.
        /// </summary>
        public static bool PublishService(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            var serviceEntity = Node.IsServiceEnabled(entity.Element) && entity.ServiceInterface != null;

            if (serviceEntity)
            {
                var serviceProducer = GetSubProducer<ServiceProducer>(entity.Project);

                if (serviceProducer != null)
                {
                    CodeTypeDeclaration type;
                    if (!serviceProducer._contracts.TryGetValue(entity.ServiceInterface, out type))
                        serviceEntity = false;
                    else
                        serviceEntity = HasOperations(type);
                }
            }

            return XmlUtilities.GetAttribute(entity.Element, "publishService", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", serviceEntity);
        }

        /// <summary>
        /// Returns true at the first method carrying OperationContractAttribute. Non-method members
        /// are ignored, and a type with no members gives false.
        /// </summary>
        public static bool HasOperations(CodeTypeDeclaration type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            foreach (CodeTypeMember ctm in type.Members)
            {
                var cmm = ctm as CodeMemberMethod;
                if (cmm != null)
                {
                    foreach (CodeAttributeDeclaration cad in cmm.CustomAttributes)
                    {
                        if (CodeDomUtilities.IsSame(typeof(OperationContractAttribute), cad.AttributeType))
                        {
                            return (true);
                        }
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Builds a unit that holds the contract returned by ResolveTypeDeclaration. Only non-proxy
        /// services also get the service interface and entity declaration tags, while every such
        /// unit gets the interface and path tags.
        /// </summary>
        private void CreateServiceInterfaceUnit(Interface serviceInterface, CodeTypeDeclaration entityType, string path)
        {
            if (!RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.ServiceInterfaceUnitProducing, serviceInterface, true)))
                return;

            var unit = new CodeCompileUnit();
            Units.Add(unit);

            var @namespace = AddNamespace(serviceInterface.Namespace);

            var type = ResolveTypeDeclaration(serviceInterface);
            @namespace.Types.Add(type);
            unit.Namespaces.Add(@namespace);

            if (!serviceInterface.IsProxyService)
            {
                ServiceModelUserData.SetServiceInterface(unit, serviceInterface);
                ServiceModelUserData.SetEntityDeclaration(unit, entityType);
            }

            ServiceModelUserData.SetInterface(unit, serviceInterface);
            ServiceModelUserData.SetPath(unit, path);

            RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.ServiceInterfaceUnitProduced, serviceInterface, false));

            // The ServiceContract attribute is removed only after ServiceInterfaceUnitProduced has
            // been raised, so handlers of that event still see it on a contract that has no
            // operations.
            if (!HasOperations(type))
            {
                CodeDomUtilities.RemoveAttribute(type, typeof(ServiceContractAttribute));
            }
        }

        #endregion Service Methods
    }
}
