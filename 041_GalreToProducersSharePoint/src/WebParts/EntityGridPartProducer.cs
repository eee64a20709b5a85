/*
 * Emits the EntityGridPart type from a template as a child of a WebPartsProducer, in that
 * producer's web parts namespace. The file path is an override read from the owner's XML element,
 * or a default derived from namespace, type name and target directory. The owner is told through
 * its CodeDom production event before and after generation, and the first notification can be
 * cancelled.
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
    public class EntityGridPartProducer : SimpleTemplateProducer
    {
        public EntityGridPartProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // The cast yields null when the base producer is null, a case the Raise methods
                // handle.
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
                return "EntityGridPart";
            }
        }

        public override string TargetPath
        {
            get
            {
				// The override attribute is named Camel(TargetName) + "TargetPath". Only a
				// non-null result from Nullify is treated as a relative directory path and
				// resolved by the owner.
				var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m);                                
            }
        }

        protected override Template CreateTemplate()
        {
            var result = base.CreateTemplate();
            // Makes CodeDomBaseProducer available to the template through an extra reference
            // directive.
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return result;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            // With no owner there is no event to raise, so production simply goes ahead.
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityGridPartProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // The cancellable producing event decides the result: the return is true unless a
            // handler cancelled it.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityGridPartProduced, this, false));
        }

    }
}
