/*
 * Turns a package file (CFX, ZIP or XML) into a folder of loose files plus a newly written project
 * file that names the package's root model part. Convert drives the flow: it fills missing paths
 * through file and folder dialogs, validates with the same routine that backs IDataErrorInfo,
 * copies the package with Package.CopyTo, then calls CreateProjectFile. The copy callback
 * (EnsureCopy) and the project file write (EnsureWrite) both raise Converting first, and a
 * subscriber that sets Cancel makes them return false. PackagePath and TargetDirectoryPath must be
 * set, or chosen in the dialogs, before anything is copied.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Packaging;
using GalreTo.Runtime.Utilities;
using ComponentModel = System.ComponentModel;
using System.Collections.Generic;
using GalreTo.Runtime;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using GalreTo.Model.Design.Resources;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Converts a package into a target directory and creates a project file for it.
	/// </summary>
    public sealed class ProjectConverter : ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Passed straight to Package.CopyTo; CreateProjectFile also reads its Overwrite flag to
        /// decide whether an existing project file is replaced.
        /// </summary>
        private PackageCopyOptions _copyOptions;
		private string _packagePath;
		private string _targetPath;
        /// <summary>
        /// Set only by Convert; becomes null when a Converting handler cancels the project file
        /// write.
        /// </summary>
        private string _targetProjectPath;
        /// <summary>
        /// Dialog parent used when Convert is called without an explicit owner.
        /// </summary>
        private IWin32Window _owner;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluent.Model.Design.ProjectConverter"/> class.
        /// </summary>
        public ProjectConverter()
        {
            // Same value as the DefaultValue attribute on CopyOptions, so a property grid treats
            // the initial value as the default and does not mark it as changed.
            CopyOptions = (PackageCopyOptions)31;
        }

        /// <summary>
        /// Raised when the conversion is ongoing.
        /// </summary>
        public event EventHandler<ProjectConversionEventArgs> Converting;

		/// <summary>
		/// Defines options for <see cref="PackageCopyOptions"/> conversion.
		/// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Developer)]
        [global::System.ComponentModel.DisplayName("Options")]
        [global::System.ComponentModel.Description("Defines options for conversion.")]
        [global::System.ComponentModel.Category("Input")]
        [global::System.ComponentModel.DefaultValue((PackageCopyOptions)31)]
        public PackageCopyOptions CopyOptions
        {
            get
            {
                return _copyOptions;
            }
            set
            {
                _copyOptions = value;
            }
        }
		
		/// <summary>
		/// Defines the name of the Package path.
		/// </summary>
        [ComponentModel.DisplayName("Package Path")]
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Developer)]
        [ComponentModel.DefaultValue(null)]
        [ComponentModel.Description("Defines the source package path. A package can be a .CFX, .ZIP or .XML file.")]
        [ComponentModel.Category("Input")]
        [ComponentModel.Editor(typeof(PackageFilePathEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
		public string PackagePath
		{
			get
			{
				return _packagePath;
			}
			set
			{
				_packagePath = value;
			}
		}

        /// <summary>
        /// Defines the target directory path.
        /// </summary>
        [ComponentModel.Category("Output")]
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Developer)]
        [ComponentModel.DisplayName("Target Directory Path")]
        [ComponentModel.DefaultValue(null)]
        [ComponentModel.Description("Defines the target directory path. If the path does not exists, it will be created.")]
        [ComponentModel.Editor(typeof(FolderNameEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
        public string TargetDirectoryPath
        {
            get
            {
                return _targetPath;
            }
            set
            {
                _targetPath = value;
            }
        }

        /// <summary>
        /// Defines the name of the project file that has been created, if any.
        /// </summary>
        [ComponentModel.Browsable(false)]
        public string TargetProjectPath
        {
            get
            {
                return _targetProjectPath;
            }
            private set
            {
                _targetProjectPath = value;
            }
        }

        /// <summary>
        /// Prompts only for values that are still null, so paths set in code or in the property
        /// grid skip their dialog. Returns false as soon as either dialog is dismissed; a
        /// PackagePath picked in the first dialog stays set even if the folder dialog is then
        /// cancelled.
        /// </summary>
        private bool ShowPackageChooser(IWin32Window owner)
        {
            if (PackagePath == null)
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Multiselect = false;
                dlg.Title = SR.OpenCodeFluentProjectForConversion;
                dlg.Filter = PackageFilePathEditor.PackageFilter;
                dlg.CheckFileExists = true;
                dlg.AutoUpgradeEnabled = true;
                dlg.CheckPathExists = true;

                if (dlg.ShowDialog(owner) != DialogResult.OK)
                    return false;

                PackagePath = dlg.FileName;
            }

            if (TargetDirectoryPath == null)
            {
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                dlg.ShowNewFolderButton = true;
                dlg.Description = SR.TargetDirectoryNameMessage;
                dlg.RootFolder = Environment.SpecialFolder.Desktop;

                if (dlg.ShowDialog(owner) != DialogResult.OK)
                    return false;

                TargetDirectoryPath = dlg.SelectedPath;
            }

            return true;
        }

		/// <summary>
		/// Copies the delegate to a local before the null check, so a handler removed in between
		/// cannot cause a call through null. The sender parameter is ignored; subscribers always
		/// receive this converter as sender.
		/// </summary>
		private void OnConverting(object sender, ProjectConversionEventArgs e)
		{
            EventHandler<ProjectConversionEventArgs> eh = Converting;
			if (eh != null)
                eh(this, e);
		}

        /// <summary>
        /// Raises Converting with a Write action for the project file about to be written; returns
        /// false when a handler set Cancel, which makes CreateProjectFile return null before
        /// touching the disk.
        /// </summary>
        private bool EnsureWrite(string sourcePath)
        {
            ProjectConversionEventArgs e = new ProjectConversionEventArgs(ProjectConversionAction.Write, sourcePath);

            OnConverting(this, e);

            if (e.Cancel)
                return false;

            return true;
        }

        /// <summary>
        /// Matches Package.CopyCallback and is handed to CopyTo; it raises Converting with a Copy
        /// action plus source and destination paths, and returns false when a handler set Cancel.
        /// </summary>
        private bool EnsureCopy(string sourcePath, string destinationPath)
        {
            ProjectConversionEventArgs e = new ProjectConversionEventArgs(ProjectConversionAction.Copy, sourcePath, destinationPath);

            OnConverting(this, e);

            if (e.Cancel)
                return false;

            return true;
        }

        /// <summary>
        /// Gets the default project file content.
        /// </summary>
        /// <param name="rootModelPartFileName"></param>
        /// <returns></returns>
        public static XmlDocument GetDefaultProjectFile(string rootModelPartFileName)
        {
            // The template is an embedded resource named after this assembly plus .Modeling.cfxp;
            // if the resource is absent a CodeFluentException naming the resource and assembly is
            // thrown.
            XmlDocument m = new XmlDocument();

            string name = Assembly.GetExecutingAssembly().GetName().Name + ".Modeling.cfxp";

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                    throw new CodeFluentException(SR.ResourceError(name, Assembly.GetExecutingAssembly().FullName));

                using (StreamReader r = new StreamReader(stream))
                {
                    string s = r.ReadToEnd();

                    // replace occurences with the root model file

                    s = s.Replace("ExampleModel.cfm", rootModelPartFileName);

                    // The placeholder was replaced as plain text before parsing, so every
                    // ExampleModel.cfm in the template now reads, for example, Sales.cfm.
                    m.LoadXml(s);

                    return m;
                }
            }
        }

        /// <summary>
        /// Gets the default target project path.
        /// </summary>
        /// <param name="rootModelFilePath"></param>
        /// <returns></returns>
        public string GetTargetProjectFilePath(string rootModelFilePath)
        {
            if (rootModelFilePath == null)
                throw new ArgumentNullException("rootModelFilePath");

            // Example: C:\pkg\Sales.cfm gives Sales plus Project.DefaultFileExtension, combined
            // with TargetDirectoryPath; a null TargetDirectoryPath makes Path.Combine throw
            // ArgumentNullException.
            string fn = Path.GetFileNameWithoutExtension(rootModelFilePath);
            fn += Project.DefaultFileExtension;

            return Path.Combine(TargetDirectoryPath, fn);
        }

        /// <summary>
        /// Create the default target project.
        /// </summary>
        /// <param name="rootModelFilePath"></param>
        /// <returns></returns>
        public string CreateProjectFile(string rootModelFilePath)
        {
            if (rootModelFilePath == null)
                throw new ArgumentNullException("rootModelFilePath");

            string path = GetTargetProjectFilePath(rootModelFilePath);

            // Asked before any file check, so a cancelled write leaves an existing project file
            // untouched and creates no backup.
            if (!EnsureWrite(path))
                return null;

            string bak = path + ".bak";

            if (IOUtilities.FileExists(path))
            {
                // Without Overwrite, the existing project file is kept as is.
                if ((CopyOptions & PackageCopyOptions.Overwrite) != PackageCopyOptions.Overwrite)
                    return path;

                // With Overwrite the current file is first moved to path.bak; the backup is
                // removed only after Save, so if loading the template or saving throws, the .bak
                // copy remains.
                IOUtilities.PathMove(path, bak, true);

                if ((CopyOptions & PackageCopyOptions.Overwrite) == PackageCopyOptions.Overwrite)
                    IOUtilities.PathDelete(path, true);
            }

            // Only the root model's file name, not its directory, goes into the template.
            XmlDocument m = GetDefaultProjectFile(Path.GetFileName(rootModelFilePath));
            m.Save(path);

            IOUtilities.PathDelete(bak);

            return path;
        }

		/// <summary>
		/// Gets or sets the owner window.
		/// </summary>
        [ComponentModel.Browsable(false)]
        public IWin32Window Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                _owner = value;
            }
        }
        
        /// <summary>
        /// Converts the data source with the specified options.
        /// </summary>
        public bool Convert()
        {
            // Uses the Owner property as the dialog parent.
            return Convert(Owner);    
        }

        /// <summary>
        /// Converts the data source with the specified options and given owner window.
        /// </summary>
        /// <param name="owner">The owner window.</param>
        public bool Convert(IWin32Window owner)
        {
            // Dialogs run before validation so unset paths can be filled first; a dismissed dialog
            // returns false without throwing.
            if (!ShowPackageChooser(owner))
                return false;

            // A null column name validates every field; all messages are joined with new lines
            // into the exception text.
            string errorMessage = Validate(null);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                throw new GalreToValidationException(errorMessage);
            }

			// Validation opened its own Package instance; this one is used for the copy. A project
			// file is created only when the package has a root model part whose file exists, and
			// TargetProjectPath keeps its previous value otherwise.
			Package package = new Package();
			
			package.Open(this.PackagePath);

            // First, copy the package from (CFX/ZIP/XML)

            package.CopyTo
                (
                    TargetDirectoryPath,
                    CopyOptions,
                    new Package.CopyCallback(EnsureCopy)
                );

            // Second, create a new project file for the new package

            if (package.RootModelPart != null && IOUtilities.FileExists(package.RootModelPart.AbsoluteFilePath))
                TargetProjectPath = CreateProjectFile(package.RootModelPart.AbsoluteFilePath);

            // True means the copy ran, even when the project file was skipped or its write
            // cancelled; TargetProjectPath tells whether a file was written.
            return true;
		}

        /// <summary>
        /// A null columnName checks both fields; PackagePath or TargetDirectoryPath checks only
        /// that one; any other name adds nothing, so the IDataErrorInfo indexer returns null for
        /// it.
        /// </summary>
        private void InternalValidate(IList<string> errorMessages, string columnName)
        {
            if (columnName == null || columnName == "PackagePath")
            {
                // PackagePath

                if (string.IsNullOrEmpty(this.PackagePath))
                {
                    errorMessages.Add(SR.FieldRequired("PackagePath"));
                }


                // Any non-null path, an empty one included, is also opened as a Package to prove
                // it has a root model part; exceptions while opening are swallowed and reported as
                // an invalid package, so a missing file yields both the file-path and the
                // invalid-package messages.
                if (this.PackagePath != null)
                {
                    if (!IOUtilities.FileExists(this.PackagePath))
                    {
                        errorMessages.Add(SR.PropertyFilePath);
                    }

                    Package c;
                    try
                    {
                        c = new Package();
                        c.Open(this.PackagePath);
                        if (c.RootModelPart == null)
                            c = null;
                    }
                    catch
                    {
                        c = null;
                    }

                    if (c == null)
                        errorMessages.Add(SR.InvalidCodeFluentPackageFile);
                }
            }
		
			if (columnName == null || columnName == "TargetDirectoryPath")
			{
				// TargetDirectoryPath

				if (string.IsNullOrEmpty(TargetDirectoryPath))
				{
                    errorMessages.Add(SR.FieldRequired("TargetDirectoryPath"));
				}

                // Rejects a target equal to the package's own folder, for example package
                // C:\models\a.cfx with target C:\models; the comparison is left to
                // IOUtilities.PathIsEqual.
                if (this.PackagePath != null && TargetDirectoryPath != null)
                {
                    string dir = Path.GetDirectoryName(this.PackagePath);

                     if (IOUtilities.PathIsEqual(dir, TargetDirectoryPath))
                        errorMessages.Add(SR.InvalidTargetDirectory);
                }
			}
		}

		/// <summary>
		/// Returns null rather than an empty string when nothing is wrong, which IDataErrorInfo
		/// consumers and Convert both treat as valid.
		/// </summary>
		private string Validate(string columnName)
		{
            List<string> errorMessages = new List<string>();
			
			InternalValidate(errorMessages, columnName);
			
			if (errorMessages.Count == 0)
				return null;

            return ConvertUtilities.Concatenate(errorMessages, Environment.NewLine);
		}

		/// <summary>
		/// Whole-object error text covering every field, as shown by data-binding and property grid
		/// hosts.
		/// </summary>
		string ComponentModel.IDataErrorInfo.Error
		{
			get
			{
				return Validate(null);
			}
		}

		/// <summary>
		/// Per-field error text; only the two path property names produce messages.
		/// </summary>
		string ComponentModel.IDataErrorInfo.this[string columnName]
		{
			get
			{
				return Validate(columnName);
			}
		}
	}
}
