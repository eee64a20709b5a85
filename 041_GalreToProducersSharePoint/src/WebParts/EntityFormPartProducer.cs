/*
 * Produces the EntityFormPart type from a template for a WebPartsProducer, placing it in that
 * producer's web parts namespace. An output path set on the owner's element wins over the computed
 * default. The owner's CodeDom production event fires before generation, where a handler can
 * cancel it, and again afterwards.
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
    public class EntityFormPartProducer : SimpleTemplateProducer
    {
        public EntityFormPartProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // A null base producer casts to null, and RaiseProducing and RaiseProduced guard
                // against that.
                return (WebPartsProducer) base.Producer;
            }
        }

        protected override string DefaultNamespace
        {
            get
            {
                return Producer.WebPartsNamespace;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "EntityFormPart";
            }
        }

        public override string TargetPath
        {
            get
            {
                // The attribute name is Camel(TargetName) with "TargetPath" appended. A value that
                // Nullify turns into null falls through to BaseType.GetFilePath with the owner's
                // base namespace and target directory.
                var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m);                
            }
        }

        protected override Template CreateTemplate()
        {
            var result = base.CreateTemplate();
            // The generated template also references CodeDomBaseProducer, in addition to what the
            // base template adds.
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return result;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            // Without an owning producer no event is raised and production is reported as allowed.
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityFormPartProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // False only when a handler set Cancel on the producing event.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityFormPartProduced, this, false));
        }

    }
}
