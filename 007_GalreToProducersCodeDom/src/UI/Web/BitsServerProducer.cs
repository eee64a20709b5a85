/*
 * Generates a web-side BitsServer type from a simple template and places it under the project's
 * default namespace plus the web namespace suffix. The class hooks the shared CodeDom production
 * events. When compilation references are gathered, it adds the web and configuration assemblies.
 * Around production it raises its own producing and produced events, so listeners can cancel the
 * run or react to it. The output path comes from an optional attribute on the producer element and
 * otherwise from a path built from the namespace and type name.
 */
using System;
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
using GalreTo.Producers;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    public class BitsServerProducer : SimpleTemplateProducer
    {
        public BitsServerProducer(CodeDomBaseProducer producer)
            : base(producer)
        {
        }

        protected override string DefaultNamespace
        {
            get
            {
                return Producer.Project.DefaultNamespace + Producer.WebNamespaceSuffix;
            }
        }

        public override bool IsWebType
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a per-store type name by appending DefaultTypeName to the store name and passing
        /// the result through GetValidIdentifier. For example, a store named Sales gives
        /// SalesBitsServer when that is already a valid identifier. A null store throws
        /// ArgumentNullException.
        /// </summary>
        public string GetTypeName(Store store)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            return ConvertUtilities.GetValidIdentifier(store.Name + DefaultTypeName);
        }

        protected override string DefaultTypeName
        {
            get
            {
                return "BitsServer";
            }
        }

        public override string TargetPath
        {
            get
            {
                // The attribute name is the camel-cased TargetName followed by TargetPath. When
                // the result is null after Nullify, the path is computed from the base type,
                // namespace and full target directory. Otherwise the configured path is resolved
                // relative to the producer.
                string targetPath = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (targetPath == null)
                    return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);

                return Producer.GetFullRelativeDirectoryPath(targetPath);
            }
        }

        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            // Base handling runs first, and the three references are added only in the
            // AddCompilationReferences phase, not on other event types.
            base.OnProducerCodeDomProduction(sender, e);

            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                Producer.AddReferencedAssembly("System.Web.dll");
                Producer.AddReferencedAssembly(CodeDomBaseProducer.GetRuntimeWebDllPath());
                Producer.AddReferencedAssembly("System.Configuration.dll");
            }
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            // With no producer there is nobody to notify, so production goes on without an event.
            if (Producer == null)
                return true;

            // The event is cancellable, and a handler that sets Cancel makes this return false.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.BitsServerProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.BitsServerProduced, this));
        }
    }
}
