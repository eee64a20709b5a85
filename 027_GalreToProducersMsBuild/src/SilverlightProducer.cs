/*
 * Sets up an MSBuild build of a Silverlight object model project from the files generated by the
 * service-model sub-producer. The target Silverlight version is either set on the producer's XML
 * element or detected from the registry, and that version picks the runtime assembly, the MSBuild
 * version string and the generated files to compile. Produce passes the resolved TargetVersion and
 * RuntimeFilePath on as parameter values before the base build runs. The service producer and the
 * formatted output name are cached lazily, and Reconfigure clears both so they are read again.
 */
#region Imports

using System;
using System.ComponentModel;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;

using Microsoft.Build.BuildEngine;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using System.Drawing.Design;
using System.Reflection;
using GalreTo.Producers.ServiceModel;
using Microsoft.Win32;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using SubProducer = GalreTo.Producers.CodeDom.SubProducer;

#endregion

namespace GalreTo.Producers.MsBuild
{
    #region SilverlightObjectModelProducer

    [DisplayName("Silverlight Object Model (SLOM) Build")]
    [Category("Utility Producers")]
    [Producer("http://www.sytara.com/codefluent/producers.silverlight/2009/1", "cfsl")]
    public class SilverlightObjectModelProducer : MsBuildProducer
    {
        /// <summary>
        /// Filled on first access to ServiceProducer and kept until Reconfigure clears it.
        /// </summary>
        private ServiceProducer _serviceProducer;
        /// <summary>
        /// Holds the formatted output name. Reconfigure and the EditorOutputName setter clear it.
        /// The OutputName setter stores a value here without formatting it.
        /// </summary>
        private string _outputName;

        public SilverlightObjectModelProducer()
            : base()
        {
        }

        protected override void Reconfigure()
        {
            base.Reconfigure();

            // Clearing these makes the next reads see the element's current attributes instead of
            // cached values.
            _serviceProducer = null;
            _outputName = null;
        }

        public override void Produce()
        {
            // Reading TargetVersion may query the registry when the version is Installed, and
            // RuntimeFilePath reads TargetVersion again.
            this.RaiseParameterValue("TargetVersion", this.TargetVersion);
            this.RaiseParameterValue("RuntimeFilePath", this.RuntimeFilePath);

            base.Produce();
        }

        protected override string StreamName
        {
            get { return SimpleTemplateProducer.GetStreamName(this.GetType(), ".csproj"); }
        }

        public static Version GetInstalledVersion()
        {
            RegistryKey key = null;

            try
            {
                // The native registry view is tried first.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Silverlight");

                // A 64-bit process with no native key also tries the Wow6432Node view.
                if (key == null && GalreToContext.Is64BitsProcess)
                {
                    key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Silverlight");
                }

                // A missing key or a missing or unparsable Version value throws here, and the
                // catch turns that into null.
                return new Version(key.GetValue("Version", null) as string);
            }
            catch
            {
                return null;
            }
            finally
            {
                // Runs on success and on failure, so an opened key is always closed.
                if (key != null)
                    key.Close();
            }
        }

        internal static SilverlightTargetVersion GetVersion()
        {
            Version v = GetInstalledVersion();

            // Only the major number counts: a 4.x install gives SL4, while a 5.x install or no
            // install gives Installed.
            if (v == null)
                return SilverlightTargetVersion.Installed;

            if (v.Major == 2)
                return SilverlightTargetVersion.SL2;
            if (v.Major == 3)
                return SilverlightTargetVersion.SL3;
            if (v.Major == 4)
                return SilverlightTargetVersion.SL4;

            return SilverlightTargetVersion.Installed;
        }

        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [DisplayName("Target Version")]
        [Category("Production")]
        [Description("Defines the target Silverlight version.")]
        [ModelLevel(ModelLevel.Project)]
        [DefaultValue(SilverlightTargetVersion.Installed)]
        public virtual SilverlightTargetVersion EditorTargetVersion
        {
            // When the targetVersion attribute is absent, the default is Installed, which means
            // detect from the machine.
            get { return XmlUtilities.GetAttribute<SilverlightTargetVersion>(Element, "targetVersion", SilverlightTargetVersion.Installed); }
            set { XmlUtilities.SetAttribute(Element, "targetVersion", (value).ToString()); }
        }

        [Browsable(false)]
        public int TargetVersionNumber
        {
            get
            {
                // Installed can still arrive here when detection found no supported version, and
                // it ends in the exception below.
                switch (this.TargetVersion)
                {
                    case SilverlightTargetVersion.SL2:
                        return 2;
                    case SilverlightTargetVersion.SL3:
                        return 3;
                    case SilverlightTargetVersion.SL4:
                        return 4;
                }

                throw new CodeFluentSilverlightProducerException(Resources.SR.GetString("unknownSLVersion"));
            }
        }

        [Browsable(false)]
        public SilverlightTargetVersion TargetVersion
        {
            get
            {
                var v = this.EditorTargetVersion;

                // Installed is resolved through the registry on every read. The result is not
                // cached.
                if (v == SilverlightTargetVersion.Installed)
                    return GetVersion();

                return v;
            }
        }

        [Browsable(false)]
        public ServiceProducer ServiceProducer
        {
            get
            {
                if (_serviceProducer == null)
                {
                    // This cast assumes the model producer is a CodeDomBaseProducer. The
                    // service-model producer must be registered among its sub-producers.
                    SubProducer sp = ((CodeDomBaseProducer)this.ModelProducer).SubProducers[typeof(ServiceProducer)];
                    if (sp == null)
                        throw new CodeFluentSilverlightProducerException(Resources.SR.GetString("missingServiceModelProducer"));
                    _serviceProducer = (ServiceProducer)sp.Instance;
                }
                return _serviceProducer;
            }
        }

        protected override string PreferredPrefix
        {
            get { return "cfsl"; }
        }

        protected override string NamespaceUri
        {
            get { return "http://www.sytara.com/codefluent/producers.silverlight/2009/1"; }
        }

        /// <summary>
        /// SL2 maps to the unsuffixed name, while SL3 and SL4 append their number, e.g. SL4 gives
        /// GalreTo.Runtime.Silverlight4.dll.
        /// </summary>
        public static string GetRuntimeFileName(SilverlightTargetVersion version)
        {
            string fileName = "GalreTo.Runtime.Silverlight";

            switch (version)
            {
                case SilverlightTargetVersion.SL2:
                    break;
                case SilverlightTargetVersion.SL3:
                    fileName += "3";
                    break;
                case SilverlightTargetVersion.SL4:
                    fileName += "4";
                    break;
                // Installed reaches here when the version could not be resolved to SL2, SL3 or
                // SL4.
                default:
                    throw new CodeFluentSilverlightProducerException(Resources.SR.GetString("unknownSLVersion"));
            }

            return fileName + ".dll";
        }

        [Browsable(false)]
        public virtual string RuntimeFilePath
        {
            get
            {
                string fileName = GetRuntimeFileName(TargetVersion);
                // An explicit runtimeFilePath attribute is used as given and is not checked
                // against the version's file name.
                string filePath = XmlUtilities.GetAttribute(Element, "runtimeFilePath", (string)null);

                if (filePath == null)
                {
                    // Without the attribute, the file is looked for in the installation path, and
                    // after that in the folder of the executing assembly.
                    string installationPath = GalreTo.Model.Project.CodeFluentInstallationPath;

                    if (installationPath != null)
                        filePath = Path.Combine(installationPath, fileName);
                }

                if (filePath == null)
                    filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);

                return filePath;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "runtimeFilePath", value);
            }
        }        

        [ModelLevel(ModelLevel.Project)]
        [DisplayName("Output Name")]
        [Description("Defines the compiled assembly name or path.")]
        [DefaultValue(null)]
        [Category("Compilation")]
        public virtual string EditorOutputName
        {
            // Reads the raw outputName attribute and passes it through ConvertUtilities.Nullify.
            // OutputName reads the same attribute without that step.
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "outputName", (string)null), true); }
            set
            {
                XmlUtilities.SetAttribute(Element, "outputName", value);
                // Clearing the cache makes OutputName format the new pattern on its next read.
                _outputName = null;
            }
        }

        public override string ProjectPath
        {
            get
            {
                if (this.Project == null)
                    return null;

                // With DefaultNamespace "Sample.Model", this gives
                // FullTargetDirectory\Temp\Sample.Model.csproj.
                return Path.Combine(TempDirectory, this.Project.DefaultNamespace + ".csproj");
            }
        }

        [Browsable(false)]
        public virtual string TempDirectory
        {
            get
            {
                return Path.Combine(FullTargetDirectory, "Temp");
            }
        }

        [Browsable(false)]
        public virtual string OutputName
        {
            get
            {
                if (_outputName == null)
                {
                    // The attribute is a format pattern in which {0} becomes the project's default
                    // namespace. For example, the fallback "{0}.dll" with namespace Sample.Model
                    // gives Sample.Model.dll.
                    _outputName = XmlUtilities.GetAttribute(Element, "outputName", (string)null);

                    if (_outputName == null)
                        _outputName = "{0}.dll";
                    
                    if (_outputName != null)
                        _outputName = string.Format(CultureInfo.CurrentCulture, _outputName, this.Project.DefaultNamespace);
                }

                return _outputName;
            }
            // A value set here is cached as is, so any {0} in it is not replaced with the
            // namespace.
            set { _outputName = ConvertUtilities.Nullify(value, true); }
        }
        #region IsEnabled

        public override bool IsEnabled(Node node, bool def)
        {
            // A project-derived entity is enabled exactly when its base entity is, and an
            // interface follows its entity. In both cases the def argument is not passed on.
            Entity et = node as Entity;
            if (et != null && et.IsProjectDerived)
                return base.IsEnabled(et.BaseEntity);

            Interface ifc = node as Interface;
            if (ifc != null)
                return base.IsEnabled(ifc.Entity);

            return base.IsEnabled(node, def);
        }

        protected virtual bool CompileFile(string filePath)
        {
            if (filePath == null)
                return false;

            // Files of a web type are never compiled into the Silverlight project.
            if (this.ServiceProducer.IsWebType(filePath))
                return false;

            Node node = this.ServiceProducer.GetNode(filePath);

            // Files with no model node are always compiled.
            if (node == null)
                return true; // partial or files

            // For any other file, the node's enablement under this producer decides.
            return this.IsEnabled(node);
        }
        #endregion

        [Browsable(false)]
        public virtual string MsBuildVersion
        {
            // SL4 gives "v4.0". When the version cannot be resolved, TargetVersionNumber throws
            // before any string is built.
            get { return "v" + TargetVersionNumber + ".0"; }
        }

        public override string[] CompileFiles
        {
            get
            {
                List<string> files = new List<string>();
                // Keeps the service producer's file order and drops each file that CompileFile
                // rejects.
                foreach (string file in this.ServiceProducer.FileNames)
                {
                    if (this.CompileFile(file))
                        files.Add(file);
                }
                return files.ToArray();
            }
        }

        /// <summary>
        /// Unlike the project-level settings above, the target directory is set at model level. The
        /// getter and setter only forward to the base.
        /// </summary>
        [ModelLevel(ModelLevel.Model)]
        #region EditorTargetDirectory
        public override string EditorTargetDirectory
        {
            get
            {
                return base.EditorTargetDirectory;
            }
            set
            {
                base.EditorTargetDirectory = value;
            }
        }
        #endregion
        /// <summary>
        /// Without a call to base, no validation errors are ever reported for this producer.
        /// </summary>
        protected override void Validate(IList<string> errors, string memberName)
        {
            // we don't know the project when we validate the model
        }
    }
    #endregion
    #region SilverlightTargetVersion
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum SilverlightTargetVersion
    {
        /// <summary>
        /// Means the version is detected from the installed Silverlight at build time.
        /// </summary>
        Installed,
        SL2,
        SL3,
        SL4,
    }
    #endregion
}
