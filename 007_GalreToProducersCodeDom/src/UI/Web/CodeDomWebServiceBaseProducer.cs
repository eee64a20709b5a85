using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web.Services;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Base class of the producers of ASP.NET web services: one service type (<see cref="OneType"/>)
    /// in one unit that derived producers fill, written with its .asmx file, compiled and deployed
    /// into the web site's bin directory.
    /// </summary>
    public abstract class CodeDomWebServiceBaseProducer : CodeDomWebBaseProducer
    {
        private CodeTypeDeclaration _oneType;
        private string _webRuntimeAssemblyPath;

        /// <summary>
        /// Gets the service type every derived producer adds its web methods to.
        /// </summary>
        [Browsable(false)]
        public CodeTypeDeclaration OneType
        {
            get
            {
                return _oneType;
            }
        }

        /// <summary>
        /// Gets the base type of <see cref="OneType"/>.
        /// </summary>
        protected virtual string OneTypeBaseTypeName
        {
            get
            {
                return typeof(WebService).FullName;
            }
        }

        /// <summary>
        /// Gets the namespace of the service type; {0} is replaced by the project default namespace.
        /// </summary>
        [Browsable(false)]
        public virtual string DefaultNamespace
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "defaultNamespace", "{0}.Web.Services");
            }
        }

        /// <summary>
        /// Gets the name of the service type.
        /// </summary>
        [Browsable(false)]
        public virtual string DefaultTypeName
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "defaultTypeName", "Service");
            }
        }

        /// <summary>
        /// Gets the name of the .asmx file that publishes the service type, or null for none.
        /// </summary>
        [Browsable(false)]
        public virtual string AsmxFile
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "asmxFile", "service.asmx"), true);
            }
        }

        /// <summary>
        /// Gets the name format of the web services; {0} is replaced by the project default
        /// namespace, or by the entity type name for a per-entity service.
        /// </summary>
        [Browsable(false)]
        public virtual string WebServiceName
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "webServiceName", "{0}.Web.Service");
            }
        }

        /// <summary>
        /// Gets the XML namespace of the web services.
        /// </summary>
        [Browsable(false)]
        public virtual string WebServiceNamespaceUri
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "webServiceNamespaceUri", "http://tempuri.org/");
            }
        }

        /// <summary>
        /// Gets the description of the web services, or null.
        /// </summary>
        [Browsable(false)]
        public virtual string WebServiceDescription
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "webServiceDescription", (string)null), true);
            }
        }

        /// <summary>
        /// Gets the name of the type the service returns user information with, or null to
        /// produce none.
        /// </summary>
        [Browsable(false)]
        public virtual string UserInfoTypeName
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "userInfoTypeName", (string)null), true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="Guid"/> parameters and keys are exchanged as
        /// strings, for clients without a Guid type.
        /// </summary>
        [Browsable(false)]
        public virtual bool MustReplaceGuidsByStrings
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "replaceGuidsByStrings", false);
            }
        }

        /// <summary>
        /// Gets the suffix of the web methods that take an entity key.
        /// </summary>
        [Browsable(false)]
        public virtual string ByKeySuffix
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "byKeySuffix", "ByKey");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the per-entity service types are partial.
        /// </summary>
        [Browsable(false)]
        public virtual bool IsPerEntityTypePartial
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "perEntityTypePartial", true);
            }
        }

        /// <summary>
        /// Gets the path of the web runtime assembly the services reference.
        /// </summary>
        [Browsable(false)]
        public virtual string WebRuntimeAssemblyFilePath
        {
            get
            {
                if (_webRuntimeAssemblyPath == null)
                {
                    _webRuntimeAssemblyPath = XmlUtilities.GetAttribute(Element, "webRuntimeAssemblyFilePath", GetRuntimeWebDllPath());
                }
                return _webRuntimeAssemblyPath;
            }
        }

        /// <summary>
        /// Gets the directory the web service is deployed to: the "webServicePhysicalPath" attribute
        /// (relative to the model directory), else the target directory.
        /// </summary>
        [Browsable(false)]
        public virtual string WebServicePhysicalPath
        {
            get
            {
                string path = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "webServicePhysicalPath", (string)null), true);
                return path != null ? GetFullRelativeDirectoryPath(path) : FullTargetDirectory;
            }
        }

        /// <summary>
        /// Gets the name of the web server virtual root of the service; {0} is replaced by the
        /// project default namespace ("{0}Services" by default).
        /// </summary>
        [Browsable(false)]
        public virtual string WebServiceVirtualRootName
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, XmlUtilities.GetAttribute(Element, "webServiceVirtualRootName", "{0}Services"), Project.DefaultNamespace);
            }
        }

        /// <summary>
        /// Gets the web server path the virtual root is created under, in IIS moniker syntax.
        /// </summary>
        [Browsable(false)]
        public virtual string WebServiceVirtualRootPath
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "webVirtualRootPath", (string)null), true) ?? "IIS://localhost/W3SVC/1/ROOT";
            }
        }

        /// <summary>
        /// Gets the process mode of the virtual root.
        /// </summary>
        [Browsable(false)]
        public virtual InprocFlag WebServiceInprocFlag
        {
            get
            {
                return XmlUtilities.GetAttribute<InprocFlag>(Element, "webServiceInprocFlag", InprocFlag.InProcess);
            }
        }

        /// <summary>
        /// Marks a service type as a web service of the given name and description.
        /// </summary>
        /// <param name="type">The service type.</param>
        /// <param name="name">The service name.</param>
        /// <param name="description">The description, or null.</param>
        public virtual void AddDocumentation(CodeTypeDeclaration type, string name, string description)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            CodeAttributeDeclaration attribute = new CodeAttributeDeclaration(new CodeTypeReference(typeof(WebServiceAttribute)));
            attribute.Arguments.Add(new CodeAttributeArgument("Namespace", new CodePrimitiveExpression(WebServiceNamespaceUri)));
            if (name != null)
            {
                attribute.Arguments.Add(new CodeAttributeArgument("Name", new CodePrimitiveExpression(name)));
            }
            if (description != null)
            {
                attribute.Arguments.Add(new CodeAttributeArgument("Description", new CodePrimitiveExpression(description)));
                type.Comments.Add(new CodeCommentStatement("<summary>", true));
                type.Comments.Add(new CodeCommentStatement(description, true));
                type.Comments.Add(new CodeCommentStatement("</summary>", true));
            }
            type.CustomAttributes.Add(attribute);
        }

        /// <summary>
        /// Fills the service unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="ns">The namespace that holds <see cref="OneType"/>.</param>
        protected abstract void Produce(CodeCompileUnit unit, CodeNamespace ns);

        /// <summary>
        /// Produces the service: the unit derived producers fill is written with the .asmx file,
        /// then compiled and deployed as configured.
        /// </summary>
        public override void Produce()
        {
            base.Produce();
            RaiseParameterValue("DefaultNamespace", DefaultNamespace);
            RaiseParameterValue("DefaultTypeName", DefaultTypeName);
            RaiseParameterValue("AsmxFile", AsmxFile);
            if (MustSkipProduction)
            {
                return;
            }

            CodeCompileUnit unit = new CodeCompileUnit();
            CodeNamespace ns = AddNamespace(string.Format(CultureInfo.CurrentCulture, DefaultNamespace, Project.DefaultNamespace));
            unit.Namespaces.Add(ns);

            _oneType = new CodeTypeDeclaration(DefaultTypeName);
            _oneType.IsPartial = true;
            _oneType.TypeAttributes = TypeAttributes.Public;
            _oneType.BaseTypes.Add(OneTypeBaseTypeName);
            Helpers.AddGeneratedCodeAttribute(_oneType, ProductionFlags);
            AddSignature(_oneType);
            AddDocumentation(_oneType, string.Format(CultureInfo.CurrentCulture, WebServiceName, Project.DefaultNamespace), WebServiceDescription);
            ns.Types.Add(_oneType);
            UserData.SetNamespace(_oneType, ns);
            AddType(ns.Name + "." + _oneType.Name, _oneType);

            Produce(unit, ns);

            string path = BaseType.GetFilePath(TargetBaseNamespace, _oneType.Name, ns.Name, FullTargetDirectory, null) + FileExtension;
            WriteUnit(unit, path);
            WriteAsmxFile(ns.Name + "." + _oneType.Name);

            AddCompilationReferences();
            CompileAssembly();
            if (MustDeploy)
            {
                DeployWebService();
            }
        }

        private void WriteUnit(CodeCompileUnit unit, string path)
        {
            using (GeneratedFile file = new GeneratedFile(Project, path))
            {
                if (file.HasBeenChanged && (ProductionFlags & ProductionFlags.Overwrite) != ProductionFlags.Overwrite)
                {
                    RaiseProduction(this, file.CreateFileSkipEvent("File has been changed and ProductionFlags.Overwrite is not set."));
                }
                else
                {
                    RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "WebService"));
                    file.Open(this, OutputEncoding);
                    CodeDomProvider.GenerateCodeFromCompileUnit(unit, new IndentedTextWriter(file.Writer), CodeGeneratorOptions);
                }
            }
            AddFileName(path);
            AddToGeneratedFiles(path);
        }

        private void WriteAsmxFile(string typeFullName)
        {
            string asmxFile = AsmxFile;
            if (asmxFile == null)
            {
                return;
            }

            string path = Path.Combine(FullTargetDirectory, asmxFile);
            string language = LanguageCode == GalreTo.Model.Code.LanguageCode.VisualBasic ? "VB" : "C#";
            string assemblyName = Path.GetFileNameWithoutExtension(OutputName);
            using (GeneratedFile file = new GeneratedFile(Project, path))
            {
                if (file.HasBeenChanged && (ProductionFlags & ProductionFlags.Overwrite) != ProductionFlags.Overwrite)
                {
                    RaiseProduction(this, file.CreateFileSkipEvent("File has been changed and ProductionFlags.Overwrite is not set."));
                    return;
                }
                RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "WebServiceFile"));
                file.Open(this, OutputEncoding);
                file.Writer.WriteLine("<%@ WebService Language=\"" + language + "\" Class=\"" + typeFullName + ", " + assemblyName + "\" %>");
            }
            AddToGeneratedFiles(path);
        }

        /// <summary>
        /// Adds the web and web services assemblies to the compilation references.
        /// </summary>
        /// <returns><c>false</c> if a handler cancelled the step; otherwise, <c>true</c>.</returns>
        protected override bool AddCompilationReferences()
        {
            if (!base.AddCompilationReferences())
            {
                return false;
            }

            AddReferencedAssembly("System.Web.dll");
            AddReferencedAssembly("System.Web.Services.dll");
            AddReferencedAssembly(WebRuntimeAssemblyFilePath);
            return true;
        }

        /// <summary>
        /// Deploys the service: the .asmx file to the physical path when that is not the target
        /// directory, the virtual root on an IIS web site when asked, and the compiled service with
        /// the assemblies it needs into the bin directory.
        /// </summary>
        protected virtual void DeployWebService()
        {
            string physicalPath = WebServicePhysicalPath;
            if (!string.Equals(Path.GetFullPath(physicalPath), Path.GetFullPath(FullTargetDirectory), StringComparison.OrdinalIgnoreCase) && AsmxFile != null)
            {
                CreateDirectory(physicalPath, this);
                FileOverwrite(Path.Combine(FullTargetDirectory, AsmxFile), Path.Combine(physicalPath, AsmxFile), this);
            }
            if (MustCreateVirtualRoot && IsIISWebSiteType(TargetWebSiteType))
            {
                CreateVRoot(Producer, this, Producer.Name, physicalPath, WebServiceInprocFlag, WebServiceVirtualRootPath, WebServiceVirtualRootName);
            }

            string bin = Path.Combine(physicalPath, "bin");
            if (MustCompile)
            {
                CopyAssemblyFile(OutputName, bin);
            }
            CopyAssemblyFile(RuntimeAssemblyPath, bin);
            CopyAssemblyFile(WebRuntimeAssemblyFilePath, bin);
            DoCopyModelFiles(bin);
        }

        /// <summary>
        /// Resets the cached configuration.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            _oneType = null;
            _webRuntimeAssemblyPath = null;
        }
    }
}
