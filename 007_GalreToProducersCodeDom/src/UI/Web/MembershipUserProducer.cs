/*
 * Generates the membership user class for the project's directory user entity from a simple
 * template, in the web namespace with a Security suffix. When the project defines no directory
 * user, production is skipped and an information event is raised. The template imports the
 * namespace of MembershipUser so the generated code can refer to it. Like the other template
 * producers here, it adds the web and configuration references when compilation references are
 * gathered, and raises cancellable producing and produced events.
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
    public class MembershipUserProducer : SimpleTemplateProducer
    {
        /// <summary>
        /// Explicit override for the user type name; while null, UserTypeName uses the directory
        /// user entity's full CLR type name.
        /// </summary>
        private string _userTypeName;

        public MembershipUserProducer(CodeDomBaseProducer producer)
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
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix + ".Security";
            }
        }

        public virtual string UserTypeName
        {
            get
            {
                // Without an override, this reads Producer.Project.DirectoryUser, so that entity
                // must exist; Produce checks for it before generating anything.
                return _userTypeName ?? Producer.Project.DirectoryUser.ClrFullTypeName;
            }
            set
            {
                _userTypeName = value;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "MembershipUser";
            }
        }

        public override string TargetPath
        {
            get
            {
                // Reads the attribute named by the camel-cased TargetName plus TargetPath. A null
                // result after Nullify selects the path derived from namespace and type name.
                string targetPath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (targetPath == null)
                    return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);

                return Producer.GetFullRelativeDirectoryPath(targetPath);
            }
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);

            // The references are added only in the AddCompilationReferences phase, after the base
            // handler has run.
            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                Producer.AddReferencedAssembly("System.Web.dll");
                Producer.AddReferencedAssembly(CodeDomBaseProducer.GetRuntimeWebDllPath());
                Producer.AddReferencedAssembly("System.Configuration.dll");
            }
        }

        public override string Produce(bool addFile)
        {
            // Checked before base.Produce, so nothing is generated. Null is returned instead of a
            // path, and the skip is reported as an information event rather than an error.
            if (Producer.Project.DirectoryUser == null)
            {
                Producer.RaiseProduction(this, ProductionEventArgs.CreateInformationEvent(this.GetType().FullName + ": No directoryUser entity. Skip production."));
                return null;
            }

            return base.Produce(addFile);
        }

        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();   

            // Adds a using directive for System.Web.Security on top of whatever the base template
            // sets up.
            template.AddNamespaceDirective(typeof(MembershipUser).Namespace);
            return template;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            // A handler that sets Cancel on this event makes the method return false.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.MembershipUserProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            // No producer means there is no event to raise.
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.MembershipUserProduced, this));
        }
    }
}
