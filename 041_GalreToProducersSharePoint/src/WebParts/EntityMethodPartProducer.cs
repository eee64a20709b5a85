/*
 * Builds the EntityMethodPart type from a template for a WebPartsProducer, by default in its web
 * parts namespace. The output location comes from an optional per-producer attribute on the
 * owner's element, or else from a default file path. It raises the owner's CodeDom production
 * event before and after generation, and only the first of those events can cancel the work.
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
    public class EntityMethodPartProducer : SimpleTemplateProducer
    {
        public EntityMethodPartProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // The cast passes a null base producer through as null, which both Raise overrides
                // check.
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
                return "EntityMethodPart";
            }
        }

        public override string TargetPath
        {
            get
            {
                // Looks up Camel(TargetName) + "TargetPath" on the owner's element. A missing or
                // Nullify-emptied value selects the computed default path instead of the
                // owner-resolved relative one.
                var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m);                
            }
        }

        protected override Template CreateTemplate()
        {
            var result = base.CreateTemplate();
            // Adds a CodeDomBaseProducer reference directive to the base template.
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return result;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityMethodPartProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // Cancel set by any handler flips the result to false; otherwise it is true.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityMethodPartProduced, this, false));
        }

    }
}
