namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.Collections;

    using GalreTo.Model;
    using GalreTo.Model.Common.Templating;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represents a resource producer.
    /// </summary>
    public class SRProducer : SimpleTemplateProducer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SRProducer"/> class.
        /// </summary>
        /// <param name="producer">Producer.</param>
        public SRProducer(CodeDomBaseProducer producer)
            : base(producer)
        {
        }
        /// <summary>
        /// Gets a value indicating whether producer is ASP.NET-dependant.
        /// </summary>
        public override bool IsWebType
        {
            get
            {
                return false;
            }
        }

        #region Override

        /// <summary>
        /// Gets the default namespace.
        /// </summary>
        protected override string DefaultNamespace
        {
            get
            {
                // The resource class lives in a ".Resources" sub-namespace of the project, for
                // example "Acme.Resources".
                return this.Producer.Project.DefaultNamespace + ".Resources";
            }
        }

        /// <summary>
        /// Gets the name of the default type.
        /// </summary>
        protected override string DefaultTypeName
        {
            get { return "SR"; }
        }

        /// <summary>
        /// Gets the target file path.
        /// </summary>
        public override string TargetPath
        {
            get
            {
                // The override attribute name is built from the camel-cased target name plus
                // "TargetPath". When it is blank or missing, the path is derived from the type
                // name and namespace under the target directory.
                string result = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Producer.Element, ConvertUtilities.Camel(this.TargetName) + "TargetPath", (string)null), true);
                if (result == null)
                {
                    return BaseType.GetFilePath(this.Producer.TargetBaseNamespace, this.TypeName, this.Namespace, this.Producer.FullTargetDirectory, null);
                }

                // An explicit path is resolved relative to the producer's directory rather than
                // used as given.
                return this.Producer.GetFullRelativeDirectoryPath(result);
            }
        }

        /// <summary>
        /// Creates the template.
        /// </summary>
        /// <returns>Created template.</returns>
        protected override Template CreateTemplate()
        {
            Template template = base.CreateTemplate();
            // The template code needs the producer assembly to compile, so a reference to it is
            // added to every template created here.
            template.AddReferenceDirective(typeof(CodeDomBaseProducer));
            return template;
        }

        /// <summary>
        /// Called when the producer requests compilation settings.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">New compiler settings.</param>
        protected override void OnProducerCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            base.OnProducerCodeDomProduction(sender, e);

            if (e.EventType == CodeDomProductionEventType.AddCompilationReferences)
            {
                // References are added only during the AddCompilationReferences phase. The base
                // handler runs first so its references come before these.
                this.Producer.AddReferencedAssembly("System.Configuration.dll");
                // CodeBase is a URI. Converting it to LocalPath yields a file-system path usable
                // as a compiler reference.
                this.Producer.AddReferencedAssembly(new Uri(typeof(BaseProducer).Assembly.CodeBase).LocalPath);
                this.Producer.AddReferencedAssembly(this.Producer.ModelProducer.OutputName);
            }
        }

        /// <summary>
        /// Raises the Producing event.
        /// </summary>
        /// <param name="dictionary">Replacement dictionary.</param>
        /// <returns><tt>true</tt> if operation must continue, <tt>false</tt> otherwise.</returns>
        protected override bool RaiseProducing(IDictionary dictionary)
        {
            if (this.Producer == null)
            {
                // With no parent producer there is nobody to veto, so production continues.
                return true;
            }

            // Any listener can set Cancel to stop the SR class from being produced.
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.SRProducing, this, true);
            this.Producer.RaiseCodeDomProduction(this, e);
            return !e.Cancel;
        }

        /// <summary>
        /// Raises the Produced event.
        /// </summary>
        protected override void RaiseProduced()
        {
            if (this.Producer == null)
            {
                return;
            }
            CodeDomProductionEventArgs e = new CodeDomProductionEventArgs(CodeDomProductionEventType.SRProduced, this, false);
            this.Producer.RaiseCodeDomProduction(this, e);
        }

        #endregion
    }
}
