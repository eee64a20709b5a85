using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.CodeDom.UI.Web
{
    /// <summary>
    /// Represents a CodeDom Web producer.
    /// </summary>
    public class CodeDomWebBaseProducer : CodeDomBaseProducer
    {
        /// <summary>
        /// Gets the preferred prefix.
        /// </summary>
        /// <value>The preferred prefix.</value>
        protected override string PreferredPrefix
        {
            get { return "cfws"; }
        }

        /// <summary>
        /// Gets the namespace URI .
        /// </summary>
        /// <value>The namespace URI .</value>
        protected override string NamespaceUri
        {
            get { return "http://www.sytara.com/codefluent/producers.webservice/2005/1"; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance must compile.
        /// </summary>
        /// <value><c>true</c> if this instance must compile; otherwise, <c>false</c>.</value>
        [ModelLevel(ModelLevel.User3)]
        public override bool MustCompile
        {
            get { return base.MustCompile; }
            set { base.MustCompile = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance must compile with Visual Studio.
        /// </summary>
        /// <value><c>true</c> if this instance must compile; otherwise, <c>false</c>.</value>
        [ModelLevel(ModelLevel.User3)]
        public override bool MustCompileWithVisualStudio
        {
            get { return base.MustCompileWithVisualStudio; }
            set { base.MustCompileWithVisualStudio = value; }
        }

        /// <summary>
        /// Gets or sets the name of the editor output.
        /// </summary>
        /// <value>The name of the editor output.</value>
        [ModelLevel(ModelLevel.User3)]
        public override string EditorOutputName
        {
            get { return base.EditorOutputName; }
            set { base.EditorOutputName = value; }
        }

        /// <summary>
        /// Gets the full source directories.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="element">The XML element.</param>
        /// <param name="isSourceRelativeToModelDirectory">if set to <c>true</c>, source directory is relative to model directory.</param>
        /// <returns>The full source directories.</returns>
        public static string[] GetFullSourceDirectories(Project project, XmlElement element, bool isSourceRelativeToModelDirectory)
        {
            return GetFullSourceDirectories(project, element, isSourceRelativeToModelDirectory, null);
        }

        /// <summary>
        /// Gets the full source directories.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="element">The XML element.</param>
        /// <param name="isSourceRelativeToModelDirectory">if set to <c>true</c>, source directory is relative to model directory.</param>
        /// <param name="defaultDirectory">The default directory.</param>
        /// <returns>The full source directories.</returns>
        public static string[] GetFullSourceDirectories(Project project, XmlElement element, bool isSourceRelativeToModelDirectory, string defaultDirectory)
        {
            if (project == null)
                throw new ArgumentNullException("project");
            if (element == null)
                throw new ArgumentNullException("element");

            // The plural attribute is read first; blank or whitespace-only values count as absent,
            // so an empty attribute falls through to the next source.
            string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, "sourceDirectories", (string)null), true);

            if (value == null)
                value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, "sourceDirectory", (string)null), true);

            if (value == null)
            {
                // Without either attribute or a default directory there is nothing to resolve, so
                // production fails here instead of returning an empty array.
                if (defaultDirectory == null)
                    throw new CodeFluentCodeDomProducerException(SR.GetString("invalidSourceDirectories"));

                value = defaultDirectory;
            }

            // The value is a comma-separated list, e.g. "Templates,Shared" gives two entries, each
            // resolved separately below.
            ArrayList directories = ConvertUtilities.SplitToList(value, ',');

            string[] result = new string[directories.Count];
            directories.CopyTo(result);

            // Each entry is rewritten in place to a full path, relative to the model directory or
            // not according to the flag; the order of the list is kept.
            for (int i = 0; i < result.Length; i++)
                result[i] = GetFullRelativeDirectoryPath(project, result[i], isSourceRelativeToModelDirectory);

            return result;
        }

        #region IProducer Members
        /// <summary>
        /// Produces code of the object.
        /// </summary>
        public override void Produce()
        {
            base.Produce();

            // Parameter events are raised only after base production has run, and carry the
            // current values of the deployment settings.
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("TargetWebSiteType", TargetWebSiteType));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("MustCreateVirtualRoot", MustCreateVirtualRoot));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("MustCopyBinaries", MustCopyBinaries));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("MustDeploy", MustDeploy));
            RaiseProduction(this, ProductionEventArgs.CreateParameterValue("IsSourceRelativeToModelDirectory", IsSourceRelativeToModelDirectory));
        }
        #endregion

        /// <summary>
        /// Gets or sets the name of the editor target directory.
        /// </summary>
        /// <value>The name of the editor target directory.</value>
        [ModelLevel(ModelLevel.User3)]
        public override string EditorTargetDirectory
        {
            get { return base.EditorTargetDirectory; }
            set { base.EditorTargetDirectory = value; }
        }

        /// <summary>
        /// Gets or sets the editor template source directory.
        /// </summary>
        /// <value>The editor template source directory.</value>
        [Category("Deployment")]
        [FolderNameEditor(Options = FolderNameEditorOptions.Editable | FolderNameEditorOptions.Relative | FolderNameEditorOptions.Absolute)]
        [DisplayName("Template Source Directories")]
        [Description("Defines a comma separated list of source directories. A source directory must contain the "
            + "Web Site templates.")]
        [DefaultValue((string)null)]
        [ModelLevel(ModelLevel.User2)]
        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        public virtual string EditorSourceDirectories
        {
            // A blank attribute reads as null, which matches the null default declared above.
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "sourceDirectories", (string)null), true); }
            // Blank input is stored as null instead of an empty string, so the getter and the
            // plural-then-singular lookup treat it as unset.
            set { XmlUtilities.SetAttribute(Element, "sourceDirectories", ConvertUtilities.Nullify(value, true)); }
        }

        /// <summary>
        /// Gets the source directories.
        /// </summary>
        [Browsable(false)]
        public virtual string[] FullSourceDirectories
        {
            // No default directory is passed, so this throws when neither source directory
            // attribute is set.
            get { return GetFullSourceDirectories(Project, Element, IsSourceRelativeToModelDirectory); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance must copy binaries.
        /// </summary>
        /// <value><c>true</c> if this instance must copy binaries; otherwise, <c>false</c>.</value>
        [ModelLevel(ModelLevel.User3)]
        [Category("Deployment")]
        [DisplayName("Copy Binaries")]
        [Description("Determines if binaries must be copied to the deployment target.")]
        [DefaultValue(true)]
        public virtual bool MustCopyBinaries
        {
            get
            {
                // The default depends on the model producer: when it exists and does not compile,
                // binaries default to not copied. An explicit attribute always overrides this.
                bool defaultValue = true;
                if (this.ModelProducer != null && !this.ModelProducer.MustCompile) defaultValue = false;
                return XmlUtilities.GetAttribute(Element, "copyBinaries", defaultValue);
            }
            // Booleans are written in lower case, e.g. "true", to keep the XML attribute form
            // consistent.
            set { XmlUtilities.SetAttribute(Element, "copyBinaries", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance must check source directory.
        /// </summary>
        /// <value><c>true</c> if this instance must check source directory; otherwise, <c>false</c>.</value>
        [Category("Deployment")]
        [DisplayName("Check Source Directory")]
        [DefaultValue(true)]
        [Description("If set to 'true', production will throw an exception if the source directory is not available, otherwise it will continue.")]
        [ModelLevel(ModelLevel.User3)]
        public virtual bool MustCheckSourceDirectory
        {
            // Defaults to true when the attribute is missing.
            get { return XmlUtilities.GetAttribute(Element, "checkSourceDirectory", true); }
            set { XmlUtilities.SetAttribute(Element, "checkSourceDirectory", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Determines whether the specified type is an IIS web site type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified type is an IIS web site type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIISWebSiteType(WebSiteType type)
        {
            // Flag tests: any value with one of the IIS bits set counts as IIS, even when combined
            // with other flags.
            if ((type & WebSiteType.IIS5) == WebSiteType.IIS5)
            {
                return true;
            }

            if ((type & WebSiteType.IIS6) == WebSiteType.IIS6)
            {
                return true;
            }

            if ((type & WebSiteType.IIS7) == WebSiteType.IIS7)
            {
                return true;
            }

            // Only values without any of the three IIS bits reach here.
            return false;
        }

        /// <summary>
        /// Gets or sets the type of the target web site.
        /// </summary>
        /// <value>The type of the target web site.</value>
        [DisplayName("Target Web Site Type")]
        [DefaultValue(WebSiteType.IIS5)]
        [Category("Deployment")]
        [Description("Determines the type of target web site.")]
        [ModelLevel(ModelLevel.User2)]
        public virtual WebSiteType TargetWebSiteType
        {
            // Defaults to IIS5 when the attribute is missing, so by default the virtual root is
            // created.
            get { return XmlUtilities.GetAttribute(Element, "targetWebSiteType", WebSiteType.IIS5); }
            // Stored as the enum's name, not in lower case like the boolean attributes.
            set { XmlUtilities.SetAttribute(Element, "targetWebSiteType", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this producer must deploy produced files to the deployment target.
        /// </summary>
        /// <value><c>true</c> if this producer must deploy produced files to the deployment target; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [DisplayName("Deploy")]
        [Category("Deployment")]
        [Description("Determines if this producer will deploy files to the deployment target.")]
        [ModelLevel(ModelLevel.User3)]
        public virtual bool MustDeploy
        {
            get { return XmlUtilities.GetAttribute(Element, "deploy", true); }
            set { XmlUtilities.SetAttribute(Element, "deploy", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this producer must create an IIS virtual root.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this producer must create an IIS virtual root; otherwise, <c>false</c>.
        /// </value>
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.User2)]
        [Category("IIS Deployment")]
        [Description("Determines this producer must create an Internet Information Server (IIS) virtual root.")]
        [DisplayName("Create Virtual Root")]
        public virtual bool MustCreateVirtualRoot
        {
            get
            {
                bool defaultValue = true;
                // The default follows the target type: a non-IIS site gets no virtual root unless
                // the attribute is set explicitly.
                if (!IsIISWebSiteType(TargetWebSiteType))
                {
                    defaultValue = false;
                }

                return XmlUtilities.GetAttribute(Element, "createVirtualRoot", defaultValue);
            }
            set { XmlUtilities.SetAttribute(Element, "createVirtualRoot", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is source relative to model directory.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is source relative to model directory; otherwise, <c>false</c>.
        /// </value>
        [Browsable(false)]
        public virtual bool IsSourceRelativeToModelDirectory
        {
            // Read-only here and true when absent; it decides how every source directory entry is
            // resolved.
            get { return XmlUtilities.GetAttribute(Element, "sourceRelativeToModelDirectory", true); }
        }
    }
}
