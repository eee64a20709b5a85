using System;
using System.ComponentModel;
using System.Xml;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Produces template files over CodeDom.
    /// </summary>
    [Producer("http://www.vendor.example/producers.template/2007/1", "cftp")]
    [DisplayName("Template")]
    [DefaultProperty("FullSourceDirectory")]
    [Category("Utility Producers")]
    public class TemplateProducer : CodeDomBaseProducer
    {
        /// <summary>
        /// A cached absolute path. Reconfigure clears it so that a changed sourceDirectory takes
        /// effect.
        /// </summary>
        private string _fullSourceDirectory;

        #region Reconfigure

        protected override void Reconfigure()
        {
            base.Reconfigure();

            _fullSourceDirectory = null;
        }

        #endregion

        /// <summary>
        /// Produces the specified source from a source path.
        /// </summary>
        /// <param name="sourceDirectory">Source directory.</param>
        public static void Produce(string sourceDirectory)
        {
            if (sourceDirectory == null)
            {
                throw new ArgumentNullException("sourceDirectory");
            }

            Project project = new Project();
            // A throwaway project file is written to a temporary path so that a template folder
            // can be produced without an existing model.
            string tmpFileName = System.IO.Path.GetTempFileName();

            // Apostrophes are dropped and & and < are escaped because the path is embedded in a
            // single-quoted XML attribute.
            System.IO.File.WriteAllText(tmpFileName, "<project defaultNamespace='dummy' xmlns='http://www.vendor.example/2005/1'>" +
                                                     "<producer typeName='" + typeof(TemplateProducer).AssemblyQualifiedName + "' sourceDirectory='" + sourceDirectory.Replace("'", "").Replace("&", "&amp;").Replace("<", "&lt;") + "'/>" +
                                                     "</project>");

            project.Load(tmpFileName);
            project.Produce();
        }

        /// <summary>
        /// Gets a value indicating whether all CodeDom available must be compiled with the CodeDom compiler.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        public override bool MustCompile
        {
            get
            {
                return base.MustCompile;
            }
            set
            {
                base.MustCompile = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether all CodeDom available must be compiled with Visual Studio.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        public override bool MustCompileWithVisualStudio
        {
            get
            {
                return base.MustCompileWithVisualStudio;
            }
            set
            {
                base.MustCompileWithVisualStudio = value;
            }
        }

        /// <summary>
        /// Gets or sets the editor code DOM production output name.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        public override string EditorOutputName
        {
            get
            {
                return base.EditorOutputName;
            }
            set
            {
                base.EditorOutputName = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether producer throw an exception when Source Directory is not available. 
        /// </summary>
        [Description("If set to 'true', production will throw an exception if the source directory is not available, otherwise it will continue.")]
        [DefaultValue(true)]
        [DisplayName("Check Source Directory")]
        [Category("Production")]
        [ModelLevel(ModelLevel.Minimal)]
        public virtual bool CheckSourceDirectory
        {
            get
            {
                // A missing attribute means true, so a missing source folder fails production by
                // default.
                return XmlUtilities.GetAttribute(Element, "checkSourceDirectory", true);
            }
            set
            {
                // The value is stored in lower case ("true"/"false") to match XML boolean form.
                XmlUtilities.SetAttribute(Element, "checkSourceDirectory", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether documentation must be generated.
        /// </summary>
        [Browsable(false)]
        public override bool MustGenerateDocumentation
        {
            get
            {
                return base.MustGenerateDocumentation;
            }
            set
            {
                base.MustGenerateDocumentation = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the source directory is relative to the model directory.
        /// </summary>
        [Browsable(false)]
        public virtual bool SourceRelativeToModelDirectory
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "sourceRelativeToModelDirectory", true);
            }
        }

        #region Override

        #region Xml information

        /// <summary>
        /// Gets the preferred prefix.
        /// </summary>
        protected override string PreferredPrefix
        {
            get { return "cftp"; }
        }

        /// <summary>
        /// Gets the namespace of the producer output node.
        /// </summary>
        protected override string NamespaceUri
        {
            get { return "http://www.vendor.example/producers.template/2007/1"; }
        }

        #endregion

        /// <summary>
        /// Gets the value of the Source Directory CFTP option.
        /// </summary>
        [DisplayName("Source Directory")]
        [Category("Production")]
        [FolderNameEditor(Options = FolderNameEditorOptions.ShowFullPathInEditor | FolderNameEditorOptions.ShowLabelInEditor | FolderNameEditorOptions.BrowseForFolder | FolderNameEditorOptions.NewDialogStyle)]
        [Description("Defines the directory path that contains template files to process.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(null)]
        [Editor(typeof(FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual string EditorSourceDirectory
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "sourceDirectory", (string)null), true);
            }
            set
            {
                value = ConvertUtilities.Nullify(value, true);
                // Rooted paths are stored relative to the package, which keeps the model portable
                // across machines.
                if (value != null && System.IO.Path.IsPathRooted(value))
                {
                    value = ((GalreTo.Model.Common.Packaging.Package)Project.Package).GetPortableRelativeDirectoryPath(value);
                }

                // Skipping an unchanged value avoids rewriting the XML attribute.
                if (value == EditorSourceDirectory)
                {
                    return;
                }

                XmlUtilities.SetAttribute(Element, "sourceDirectory", value);
            }
        }

        /// <summary>
        /// Gets the full value of the Source Directory CFTP option.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string FullSourceDirectory
        {
            get
            {
                if (_fullSourceDirectory == null)
                {
                    string sourceDirectory = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "sourceDirectory", (string)null), true);
                    // A blank attribute throws on first access. Validate reports the same
                    // condition without throwing.
                    if (sourceDirectory == null)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString("invalidSourceDirectory"));
                    }

                    // Whether the path resolves against the model directory is set by
                    // sourceRelativeToModelDirectory, which defaults to true.
                    _fullSourceDirectory = this.GetFullRelativeDirectoryPath(sourceDirectory, SourceRelativeToModelDirectory);
                }

                return _fullSourceDirectory;
            }
        }

        /// <summary>
        /// Produces files from this template producer.
        /// </summary>
        public override void Produce()
        {
            base.Produce();

            RaiseParameterValue("CheckSourceDirectory", CheckSourceDirectory);
            RaiseParameterValue("FullSourceDirectory", FullSourceDirectory);

            // Templates are processed from the source folder into the target folder. The third
            // argument decides whether a missing source folder throws.
            this.CopyAllFiles(FullTargetDirectory, FullSourceDirectory, CheckSourceDirectory);

            // Compilation runs only if at least one file was produced; an empty folder compiles
            // nothing.
            if (FileNames.Length > 0)
            {
                this.AddCompilationReferences();
                CompileAssembly();
            }
        }

        /// <summary>
        /// Validates the producer parameters.
        /// </summary>
        /// <param name="errors">The list that receives validation errors.</param>
        /// <param name="memberName">Element can be null or empty</param>
        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", MessageId = "System.String.Equals(System.String,System.StringComparison)")]
        protected override void Validate(IList<string> errors, string memberName)
        {
            // A null or empty member name means the whole producer is being validated. Otherwise,
            // only the source-directory properties trigger this check.
            if (string.IsNullOrEmpty(memberName) || memberName == "FullSourceDirectory" || memberName == "EditorSourceDirectory")
            {
                if (string.IsNullOrEmpty(EditorSourceDirectory))
                {
                    errors.Add(SR.GetString("validationMandatoryPropertyValue", "Source Directory"));
                }
            }
        }

        /// <summary>
        /// Gets the technical help URL for this node.
        /// </summary>
        public override string GetHelpUrl(object node)
        {
            return "TemplateProducers_TemplateProducer.html";
        }

        #endregion
    }
}
