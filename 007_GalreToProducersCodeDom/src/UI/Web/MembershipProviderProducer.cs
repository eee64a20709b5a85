/*
 * Generates the source of an ASP.NET membership provider from a template, built around the model's
 * directory user entity. Production is skipped with an information event when the project has no
 * directory user. Otherwise the base template production runs, bracketed by a producing event that
 * handlers can cancel and a produced event. Base type, description and target path come from
 * attributes on the producer element, each named with the camel-cased TargetName as prefix, and
 * the compilation references are added when the producer asks for them.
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
    /// Produces the ASP.NET membership provider over the model's directory user entity.
    /// </summary>
    public class MembershipProviderProducer : SimpleTemplateProducer
    {
        /// <summary>
        /// Explicit overrides of the user and user set type names; while null, the getters fall
        /// back to the directory user entity's names.
        /// </summary>
        private string _userTypeName;
        private string _userSetTypeName;

        public MembershipProviderProducer(CodeDomBaseProducer producer)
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

        protected override string DefaultTypeName
        {
            get
            {
                return "MembershipProvider";
            }
        }

        public virtual string UserTypeName
        {
            get
            {
                // Falls back to the directory user entity; Produce checks that it exists.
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
                return _userSetTypeName ?? Producer.Project.DirectoryUser.SetClrFullTypeName;
            }
            set
            {
                _userSetTypeName = value;
            }
        }

        public virtual string BaseTypeName
        {
            get
            {
                // Base class defaults to System.Web.Security.MembershipProvider; a blank attribute
                // gives null.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "BaseTypeName", typeof(MembershipProvider).FullName), true);
            }
        }

        public virtual string Description
        {
            get
            {
                // A missing attribute defaults to the project's default namespace, while a blank
                // one gives null.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "Description", Producer.Project.DefaultNamespace), true);
            }
        }

        public override string TargetPath
        {
            get
            {
                // A missing or blank attribute gives null and selects the default path, built from
                // the type name and namespace under the full target directory; any other value is
                // resolved as a directory path relative to the producer.
                string targetPath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (targetPath == null)
                    return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);

                return Producer.GetFullRelativeDirectoryPath(targetPath);
            }
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);

            // References are added only at the AddCompilationReferences step; other event types
            // get only the base handling.
            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                Producer.AddReferencedAssembly("System.Web.dll");
                Producer.AddReferencedAssembly(CodeDomBaseProducer.GetRuntimeWebDllPath());
                Producer.AddReferencedAssembly("System.Configuration.dll");
            }
        }

        public override string Produce(bool addFile)
        {
            // Skips with an information event when the model has no directory user entity.
            if (Producer.Project.DirectoryUser == null)
            {
                Producer.RaiseProduction(this, ProductionEventArgs.CreateInformationEvent(this.GetType().FullName + ": No directoryUser entity. Skip production."));
                // Returns null without calling the base production, so no template is run for a
                // model without a directory user.
                return null;
            }

            return base.Produce(addFile);
        }

        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();

            // Brings System.Web.Security into scope so the template can name MembershipProvider
            // without qualification.
            template.AddNamespaceDirective(typeof(MembershipProvider).Namespace);
            return template;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            // Without a producer there is nothing to notify, so production always goes ahead.
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.MembershipProviderProducing, this, true);
            // Handlers run synchronously here; if any of them sets Cancel, false is returned and
            // production stops.
            Producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            // With no producer the produced notification is skipped, matching RaiseProducing.
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.MembershipProviderProduced, this));
        }
    }
}
