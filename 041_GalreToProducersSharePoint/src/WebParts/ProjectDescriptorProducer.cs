/*
 * Generates the ProjectDescriptor type from a template for a WebPartsProducer. Unlike the web part
 * producers, its namespace is the project's default namespace plus the owner's web namespace
 * suffix. The template references SharePoint and Office runtime and producer types. When the owner
 * reaches the compilation-references step, this producer adds two MSBuild assemblies from the
 * running runtime's directory. Generation is bracketed by the owner's CodeDom production events,
 * and cancelling the first one stops it.
 */
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Producers.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers.Office;

namespace GalreTo.Producers.SharePoint.WebParts
{
    public class ProjectDescriptorProducer : SimpleTemplateProducer
    {
        public ProjectDescriptorProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // The cast returns null for a null base producer, a case the Raise methods guard.
                return (WebPartsProducer) base.Producer;
            }
        }

        protected override string DefaultNamespace
        {
            get
            {
                // Plain string concatenation with no separator added, so a default namespace
                // "MyApp" with suffix ".Web" gives "MyApp.Web".
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix;
            }
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "ProjectDescriptor";
            }
        }

        public override string TargetPath
        {
            get
            {
                // Looks up Camel(TargetName) + "TargetPath" on the owner's element. When Nullify
                // yields null, the path falls back to BaseType.GetFilePath over the base
                // namespace, type name, namespace and full target directory.
                var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m); 
            }
        }

        protected override Template CreateTemplate()
        {
            // Besides CodeDomBaseProducer, the template references EntityOptions, ListsPage and
            // ListProducer, so the generated code can use those types.
            var result = base.CreateTemplate();
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            result.AddReferenceDirective(typeof(GalreTo.Runtime.SharePoint.EntityOptions));
            result.AddReferenceDirective(typeof(GalreTo.Runtime.Office.SharePoint.Lists.ListsPage));
            result.AddReferenceDirective(typeof(GalreTo.Producers.Office.ListProducer));
            return result;
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            // The base handler runs first, so its own handling of every event type is kept before
            // the assemblies are added.
            base.OnProducerCodeDomProduction(sender, e);

            // Before compilation (when references are added) the MSBuild assemblies added, taken from the
            // running framework's runtime directory rather than a fixed path.
            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                // RuntimeEnvironment.GetRuntimeDirectory returns the install directory of the
                // common language runtime running this process.
                Producer.AddReferencedAssembly(System.IO.Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Microsoft.Build.Framework.dll"));
                Producer.AddReferencedAssembly(System.IO.Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Microsoft.Build.Utilities.dll"));
            }
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.WebPartProjectDescriptorProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // The result is the negation of Cancel, so a handler on the producing event can veto
            // generation.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            // The produced event is raised after generation and is not checked for cancellation.
            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.WebPartProjectDescriptorProduced, this, false));
        }
    }
}
