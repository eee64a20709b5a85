/*
 * Generates one templated type on behalf of a WebPartsProducer; its default name is
 * EntityDataSourcePart, in the owner's web parts namespace. Its output path is an optional
 * attribute on the owner's element, or else a computed default. Production is bracketed by two
 * CodeDom production events raised through the owner, and cancelling the first one makes
 * RaiseProducing return false.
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
    public class EntityDataSourcePartProducer : SimpleTemplateProducer
    {
        public EntityDataSourcePartProducer(WebPartsProducer producer) : base(producer) { }

        public override bool IsWebType { get { return false; } }

        public WebPartsProducer Producer
        {
            get
            {
                // The cast turns a null base producer into null, which the Raise methods test for.
                // A producer of any other type throws InvalidCastException.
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
                return "EntityDataSourcePart";
            }
        }

        public override string TargetPath
        {
            get
            {
                // Reads the attribute named Camel(TargetName) followed by "TargetPath". When
                // Nullify reduces it to null, the default path is built from the namespace, type
                // name and full target directory.
                var m = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(TargetName) + "TargetPath", (string)null), true);
                if (m == null)                
				return BaseType.GetFilePath(Producer.TargetBaseNamespace, TypeName, Namespace, Producer.FullTargetDirectory, null);
				return Producer.GetFullRelativeDirectoryPath(m);                
            }
        }

        protected override Template CreateTemplate()
        {
            var result = base.CreateTemplate();
            // Adds a reference directive for CodeDomBaseProducer on top of whatever the base
            // template already sets up.
            result.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return result;
        }

        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (Producer == null)
                return true;

            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityDataSourcePartProducing, this, true);
            Producer.RaiseCodeDomProduction(this, e);
            // Returns the negation of Cancel, so the result is true unless a handler cancelled the
            // event.
            return !e.Cancel;
        }

        protected override void RaiseProduced()
        {
            if (Producer == null)
                return;

            Producer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.EntityDataSourcePartProduced, this, false));
        }

    }
}
