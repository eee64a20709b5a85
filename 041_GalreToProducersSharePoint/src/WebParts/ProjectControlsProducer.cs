/*
 * Produces the ProjectControls type from a template within a WebPartsProducer, in that producer's
 * web parts namespace. A path attribute on the owner's element can redirect the output file;
 * without it a default path is computed. The owner's CodeDom production event is raised before
 * generation, where it can be cancelled, and again after it.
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
    public class ProjectControlsProducer : SimpleTemplateProducer
    {
        public ProjectControlsProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // The cast keeps a null base producer as null, which the Raise methods test before
                // raising anything.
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
                return "ProjectControls";
            }
        }

        public override string TargetPath
        {
            get
            {
                // The attribute name is derived as Camel(TargetName) plus "TargetPath". A null
                // result from Nullify means the default path built from namespace, type name and
                // the owner's full target directory is used.
                var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m);
            }
        }

        protected override Template CreateTemplate()
        {
            var result = base.CreateTemplate();
            // The extra reference directive makes CodeDomBaseProducer visible to the template.
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return result;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.ProjectControlsProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // True means proceed; a handler cancelling the producing event makes this false.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.ProjectControlsProduced, this, false));
        }

    }
}
