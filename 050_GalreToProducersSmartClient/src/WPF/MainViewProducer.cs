/*
 * Sets up template-based generation of the smart client's WPF main view. It names the generated
 * type MainView and places it in the project's default namespace plus the smart client suffix. It
 * works out the output path and adds a reference directive to the template. Production is wrapped
 * in Producing and Produced events raised through the owning SmartClientProducer, and the
 * Producing event can cancel it.
 */
using System.Collections;
using System.Collections.Generic;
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
    public class MainViewProducer : SimpleTemplateProducer
    {
        public MainViewProducer(SmartClientProducer producer) : base(producer)
        {
        }

        public override bool IsWebType => false;

        protected override string DefaultTypeName => "MainView";

        /// <summary>
        /// Casts the base producer to SmartClientProducer. A null base gives null, which the Raise
        /// methods check for, while a producer of any other type makes this cast throw.
        /// </summary>
        public new SmartClientProducer Producer => (SmartClientProducer)base.Producer;

        protected override string DefaultNamespace => this.Producer.Project.DefaultNamespace + this.Producer.SmartClientNamespaceSuffix;

        public override string TargetPath
        {
            get
            {
                // An override directory is read from the producer's XML element, under an
                // attribute named from the camel-cased target name followed by targetDirectory.
                // When that yields null, the path is built from the target base namespace, type
                // name and full target directory.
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

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            SmartClientProducer producer = this.Producer;
            if (null == producer)
                return true;

            // A handler that sets Cancel on these args makes this return false, which stops the
            // view from being produced. With no producer, production goes ahead.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.SmartClientMainViewProducing, this, true);
            producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            SmartClientProducer producer = this.Producer;
            if (null == producer)
                return;

            // The outcome of this notification is ignored, and its args are built with false where
            // Producing passes true.
            producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SmartClientMainViewProduced, this, false));
        }
    }
}
