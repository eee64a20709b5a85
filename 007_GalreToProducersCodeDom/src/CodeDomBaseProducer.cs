using System;
using System.Collections;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom.Resources;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Provides members to create a producer that builds code with CodeDom: the target language and
    /// its provider, the compile units, types and files produced, the compilation of the produced
    /// files, the naming of the generated members and the sub-producers run on each unit.
    /// </summary>
    public abstract class CodeDomBaseProducer : BaseProducer
    {
        /// <summary>
        /// Represents a method called for each member of a generated type.
        /// </summary>
        /// <param name="type">The type declaration.</param>
        /// <param name="member">The member.</param>
        /// <returns><c>true</c> to go on with the next member; otherwise, <c>false</c>.</returns>
        public delegate bool CodeTypeMemberCallback(CodeTypeDeclaration type, CodeTypeMember member);

        private readonly Dictionary<string, CodeNamespace> _namespaces = new Dictionary<string, CodeNamespace>(StringComparer.Ordinal);
        private readonly Hashtable _allTypes = new Hashtable();
        private readonly List<string> _fileNames = new List<string>();
        private readonly List<string> _referencedAssemblies = new List<string>();
        private SubProducerCollection _subProducers;
        private CodeDomProvider _codeDomProvider;
        private CodeGeneratorOptions _codeGeneratorOptions;
        private string _outputName;

        #region Language

        /// <summary>
        /// Gets or sets the language as written in the configuration.
        /// </summary>
        [Category("Source Production")]
        [DisplayName("Language")]
        [Description("Defines the language of the produced source files.")]
        [ModelLevel(ModelLevel.Normal)]
        public virtual LanguageCode EditorLanguageCode
        {
            get
            {
                return XmlUtilities.GetAttribute<LanguageCode>(Element, "languageCode", LanguageCode.Undefined);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "languageCode", value.ToString());
                _codeDomProvider = null;
                OnPropertyChanged("LanguageCode");
            }
        }

        /// <summary>
        /// Gets the language of the produced code. A sub-producer uses its parent's language; an
        /// unset language means C#.
        /// </summary>
        [Browsable(false)]
        public virtual LanguageCode LanguageCode
        {
            get
            {
                CodeDomBaseProducer parent = ParentProducer as CodeDomBaseProducer;
                if (parent != null)
                {
                    return parent.LanguageCode;
                }

                LanguageCode language = EditorLanguageCode;
                if (language == LanguageCode.Unknown || language == LanguageCode.Undefined)
                {
                    return LanguageCode.CSharp;
                }
                return language;
            }
        }

        /// <summary>
        /// Gets the CodeDom provider of the produced language.
        /// </summary>
        [Browsable(false)]
        public virtual CodeDomProvider CodeDomProvider
        {
            get
            {
                if (_codeDomProvider == null)
                {
                    string language = LanguageCode == LanguageCode.VisualBasic ? "VisualBasic" : "CSharp";
                    Dictionary<string, string> options = GetCodeDomProviderOptions();
                    _codeDomProvider = options.Count > 0 ? CodeDomProvider.CreateProvider(language, options) : CodeDomProvider.CreateProvider(language);
                }
                return _codeDomProvider;
            }
        }

        /// <summary>
        /// Gets the options used to write the produced code.
        /// </summary>
        [Browsable(false)]
        public virtual CodeGeneratorOptions CodeGeneratorOptions
        {
            get
            {
                if (_codeGeneratorOptions == null)
                {
                    _codeGeneratorOptions = new CodeGeneratorOptions();
                    _codeGeneratorOptions.BracingStyle = "C";
                    _codeGeneratorOptions.BlankLinesBetweenMembers = true;
                    _codeGeneratorOptions.VerbatimOrder = true;
                }
                return _codeGeneratorOptions;
            }
        }

        /// <summary>
        /// Gets or sets the extension of the produced source files, with its leading dot (".cs",
        /// ".vb"). Unless set, it is the language's.
        /// </summary>
        [Browsable(false)]
        public virtual string FileExtension
        {
            get
            {
                string extension = XmlUtilities.GetAttribute(Element, "fileExtension", (string)null);
                if (string.IsNullOrEmpty(extension))
                {
                    extension = CodeDomProvider.FileExtension;
                }
                if (!extension.StartsWith(".", StringComparison.Ordinal))
                {
                    extension = "." + extension;
                }
                return extension;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "fileExtension", value);
                OnPropertyChanged("FileExtension");
            }
        }

        /// <summary>
        /// Gets a value indicating whether a public method can implement an interface member
        /// without an explicit implementation.
        /// </summary>
        [Browsable(false)]
        public virtual bool DoesLanguageSupportPublicInterfaceImplementation
        {
            get
            {
                return LanguageCode == LanguageCode.CSharp;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a catch clause can be written without a variable.
        /// </summary>
        [Browsable(false)]
        public virtual bool DoesLanguageSupportParameterLessCatch
        {
            get
            {
                return LanguageCode == LanguageCode.CSharp;
            }
        }

        /// <summary>
        /// Gets a value indicating whether an attribute argument can be a cast or another
        /// expression that is not a plain constant.
        /// </summary>
        [Browsable(false)]
        public virtual bool DoesLanguageSupportNonConstantAttributeValues
        {
            get
            {
                return LanguageCode == LanguageCode.CSharp;
            }
        }

        /// <summary>
        /// Throws when the project uses a pattern that the given language can't produce.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="patternNames">The names of the unsupported patterns.</param>
        protected virtual void CheckUnsupportedPatterns(LanguageCode language, string[] patternNames)
        {
            if (patternNames == null)
            {
                throw new ArgumentNullException("patternNames");
            }

            foreach (string patternName in patternNames)
            {
                if (Project.HasPattern(patternName))
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("unsupportedPattern", patternName, language));
                }
            }
        }

        #endregion

        #region Output and compilation

        /// <summary>
        /// Gets or sets the output name as written in the configuration.
        /// </summary>
        [Category("Compilation")]
        [DisplayName("Output Name")]
        [Description("Defines the name of the compiled assembly. {0} is replaced by the project default namespace.")]
        [ModelLevel(ModelLevel.Normal)]
        public virtual string EditorOutputName
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "outputName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "outputName", value);
                _outputName = null;
                OnPropertyChanged("OutputName");
            }
        }

        /// <summary>
        /// Gets or sets the compiled assembly name. It defaults to the project default namespace
        /// with a ".dll" extension; {0} is replaced by the project default namespace.
        /// </summary>
        [Browsable(false)]
        public virtual string OutputName
        {
            get
            {
                if (_outputName == null)
                {
                    string name = ConvertUtilities.Nullify(EditorOutputName, true);
                    if (name == null)
                    {
                        name = "{0}.dll";
                    }
                    _outputName = string.Format(CultureInfo.CurrentCulture, name, Project.DefaultNamespace);
                }
                return _outputName;
            }
            set
            {
                _outputName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the produced files are compiled with the CodeDom
        /// compiler.
        /// </summary>
        [Category("Compilation")]
        [DisplayName("Compile")]
        [Description("Determines if the produced files are compiled into the output assembly.")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Normal)]
        public virtual bool MustCompile
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "compile", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "compile", value.ToString().ToLowerInvariant());
                OnPropertyChanged("MustCompile");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the produced files are compiled by a Visual
        /// Studio project rather than here.
        /// </summary>
        [Category("Compilation")]
        [DisplayName("Compile With Visual Studio")]
        [Description("Determines if the produced files are compiled with Visual Studio.")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Normal)]
        public virtual bool MustCompileWithVisualStudio
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "compileWithVisualStudio", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "compileWithVisualStudio", value.ToString().ToLowerInvariant());
                OnPropertyChanged("MustCompileWithVisualStudio");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the XML documentation file is produced with the
        /// compiled assembly.
        /// </summary>
        [Category("Compilation")]
        [DisplayName("Generate Documentation")]
        [Description("Determines if the XML documentation file is produced when compiling.")]
        [DefaultValue(false)]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual bool MustGenerateDocumentation
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "generateDocumentation", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "generateDocumentation", value.ToString().ToLowerInvariant());
                OnPropertyChanged("MustGenerateDocumentation");
            }
        }

        /// <summary>
        /// Gets or sets the namespaces imported project-wide when compiling Visual Basic
        /// (separated by ';' or ',').
        /// </summary>
        [Category("Compilation")]
        [DisplayName("Namespace Imports")]
        [Description("Defines the namespaces imported project-wide when compiling Visual Basic, separated by ';'.")]
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual string EditorNamespaceImports
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "namespaceImports", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "namespaceImports", value);
                OnPropertyChanged("NamespaceImports");
            }
        }

        /// <summary>
        /// Gets or sets the options of the CodeDom provider, as "name=value" pairs separated by ';'
        /// (e.g. "CompilerVersion=v4.0").
        /// </summary>
        [Category("Compilation")]
        [DisplayName("CodeDom Provider Options")]
        [Description("Defines the options of the compiler provider, as name=value pairs separated by ';' (for example CompilerVersion=v4.0).")]
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual string EditorCodeDomProviderOptions
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "codeDomProviderOptions", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "codeDomProviderOptions", value);
                _codeDomProvider = null;
                OnPropertyChanged("CodeDomProviderOptions");
            }
        }

        /// <summary>
        /// Gets or sets the type holding the Main method of a compiled executable.
        /// </summary>
        [Category("Compilation")]
        [DisplayName("Main Class Name")]
        [Description("Defines the type holding the Main method when the output is an executable.")]
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual string EditorCompileMainClassName
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "compileMainClassName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "compileMainClassName", value);
                OnPropertyChanged("CompileMainClassName");
            }
        }

        /// <summary>
        /// Gets the CodeDom provider options read from <see cref="EditorCodeDomProviderOptions"/>.
        /// </summary>
        protected virtual Dictionary<string, string> GetCodeDomProviderOptions()
        {
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string text = EditorCodeDomProviderOptions;
            if (string.IsNullOrEmpty(text))
            {
                return options;
            }
            foreach (string pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    options[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
                }
            }
            return options;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the production of files is skipped; only the
        /// Visual Studio project update runs.
        /// </summary>
        [Browsable(false)]
        public virtual bool MustSkipProduction
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "skipProduction", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "skipProduction", value.ToString().ToLowerInvariant());
                OnPropertyChanged("MustSkipProduction");
            }
        }

        /// <summary>
        /// Gets the way produced files are grouped and written.
        /// </summary>
        [Browsable(false)]
        public virtual TargetProductionOptions TargetProductionOptions
        {
            get
            {
                CodeDomBaseProducer parent = ParentProducer as CodeDomBaseProducer;
                if (parent != null)
                {
                    return parent.TargetProductionOptions;
                }
                return XmlUtilities.GetAttribute<TargetProductionOptions>(Element, "targetProductionOptions", TargetProductionOptions.Default);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "targetProductionOptions", value.ToString());
                OnPropertyChanged("TargetProductionOptions");
            }
        }

        /// <summary>
        /// Gets the format of the runtime file path, or null for the default path. See
        /// <see cref="CodeDomLocal"/> for the arguments.
        /// </summary>
        [Browsable(false)]
        public virtual string RuntimeTargetDirectory
        {
            get
            {
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "runtimeTargetDirectory", (string)null), true);
            }
        }

        /// <summary>
        /// Gets the paths of the files produced by this producer.
        /// </summary>
        [Browsable(false)]
        public string[] FileNames
        {
            get
            {
                return _fileNames.ToArray();
            }
        }

        /// <summary>
        /// Records a produced file. A file already recorded is not added again.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public virtual void AddFileName(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            foreach (string fileName in _fileNames)
            {
                if (string.Equals(fileName, filePath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            _fileNames.Add(filePath);
        }

        /// <summary>
        /// Gets the assemblies referenced by the compilation.
        /// </summary>
        [Browsable(false)]
        public IList<string> ReferencedAssemblies
        {
            get
            {
                return _referencedAssemblies;
            }
        }

        /// <summary>
        /// Adds an assembly to the compilation references: a file path or the file name of a
        /// framework assembly. A reference already added is not added again.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        public virtual void AddReferencedAssembly(string assemblyPath)
        {
            assemblyPath = ConvertUtilities.Nullify(assemblyPath, true);
            if (assemblyPath == null)
            {
                return;
            }

            foreach (string reference in _referencedAssemblies)
            {
                if (string.Equals(reference, assemblyPath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            _referencedAssemblies.Add(assemblyPath);
        }

        /// <summary>
        /// Adds the model assembly to the compilation references. The copy found in the given
        /// directory is used when there is one, else the model producer's output.
        /// </summary>
        /// <param name="targetDirectory">The directory that holds the model assembly, or null.</param>
        protected virtual void AddReferencedModelAssembly(string targetDirectory)
        {
            string modelPath = ModelAssemblyFilePath;
            if (modelPath == null)
            {
                return;
            }

            if (!Path.IsPathRooted(modelPath) && ModelProducer != null)
            {
                modelPath = Path.Combine(ModelProducer.FullTargetDirectory, modelPath);
            }

            if (targetDirectory != null)
            {
                string path = Path.Combine(targetDirectory, Path.GetFileName(modelPath));
                if (File.Exists(path))
                {
                    modelPath = path;
                }
            }
            AddReferencedAssembly(modelPath);
        }

        /// <summary>
        /// Adds the references every produced assembly needs: the framework assemblies, the
        /// GalreTo runtime and the model assembly. Handlers of the AddCompilationReferences event
        /// add their own, or cancel the whole step.
        /// </summary>
        /// <returns><c>false</c> if a handler cancelled the step; otherwise, <c>true</c>.</returns>
        protected virtual bool AddCompilationReferences()
        {
            if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.AddCompilationReferences, _referencedAssemblies, true)))
            {
                return false;
            }

            AddReferencedAssembly("System.dll");
            AddReferencedAssembly("System.Data.dll");
            AddReferencedAssembly("System.Xml.dll");
            AddReferencedAssembly("System.Configuration.dll");
            AddReferencedAssembly("System.Runtime.Serialization.dll");
            AddReferencedAssembly(RuntimeAssemblyPath);
            AddReferencedModelAssembly(FullTargetDirectory);
            return true;
        }

        /// <summary>
        /// Gets the compiler options. The prepared default holds the options this producer computed
        /// (documentation file); the configured "compilerOptions" are appended.
        /// </summary>
        /// <param name="preparedDefault">The prepared default options.</param>
        /// <returns>The compiler options.</returns>
        protected virtual string GetDefaultCompilerOptions(string preparedDefault)
        {
            string options = XmlUtilities.GetAttribute(Element, "compilerOptions", (string)null);
            if (string.IsNullOrEmpty(options))
            {
                return preparedDefault;
            }
            if (string.IsNullOrEmpty(preparedDefault))
            {
                return options;
            }
            return preparedDefault + " " + options;
        }

        /// <summary>
        /// Compiles the produced source files into <see cref="OutputName"/> when
        /// <see cref="MustCompile"/> is set. Compilation errors end in a
        /// <see cref="CodeFluentCompilationException"/>.
        /// </summary>
        protected virtual void CompileAssembly()
        {
            if (!MustCompile)
            {
                return;
            }

            List<string> sources = new List<string>();
            foreach (string fileName in _fileNames)
            {
                if (string.Equals(Path.GetExtension(fileName), FileExtension, StringComparison.OrdinalIgnoreCase) && File.Exists(fileName))
                {
                    sources.Add(fileName);
                }
            }
            if (sources.Count == 0)
            {
                return;
            }

            if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.CompileAssembly, sources.ToArray(), true)))
            {
                return;
            }

            string outputPath = OutputName;
            if (!Path.IsPathRooted(outputPath))
            {
                outputPath = Path.GetFullPath(Path.Combine(FullTargetDirectory, outputPath));
            }

            string preparedDefault = null;
            if (MustGenerateDocumentation)
            {
                preparedDefault = "/doc:\"" + Path.ChangeExtension(outputPath, ".xml") + "\"";
            }

            CompilerParameters parameters = new CompilerParameters(_referencedAssemblies.ToArray(), outputPath, false);
            parameters.GenerateExecutable = string.Equals(Path.GetExtension(outputPath), ".exe", StringComparison.OrdinalIgnoreCase);
            parameters.GenerateInMemory = false;
            parameters.CompilerOptions = GetDefaultCompilerOptions(preparedDefault);
            string imports = EditorNamespaceImports;
            if (LanguageCode == LanguageCode.VisualBasic && !string.IsNullOrEmpty(imports))
            {
                string list = string.Join(",", imports.Replace(" ", string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries));
                parameters.CompilerOptions = (parameters.CompilerOptions + " /imports:" + list).Trim();
            }
            if (parameters.GenerateExecutable && !string.IsNullOrEmpty(EditorCompileMainClassName))
            {
                // as a compiler option: Mono's providers don't pass CompilerParameters.MainClass on
                parameters.CompilerOptions = (parameters.CompilerOptions + " /main:" + EditorCompileMainClassName).Trim();
            }

            CreateFileDirectory(outputPath, this);
            PathUnprotect(outputPath, this);

            RaiseProduction(this, ProductionEventArgs.CreateFileCompileEvent(outputPath, parameters.IncludeDebugInformation, parameters.CompilerOptions, _referencedAssemblies.ToArray(), parameters.WarningLevel, parameters.TreatWarningsAsErrors, LanguageCode.ToString(), CodeDomProvider.GetType().FullName));
            CompilerResults results = CodeDomProvider.CompileAssemblyFromFile(parameters, sources.ToArray());

            StringBuilder errors = new StringBuilder();
            foreach (CompilerError error in results.Errors)
            {
                if (error.IsWarning)
                {
                    continue;
                }
                errors.AppendLine(error.ToString());
            }
            if (errors.Length > 0)
            {
                throw new CodeFluentCompilationException(SR.GetString("compilationFailed", outputPath, errors.ToString()));
            }
            AddToGeneratedFiles(outputPath);
        }

        /// <summary>
        /// Gets the path of the GalreTo runtime assembly, next to the producers.
        /// </summary>
        /// <returns>The path.</returns>
        public static string GetRuntimeDllPath()
        {
            return Path.Combine(GetProducersDirectory(), "GalreTo.Runtime.dll");
        }

        /// <summary>
        /// Gets the path of the GalreTo web runtime assembly, next to the producers.
        /// </summary>
        /// <returns>The path.</returns>
        public static string GetRuntimeWebDllPath()
        {
            return Path.Combine(GetProducersDirectory(), "GalreTo.Runtime.Web.dll");
        }

        /// <summary>
        /// Gets the path of the GalreTo database runtime assembly, next to the producers.
        /// </summary>
        /// <returns>The path.</returns>
        public static string GetRuntimeDatabaseDllPath()
        {
            return Path.Combine(GetProducersDirectory(), "GalreTo.Runtime.Database.dll");
        }

        private static string GetProducersDirectory()
        {
            return Path.GetDirectoryName(new Uri(typeof(CodeDomBaseProducer).Assembly.CodeBase).LocalPath);
        }

        /// <summary>
        /// Copies an assembly, its satellite assemblies and its symbols into a directory; a
        /// relative path is taken under the target directory.
        /// </summary>
        /// <param name="assemblyPath">The assembly path.</param>
        /// <param name="targetDirectory">The directory.</param>
        public virtual void CopyAssemblyFile(string assemblyPath, string targetDirectory)
        {
            if (assemblyPath == null)
            {
                throw new ArgumentNullException("assemblyPath");
            }
            if (!Path.IsPathRooted(assemblyPath))
            {
                assemblyPath = Path.Combine(FullTargetDirectory, assemblyPath);
            }
            CreateDirectory(targetDirectory, this);
            CopyDll(assemblyPath, targetDirectory);
        }

        /// <summary>
        /// Copies the model assembly into a directory, with the files it needs: the model
        /// producer's runtime resources assembly when there is one.
        /// </summary>
        /// <param name="targetDirectory">The directory.</param>
        protected virtual void DoCopyModelFiles(string targetDirectory)
        {
            string modelPath = ModelAssemblyFilePath;
            if (modelPath == null)
            {
                return;
            }
            if (!Path.IsPathRooted(modelPath) && ModelProducer != null)
            {
                modelPath = Path.Combine(ModelProducer.FullTargetDirectory, modelPath);
            }
            CopyAssemblyFile(modelPath, targetDirectory);
        }

        /// <summary>
        /// Updates the Visual Studio project named by the configuration with the produced files.
        /// </summary>
        protected virtual void UpdateVisualStudioProject()
        {
            VisualStudioProjectUpdater updater = new VisualStudioProjectUpdater(Project, Producer, null, Element);
            if (updater.ProjectPath == null)
            {
                return;
            }
            updater.Update(FileNames);
        }

        #endregion

        #region Namespaces, types and files

        /// <summary>
        /// Gets the types produced, keyed by model type or by full type name.
        /// </summary>
        [Browsable(false)]
        public IDictionary AllTypes
        {
            get
            {
                return _allTypes;
            }
        }

        /// <summary>
        /// Gets the type produced for a model type, or null.
        /// </summary>
        /// <param name="baseType">The model type.</param>
        /// <returns>The type declaration.</returns>
        public CodeTypeDeclaration GetType(BaseType baseType)
        {
            if (baseType == null)
            {
                return null;
            }
            return _allTypes[baseType] as CodeTypeDeclaration;
        }

        /// <summary>
        /// Records a produced type.
        /// </summary>
        /// <param name="key">The model type or the full type name.</param>
        /// <param name="type">The type declaration.</param>
        public virtual void AddType(object key, CodeTypeDeclaration type)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            _allTypes[key] = type;
        }

        /// <summary>
        /// Gets the namespace of the given name, created on first use. A namespace is shared by
        /// all types that name it.
        /// </summary>
        /// <param name="name">The namespace name.</param>
        /// <returns>The namespace.</returns>
        public virtual CodeNamespace AddNamespace(string name)
        {
            if (name == null)
            {
                name = string.Empty;
            }

            CodeNamespace ns;
            if (!_namespaces.TryGetValue(name, out ns))
            {
                ns = new CodeNamespace(name);
                _namespaces.Add(name, ns);
            }
            return ns;
        }

        /// <summary>
        /// Adds the generation signature as a comment on the type.
        /// </summary>
        /// <param name="type">The type declaration.</param>
        public virtual void AddSignature(CodeTypeDeclaration type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            type.Comments.Insert(0, new CodeCommentStatement(GetSignature()));
        }

        /// <summary>
        /// Gets the path a unit is written to once the target production options are applied.
        /// Grouped types share one file per directory, or one per target directory; runtime and
        /// web types are grouped only when their option is set.
        /// </summary>
        public string GetProductionTargetPath(Node node, string path, bool isWebType, bool isRuntime)
        {
            return GetProductionTargetPath(node, path, isWebType, isRuntime, false);
        }

        /// <summary>
        /// Gets the path a unit is written to once the target production options are applied.
        /// </summary>
        /// <param name="node">The model node the unit stands for, or null for runtime units.</param>
        /// <param name="path">The path of the unit's own file.</param>
        /// <param name="isWebType">Whether the unit holds a web type.</param>
        /// <param name="isRuntime">Whether the unit is a runtime unit.</param>
        /// <param name="isProxy">Whether the unit is a proxy unit.</param>
        /// <returns>The path.</returns>
        public virtual string GetProductionTargetPath(Node node, string path, bool isWebType, bool isRuntime, bool isProxy)
        {
            if (path == null)
            {
                return null;
            }

            TargetProductionOptions options = TargetProductionOptions;
            if ((isWebType && (options & TargetProductionOptions.GroupWebTypes) == 0) ||
                (isRuntime && (options & TargetProductionOptions.GroupRuntimeFiles) == 0))
            {
                return path;
            }

            string directory;
            string name;
            if ((options & TargetProductionOptions.GroupTypesPerTargetDirectory) != 0)
            {
                directory = FullTargetDirectory;
                name = Project.DefaultNamespace;
            }
            else if ((options & TargetProductionOptions.GroupTypesPerDirectory) != 0)
            {
                directory = Path.GetDirectoryName(path);
                name = Path.GetFileName(directory);
            }
            else
            {
                return path;
            }

            if ((options & TargetProductionOptions.GroupSplitByNodeType) != 0)
            {
                if (isRuntime)
                {
                    name += ".Runtime";
                }
                else if (isWebType)
                {
                    name += ".Web";
                }
                else if (node != null)
                {
                    name += "." + node.GetType().Name;
                }
            }
            if (isProxy)
            {
                name += ".Proxy";
            }
            return Path.Combine(directory, name + FileExtension);
        }

        /// <summary>
        /// Creates a public partial page type deriving from the given type.
        /// </summary>
        /// <param name="producer">The model producer.</param>
        /// <param name="baseType">The base type.</param>
        /// <param name="name">The type name.</param>
        /// <returns>The type declaration.</returns>
        public static CodeTypeDeclaration CreatePageType(CodeDomProducer producer, Type baseType, string name)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }
            if (baseType == null)
            {
                throw new ArgumentNullException("baseType");
            }

            CodeTypeDeclaration type = new CodeTypeDeclaration(name);
            type.IsPartial = true;
            type.TypeAttributes = TypeAttributes.Public;
            type.BaseTypes.Add(new CodeTypeReference(baseType));
            Helpers.AddGeneratedCodeAttribute(type, producer.ProductionFlags);
            return type;
        }

        /// <summary>
        /// Runs a template into a file of the target directory and records the file.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="context">The template context, or null.</param>
        /// <param name="filePath">The file path, relative to the target directory.</param>
        /// <param name="targetDirectory">The directory under the target directory, or null.</param>
        public virtual void AddTemplateEmbeddedFile(Template template, IDictionary context, string filePath, string targetDirectory)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            if (context == null)
            {
                context = new Hashtable();
            }
            BuildEmbeddedFileTemplate(template, context);

            string directory = FullTargetDirectory;
            if (targetDirectory != null)
            {
                directory = Path.Combine(directory, targetDirectory);
            }
            string path = Path.GetFullPath(Path.Combine(directory, filePath));

            CreateFileDirectory(path, this);
            PathUnprotect(path, this);
            using (StreamWriter writer = new StreamWriter(path, false, OutputEncoding))
            {
                RunTemplate(this, template, writer, ProductionCulture, ProductionFlags, context);
            }
            RaiseProduction(this, ProductionEventArgs.CreateFileWriteEvent(path, "EmbeddedFile"));
            AddFileName(path);
            AddToGeneratedFiles(path);
        }

        /// <summary>
        /// Fills the context of an embedded file template.
        /// </summary>
        /// <param name="embeddedTemplate">The template.</param>
        /// <param name="context">The context.</param>
        protected virtual void BuildEmbeddedFileTemplate(Template embeddedTemplate, IDictionary context)
        {
            if (context == null)
            {
                return;
            }
            context["Producer"] = this;
            context["Project.DefaultNamespace"] = Project.DefaultNamespace;
        }

        #endregion

        #region Sub-producers

        /// <summary>
        /// Gets the enabled sub-producers declared under this producer, in sort order.
        /// </summary>
        [Browsable(false)]
        public SubProducerCollection SubProducers
        {
            get
            {
                if (_subProducers == null)
                {
                    _subProducers = new SubProducerCollection();
                    if (Producer != null)
                    {
                        foreach (Model.SubProducer subProducer in Producer.SubProducers)
                        {
                            if (subProducer.Enabled)
                            {
                                SubProducer sp = new SubProducer(subProducer);
                                sp.Producer = Producer;
                                _subProducers.Add(sp);
                            }
                        }
                    }
                    _subProducers.Sort();
                }
                return _subProducers;
            }
        }

        /// <summary>
        /// Runs every sub-producer on a unit. The extra name/value pairs are put in the context
        /// for the time of the call.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="contextValues">Name/value pairs.</param>
        public virtual void ProduceSubProducers(CodeCompileUnit unit, params object[] contextValues)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            IDictionary context = Context;
            if (context == null)
            {
                context = new Hashtable();
                Context = context;
            }

            if (contextValues != null)
            {
                for (int i = 0; i + 1 < contextValues.Length; i += 2)
                {
                    context[contextValues[i]] = contextValues[i + 1];
                }
            }

            try
            {
                if (!RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SubProducing, unit, true)))
                {
                    return;
                }

                foreach (SubProducer subProducer in SubProducers)
                {
                    RaiseProduction(this, ProductionEventArgs.CreateSubProducerProduceEvent(subProducer.TypeName, unit, subProducer.ModelSubProducer));
                    subProducer.Instance.Produce(context, unit);
                }
            }
            finally
            {
                if (contextValues != null)
                {
                    for (int i = 0; i + 1 < contextValues.Length; i += 2)
                    {
                        context.Remove(contextValues[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Produces: the sub-producers are initialized first.
        /// </summary>
        public override void Produce()
        {
            base.Produce();

            RaiseParameterValue("LanguageCode", LanguageCode);
            RaiseParameterValue("OutputName", OutputName);
            RaiseParameterValue("MustCompile", MustCompile);
            RaiseParameterValue("MustCompileWithVisualStudio", MustCompileWithVisualStudio);
            RaiseParameterValue("TargetProductionOptions", TargetProductionOptions);

            if (Context == null)
            {
                Context = new Hashtable();
            }

            foreach (SubProducer subProducer in SubProducers)
            {
                RaiseProduction(this, ProductionEventArgs.CreateSubProducerInitializeEvent(subProducer.TypeName, subProducer.ModelSubProducer));
                subProducer.Instance.Initialize(this, subProducer, Context);
            }
        }

        /// <summary>
        /// Terminates the sub-producers, then this producer.
        /// </summary>
        public override void Terminate()
        {
            if (_subProducers != null)
            {
                foreach (SubProducer subProducer in _subProducers)
                {
                    RaiseProduction(this, ProductionEventArgs.CreateSubProducerTerminateEvent(subProducer.TypeName, subProducer.ModelSubProducer));
                    subProducer.Instance.Terminate(Context);
                }
            }
            base.Terminate();
        }

        /// <summary>
        /// Initializes this producer as a sub-producer of a CodeDom producer: it shares the parent's
        /// settings and reads its own from the sub-producer element.
        /// </summary>
        /// <param name="baseProducer">The parent producer.</param>
        /// <param name="subProducer">The sub-producer.</param>
        /// <param name="context">The production context.</param>
        public virtual void Initialize(CodeDomBaseProducer baseProducer, SubProducer subProducer, IDictionary context)
        {
            if (baseProducer == null)
            {
                throw new ArgumentNullException("baseProducer");
            }
            if (subProducer == null)
            {
                throw new ArgumentNullException("subProducer");
            }

            ParentProducer = baseProducer;
            Context = context;
            Initialize(baseProducer.Project, this as ICodeDomSubProducer, subProducer.Element);
        }

        /// <summary>
        /// Produces as a sub-producer, on one unit of the parent producer. The base does nothing.
        /// </summary>
        /// <param name="context">The production context.</param>
        /// <param name="unit">The unit.</param>
        public virtual void Produce(IDictionary context, CodeCompileUnit unit)
        {
        }

        /// <summary>
        /// Terminates as a sub-producer.
        /// </summary>
        /// <param name="context">The production context.</param>
        public virtual void Terminate(IDictionary context)
        {
            Terminate();
        }

        /// <summary>
        /// Resets the cached configuration.
        /// </summary>
        protected override void Reconfigure()
        {
            base.Reconfigure();
            _codeDomProvider = null;
            _codeGeneratorOptions = null;
            _outputName = null;
            _subProducers = null;
            _namespaces.Clear();
            _allTypes.Clear();
            _fileNames.Clear();
            _referencedAssemblies.Clear();
        }

        #endregion

        #region Data annotations

        /// <summary>
        /// Gets or sets the data annotations produced on types and members.
        /// </summary>
        [Category("Source Production")]
        [DisplayName("Data Annotations")]
        [Description("Defines which data annotations attributes are produced.")]
        [ModelLevel(ModelLevel.Advanced)]
        public virtual DataAnnotationsProductionModes DataAnnotationsProductionModes
        {
            get
            {
                CodeDomBaseProducer parent = ParentProducer as CodeDomBaseProducer;
                if (parent != null)
                {
                    return parent.DataAnnotationsProductionModes;
                }
                return XmlUtilities.GetAttribute<DataAnnotationsProductionModes>(Element, "dataAnnotationsProductionModes", DataAnnotationsProductionModes.Default);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "dataAnnotationsProductionModes", value.ToString());
                OnPropertyChanged("DataAnnotationsProductionModes");
            }
        }

        /// <summary>
        /// Gets the data annotations of a node: its own "dataAnnotationsProductionModes" in this
        /// producer's namespace, else the producer's.
        /// </summary>
        /// <param name="node">The node, or null for the producer's.</param>
        /// <returns>The modes.</returns>
        public virtual DataAnnotationsProductionModes GetDataAnnotationsProductionModes(Node node)
        {
            if (node == null || node.Element == null)
            {
                return DataAnnotationsProductionModes;
            }
            return XmlUtilities.GetAttribute<DataAnnotationsProductionModes>(node.Element, "dataAnnotationsProductionModes", NamespaceUri, DataAnnotationsProductionModes, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Generated names and attributes

        /// <summary>
        /// Reads a generated name from the configuration; a sub-producer uses its parent's.
        /// </summary>
        /// <param name="attributeName">The configuration attribute.</param>
        /// <param name="defaultValue">The name when the attribute is missing.</param>
        /// <returns>The name.</returns>
        protected string GetConfiguredName(string attributeName, string defaultValue)
        {
            string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, attributeName, (string)null), true);
            return value ?? defaultValue;
        }

        private CodeDomBaseProducer NamingProducer
        {
            get
            {
                CodeDomBaseProducer parent = ParentProducer as CodeDomBaseProducer;
                return parent != null ? parent.NamingProducer : this;
            }
        }

        /// <summary>Gets the prefix of the runtime type and file names.</summary>
        [Browsable(false)]
        public virtual string RuntimePrefix
        {
            get { return NamingProducer.GetConfiguredName("runtimePrefix", "GalreToRuntime"); }
        }

        /// <summary>Gets the prefix of the data methods of sets.</summary>
        [Browsable(false)]
        public virtual string DataPrefix
        {
            get { return NamingProducer.GetConfiguredName("dataPrefix", "Data"); }
        }

        /// <summary>Gets the prefix of the base methods that overridable methods call.</summary>
        [Browsable(false)]
        public virtual string BaseMethodPrefix
        {
            get { return NamingProducer.GetConfiguredName("baseMethodPrefix", "Base"); }
        }

        /// <summary>Gets the suffix of the web namespace.</summary>
        [Browsable(false)]
        public virtual string WebNamespaceSuffix
        {
            get { return NamingProducer.GetConfiguredName("webNamespaceSuffix", ".Web"); }
        }

        /// <summary>Gets the name of the relations property.</summary>
        [Browsable(false)]
        public virtual string RelationsPropertyName
        {
            get { return NamingProducer.GetConfiguredName("relationsPropertyName", "Relations"); }
        }

        /// <summary>Gets the name of the static method that creates an entity instance.</summary>
        [Browsable(false)]
        public virtual string CreateTypeMethodName
        {
            get { return NamingProducer.GetConfiguredName("createTypeMethodName", "CreateType"); }
        }

        /// <summary>Gets the name of the copy-to method.</summary>
        [Browsable(false)]
        public virtual string CopyToMethodName
        {
            get { return NamingProducer.GetConfiguredName("copyToMethodName", "CopyTo"); }
        }

        /// <summary>Gets the name of the copy-from method.</summary>
        [Browsable(false)]
        public virtual string CopyFromMethodName
        {
            get { return NamingProducer.GetConfiguredName("copyFromMethodName", "CopyFrom"); }
        }

        /// <summary>Gets the name of the reload method.</summary>
        [Browsable(false)]
        public virtual string ReloadMethodName
        {
            get { return NamingProducer.GetConfiguredName("reloadMethodName", "Reload"); }
        }

        /// <summary>Gets the name of the collection insert method.</summary>
        [Browsable(false)]
        public virtual string InsertMethodName
        {
            get { return NamingProducer.GetConfiguredName("insertMethodName", "Insert"); }
        }

        /// <summary>Gets the name of the collection relate method.</summary>
        [Browsable(false)]
        public virtual string RelateMethodName
        {
            get { return NamingProducer.GetConfiguredName("relateMethodName", "Relate"); }
        }

        /// <summary>Gets the name of the trace method.</summary>
        [Browsable(false)]
        public virtual string TraceMethodName
        {
            get { return NamingProducer.GetConfiguredName("traceMethodName", "Trace"); }
        }

        /// <summary>Gets the name of the load-by-entity-key method.</summary>
        [Browsable(false)]
        public virtual string LoadByEntityKeyMethodName
        {
            get { return NamingProducer.GetConfiguredName("loadByEntityKeyMethodName", "LoadByEntityKey"); }
        }

        /// <summary>Gets the name of the method that resets the binary large objects.</summary>
        [Browsable(false)]
        public virtual string BinaryLargeObjectsResetMethodName
        {
            get { return NamingProducer.GetConfiguredName("binaryLargeObjectsResetMethodName", "ResetBinaryLargeObjects"); }
        }

        /// <summary>Gets the name of the handler of binary large object events.</summary>
        [Browsable(false)]
        public virtual string BinaryLargeObjectsOnEventMethodName
        {
            get { return NamingProducer.GetConfiguredName("binaryLargeObjectsOnEventMethodName", "OnBinaryLargeObjectEvent"); }
        }

        /// <summary>Gets the name of the method that copies the binary large objects.</summary>
        [Browsable(false)]
        public virtual string BinaryLargeObjectsCopyToMethodName
        {
            get { return NamingProducer.GetConfiguredName("binaryLargeObjectsCopyToMethodName", "CopyBinaryLargeObjectsTo"); }
        }

        /// <summary>Gets the name of the property telling that an instance is being serialized.</summary>
        [Browsable(false)]
        public virtual string IsSerializingPropertyName
        {
            get { return NamingProducer.GetConfiguredName("isSerializingPropertyName", "IsSerializing"); }
        }

        /// <summary>Gets the name of the property telling that an instance is being deserialized.</summary>
        [Browsable(false)]
        public virtual string IsDeserializingPropertyName
        {
            get { return NamingProducer.GetConfiguredName("isDeserializingPropertyName", "IsDeserializing"); }
        }

        /// <summary>Gets the name of the property that says whether property changed events are raised.</summary>
        [Browsable(false)]
        public virtual string RaisePropertyChangedEventsPropertyName
        {
            get { return NamingProducer.GetConfiguredName("raisePropertyChangedEventsPropertyName", "RaisePropertyChangedEvents"); }
        }

        /// <summary>Gets the name of the collection maximum count property.</summary>
        [Browsable(false)]
        public virtual string MaxCountPropertyName
        {
            get { return NamingProducer.GetConfiguredName("maxCountPropertyName", "MaxCount"); }
        }

        /// <summary>Gets the name of the property telling that the entity key is the default one.</summary>
        [Browsable(false)]
        public virtual string IsDefaultEntityKeyPropertyName
        {
            get { return NamingProducer.GetConfiguredName("isDefaultEntityKeyPropertyName", "IsDefaultEntityKey"); }
        }

        /// <summary>Gets the name of the collection's inner table property.</summary>
        [Browsable(false)]
        public virtual string BaseTablePropertyName
        {
            get { return NamingProducer.GetConfiguredName("baseTablePropertyName", "BaseTable"); }
        }

        /// <summary>Gets the name of the collection's inner list property.</summary>
        [Browsable(false)]
        public virtual string BaseListPropertyName
        {
            get { return NamingProducer.GetConfiguredName("baseListPropertyName", "BaseList"); }
        }

        /// <summary>
        /// Gets the name of a serialization callback, e.g. "OnEntityDeserializing" for
        /// "Deserializing".
        /// </summary>
        /// <param name="eventName">The serialization step.</param>
        /// <returns>The method name.</returns>
        public virtual string GetOnEntitySerializationMethodName(string eventName)
        {
            return "OnEntity" + eventName;
        }

        /// <summary>Gets a value indicating whether design-time attributes are added to generated members.</summary>
        [Browsable(false)]
        public virtual bool MustAddRuntimeDesignAttributes
        {
            get
            {
                CodeDomBaseProducer parent = ParentProducer as CodeDomBaseProducer;
                if (parent != null)
                {
                    return parent.MustAddRuntimeDesignAttributes;
                }
                return XmlUtilities.GetAttribute(Element, "addRuntimeDesignAttributes", true);
            }
        }

        /// <summary>Gets a value indicating whether a DebuggerDisplay attribute is added to generated types.</summary>
        [Browsable(false)]
        public virtual bool MustAddDebuggerDisplayAttribute
        {
            get
            {
                CodeDomBaseProducer parent = ParentProducer as CodeDomBaseProducer;
                if (parent != null)
                {
                    return parent.MustAddDebuggerDisplayAttribute;
                }
                return XmlUtilities.GetAttribute(Element, "addDebuggerDisplayAttribute", false);
            }
        }

        /// <summary>Gets a value indicating whether the produced assembly allows partially trusted callers.</summary>
        [Browsable(false)]
        public virtual bool MustAllowPartiallyTrustedCallers
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "allowPartiallyTrustedCallers", false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the key indexer of a generated keyed collection throws
        /// KeyNotFoundException for a missing key; otherwise it returns null.
        /// </summary>
        [Browsable(false)]
        public virtual bool MustThrowKeyNotFoundException
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "throwKeyNotFoundException", false);
            }
        }

        /// <summary>
        /// Called when an entity type gets its key members, so derived producers can add to them.
        /// The base raises nothing.
        /// </summary>
        /// <param name="entity">The entity being produced.</param>
        /// <param name="member">The key member.</param>
        public virtual void OnGenerateKey(CodeDomEntity entity, CodeTypeMember member)
        {
        }

        #endregion
    }
}
