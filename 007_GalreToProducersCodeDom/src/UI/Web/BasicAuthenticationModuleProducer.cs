/*
 * Configures a template-based producer for a web security type. The namespace, type name, realm
 * and target path come from the producer's configuration element, under attribute names prefixed
 * with the camel-cased target name. During the reference-adding production event it adds the web
 * assemblies the generated code compiles against. The template gets namespace directives, and
 * production is bracketed by producing and produced events.
 */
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
    /// Produces the HTTP module that authenticates web requests with the basic scheme against the
    /// model's membership provider.
    /// </summary>
    public class BasicAuthenticationModuleProducer : SimpleTemplateProducer
    {
        public BasicAuthenticationModuleProducer(CodeDomBaseProducer producer)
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
                // The project namespace, the web suffix and ".Security" are concatenated; with
                // "Shop" and a ".Web" suffix the result is "Shop.Web.Security".
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix + ".Security";
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "BasicAuthenticationModule";
            }
        }

        /// <summary>
        /// Gets the realm sent with the authentication challenge; it defaults to the project
        /// default namespace.
        /// </summary>
        public virtual string Realm
        {
            get
            {
                // Realm is read from the attribute named after the camel-cased target name plus
                // "Realm"; when it is absent, the project default namespace is used.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "Realm", Producer.Project.DefaultNamespace), true);
            }
        }

        public override string TargetPath
        {
            get
            {
                string targetPath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                // With no configured path, the file path is derived from the namespace and type
                // name under the full target directory; a configured path is resolved through
                // GetFullRelativeDirectoryPath instead.
                if (targetPath == null)
                    return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);

                return Producer.GetFullRelativeDirectoryPath(targetPath);
            }
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            // The base handler runs first, so its own handling of the event precedes the
            // references added here.
            base.OnProducerCodeDomProduction(sender, e);

            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                // These references are added only for the AddCompilationReferences event, so the
                // module's System.Web, web runtime and configuration types resolve when compiled.
                Producer.AddReferencedAssembly("System.Web.dll");
                Producer.AddReferencedAssembly(CodeDomBaseProducer.GetRuntimeWebDllPath());
                Producer.AddReferencedAssembly("System.Configuration.dll");
            }
        }

        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();

            // Brings System.Web and System.Web.Security into scope for the template.
            template.AddNamespaceDirective(typeof(IHttpModule).Namespace);
            template.AddNamespaceDirective(typeof(Membership).Namespace);
            return template;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            // Without a producer no event can be raised, so production simply proceeds.
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.BasicAuthenticationModuleProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // A handler that sets Cancel on the event makes this return false, which stops
            // production.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.BasicAuthenticationModuleProduced, this));
        }
    }
}
