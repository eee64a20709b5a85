/*
 * Produces the VirtualControlProvider type from a template for a WebPartsProducer. It is placed in
 * the project default namespace followed by the owner's web namespace suffix. A path attribute on
 * the owner's element overrides the default output file location. Generation is framed by the
 * owner's CodeDom production events, of which only the first can be cancelled.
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
    public class VirtualControlProviderProducer : SimpleTemplateProducer
    {
        public VirtualControlProviderProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // When the base producer is null, so is this cast; both Raise methods test for it.
                return (WebPartsProducer) base.Producer;
            }
        }

        protected override string DefaultNamespace
        {
            get
            {
                // Joins the two strings directly, so "App" plus suffix ".Web" becomes "App.Web".
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "VirtualControlProvider";
            }
        }

        public override string TargetPath
        {
            get
            {
                // The override is looked up under Camel(TargetName) + "TargetPath". A Nullify
                // result of null selects the computed default file path instead of the
                // owner-resolved relative path.
                var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m);

                
            }
        }

        protected override Template CreateTemplate()
        {
            var result = base.CreateTemplate();
            // The template gains a reference directive for CodeDomBaseProducer.
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return result;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.VirtualControlProviderProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // Returns true unless a handler set Cancel, in which case it returns false.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            // Raised after generation; the arguments for this event are built with false where the
            // producing event passes true.
            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.VirtualControlProviderProduced, this, false));
        }

    }
}
