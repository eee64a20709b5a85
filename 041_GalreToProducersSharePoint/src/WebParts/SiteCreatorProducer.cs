/*
 * Produces the SiteCreator type from a template for a WebPartsProducer. Its namespace is the
 * project default namespace with the owner's web namespace suffix appended. The target path comes
 * from an optional attribute on the owner's element or from a default, and the owner's CodeDom
 * production event is raised before generation, where it can be cancelled, and after it.
 */
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Producers.CodeDom;
using System.Collections;
using System.Collections.Generic;
using GalreTo.Model.Common.Templating;

namespace GalreTo.Producers.SharePoint.WebParts
{
    public class SiteCreatorProducer : SimpleTemplateProducer
    {
        public SiteCreatorProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // A null base producer stays null through the cast, and the Raise methods check
                // for that.
                return (WebPartsProducer) base.Producer;
            }
        }

        protected override string DefaultNamespace
        {
            get
            {
                // Concatenation only; for example "Demo" with suffix ".Web" yields "Demo.Web".
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "SiteCreator";
            }
        }

        public override string TargetPath
        {
            get
            {
                // Reads the attribute named Camel(TargetName) + "TargetPath". A value that Nullify
                // makes null leads to the default path from BaseType.GetFilePath.
                var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m);
	
                
            }
        }

        protected override Template CreateTemplate()
        {
            var result = base.CreateTemplate();
            // Gives the template a reference to CodeDomBaseProducer in addition to the base
            // template's setup.
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return result;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.SiteCreatorTaskProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // False exactly when a handler cancelled the producing event.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SiteCreatorTaskProduced, this, false));
        }

    }
}
