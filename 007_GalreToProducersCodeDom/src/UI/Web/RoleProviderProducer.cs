/*
 * Generates a role provider class from a simple template, in the web namespace with a Security
 * suffix. It links the directory user, role and optional user-role entities through type names
 * that can be overridden or taken from the model. Produce requires only the directory role entity;
 * when it is missing, an information event is raised and production is skipped. The base type
 * name, description and output path come from attributes on the producer element. Web and
 * configuration references are added when compilation references are gathered, and producing and
 * produced events let listeners cancel or react.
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
    public class RoleProviderProducer : SimpleTemplateProducer
    {
        /// <summary>
        /// Each of these six fields overrides the matching type name property. A null field means
        /// the name comes from the project's directory user, role or user-role entity.
        /// </summary>
        private string _userTypeName;
        private string _userSetTypeName;
        private string _roleTypeName;
        private string _roleSetTypeName;
        private string _userRoleTypeName;
        private string _userRoleSetTypeName;

        public RoleProviderProducer(CodeDomBaseProducer producer)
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
                // Produce checks only DirectoryRole, so reading this without an override requires
                // DirectoryUser to be set on the project.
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
                // The set type name has the same requirement that DirectoryUser be present when no
                // override is given.
                return _userSetTypeName ?? Producer.Project.DirectoryUser.SetClrFullTypeName;
            }
            set
            {
                _userSetTypeName = value;
            }
        }

        public virtual string RoleTypeName
        {
            get
            {
                // Without an override, this uses the directory role entity, which Produce ensures
                // exists before generation.
                return _roleTypeName ?? Producer.Project.DirectoryRole.ClrFullTypeName;
            }
            set
            {
                _roleTypeName = value;
            }
        }

        public virtual string RoleSetTypeName
        {
            get
            {
                return _roleSetTypeName ?? Producer.Project.DirectoryRole.SetClrFullTypeName;
            }
            set
            {
                _roleSetTypeName = value;
            }
        }

        public virtual string UserRoleTypeName
        {
            get
            {
                // The user-role entity is optional. With neither an override nor a
                // DirectoryUserRole, this returns null instead of throwing.
                if (_userRoleTypeName == null && Producer.Project.DirectoryUserRole != null)
                    return Producer.Project.DirectoryUserRole.ClrFullTypeName ;

                return _userRoleTypeName;
            }
            set
            {
                _userRoleTypeName = value;
            }
        }

        public virtual string UserRoleSetTypeName
        {
            get
            {
                // Same rule for the set type: with no override and no user-role entity, the result
                // is null.
                if (_userRoleSetTypeName == null && Producer.Project.DirectoryUserRole != null)
                    return Producer.Project.DirectoryUserRole.SetClrFullTypeName;
 
                return _userRoleSetTypeName;
            }
            set
            {
                _userRoleSetTypeName = value;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "RoleProvider";
            }
        }

        public virtual string BaseTypeName
        {
            get
            {
                // Defaults to the full name of System.Web.Security.RoleProvider when the
                // camel-cased TargetName plus BaseTypeName attribute is absent.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "BaseTypeName", typeof(RoleProvider).FullName), true);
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
                // A null value after Nullify selects the path derived from namespace and type
                // name; otherwise the configured path is resolved relative to the producer.
                string targetPath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (targetPath == null)
                    return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);

                return Producer.GetFullRelativeDirectoryPath(targetPath);
            }
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);

            // The references are added only in the AddCompilationReferences phase.
            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                Producer.AddReferencedAssembly("System.Web.dll");
                Producer.AddReferencedAssembly(CodeDomBaseProducer.GetRuntimeWebDllPath());
                Producer.AddReferencedAssembly("System.Configuration.dll");
            }
        }

        public override string Produce(bool addFile)
        {
            // Only the role entity is required here. Returning null means nothing is generated,
            // and the skip is reported as an information event.
            if (Producer.Project.DirectoryRole == null)
            {
                Producer.RaiseProduction(this, ProductionEventArgs.CreateInformationEvent(this.GetType().FullName + ": No directoryRole entity. Skip production."));
                return null;
            }

            return base.Produce(addFile);
        }

        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();   

            // Adds a using directive for System.Web.Security, the namespace of RoleProvider.
            template.AddNamespaceDirective(typeof(RoleProvider).Namespace);
            return template;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            // Returns false when any handler sets Cancel on this event.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.RoleProviderProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            // No producer, so there is no produced event to raise.
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.RoleProviderProduced, this));
        }
    }
}
