using System.CodeDom;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using System.Collections;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Security;
using System.Web;
using System.Web.UI;
using System.Web.Security;
using System.Web.Profile;
using GalreTo.Runtime.Web.UI.WebControls;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Produces the HTTP handler of a web application: it serves the binary large objects of the
    /// model's entities.
    /// </summary>
    public class HttpHandlerProducer : SimpleTemplateProducer
    {
        public HttpHandlerProducer(CodeDomBaseProducer producer)
            : base(producer)
        {
        }

        public override bool IsWebType
        {
            get
            {
                return true;
            }
        }

        protected override string DefaultNamespace
        {
            get
            {
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "HttpHandler";
            }
        }

        /// <summary>
        /// Gets the namespace of the handler type.
        /// </summary>
        public virtual string HttpHandlerNamespace
        {
            get
            {
                return Namespace;
            }
        }

        /// <summary>
        /// Gets the name of the handler type.
        /// </summary>
        public virtual string HttpHandlerTypeName
        {
            get
            {
                return TypeName;
            }
        }

        /// <summary>
        /// Gets the assembly-qualified name of the handler type, as a web configuration names it.
        /// </summary>
        public virtual string HttpHandlerFullTypeName
        {
            get
            {
                CodeDomProducer modelProducer = Producer as CodeDomProducer;
                string assemblyName = modelProducer != null ? modelProducer.HttpHandlerAssemblyName : System.IO.Path.GetFileNameWithoutExtension(Producer.OutputName);
                return HttpHandlerNamespace + "." + HttpHandlerTypeName + ", " + assemblyName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the handler is needed: by default when an entity of the
        /// model has binary large object properties; the "produceHttpHandler" attribute decides
        /// otherwise.
        /// </summary>
        public virtual bool MustProduceHttpHandler
        {
            get
            {
                bool defaultValue = false;
                foreach (Entity entity in Producer.Project.Entities)
                {
                    if (entity.HasBinaryLargeObjectProperties)
                    {
                        defaultValue = true;
                        break;
                    }
                }
                return XmlUtilities.GetAttribute(Producer.Element, "produceHttpHandler", defaultValue);
            }
        }

        public override string TargetPath
        {
            get
            {
                // A blank "...TargetPath" counts as unset and the default file path is used.
                string targetPath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (targetPath == null)
                    return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);

                return Producer.GetFullRelativeDirectoryPath(targetPath);
            }
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);

            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                Producer.AddReferencedAssembly("System.Web.dll");
                Producer.AddReferencedAssembly(CodeDomBaseProducer.GetRuntimeWebDllPath());
                Producer.AddReferencedAssembly("System.Configuration.dll");
            }
        }

        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();

            // Brings System.Web into scope for the template.
            template.AddNamespaceDirective(typeof(IHttpHandler).Namespace);
            return template;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            // The CodeDom production events have no handler step: nothing can cancel it.
            return true;
        }

        protected override void RaiseProduced()
        {
        }
    }
}
