using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.ComponentModel;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Packaging;
using System.Collections.Generic;
using GalreTo.Runtime;
using SytaRa.License;

#pragma warning disable 219
#pragma warning disable 162

namespace GalreTo.Model.Packaging
{
    /// <summary>
    /// Represents a package containing a GalreTo Model "GalreTo package file" and its related resources. 
    /// </summary>
    public sealed class ProjectPackage : Common.Packaging.Package
    {
        /// <summary>
        /// This is non-null only during a Save call that passes a new default namespace.
        /// </summary>
        internal string _newDefaultNamespace;

        /// <summary>
        /// Gets the default namespace a save in progress writes in place of the project's one
        /// (see SaveAs with a new default namespace); null outside such a save.
        /// </summary>
        internal string SavingDefaultNamespace
        {
            get { return _newDefaultNamespace; }
        }
        private int _searchEngineMaxTokenSize;
        private int _searchEngineMinTokenSize;
        private bool _searchEngineFullWords;
        private Project _project;
        private XmlWriterSettings _writerSettings;
        private PackageSaveOption _saveOptions;

        public ProjectPackage()
        {
            this.WriterSettings = new XmlWriterSettings();
            this.WriterSettings.Indent = true;
            this.WriterSettings.NewLineOnAttributes = true;
        }

        /// <summary>
        /// Gets the display name of the package, which is the default namespace of the project.
        /// </summary>
        public override string DisplayName
        {
            [DebuggerStepThrough]

            get { return this.DefaultNamespace; }
        }

        /// <summary>
        /// Gets or sets the maximum token size passed to new projects.
        /// </summary>
        [Browsable(false)]
        public int SearchEngineMaxTokenSize
        {
            get
            {
                return this._searchEngineMaxTokenSize;
            }
            set
            {
                this._searchEngineMaxTokenSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the minimum token size passed to new projects.
        /// </summary>
        [Browsable(false)]
        public int SearchEngineMinTokenSize
        {
            get
            {
                return this._searchEngineMinTokenSize;
            }
            set
            {
                this._searchEngineMinTokenSize = value;
            }
        }

        /// <summary>
        /// Gets or sets the full words setting passed to new projects.
        /// </summary>
        [Browsable(false)]
        public bool SearchEngineFullWords
        {
            get
            {
                return this._searchEngineFullWords;
            }
            set
            {
                this._searchEngineFullWords = value;
            }
        }

        /// <summary>
        /// Gets a value indicating if any project part is dirty. Setting it clears the dirty state of all project parts.
        /// </summary>
        [Browsable(false)]
        public bool IsDirty
        {
            // Non-project parts never make the package dirty.
            get
            {
                foreach (Part part in this.Parts)
                {
                    ProjectPart pt = part as ProjectPart;
                    if (pt != null && pt.IsDirty)
                    {
                        return true;
                    }
                }

                return false;
            }
            // The assigned value is ignored. Any assignment, even true, clears the dirty state of
            // every ProjectPart.
            internal set
            {
                foreach (Part part in this.Parts)
                {
                    ProjectPart pt = part as ProjectPart;
                    if (pt != null)
                    {
                        pt.ClearDirty();
                    }
                }
            }
        }

        List<CodeFluentException> _warnings;

        protected override void OnPartsListChanged(object sender, ListChangedEventArgs e)
        {
        	switch (e.ListChangedType)
        	{
        		case ListChangedType.ItemAdded:
        		case ListChangedType.ItemChanged:
        			// Only additions and changes are checked, and the check runs before base
        			// processing. Any non-system part that is not a ProjectPart is rejected with
        			// an exception.
        			Part part = this.Parts[e.NewIndex];
                    if (!(part is ProjectPart) && !part.IsSystem)
                    {
                        throw new CodeFluentException(MessageFormatter.Format(Handler.GetValue<string>(1076, Assembly.GetExecutingAssembly()), part.AbsoluteFilePath));
                    }
        			break;
        	}

        	try
        	{
        		// Warnings from base processing do not stop the list change. They are collected,
        		// and CreateNew copies them into Project.Errors once the project exists.
        		base.OnPartsListChanged(sender, e);
        	}
        	catch (CodeFluentWarning warning)
        	{
        		if (_warnings == null)
        		{
        			_warnings = new List<CodeFluentException>();
        		}
        		_warnings.Add(warning);
        	}
        }

        /// <summary>
        /// Creates the specified part and places it into the collection of parts.
        /// </summary>
        /// <param name="filePath">The absolute path to the file.</param>
        /// <param name="ensureExists">Value indicating to ensure the part exists.</param>
        /// <returns>The created part.</returns>
        /// <remarks>The unknown relative path will be added to the list of parts using the GetRelativePath method.</remarks>
        public ProjectPart CreatePart(string filePath, bool ensureExists)
        {
            ProjectPart part = CreatePart(filePath);

            if (ensureExists)
            {
                part.EnsureExists();
            }

            return part;
        }

        /// <summary>
        /// Creates a new surface part and places it into the collection of parts.
        /// </summary>
        /// <param name="filePath"></param>
        public ProjectPart CreateSurfacePart(string filePath)
        {
            ProjectPart part = this.CreatePart(base.GetRelativePath(filePath), null, filePath, false);
            part.PartType = ProjectPartType.Surface;
            part.EnsureExists();
            return part;
        }

        /// <summary>
        /// Creates the specified part and places it into the collection of parts.
        /// </summary>
        /// <param name="filePath">The absolute path to the file.</param>
        /// <returns>The part created.</returns>
        /// <remarks>The unknown relative path will be added to the list of parts using the GetRelativePath method.</remarks>
        public new ProjectPart CreatePart(string filePath)
        {
            return (ProjectPart)base.CreatePart(filePath);
        }

        /// <summary>
        /// Creates the specified part and places it into the collection of parts.
        /// </summary>
        /// <param name="relativePath">The path of the part within the package.</param>
        /// <param name="contentType">The type of the content of this part.</param>
        /// <param name="filePath">File path if different than the document path.</param>
        /// <param name="ensureExists">Value indicating to ensure the part exists.</param>
        /// <returns>The part created.</returns>
        public ProjectPart CreatePart(string relativePath, string contentType, string filePath, bool ensureExists)
        {
            ProjectPart part = new ProjectPart(this, relativePath, contentType, filePath);

            if (ensureExists)
            {
                part.EnsureExists();
            }

            return part;
        }

        /// <summary>
        /// Creates the specified part and places it into the collection of parts.
        /// </summary>
        /// <param name="relativePath">The path of the part within the package.</param>
        /// <param name="contentType">The type of the content of this part.</param>
        /// <param name="filePath">File path if different than the document path.</param>
        /// <returns>The part created.</returns>
        public override Common.Packaging.Part CreatePart(string relativePath, string contentType, string filePath)
        {
            return this.CreatePart(relativePath, contentType, filePath, false);
        }

        /// <summary>
        /// Creates and opens a new Package file by using the specified file path and the default model namespace.
        /// </summary>
        /// <param name="filePath">The location of the new Package file.</param>
        /// <exception cref="System.ArgumentNullException">filePath is null.</exception>
        /// <exception cref="System.IO.IOException">File already exists.</exception>
        public override void CreateNew(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // The default namespace is the file name without extension. For example,
            // "C:\a\Shop.cfp" gives "Shop".
            this.CreateNew(filePath, System.IO.Path.GetFileNameWithoutExtension(filePath));
        }

        /// <summary>
        /// Creates and opens a new Package file by using the specified file path and default model namespace.
        /// </summary>
        /// <param name="filePath">The location of the new Package file.</param>
        /// <param name="defaultNamespace">The default model namespace.</param>
        /// <exception cref="System.ArgumentNullException">filePath is null.</exception>
        /// <exception cref="GalreTo.Model.Common.CodeFluentException">A model being already loaded into the package.</exception>
        /// <exception cref="System.IO.IOException">File already exists.</exception>
        public void CreateNew(string filePath, string defaultNamespace)
        {
            this.CreateNew(filePath, defaultNamespace, ProjectDesignOptions.EnableEvents);
        }

        /// <summary>
        /// Creates and opens a new Package file by using the specified file path and design options.
        /// </summary>
        /// <param name="filePath">The location of the new Package file.</param>
        /// <param name="defaultNamespace">The default model namespace.</param>
        /// <param name="options">A bitwise combination of the ProjectDesignOptions values.</param>
        /// <exception cref="System.ArgumentNullException">filePath is null.</exception>
        /// <exception cref="GalreTo.Model.Common.CodeFluentException">A model being already loaded into the package.</exception>
        /// <exception cref="System.IO.IOException">File already exists.</exception>
        public void CreateNew(string filePath, string defaultNamespace, ProjectDesignOptions options)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            }

            // An empty namespace is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(defaultNamespace))
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1997, Assembly.GetExecutingAssembly()));
            }

            // base.CreateNew runs first, so part-list warnings raised during it are already in
            // _warnings when the project is created.
            base.CreateNew(filePath);

            this.Project = this.CreateProject();
            if (_warnings != null)
            {
                this.Project.Errors.AddRange(_warnings.ToArray());
            }
            this.Project.Design(this, defaultNamespace, options);
        }

        /// <summary>
        /// Search settings are copied at creation time. Changing the package properties afterwards
        /// does not affect an existing project.
        /// </summary>
        private Project CreateProject()
        {
            Project project = new Project();
            project.SearchEngineFullWords = this.SearchEngineFullWords;
            project.SearchEngineMaxTokenSize = this.SearchEngineMaxTokenSize;
            project.SearchEngineMinTokenSize = this.SearchEngineMinTokenSize;
            return project;
        }

        /// <summary>
        /// Opens a GalreTo package file and adds new parts to it.
        /// </summary>
        /// <param name="filePath">The path to the GalreTo package file to open. This parameter cannot be null.</param>
        public override void Open(string filePath)
        {
            Open(filePath, ProjectLoadOptions.ShowFullNamesWithTypes);
        }

        /// <summary>
        /// Opens a GalreTo package file and adds new parts to it.
        /// </summary>
        /// <param name="filePath">The path to the GalreTo package file to open. This parameter cannot be null.</param>
        /// <param name="options">A bitwise combination of the ProjectLoadOptions values.</param>
        /// <exception cref="System.ArgumentNullException">filePath is null.</exception>
        /// <exception cref="GalreTo.Model.Common.CodeFluentException">A model being already loaded into the package.</exception>
        /// <exception cref="System.IO.IOException">File access error.</exception>
        /// <exception cref="System.IO.FileNotFoundException">The file does not exist.</exception>
        public void Open(string filePath, ProjectLoadOptions options)
        {
            OpenProject(this.CreateProject(), filePath, options);
        }

        /// <summary>
		/// Gets a value indicating if the package is compiled.
		/// </summary>
		[DisplayName("Is Compiled")]
		[ModelLevel(ModelLevel.GalreTo)]
		[Description("Determines if this package was compiled.")]
		[Category("Design")]
		public bool IsCompiled
        {
            get
            {
                // A package counts as compiled only when its file has a .dll extension, whatever
                // the case, for example "Model.DLL".
                return string.Compare(Path.GetExtension(this.FilePath), ".dll", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

		/// <summary>
		/// Opens a GalreTo package file and adds new parts to it.
		/// </summary>
		/// <param name="p">An existing project to open this package into.</param>
		/// <param name="filePath">The path to the GalreTo package file to open. This parameter cannot be null.</param>
		/// <param name="options">A bitwise combination of the ProjectLoadOptions values.</param>
		internal void OpenProject(Project p, string filePath, ProjectLoadOptions options)
        {
            // Project must be set before base.Open. Opening may assign RootModelPart, and that
            // setter only informs a non-null Project.
            this.Project = p;
            
            base.Open(filePath);

            // IsCompiled reads FilePath, so this test runs after base.Open. A compiled package
            // gets extra load flags added to the caller's options.
            if (this.IsCompiled)
            {
                options |= (ProjectLoadOptions)Handler.GetValue<int>(1557, Assembly.GetExecutingAssembly());
            }
            
            this.Project.Load(this, options);
        }

		/// <summary>
		/// Extract all the project files.
		/// </summary>
		/// <returns>True if all the project files have been extracted otherwise false.</returns>
		protected override bool ExtractFiles()
		{
			if (this.IsCompiled)
			{
		        this.OpenMergedFileAndCreateAnXmlManifestForIt();
				// Returning false means the compiled package has no files to extract. Its parts
				// are built in memory from the templates.
				return false;
			}
			
			return base.ExtractFiles();
		}

		private void OpenMergedFileAndCreateAnXmlManifestForIt()
        {
            ProjectPart part = this.CreatePart(Path.GetFileName(this.FilePath), null, this.FilePath, false);
                    
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Handler.GetValue<string>(2490, Assembly.GetExecutingAssembly()) + Path.GetFileNameWithoutExtension(this.FilePath) + Handler.GetValue<string>(3125, Assembly.GetExecutingAssembly()));
                     
            // The manifest document is attached to the root part before it is added, so
            // list-change handlers already see its content.
            part._modelDocument = doc;
            this.Parts.Add(part);
            // RootModelPart forwards to Project only when Project is set. OpenProject assigns
            // Project before base.Open, so this assignment reaches it.
            this.RootModelPart = part;

            AppDomain domain = null;
            ILoaderType loader;
            // A separate domain is created only when running in the default domain. Unloading it
            // in the finally block releases the template assemblies. Otherwise they are loaded
            // into the current domain and stay there.
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly())));
                // ILoaderType derives from MarshalByRefObject, so this is a proxy. Only the
                // returned strings cross the domain boundary, and the XmlDocuments are rebuilt on
                // this side.
                loader = domain.CreateInstanceFromAndUnwrap(Assembly.GetExecutingAssembly().Location, typeof(ILoaderType).FullName) as ILoaderType;
            }
            else
            {
                loader = new ILoaderType();
            }
           
            try
            {
		        string[] xmlValues = loader.FetchProjectsTemplatesInstances(this.FilePath);
		        if (xmlValues != null)
		        {
		            // Part names are deduplicated case-insensitively. When two templates yield the
		            // same name, only the first becomes a part and gets a manifest entry.
		            DistinctDictionary<string> dict = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);
		            for (int i = 0; i < xmlValues.Length; i++)
		            {
		                XmlDocument xdoc = new XmlDocument();
		                xdoc.LoadXml(xmlValues[i]);
		
		                XmlElement xpart = xdoc.SelectSingleNode(Handler.GetValue<string>(705, Assembly.GetExecutingAssembly()), GalreTo.Model.Common.Constants.CodeFluentNamespaceManager) as XmlElement;
		                if (xpart != null)
		                {
		                    // A template without a name attribute falls back to the prefix plus
		                    // its 1-based position. For example, the third document, with i = 2,
		                    // gets suffix 3.
		                    string partFileName = ILoaderType.FetchPartName(xpart, Handler.GetValue<string>(3019, Assembly.GetExecutingAssembly()) + (i + 1));
		                    if (!dict.Contains(partFileName))
		                    {
		                        dict.Add(partFileName);
		                        // The part file sits beside the package file. Its name is the part
		                        // name plus the same suffix that the manifest entry below records,
		                        // so the two must stay in step.
		                        ProjectPart tmp = this.CreatePart(Path.Combine(this.DirectoryPath, partFileName + Handler.GetValue<string>(3243, Assembly.GetExecutingAssembly())));
		                        tmp._modelDocument = xdoc;
		                        this.Parts.Add(tmp);
		
		                        XmlElement manifestPart = doc.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2198, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
		                        XmlUtilities.SetAttribute(manifestPart, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), partFileName);
		                        XmlUtilities.SetAttribute(manifestPart, Handler.GetValue<string>(1842, Assembly.GetExecutingAssembly()), partFileName + Handler.GetValue<string>(3243, Assembly.GetExecutingAssembly()));
		                        doc.DocumentElement.AppendChild(manifestPart);
		                    }
		                }
		            }
		        }
            }
            finally
            {
                if (domain != null)
                {
                    AppDomain.Unload(domain);
                }
            }
        }

		internal static XmlDocument OpenCompiledAssembly(string location, string typename)
        {
            AppDomain domain = null;
            ILoaderType loader;

            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly())));
                loader = domain.CreateInstanceFromAndUnwrap(Assembly.GetExecutingAssembly().Location, typeof(ILoaderType).FullName) as ILoaderType;
            }
            else
            {
                loader = new ILoaderType();
            }

            try
            {
                string xmlValue = loader.OpenType(location, typename);
                if (xmlValue == null)
                {
                    return null;
                }
                    
                XmlDocument fetchedInfo = new XmlDocument();
                fetchedInfo.LoadXml(xmlValue);
                return fetchedInfo;
            }
            finally
            {
                if (domain != null)
                {
                    AppDomain.Unload(domain);
                }
            }
        }

		internal static Assembly ProjectAssemblyResolver(object sender, ResolveEventArgs args)
        {
            Assembly asm = FetchAssemblyDependencies(args.Name, typeof(CodeFluentException));
            if (asm == null)
            {
                asm = FetchAssemblyDependencies(args.Name, typeof(Project));
                if (asm == null)
                {
                    asm = FetchAssemblyDependencies(args.Name, typeof(GalreToContext));
                    if (asm == null)
                    {
                        asm = FetchAssemblyDependencies(args.Name, typeof(GalreTo.Model.Common.Templating.Template));
                    }
                }
            }
            if (asm == null)
            {
                // Already loaded assemblies match only on the exact full name.
                foreach (Assembly assm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assm.FullName == args.Name)
                    {
                        asm = assm;
                        break;
                    }
                }
            }
            // This last fallback applies only to names with the given prefix. It loads a file of
            // that name from the directory of this library, and only if the file exists. Otherwise
            // it returns null and resolution continues elsewhere.
            if (asm == null && args.Name.StartsWith(Handler.GetValue<string>(258, Assembly.GetExecutingAssembly())))
            {
                string fileName = args.Name;
                // Everything from the first separator character on is dropped, so a full display
                // name is reduced to its simple name before the file name is built.
                int index = fileName.IndexOf((char)Handler.GetValue<int>(2903, Assembly.GetExecutingAssembly()));
                if (index >= 0)
                {
                    fileName = fileName.Substring(0, index).Trim();
                }
                string file = Path.Combine(Path.GetDirectoryName(typeof(ProjectPackage).Assembly.Location), fileName + Handler.GetValue<string>(2458, Assembly.GetExecutingAssembly()));
                if (IOUtilities.FileExists(file))
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    asm = Assembly.Load(name);
                }
            }
            return asm;
        }
        
        /// <summary>
        /// This matches when the requested name equals either the assembly full name or the
        /// namespace of the given type.
        /// </summary>
        private static Assembly FetchAssemblyDependencies(string assemblyName, Type type)
        {
            if (type.Assembly.FullName == assemblyName)
            {
                return type.Assembly;
            }
            else if (type.Namespace == assemblyName)
            {
                return type.Assembly;
            }
            return null;
        }

        /// <summary>
        /// Gets the project loaded into this package.
        /// </summary>
		[Browsable(false)]
        public Project Project
        {
            get
            {
                return this._project;
            }
            private set
            {
                this._project = value;
            }
        }

        /// <summary>
        /// Unspecified leaves the options untouched. Free and Normalized first mask the flags, then
        /// set their format flag. Applying it twice gives the same result, which matters because
        /// Save(options) and SaveCore both call it.
        /// </summary>
        internal static ProjectSaveOptions SetSaveBehavior(ProjectSaveOptions options, PackageSaveOption saveOptions)
        {
            if (saveOptions == PackageSaveOption.Unspecified)
            {
                return options;
            }

            if (saveOptions == PackageSaveOption.Free)
            {
                options &= (ProjectSaveOptions)Handler.GetValue<int>(3227, Assembly.GetExecutingAssembly());
                options |= ProjectSaveOptions.FreeFormat;
            }

            if (saveOptions == PackageSaveOption.Normalized)
            {
                options &= (ProjectSaveOptions)Handler.GetValue<int>(3018, Assembly.GetExecutingAssembly());
                options |= ProjectSaveOptions.NormalizedFormat;
            }

            return options;
        }

        /// <summary>
        /// Gets or sets the writer settings used to write Part xml.
        /// </summary>
        [Browsable(false)]
        public XmlWriterSettings WriterSettings
        {
            get
            {
                return this._writerSettings;
            }
            set
            {
                this._writerSettings = value;
            }
        }

        /// <summary>
        /// Defines the save options handled by the current package.
        /// </summary>
        [DisplayName("Save Options")]
        [DefaultValue(PackageSaveOption.Unspecified)]
        [ModelLevel(ModelLevel.GalreTo)]
        [Category("Design")]
        [Description("Defines the default format of the package.")]
        public PackageSaveOption SaveOptions
        {
            get
            {
                return this._saveOptions;
            }
            set
            {
                this._saveOptions = value;
            }
        }

        /// <summary>
        /// Defines the root model part (the root model part is a model part and the entry point to the GalreTo model).
        /// </summary>
        [Description("Defines the root model part. The root model part is a model part and the entry point to the GalreTo model.")]
        [Category("Design")]
        [DisplayName("Root Model Part")]
        [ModelLevel(ModelLevel.GalreTo)]
        [ReadOnly(true)]
        public new ProjectPart RootModelPart
        {
            [DebuggerStepThrough]

            get
            {
                return (ProjectPart)base.RootModelPart;
            }
            set
            {
                // Only reference equality is checked, so reassigning the same part does not notify
                // the project again.
                if (!object.ReferenceEquals(value, base.RootModelPart))
                {
                    base.RootModelPart = value;

                    if (this.Project != null)
                    {
                        this.Project.Part = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the last default namespace from the project but without persisting it.
        /// </summary>
        [Browsable(false)]
        public string DefaultNamespace
        {
            [DebuggerStepThrough]

            get
            {
                // This is null until a project is created or opened, and so is DisplayName.
                if (this.Project == null)
                {
                    return null;
                }
                return this.Project.DefaultNamespace;
            }
        }

        /// <summary>
        /// Removes all imports related to the specified type.
        /// </summary>
        /// <param name="typeName">The type name.</param>
        /// <remarks>The package parts that import the specified type will not be removed. Only the type import entries will be removed.</remarks>
        public bool RemoveCompiledImport(string typeName)
        {
            return this.RemoveCompiledImport(typeName, RemoveImportOptions.None);
        }

        /// <summary>
        /// Removes all imports related to the specified type.
        /// </summary>
        /// <param name="typeName">The type name.</param>
        /// <param name="options">The remove import options.</param>
        /// <remarks>The package parts that import the specified type will not be removed. Only the type import entries will be removed.</remarks>
        public bool RemoveCompiledImport(string typeName, RemoveImportOptions options)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()));
            }

            bool removed = false;

            foreach (Part part in this.Parts)
            {
                ProjectPart pt = part as ProjectPart;
                if (pt != null)
                {
                    if (pt.RemoveCompiledImport(typeName, options))
                    {
                        removed = true;
                    }
                }
            }

            return removed;
        }

        /// <summary>
        /// Removes all imports related to the specified pattern.
        /// </summary>
		/// <param name="pattern">The pattern.</param>
		/// <remarks>The package parts that import the specified pattern will not be removed. Only the pattern import entries will be removed.</remarks>
        /// <summary>
        /// The type written on the import element of a compiled part: the class that loads it.
        /// </summary>
        internal static readonly string ProjectPartNodeName = typeof(ProjectPart).FullName;

        /// <summary>
        /// Loads the model document of a project reference (a model project file); null when the
        /// reference is not a model file or the file doesn't exist.
        /// </summary>
        internal static XmlDocument LoadReferencedDocument(string path, string assemblyFullName)
        {
            if (string.IsNullOrEmpty(path) || !Reference.IsFileReference(path) || !File.Exists(path))
                return null;

            XmlDocument document = new XmlDocument();
            document.Load(path);
            return document;
        }

        public bool RemoveImport(Pattern pattern)
        {
            return this.RemoveImport(pattern, RemoveImportOptions.None);
        }

		/// <summary>
        /// Removes all imports related to the specified pattern.
        /// </summary>
		/// <param name="pattern">The pattern.</param>
		/// <param name="options">The remove import options.</param>
		/// <remarks>The package parts that import the specified pattern will not be removed. Only the pattern import entries will be removed.</remarks>
        public bool RemoveImport(Pattern pattern, RemoveImportOptions options)
        {
            if (pattern == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2198, Assembly.GetExecutingAssembly()));
            }

            bool removed = false;

            foreach (Part part in this.Parts)
            {
                ProjectPart pt = part as ProjectPart;
                if (pt != null)
                {
                    if (pt.RemoveImport(pattern.PartPath, options))
                    {
                        removed = true;
                    }
                }
            }

            return removed;
        }

		/// <summary>
        /// Removes all imports pointing to the part file.
        /// </summary>
		/// <param name="partAbsoluteFilePath">The part file.</param>
		/// <remarks>The package parts that import the specified file will not be removed. Only the file import entries will be removed.</remarks>
        public bool RemoveImport(string partAbsoluteFilePath)
        {
			return this.RemoveImport(partAbsoluteFilePath, RemoveImportOptions.None);
		}

		/// <summary>
        /// Removes all imports pointing to the part file.
        /// </summary>
		/// <param name="partAbsoluteFilePath">The part file.</param>
		/// <param name="options">The remove import options.</param>
		/// <remarks>The package parts that import the specified file will not be removed. Only the file import entries will be removed.</remarks>
        public bool RemoveImport(string partAbsoluteFilePath, RemoveImportOptions options)
        {
            if (partAbsoluteFilePath == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2552, Assembly.GetExecutingAssembly()));
            }

            bool removed = false;

            foreach (Part part in this.Parts)
            {
                ProjectPart pt = part as ProjectPart;
                if (pt != null)
                {
                    if (pt.RemoveImport(partAbsoluteFilePath, options))
                    {
                        removed = true;
                    }
                }
            }

            return removed;
        }

		protected override void SavingManifest(XmlDocument doc)
		{
			if (doc.DocumentElement != null && this.Project != null)
			{
				doc.DocumentElement.SetAttribute(Handler.GetValue<string>(2571, Assembly.GetExecutingAssembly()), Project.LicenseUsage);
			}
		}

		/// <summary>
		/// Saves the file on disk as a project structure.
		/// </summary>
		public void Save()
		{
			this.Save(ProjectSaveOptions.Default);
		}

        /// <summary>
		/// Saves the file on disk with the specified path.
		/// </summary>
		/// <param name="cfxFilePath">Absolute file path name of the new project to create. Null to use the current value of the FullPath property.</param>
		/// <param name="removeSensitiveInformation">True if all sensitive information must be removed.</param>
		public override void Save(string cfxFilePath, bool removeSensitiveInformation)
		{
			ProjectSaveOptions options = ProjectSaveOptions.Default;
			
			if (removeSensitiveInformation)
			{
			    options |= ProjectSaveOptions.RemoveSensitiveInformation;
			}
			
			this.Save(cfxFilePath, null, options);
		}

        /// <summary>
        /// Saves the file on disk with the specified path.
        /// </summary>
        /// <param name="options">The save options.</param>
        public void Save(ProjectSaveOptions options)
        {
            options = ProjectPackage.SetSaveBehavior(options, SaveOptions);

            this.Save(null, null, options);
        }

        /// <summary>
        /// Gets a boolean value indicating if the specified path is a cfx file.
        /// </summary>
        /// <param name="path">The path to analyze.</param>
        /// <returns>True if the specified path is a cfx file or false if the specified path is a cfp or ccp file.</returns>
        public static bool IsCfxFormatPath(string path)
        {
            // Null is not a cfx path. Only the two extensions compared below qualify, whatever
            // their case.
            if (path == null)
            {
                return false;
            }

            string extension = System.IO.Path.GetExtension(path);

            if (string.Compare(extension, Handler.GetValue<string>(1768, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else if (string.Compare(extension, Handler.GetValue<string>(378, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
		/// Saves the file on disk with the specified path.
		/// </summary>
		/// <param name="cfxFilePath">Absolute file path name of the new project to create. Null to use the current value of the FullPath property.</param>
		/// <param name="options">The GalreTo Model format to save the model in.</param>
		public void Save(string cfxFilePath, ProjectSaveOptions options)
		{
            options = ProjectPackage.SetSaveBehavior(options, SaveOptions);
            
            this.Save(cfxFilePath, null, options);
		}

		/// <summary>
		/// Saves the file on disk with the specified path.
		/// </summary>
		/// <param name="cfxFilePath">Absolute file path name of the new project to create. Null to use the current value of the FullPath property.</param>
		/// <param name="encoding">The custom output file encoding to use or null to use the default settings (UTF-8).</param>
		/// <param name="options">The GalreTo Model format to save the model in.</param>
		public void Save(string cfxFilePath, System.Text.Encoding encoding, ProjectSaveOptions options)
		{
			this.Save(cfxFilePath, encoding, options, null);
		}

		/// <summary>
		/// Saves the project using the new specified default namespace.
		/// </summary>
		/// <param name="cfxFilePath">Absolute file path name of the new project to create. Null to use the current value of the FullPath property.</param>
		/// <param name="encoding">The custom output file encoding to use or null to use the default settings (UTF-8).</param>
		/// <param name="options">The GalreTo Model format to save the model in.</param>
		/// <param name="newDefaultNamespace">The new default namespace to use. This takes no effects on parts that have been imported from other projects.</param>
		public void Save(string cfxFilePath, System.Text.Encoding encoding, ProjectSaveOptions options, string newDefaultNamespace)
		{
			// Without a new namespace, the save runs directly and _newDefaultNamespace is left as
			// is.
			if (newDefaultNamespace == null)
			{
				this.SaveCore(cfxFilePath, encoding, options);
				return;
			}

			// The namespace is validated before anything is written, so an invalid name leaves the
			// files untouched.
			if (!ConvertUtilities.IsValidNamespaceIdentifier(newDefaultNamespace))
			{
				throw new ArgumentException(null, Handler.GetValue<string>(650, Assembly.GetExecutingAssembly()));
			}

			// The field holds the new namespace only for the duration of this save. The finally
			// block clears it so later saves do not reuse it, even when saving throws.
			this._newDefaultNamespace = newDefaultNamespace;

			try
			{
				this.SaveCore(cfxFilePath, encoding, options);
			}
			finally
			{
				this._newDefaultNamespace = null;
			}
		}

        private void SaveCore(string cfxFilePath, System.Text.Encoding encoding, ProjectSaveOptions options)
        {
            options = ProjectPackage.SetSaveBehavior(options, SaveOptions);

            // A null path adds a flag that later routes model parts to their own current paths. A
            // non-null path is made absolute first.
            if (cfxFilePath == null)
            {
                options |= (ProjectSaveOptions)Handler.GetValue<int>(2121, Assembly.GetExecutingAssembly());
            }
            else
            {
                cfxFilePath = System.IO.Path.GetFullPath(cfxFilePath);
            }

            // A target path with either archive extension forces the archive branch, whatever
            // options the caller passed.
            if (IsCfxFormatPath(cfxFilePath))
            {
                options |= (ProjectSaveOptions)Handler.GetValue<int>(163, Assembly.GetExecutingAssembly());
            }

            if (((int)options & Handler.GetValue<int>(163, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(163, Assembly.GetExecutingAssembly()))
            {
                if (cfxFilePath == null)
                {
                    // With no target, a non-archive package gets an archive beside its file with
                    // the extension changed. An archive package overwrites itself.
                    if (!this.IsArchive)
                    {
                        cfxFilePath = System.IO.Path.ChangeExtension(this.FilePath, Handler.GetValue<string>(378, Assembly.GetExecutingAssembly()));
                    }
                    else
                    {
                        cfxFilePath = this.FilePath;
                    }
                }
            
                // Files are staged in a temp folder named after the archive file. The root part is
                // written there first, then base.Save packs the result.
                string cfxTmpFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(cfxFilePath));
                string tmpFilePath = System.IO.Path.Combine(cfxTmpFolder, System.IO.Path.GetFileName(this.RootModelPart.FilePath));
                IOUtilities.PathCreateDirectory(tmpFilePath);
                // This nested save gets a non-null temporary path and the masked options. It must
                // not take the archive branch again, or it would recurse.
                this.Save(tmpFilePath, encoding, (ProjectSaveOptions)((int)options & Handler.GetValue<int>(434, Assembly.GetExecutingAssembly())));
                base.Save(cfxFilePath, ((int)options & Handler.GetValue<int>(923, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(923, Assembly.GetExecutingAssembly()));
            }
            else
            {
                // Creator is filled only when unset. It is built from the domain name, a separator
                // and the user name.
                if (this.Creator == null)
                {
                    this.Creator = System.Environment.UserDomainName + Handler.GetValue<string>(2301, Assembly.GetExecutingAssembly()) + System.Environment.UserName;
                }

			    foreach (Part part in this.Parts)
			    {
                    ProjectPart pt = part as ProjectPart;
                    // External parts are never written or copied by this save.
                    if (pt != null && !pt.IsExternal)
                    {
			            if (!pt.IsModel)
			            {
                            // A non-model part is copied next to the target only when neither flag
                            // is set and its source file exists. The last flag decides whether an
                            // existing target may be overwritten.
                            if (((int)options & Handler.GetValue<int>(2121, Assembly.GetExecutingAssembly())) != Handler.GetValue<int>(2121, Assembly.GetExecutingAssembly())
                                && ((int)options & Handler.GetValue<int>(1938, Assembly.GetExecutingAssembly())) != Handler.GetValue<int>(1938, Assembly.GetExecutingAssembly())
                                && System.IO.File.Exists(pt.AbsoluteFilePath))
			                {
			                    string absoluteFilePath = System.IO.Path.GetDirectoryName(cfxFilePath);
			                    string filePath = System.IO.Path.Combine(absoluteFilePath, pt.RelativePath);
			                    IOUtilities.PathOverwrite(pt.AbsoluteFilePath, filePath, !(((int)options & Handler.GetValue<int>(775, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(775, Assembly.GetExecutingAssembly())));
			                }
			                else if (pt.CanBeModel && !System.IO.File.Exists(pt.AbsoluteFilePath) && ((int)options & Handler.GetValue<int>(2950, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(2950, Assembly.GetExecutingAssembly()))
			                {
			                    pt.Save(null, encoding, options);
			                }
			            }
			            else
			            {
			                string filePath;
			                if (((int)options & Handler.GetValue<int>(2121, Assembly.GetExecutingAssembly())) == Handler.GetValue<int>(2121, Assembly.GetExecutingAssembly()))
			                {
			                    filePath = pt.AbsoluteFilePath;
			                }
			                else
			                {
			                    string absoluteFilePath = System.IO.Path.GetDirectoryName(cfxFilePath);
                                // Outside the archive branch, the root model is written to the
                                // target path itself. Other model parts keep their relative layout
                                // under the target directory.
                                if (((int)options & Handler.GetValue<int>(163, Assembly.GetExecutingAssembly())) != Handler.GetValue<int>(163, Assembly.GetExecutingAssembly()) && pt.IsRootModel)
			                    {
                                    filePath = cfxFilePath;
                                }
                                else
                                {
                                    filePath = System.IO.Path.Combine(absoluteFilePath, pt.RelativePath);
                                }
			                }
			
			                pt.Save(filePath, encoding, options);
			            }
                    }
			    }

                // Dirty state is cleared after every part has been written, unless KeepDirty is
                // set. A save that throws part way leaves the project dirty.
                if ((options & ProjectSaveOptions.KeepDirty) != ProjectSaveOptions.KeepDirty && this.Project != null)
                {
                	this.Project.IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Copies all references, that are file based, to the specified directory.
        /// </summary>
        /// <param name="directoryPath">Directory path to copy the references into.</param>
		/// <param name="options">Copy options.</param>
		/// <param name="callback">A callback for handling references to skip.</param>
		/// <param name="copiedCallback">A callback for handling copied references.</param>
		/// <exception cref="ArgumentNullException">directoryPath is null.</exception>
		/// <exception cref="ArgumentException">directoryPath is equal to package directory path.</exception>
        /// <exception cref="System.IO.IOException">An I/O error occured (path too long, drive not ready or disabled, ...)</exception>
        protected override void CopyReferences(string directoryPath, PackageCopyOptions options, CopyCallback callback, CopiedCallback copiedCallback)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2783, Assembly.GetExecutingAssembly()));
            }

            // Copying into the package's own directory is refused, because the source and target
            // of each reference would be the same.
            if (IOUtilities.PathIsEqual(this.DirectoryPath, directoryPath))
            {
                throw new ArgumentException(null, Handler.GetValue<string>(2783, Assembly.GetExecutingAssembly()));
            }

            // Without a project there are no references, and nothing is copied.
            if (this.Project == null)
            {
                return;
            }

            bool overwrite = ((options & (PackageCopyOptions.Overwrite | PackageCopyOptions.CopyOnlyIfNewer)) != 0);

            foreach (string referenceName in this.Project.GetProjectReferenceFileNames())
            {
                string referencePath;

                // References that fail to resolve, or resolve to null, are skipped without error.
                try
                {
                    Reference.ResolveReferenceAssemblyPath(this.Project, referenceName, true, out referencePath);
                    if (referencePath == null)
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                // Only relative names with valid characters are copied. Rooted names are skipped,
                // which keeps every copy under directoryPath.
                if (!IOUtilities.PathHasInvalidChars(referenceName) && !System.IO.Path.IsPathRooted(referenceName))
                {
                    string path = System.IO.Path.Combine(directoryPath, referenceName);

                    // A null callback copies every reference. Otherwise the callback can veto each
                    // one.
                    if ((callback == null || callback(referencePath, path)) && !IsCopySkipped(referencePath, path, options))
                    {
                        IOUtilities.PathCreateDirectory(path);
                        if (overwrite)
                        {
                            IOUtilities.PathOverwrite(referencePath, path, true);
                        }
                        else
                        {
                            // Without Overwrite or CopyOnlyIfNewer, File.Copy throws IOException when the target
                            // already exists, and that ends the whole loop.
                            System.IO.File.Copy(referencePath, path);
                        }
                        if (copiedCallback != null)
                        {
                            copiedCallback(referencePath, path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads project templates from compiled assemblies, possibly in a separate application domain.
        /// </summary>
        private class ILoaderType : MarshalByRefObject
        {
            private const string PartNameAttributeName = "partName";

            public ILoaderType()
            {
            }

            public string OpenType(string location, string typeName)
            {
                // The resolver is attached to whichever domain this loader lives in. In a separate
                // domain that domain is then unloaded, so the handler goes with it. In the current
                // domain another handler is added on every call.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ProjectPackage.ProjectAssemblyResolver);
                // GetAssemblyName reads the identity from the file, so the assembly is loaded by
                // name and the resolver above can satisfy its references to this library.
                Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(location));
                return RunTemplate(assembly.GetType(typeName, false));
            }

            /// <summary>
            /// It returns null for a missing type, a type that is not a template, a failed
            /// instance, a null result or a document without the part element. Callers treat null
            /// as "no template".
            /// </summary>
            private static string RunTemplate(Type type)
            {
                if (type == null)
                {
                    return null;
                }

                if (!typeof(IProjectTemplate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
                {
                    return null;
                }

                // Activator.CreateInstance needs a public parameterless constructor. Types without
                // one throw here instead of being skipped.
                IProjectTemplate template = Activator.CreateInstance(type) as IProjectTemplate;
                if (template == null)
                {
                    return null;
                }

                Dictionary<object, object> context = new Dictionary<object, object>();
                context[Handler.GetValue<string>(2814, Assembly.GetExecutingAssembly())] = true;

                XmlDocument doc = template.Run(context);
                if (doc == null)
                {
                    return null;
                }

                XmlElement xpart = doc.SelectSingleNode(Handler.GetValue<string>(705, Assembly.GetExecutingAssembly()), GalreTo.Model.Common.Constants.CodeFluentNamespaceManager) as XmlElement;
                if (xpart == null)
                {
                    return null;
                }

                // The part is stamped with the type full name, which FetchPartName later reads as
                // the part file name.
                SetPartName(xpart, type.FullName);
                return doc.OuterXml;
            }

            public string[] FetchProjectsTemplatesInstances(string location)
            {
                // This is the same resolver hookup as in OpenType. It must come before the load
                // and before GetTypes, which is where dependencies get resolved.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ProjectPackage.ProjectAssemblyResolver);
                List<string> values = new List<string>();
                Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(location));
                // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot
                // load, so a single broken type aborts the whole fetch.
                foreach (Type type in assembly.GetTypes())
                {
                    string xml = RunTemplate(type);
                    if (xml != null)
                    {
                        values.Add(xml);
                    }
                }

                // This is never null. It returns an empty array when no type yields a template,
                // and the caller then adds no parts.
                return values.ToArray();
            }

            /// <summary>
            /// The default applies when the attribute is absent.
            /// </summary>
            public static string FetchPartName(XmlElement element, string defaultValue)
            {
                return XmlUtilities.GetAttribute<string>(element, PartNameAttributeName, defaultValue);
            }

            private static void SetPartName(XmlElement element, string partName)
            {
                XmlUtilities.SetAttribute(element, PartNameAttributeName, partName);
            }
        }
    }
}
