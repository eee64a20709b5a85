/*
 * Generates a profile provider class for the directory user entity from a simple template, in the
 * web namespace with a Profile suffix. Production requires three things, checked in order: a
 * directory user exists, it has a profile, and it defines a last-activity-date property. Each
 * missing piece raises an information event and skips production. Type names come from explicit
 * setters or from the model. The base type name, description and output path come from attributes
 * on the producer element. The membership provider producer is taken from the model producer
 * unless one is set.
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
    public class ProfileProviderProducer : SimpleTemplateProducer
    {
        private string _userTypeName;
        private string _userSetTypeName;
        /// <summary>
        /// When this is null, the property getter falls back to the model producer's membership
        /// provider producer.
        /// </summary>
        private MembershipProviderProducer _membershipProviderProducer;

        public ProfileProviderProducer(CodeDomBaseProducer producer)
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
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix + ".Profile";
            }
        }

        public virtual MembershipProviderProducer MembershipProviderProducer
        {
            get
            {
                // The fallback is looked up on each read and never stored. With no model producer
                // and no value set, the getter returns null.
                if (_membershipProviderProducer == null && Producer.ModelProducer != null)
                    return Producer.ModelProducer.MembershipProviderProducer;

                return _membershipProviderProducer;
            }
            set
            {
                _membershipProviderProducer = value;
            }
        }

        public virtual string UserTypeName
        {
            get
            {
                // Without an override, this reads Producer.Project.DirectoryUser; Produce
                // guarantees that entity is present before generation.
                return _userTypeName ?? Producer.Project.DirectoryUser.ClrFullTypeName;
            }
            set
            {
                _userTypeName = value;
            }
        }

        public virtual string UserSetTypeName
        {
            get
            {
                // Falls back to the directory user's set type, which has the same requirement that
                // DirectoryUser is present.
                return _userSetTypeName ?? Producer.Project.DirectoryUser.SetClrFullTypeName;
            }
            set
            {
                _userSetTypeName = value;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "ProfileProvider";
            }
        }

        public virtual string BaseTypeName
        {
            get
            {
                // The attribute is the camel-cased TargetName plus BaseTypeName. When the
                // attribute is absent, it defaults to the full name of
                // System.Web.Profile.ProfileProvider, and the result then passes through Nullify.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "BaseTypeName", typeof(ProfileProvider).FullName), true);
            }
        }

        public virtual string Description
        {
            get
            {
                // The description attribute defaults to the project's default namespace.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "Description", Producer.Project.DefaultNamespace), true);
            }
        }

        public override string TargetPath
        {
            get
            {
                string targetPath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (targetPath == null)
                    return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);

                return Producer.GetFullRelativeDirectoryPath(targetPath);
            }
        }

        public override string Produce(bool addFile)
        {
            if (Producer.Project.DirectoryUser == null)
            {
                Producer.RaiseProduction(this, ProductionEventArgs.CreateInformationEvent(this.GetType().FullName + ": No directoryUser entity. Skip production."));
                return null;
            }

            // The order matters: this check and the next one read DirectoryUser, which the
            // previous check has proved non-null.
            if (!Producer.Project.DirectoryUser.HasProfile)
            {
                Producer.RaiseProduction(this, ProductionEventArgs.CreateInformationEvent(this.GetType().FullName + ": DirectoryUser entity has no profile defined. Skip production."));
                return null;
            }

            // Without a last-activity-date property the provider is not generated. This is
            // reported as information and null is returned.
            if (Producer.Project.DirectoryUser.LastActivityDateProperty == null)
            {
                Producer.RaiseProduction(this, ProductionEventArgs.CreateInformationEvent(this.GetType().FullName + ": DirectoryUser entity has no LastActivityDateProperty defined. Skip production."));
                return null;
            }

            return base.Produce(addFile);
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);

            // The web, runtime web and configuration assemblies are added only while compilation
            // references are gathered.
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

            // Adds a using directive for System.Web.Profile to the base template.
            template.AddNamespaceDirective(typeof(ProfileProvider).Namespace);
            return template;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            // Setting Cancel in a handler makes this return false.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.ProfileProviderProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.ProfileProviderProduced, this));
        }
    }
}
