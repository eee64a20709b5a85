/*
 * Sets up template-based generation of the smart client's WPF main window, named MainWindow, in
 * the project's default namespace plus the smart client suffix. It resolves the output path from
 * an optional per-target directory attribute and adds a reference directive for
 * CodeDomBaseProducer to the template. When the code generator asks for compilation references, it
 * adds two MSBuild assemblies. Production is wrapped in Producing and Produced events, and a
 * handler can cancel through the Producing event.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.SmartClient.Resources;

namespace GalreTo.Producers.SmartClient.WPF
{
    public class MainWindowProducer : SimpleTemplateProducer
    {
        public MainWindowProducer(SmartClientProducer producer) : base(producer)
        {
        }

        public override bool IsWebType => false;

        protected override string DefaultTypeName => "MainWindow";

        public new SmartClientProducer Producer => (SmartClientProducer)base.Producer;

        protected override string DefaultNamespace => this.Producer.Project.DefaultNamespace + this.Producer.SmartClientNamespaceSuffix;

        public override string TargetPath
        {
            get
            {
                // Example: with no attribute named from the camel-cased target name plus
                // targetDirectory, the path comes from BaseType.GetFilePath under the producer's
                // full target directory. With the attribute, that value is resolved through
                // GetFullRelativeDirectoryPath.
                string targetDirectory = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(this.Producer.Element, ConvertUtilities.Camel(this.TargetName) + "targetDirectory", null), true);
                if (targetDirectory == null)
                    return BaseType.GetFilePath(this.Producer.TargetBaseNamespace, this.TypeName, string.Empty, this.Producer.FullTargetDirectory, null);

                return this.Producer.GetFullRelativeDirectoryPath(targetDirectory);
            }
        }

        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();
            template.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return template;
        }

        /// <summary>
        /// The base handling runs first, and this override only adds to it for the
        /// AddCompilationReferences event. Other event types pass through unchanged.
        /// </summary>
        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);
            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                // Both assemblies are taken from the directory of the running common language
                // runtime, not from the generated project's output.
                this.Producer.AddReferencedAssembly(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Microsoft.Build.Framework.dll"));
                this.Producer.AddReferencedAssembly(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "Microsoft.Build.Utilities.dll"));
            }
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            SmartClientProducer producer = this.Producer;
            if (null == producer)
                return true;

            // Returning the negation of Cancel lets any event handler veto generation of the main
            // window. A missing producer means nothing can veto it, so the method returns true.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.SmartClientMainWindowProducing, this, true);
            producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            SmartClientProducer producer = this.Producer;
            if (null == producer)
                return;

            // Fired after generation with false as the third argument; nothing is read back from
            // these args.
            producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SmartClientMainWindowProduced, this, false));
        }
    }
}
