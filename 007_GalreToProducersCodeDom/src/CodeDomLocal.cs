/*
 * Builds, as a CodeDOM compile unit, the runtime support code of a generated project, writes it to
 * disk, then writes the per-culture resource files that code reads. Produce drives the sequence:
 * it creates a Resources namespace holding a resource loader type and a validation-message handler
 * type, lets listeners veto or observe the Constants type, runs sub-producers on the same unit,
 * writes the source file, then produces resource files and, when compiling, satellite assemblies
 * through al.exe. The static builders emit generated members that call one another by name, so the
 * name constants must stay in step with every call built from them.
 */
namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Resources;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using GalreTo.Model.Packaging;
    using GalreTo.Model;
    using GalreTo.Model.Common.Packaging;
    using GalreTo.Runtime.Rules;
    using GalreTo.Runtime;
    using GalreTo.Producers.CodeDom.Resources;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using GalreTo.Runtime.UI;
    using Message = GalreTo.Model.Message;

    /// <summary>
    /// Holds the compile unit, the Resources namespace and the generated types of one production
    /// run. The fields behind the properties are assigned only inside Produce, so every property
    /// returns null before Produce has run.
    /// </summary>
    public class CodeDomLocal
    {
        /// <summary>
        /// Simple name of the constants type; CreateConstsType declares it directly in the
        /// project's default namespace, so GetConstantsTypeName turns "Acme" into "Acme.Constants".
        /// </summary>
        public const string ConstantsTypeName = "Constants";
        public const string ValueValidationFailureHandlerTypeName = "ValueValidationFailureHandler";
        public const string ResourcesNamespace = "Resources";
        /// <summary>
        /// Appended to a store name before GetValidIdentifier runs, so store "Main" gives the
        /// constant field "MainStoreName".
        /// </summary>
        public const string StoreNameSuffix = "StoreName";
        /// <summary>
        /// Used both as the name of the generated string lookup methods and as the method called on
        /// ResourceManager inside them and in the loader constructor's probe; changing it changes
        /// those calls as well.
        /// </summary>
        public const string GetStringMethodName = "GetString";
        public const string GetUserMessageMethodName = "GetUserMessage";
        /// <summary>
        /// Also the method name called on the ResourceManager inside the generated GetObject, so it
        /// must keep naming a ResourceManager method.
        /// </summary>
        public const string GetObjectMethodName = "GetObject";
        /// <summary>
        /// Key of the build marker resource: WriterResources writes it into every resource file,
        /// and the generated loader constructor reads it when MustAddRuntimeResourceCheck is set.
        /// </summary>
        public const string BuildResourceName = "_cf_build";
        public const string GetStringWithDefaultMethodName = "GetStringWithDefault";

        /// <summary>
        /// File name of the assembly linker searched for by GetAlPath and SearchAlPath.
        /// </summary>
        private const string _al = "al.exe";
        /// <summary>
        /// Folder below Program Files whose subfolders SearchAlPath scans, checking each one's Bin
        /// directory for al.exe.
        /// </summary>
        private const string _sdks = @"Microsoft SDKs\Windows";

        private readonly CodeDomProducer _codeDomProducer;
        /// <summary>
        /// Paths of the non-embedded culture resource files produced so far, in production order;
        /// ResourceFilesPaths hands out a copy.
        /// </summary>
        private readonly List<string> _resourcesPath;
        /// <summary>
        /// Resources namespace created by Produce; null until then.
        /// </summary>
        internal CodeNamespace _ns;
        private CodeCompileUnit _unit;
        /// <summary>
        /// Loader type built by CreateResourceManagerType during Produce; null before that.
        /// </summary>
        internal CodeTypeDeclaration _resourceManagerType;
        private CodeTypeDeclaration _constantsType;
        /// <summary>
        /// Handler type built by CreateValueValidationFailureHandler during Produce; null before
        /// that.
        /// </summary>
        internal CodeTypeDeclaration _valueValidationFailureHandlerType;

        /// <summary>
        /// Throws ArgumentNullException for a null producer. Only the output path and the debug
        /// flag are computed here; no code is built or written until Produce.
        /// </summary>
        public CodeDomLocal(CodeDomProducer codeDomProducer, bool addDebugInfo)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");

            _codeDomProducer = codeDomProducer;
            this.AddDebugInfo = addDebugInfo;

            // Default path for the runtime source file, named RuntimePrefix + FileExtension,
            // derived from the default namespace and the full target directory.
            this.FilePath = BaseType.GetFilePath(this._codeDomProducer.Project.DefaultNamespace, this._codeDomProducer.RuntimePrefix + this._codeDomProducer.FileExtension, this._codeDomProducer.Project.DefaultNamespace, this._codeDomProducer.FullTargetDirectory, null);
            // A non-null RuntimeTargetDirectory replaces the default path with a composite format
            // string evaluated below.
            if (codeDomProducer.RuntimeTargetDirectory != null)
            {
                this.FilePath = string.Format(this._codeDomProducer.Project.Culture, this.FilePath);
                string p = Path.GetDirectoryName(this.FilePath);

                // Placeholders available in RuntimeTargetDirectory: {0} default namespace, {1}
                // full target directory, {2} folder of the default path, {4} RuntimePrefix plus
                // extension, {6} extension alone; {3} and {5} receive null and format as empty
                // text.
                this.FilePath = string.Format(this._codeDomProducer.Project.Culture, codeDomProducer.RuntimeTargetDirectory, this._codeDomProducer.Project.DefaultNamespace, this._codeDomProducer.FullTargetDirectory, p, null, this._codeDomProducer.RuntimePrefix  + this._codeDomProducer.FileExtension, null, this._codeDomProducer.FileExtension);

                // A relative result is anchored at the full target directory, so a pattern such as
                // "gen\{4}" ends up inside FullTargetDirectory.
                if (!Path.IsPathRooted(this.FilePath))
                {
                    this.FilePath = Path.Combine(this._codeDomProducer.FullTargetDirectory, this.FilePath);
                }
            }

            _resourcesPath = new List<string>();
        }

        public CodeTypeDeclaration ResourceManagerType
        {
            get
            {
                return _resourceManagerType;
            }
        }

        public CodeTypeDeclaration ValueValidationFailureHandlerType
        {
            get
            {
                return _valueValidationFailureHandlerType;
            }
        }

        /// <summary>
        /// Stays null after Produce when RaiseCodeDomProduction returns false for the
        /// ConstantsProducing event.
        /// </summary>
        public CodeTypeDeclaration ConstantsType
        {
            get
            {
                return _constantsType;
            }
        }

        public CodeNamespace Namespace
        {
            get
            {
                return _ns;
            }
        }

        /// <summary>
        /// Produce assigns a new unit on each call, so a later call drops every type added to the
        /// previous unit.
        /// </summary>
        public CodeCompileUnit Unit
        {
            get
            {
                return _unit;
            }
        }

        /// <summary>
        /// Builds the whole unit first, then writes it, then writes the resource files. Only what
        /// is in the unit when GenerateCodeFromCompileUnit runs reaches the file, so anything added
        /// by sub-producers must be added before the write step.
        /// </summary>
        public void Produce()
        {
            _unit = new CodeCompileUnit();

            // The new unit is registered in UserData before any type is built into it.
            UserData.SetRuntimeUnit(_unit);

            // The namespace is DefaultNamespace + ".Resources", the same prefix GetManagerTypeName
            // and GetValueValidationFailureHandlerTypeName return; generated calls reference these
            // types by those full names.
            _ns = _codeDomProducer.AddNamespace(_codeDomProducer.Project.DefaultNamespace + "." + ResourcesNamespace);

            // Passing null makes CreateResourceManagerType use the producer's
            // RuntimeResourceBaseName for the ResourceManager.
            _resourceManagerType = CreateResourceManagerType(_codeDomProducer, null);
            _ns.Types.Add(_resourceManagerType);
            // Records in UserData which namespace owns the loader type; the handler type gets the
            // same record below.
            UserData.SetNamespace(_resourceManagerType, _ns);

            _valueValidationFailureHandlerType = CreateValueValidationFailureHandler(_codeDomProducer);
            _ns.Types.Add(_valueValidationFailureHandlerType);
            UserData.SetNamespace(_valueValidationFailureHandlerType, _ns);

            // The Resources namespace joins the unit before CreateConstsType appends the default
            // namespace, so it is emitted first in the file.
            _unit.Namespaces.Add(_ns);

            // The ConstantsProducing event carries this object; if RaiseCodeDomProduction returns
            // false, no Constants type is built, ConstantsType stays null and no ConstantsProduced
            // event is raised.
            if (_codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.ConstantsProducing, this, true)))
            {
                _constantsType = CreateConstsType(_codeDomProducer, _unit);

                _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.ConstantsProduced, _constantsType, false));
            }

            // Sub-producers receive the same unit and can add types to it before it is written
            // below.
            _codeDomProducer.ProduceSubProducers(_unit, "Type", this.GetType());

            // Creates the folder of the computed path before GetProductionTargetPath may replace
            // that path; the final target's folder is created again inside the try block.
            BaseProducer.CreateFileDirectory(FilePath, this._codeDomProducer);

            // From here on FilePath is the producer's production target path, and the events,
            // overwrite and generated-files list all use this final value.
            this.FilePath = this._codeDomProducer.GetProductionTargetPath(null, this.FilePath, false, true);

            string tmpFilePath;

            // With CreateTempFile the code is written to FilePath + ".tmp", for example Acme.cs
            // becomes Acme.cs.tmp, and copied onto the real file only after the write finishes;
            // without it the real file is written directly.
            if ((this._codeDomProducer.TargetProductionOptions & TargetProductionOptions.CreateTempFile) == TargetProductionOptions.CreateTempFile)
            {
                tmpFilePath = this.FilePath + ".tmp";
            }
            else
            {
                tmpFilePath = null;
            }

            try
            {
                // Writing in place prepares the real file's folder and runs PathUnprotect on it;
                // with a temp file only the temp file's folder is prepared here, and the real file
                // is reached later through FileOverwrite.
                if (tmpFilePath == null)
                {
                    BaseProducer.CreateFileDirectory(FilePath, this._codeDomProducer);

                    BaseProducer.PathUnprotect(this.FilePath, this._codeDomProducer);
                }
                else
                {
                    BaseProducer.CreateFileDirectory(tmpFilePath, this._codeDomProducer);
                }

                bool append = false;

                // append becomes true only when a file already exists at FilePath and the producer
                // reports it as generated; the StreamWriter below then opens its target in append
                // mode instead of truncating it.
                if (File.Exists(this.FilePath) && _codeDomProducer.IsGeneratedFile(this.FilePath))
                {
                    if (tmpFilePath != null)
                    {
                        // With a temp file, IOUtilities.PathOverwrite is called with the real path
                        // and then the temp path before writing, the same path order FileOverwrite
                        // receives after the write.
                        IOUtilities.PathOverwrite(this.FilePath, tmpFilePath, true);
                    }

                    append = true;
                }

                // target is the file actually opened, the temp file when one is used, else
                // FilePath; the sharing-violation handling below reports on the same path.
                string target = tmpFilePath ?? this.FilePath;

                try
                {
                    // The whole open, generate and close sequence runs inside the lambda handed to
                    // IOUtilities.WrapSharingViolations.
                    IOUtilities.WrapSharingViolations(() =>
                    {
                        // Uses the producer's OutputEncoding; disposing the writer at the end of
                        // the using block flushes the text to disk before the existence check
                        // below.
                        using (StreamWriter writer = new StreamWriter(target, append, _codeDomProducer.OutputEncoding))
                        {
                            IndentedTextWriter indentor;
                            // RemoveDiffs selects NoDiffIndentedTextWriter instead of the plain
                            // IndentedTextWriter; the same flag also drops the timestamped
                            // assembly attribute in CreateConstsType and the version in the build
                            // marker.
                            if ((this._codeDomProducer.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
                            {
                                indentor = new NoDiffIndentedTextWriter(writer);
                            }
                            else
                            {
                                indentor = new IndentedTextWriter(writer);
                            }

                            // The file-write event names FilePath even when the bytes go to the
                            // temp file, so listeners always see the final path.
                            this._codeDomProducer.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(this.FilePath, "RuntimeCode"));
                            // The producer's CodeDomProvider turns the unit into source text in
                            // its own language using the producer's generator options.
                            _codeDomProducer.CodeDomProvider.GenerateCodeFromCompileUnit(_unit, indentor, _codeDomProducer.CodeGeneratorOptions);
                        }
                    });
                }
                catch (Exception ex)
                {
                    // GetSharingViolationException returns null when the failure is not a sharing
                    // violation on target; then the bare throw rethrows the caught exception with
                    // its stack, otherwise the runtime exception describing the locked file is
                    // thrown instead.
                    GalreToRuntimeException sve = IOUtilities.GetSharingViolationException(target, ex);

                    if (sve == null)
                    {
                        throw;
                    }

                    throw sve;
                }

                // The event, the copy from the temp file and the generated-files registration all
                // depend on the written file existing; tmpFilePath ?? FilePath checks whichever
                // file was written.
                if (File.Exists(tmpFilePath ?? this.FilePath))
                {
                    this._codeDomProducer.RaiseProduction(_codeDomProducer, ProductionEventArgs.CreateFileWriteEvent(this.FilePath));

                    if (tmpFilePath != null)
                    {
                        // Copies the finished temp file onto FilePath; until this call the real
                        // file keeps its previous content.
                        BaseProducer.FileOverwrite(tmpFilePath, this.FilePath, this._codeDomProducer, false);
                    }

                    // The final path is recorded as generated even when the bytes first went to a
                    // temp file.
                    this._codeDomProducer.AddToGeneratedFiles(this.FilePath);
                }
            }
            finally
            {
                // Runs whether writing succeeded or threw, so a leftover .tmp file is removed in
                // both cases; the existence check skips the delete when nothing was written.
                if (tmpFilePath != null)
                {
                    if (File.Exists(tmpFilePath))
                        File.Delete(tmpFilePath);
                }
            }

            // ProduceResourceFile
            if (this._codeDomProducer.MustProduceResourcesFiles)
            {
                // One resource file per culture found among the project's messages; when the
                // embedded culture is among them, its call sets EmbeddedResourceFilePath.
                foreach (CultureInfo culture in this._codeDomProducer.Project.AllMessages.Cultures)
                {
                    ProduceResourceFile(culture);
                }
            }

            // EmbeddedResourceFilePath is still null here when resource files were not requested
            // or no message culture matched the embedded culture's name, so this call guarantees
            // the embedded culture's file is written by this instance.
            if (this.EmbeddedResourceFilePath == null)
            {
                // embedded resource for neutral culture is mandatory
                ProduceResourceFile(this._codeDomProducer.EmbeddedCulture);
            }
        }

        /// <summary>
        /// A CodeDomProducer goes straight to the private overload; any other producer is resolved
        /// through its ModelProducer.
        /// </summary>
        public static string GetManagerTypeName(CodeDomBaseProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            if (producer is CodeDomProducer)
                return GetManagerTypeName((CodeDomProducer)producer);

            return GetManagerTypeName(producer.ModelProducer);
        }
        /// <summary>
        /// Example: default namespace "Acme" and RuntimeResourceLoaderTypeName "ResourceManager"
        /// give "Acme.Resources.ResourceManager", the full name generated code uses to call the
        /// loader's static methods.
        /// </summary>
        static string GetManagerTypeName(CodeDomProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            return producer.Project.DefaultNamespace + "." + ResourcesNamespace + "." + producer.RuntimeResourceLoaderTypeName;
        }
        /// <summary>
        /// DefaultProxyImplementationFormat receives {0} and {1} the default namespace, {2} the
        /// name relative to it, here "Resources." plus the loader name, and {3} the full name; the
        /// other proxy name methods use the same argument layout.
        /// </summary>
        public static string GetManagerProxyTypeName(CodeDomProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            return string.Format(CultureInfo.CurrentCulture, producer.Project.DefaultProxyImplementationFormat, producer.Project.DefaultNamespace, producer.Project.DefaultNamespace, ResourcesNamespace + "." + producer.RuntimeResourceLoaderTypeName, GetManagerTypeName(producer));
        }
        /// <summary>
        /// Example: "Acme" gives "Acme.Constants", the namespace and name CreateConstsType uses for
        /// the declaration.
        /// </summary>
        public static string GetConstantsTypeName(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            return project.DefaultNamespace + "." + ConstantsTypeName;
        }
        /// <summary>
        /// {2} is plain "Constants" here because the type sits directly in the default namespace
        /// rather than in Resources.
        /// </summary>
        public static string GetConstantsProxyTypeName(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            return string.Format(CultureInfo.CurrentCulture, project.DefaultProxyImplementationFormat, project.DefaultNamespace, project.DefaultNamespace, ConstantsTypeName, GetConstantsTypeName(project));
        }
        /// <summary>
        /// The handler's simple name is fixed, so only the default namespace varies: "Acme" gives
        /// "Acme.Resources.ValueValidationFailureHandler".
        /// </summary>
        public static string GetValueValidationFailureHandlerTypeName(CodeDomBaseProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            return producer.Project.DefaultNamespace + "." + ResourcesNamespace + "." + ValueValidationFailureHandlerTypeName;
        }
        public static string GetValueValidationFailureHandlerProxyTypeName(CodeDomBaseProducer producer)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            return string.Format(CultureInfo.CurrentCulture, producer.Project.DefaultProxyImplementationFormat, producer.Project.DefaultNamespace, producer.Project.DefaultNamespace, ResourcesNamespace + "." + ValueValidationFailureHandlerTypeName, GetValueValidationFailureHandlerTypeName(producer));
        }
        /// <summary>
        /// The suffix is added first and GetValidIdentifier runs on the joined text, so a store
        /// name that is not a valid identifier on its own is adjusted there; a null store throws
        /// before any concatenation.
        /// </summary>
        public static string GetStoreFieldName(string store)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            return ConvertUtilities.GetValidIdentifier(store + StoreNameSuffix);
        }
        /// <summary>
        /// Builds a public sealed subclass of BaseValueValidationFailureHandler with a public
        /// constructor, a GetMessage override that prefers resource text over the base message, and
        /// a static Current instance.
        /// </summary>
        public static CodeTypeDeclaration CreateValueValidationFailureHandler(CodeDomProducer codeDomProducer)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");

            CodeTypeDeclaration type = new CodeTypeDeclaration(ValueValidationFailureHandlerTypeName);
            Helpers.AddGeneratedCodeAttribute(type, codeDomProducer.ProductionFlags);

            if (codeDomProducer.IsRuntimePartial)
            {
                type.IsPartial = true;
            }

            type.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;
            type.BaseTypes.Add(typeof(BaseValueValidationFailureHandler));

            CodeConstructor constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public;

            type.Members.Add(constructor);

            CodeMemberMethod getMessage = new CodeMemberMethod();

            type.Members.Add(getMessage);

            getMessage.Name = "GetMessage";
            getMessage.ReturnType = new CodeTypeReference(typeof(string));
            // As an override, the four parameters declared below must match the base GetMessage in
            // type and order, or the generated code will not compile.
            getMessage.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;

            getMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            getMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ValueValidator), "validator"));
            getMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "failureCode"));
            getMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object[]), "arguments"));

            CodeVariableDeclarationStatement baseMessage = new CodeVariableDeclarationStatement(typeof(string), "baseMessage");

            getMessage.Statements.Add(baseMessage);

            // The base message is computed before any lookup and kept as the fallback returned
            // when no resource text exists for this failure.
            baseMessage.InitExpression = new CodeMethodInvokeExpression(
                new CodeBaseReferenceExpression(), "GetMessage", new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression("validator"), new CodeArgumentReferenceExpression("failureCode"), new CodeArgumentReferenceExpression("arguments"));

            CodeVariableDeclarationStatement message = new CodeVariableDeclarationStatement(typeof(string), "code");

            getMessage.Statements.Add(message);

            CodeVariableDeclarationStatement msg = new CodeVariableDeclarationStatement(typeof(string), "message");
            getMessage.Statements.Add(msg);

            // The resource key comes from this.GetCode(validator, failureCode), which the
            // generated type gets from its base type or another partial part.
            message.InitExpression = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                "GetCode", new CodeArgumentReferenceExpression("validator"), new CodeArgumentReferenceExpression("failureCode"));

            // The lookup calls the loader's GetString(culture, name, params args) through its full
            // type name, so arguments are formatted into the text when a resource is found.
            msg.InitExpression = new CodeMethodInvokeExpression(
                new CodeTypeReferenceExpression(GetManagerTypeName(codeDomProducer)), GetStringMethodName, new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression(message.Name), new CodeArgumentReferenceExpression("arguments"));

            CodeConditionStatement ifMessageNotFound = new CodeConditionStatement();

            getMessage.Statements.Add(ifMessageNotFound);

            // The loader's GetString returns the key itself when the resource is missing, so
            // message equal to code means not found: key "Length.TooLong" with no resource returns
            // "Length.TooLong" and GetMessage returns baseMessage. A resource whose text equals
            // its own key takes the same path.
            ifMessageNotFound.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(msg.Name), CodeBinaryOperatorType.ValueEquality, new CodeVariableReferenceExpression(message.Name));

            ifMessageNotFound.TrueStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(baseMessage.Name)));

            getMessage.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(msg.Name)));

            // A private static field typed by the full name from
            // GetValueValidationFailureHandlerTypeName and initialized with a new instance of that
            // type.
            CodeMemberField current = new CodeMemberField(GetValueValidationFailureHandlerTypeName(codeDomProducer), "_current");

            type.Members.Add(current);

            current.Attributes = MemberAttributes.Static | MemberAttributes.Private;

            current.InitExpression = new CodeObjectCreateExpression(current.Type);

            CodeMemberProperty currentProperty = new CodeMemberProperty();

            type.Members.Add(currentProperty);

            currentProperty.Name = "Current";
            currentProperty.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            currentProperty.Type = current.Type;

            // Current returns the instance created by the field initializer; no generated member
            // assigns the field afterwards.
            currentProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(current.Type), current.Name)));

            return type;
        }

        /// <summary>
        /// Adds the root namespace holding the Constants type, plus assembly-level attributes.
        /// Under RemoveDiffs the timestamped generated attribute is omitted, so output is stable between
        /// runs.
        /// </summary>
        public static CodeTypeDeclaration CreateConstsType(CodeDomProducer codeDomProducer, CodeCompileUnit unit)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");

            if (unit == null)
                throw new ArgumentNullException("unit");

            // The default namespace is created here and appended to the unit, after the Resources
            // namespace that Produce added earlier.
            CodeNamespace constantsNs = codeDomProducer.AddNamespace(codeDomProducer.Project.DefaultNamespace);

            unit.Namespaces.Add(constantsNs);

            // AllowPartiallyTrustedCallers is declared on the assembly, not on the constants type.
            if (codeDomProducer.MustAllowPartiallyTrustedCallers)
            {
                unit.AssemblyCustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(AllowPartiallyTrustedCallersAttribute))));
            }

            string date;

            if ((codeDomProducer.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
            {
                date = null;
            }
            else
            {
                date = DateTime.Now.ToString("f", CultureInfo.InvariantCulture);
            }

            string message;

            // Service mode and normal mode use different SR format keys; outside RemoveDiffs both
            // receive the local time formatted with the "f" pattern and the invariant culture.
            if (codeDomProducer.Project.IsServiceMode)
            {
                message = SR.GetString("serviceGenerated", date);
            }
            else
            {
                message = SR.GetString("generated", date);
            }
            
            if ((codeDomProducer.ProductionFlags & ProductionFlags.RemoveDiffs) != ProductionFlags.RemoveDiffs)
            {
                // Options combine as flags: MustCompile adds Compiled and
                // MustCompileWithVisualStudio adds VisualStudio, so both set gives Compiled |
                // VisualStudio, and neither gives None.
                GalreToGeneratedAttributeOptions options = GalreToGeneratedAttributeOptions.None;

                if (codeDomProducer.MustCompile)
                {
                    options |= GalreToGeneratedAttributeOptions.Compiled;
                }

                if (codeDomProducer.MustCompileWithVisualStudio)
                {
                    options |= GalreToGeneratedAttributeOptions.VisualStudio;
                }

                // Attribute arguments in order: the GalreTo version, the generated message, an
                // expression for the options flags, and the project's model checksum.
                unit.AssemblyCustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(GalreToGeneratedAttribute)),
                    new CodeAttributeArgument(new CodePrimitiveExpression(GalreToContext.GalreToVersion)),
                    new CodeAttributeArgument(new CodePrimitiveExpression(message)),
                    new CodeAttributeArgument(CodeDomUtilities.GetFlagsEnumValueExpression(options)),
                    new CodeAttributeArgument(new CodePrimitiveExpression(codeDomProducer.Project.ModelCheckSum))));
            }

            CodeTypeDeclaration constantsType = new CodeTypeDeclaration(ConstantsTypeName);
            Helpers.AddGeneratedCodeAttribute(constantsType, codeDomProducer.ProductionFlags);

            if (codeDomProducer.IsRuntimePartial)
            {
                constantsType.IsPartial = true;
            }

            // Public and sealed, so no generated or user type can derive from the constants
            // holder.
            constantsType.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;

            constantsNs.Types.Add(constantsType);

            // constructor
            CodeConstructor staticConstructor = new CodeConstructor();
            // A private instance constructor stops code outside the type from creating Constants
            // objects; the type only carries const fields.
            staticConstructor.Attributes = MemberAttributes.Private;

            constantsType.Members.Add(staticConstructor);


            // One public const string per store: store "Main" gives MainStoreName with the literal
            // value "Main", written by CreateCodePrimitiveExpression.
            foreach (Store store in codeDomProducer.Project.Stores)
            {
                string name = GetStoreFieldName(store.Name);

                CodeMemberField field = new CodeMemberField(typeof(string), name);

                field.Attributes = MemberAttributes.Const | MemberAttributes.Public;

                field.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(store.Name);

                constantsType.Members.Add(field);
            }

            return constantsType;
        }

        /// <summary>
        /// Copies each entry with a non-null key from a .resx file into a binary .resources file,
        /// naming it with the key's ToString. Throws ArgumentNullException for a null source or
        /// target.
        /// </summary>
        public static void ResXToResources(string source, string target)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (target == null)
                throw new ArgumentNullException("target");

            // The writer is the outer using and is disposed after the reader; ResourceWriter
            // writes its file when disposed, once every entry has been added.
            using (ResourceWriter resWriter = new ResourceWriter(target))
            {
                using (ResXResourceReader reader = new ResXResourceReader(source))
                {
                    foreach (DictionaryEntry element in reader)
                    {
                        if (element.Key != null)
                        {
                            resWriter.AddResource(element.Key.ToString(), element.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a message to the key its resource is stored under; WriterResources calls it only
        /// for messages with a non-null name that do not take the short-key path.
        /// </summary>
        public delegate string MessageNameTranslateCallBack(Message message);

        /// <summary>
        /// Adds every resource of one culture to an open writer: the build marker, the packaged
        /// model for the embedded culture, then each matching message as bytes, an image object or
        /// text. Image objects go into disposables, which the caller must dispose only after the
        /// writer.
        /// </summary>
        private static void WriterResources(CodeDomProducer codeDomProducer, List<IDisposable> disposables, CultureInfo culture, IResourceWriter writer, MessageNameTranslateCallBack nameTranslator)
        {
            if ((codeDomProducer.ProductionFlags & ProductionFlags.RemoveDiffs) == ProductionFlags.RemoveDiffs)
            {
                // The build marker key must always exist, since the generated loader probes it.
                // Under RemoveDiffs it is empty, so repeated builds produce identical resource files.
                writer.AddResource(BuildResourceName, "");
            }
            else
            {
                // Outside RemoveDiffs the marker holds the informational version of the assembly
                // running this producer.
                writer.AddResource(BuildResourceName, AssemblyUtilities.GetInformationalVersion(Assembly.GetExecutingAssembly()));
            }

            // The serialized project package goes into the embedded culture's file only, as
            // "_cf_model", and only when MustEmbedModelInRuntimeResource is set.
            if (culture.Name == codeDomProducer.EmbeddedCulture.Name)
            {
                if (codeDomProducer.MustEmbedModelInRuntimeResource)
                {
                    byte[] packageArray = codeDomProducer.Project.Part.Package.SaveToArray();

                    writer.AddResource("_cf_model", packageArray);
                }
            }

            // GetMessages receives a null first argument and the culture; the loop then keeps only
            // messages whose own culture equals that culture and that are flagged for the runtime
            // resource file.
            foreach (Message message in codeDomProducer.Project.AllMessages.GetMessages(null, culture))
            {
                if (message.Culture.Equals(culture) && message.AddToRuntimeResourceFile)
                {
                    string name;

                    // Key choice: with short keys on and a message named after its parent's unique
                    // id, the parent's short id is used, the same key the Node overload of
                    // CreateGetStringWithDefaultExpression emits; otherwise the translator's
                    // result when a translator is given and the name is non-null, else the plain
                    // name.
                    if (codeDomProducer.ModelProducer.MustUseShortResourceKey && message.Name == message.ModelParent.ModelUniqueId)
                    {
                        name = message.ModelParent.ModelUniqueShortId;
                    }
                    else
                    {
                        if (message.Name != null && nameTranslator != null)
                        {
                            name = nameTranslator(message);
                        }
                        else
                        {
                            name = message.Name;
                        }
                    }

                    // The UI types listed first store file content as raw bytes, Icon stores an
                    // image object, and any other type stores message.Value as text.
                    switch (message.UIType)
                    {
                        case UIType.Desktop:
                        case UIType.SmartPhone:
                        case UIType.Tablet:
                        case UIType.Web:
                        case UIType.Unknown:
                        case UIType.Custom:
                        case UIType.Service:
                        {
                            string file;
                            // In service mode message.Value names a package part and that part's
                            // FilePath is read; an unknown part throws invalidResourcePath.
                            // Outside service mode Value is itself the file path.
                            if (codeDomProducer.Project.IsServiceMode)
                            {
                                ProjectPart part = (ProjectPart)codeDomProducer.Project.Part.Package.Parts[message.Value];
                                if (part == null)
                                {
                                    throw new CodeFluentException(SR.GetString("invalidResourcePath", message.Value));
                                }

                                file = part.FilePath;
                            }
                            else
                            {
                                file = message.Value;
                            }

                            // raw file
                            try
                            {
                                // Opened read-only with FileShare.ReadWrite, so another process
                                // holding the file open for reading or writing does not block this
                                // read; the content becomes one byte array resource.
                                using (FileStream file_str = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    byte[] data = new byte[file_str.Length];

                                    file_str.Read(data, 0, data.Length);

                                    writer.AddResource(name, data);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any failure while opening or reading, including a missing file,
                                // is rethrown as a producer exception naming the message and its
                                // value, with the caught exception inside.
                                throw new CodeFluentCodeDomProducerException(SR.GetString("invalidFileResource", message.Name, message.Value), e);
                            }
                            break;
                        }

                        case UIType.Icon:
                            {
                                // Image
                                try
                                {
                                    // The extension is compared ignoring case, so "LOGO.ICO" loads
                                    // as an Icon, ".cur" as a Cursor, and anything else, such as
                                    // ".png", as a Bitmap.
                                    string extension = Path.GetExtension(message.Value);

                                    if (String.Compare(extension, ".ico", true, CultureInfo.CurrentCulture) == 0)
                                    {
                                        // ResourceWriter serializes added objects only when the
                                        // file is generated, so the image has to stay undisposed
                                        // until the writer is disposed; ProduceResourceFile
                                        // disposes disposables only after the writer.
                                        Icon image = new Icon(message.Value);

                                        writer.AddResource(name, image);

                                        // must keep alive
                                        disposables.Add(image);
                                    }
                                    else if (String.Compare(extension, ".cur", true, CultureInfo.CurrentCulture) == 0)
                                    {
                                        Cursor image = new Cursor(message.Value);

                                        writer.AddResource(name, image);

                                        // must keep alive
                                        disposables.Add(image);
                                    }
                                    else
                                    {
                                        Bitmap image = new Bitmap(message.Value);

                                        writer.AddResource(name, image);

                                        // must keep alive
                                        disposables.Add(image);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Unreadable or unsupported image files surface as the same
                                    // invalidFileResource exception as raw files, with the caught
                                    // exception inside.
                                    throw new CodeFluentCodeDomProducerException(SR.GetString("invalidFileResource", message.Name, message.Value), e);
                                }
                                break;
                            }

                        default:
                            try
                            {
                                // ResourceWriter rejects a duplicate name with ArgumentException,
                                // and ArgumentNullException for a null name derives from
                                // ArgumentException, so both cases fall into the catch below.
                                writer.AddResource(name, message.Value);
                            }
                            catch (ArgumentException)
                            {
                                // skip error, resource will be empty (so no display)
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Computes the resource file path and satellite assembly path for one culture, records the
        /// file as embedded or satellite, then calls the static overload with this producer as file
        /// generator and no key translator.
        /// </summary>
        private void ProduceResourceFile(CultureInfo culture)
        {
            string cultureSuffix = culture.Name;

            // The invariant culture has an empty name and adds no suffix; "fr-FR" becomes
            // ".fr-FR".
            if (cultureSuffix.Length > 0)
            {
                cultureSuffix = "." + cultureSuffix;
            }

            // File name is DefaultNamespace + suffix + "." + ResourceFileFormat's name, for
            // example "Acme.fr-FR.Resources" for culture fr-FR with the Resources format.
            string resourcePath = BaseType.GetFilePath(this._codeDomProducer.Project.DefaultNamespace, this._codeDomProducer.Project.DefaultNamespace + cultureSuffix + "." + this._codeDomProducer.ResourceFileFormat, this._codeDomProducer.Project.DefaultNamespace, this._codeDomProducer.FullTargetDirectory, null);

            // Cultures are matched by Name: the embedded culture's file sets
            // EmbeddedResourceFilePath, which Produce checks, and any other culture's file is
            // listed in ResourceFilesPaths.
            if (culture.Name == this._codeDomProducer.EmbeddedCulture.Name)
            {
                this._codeDomProducer.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(resourcePath, "Embedded resource for " + culture.DisplayName + " culture"));
                this.EmbeddedResourceFilePath = resourcePath;
            }
            else
            {
                this._codeDomProducer.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateFileWriteEvent(resourcePath, "Resource for " + culture.DisplayName + " culture"));
                this._resourcesPath.Add(resourcePath);
            }


            // OutputName is required for every culture here, because the satellite path is
            // computed before the static overload decides whether to compile.
            string targetName = this._codeDomProducer.OutputName;

            if (targetName == null)
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString("undefinedOutputName", this._codeDomProducer.GetType().FullName));
            }

            // A relative output name is resolved against FullTargetDirectory and normalized by
            // GetFullPath; a rooted one is used as given.
            if (!Path.IsPathRooted(targetName))
            {
                targetName = Path.Combine(this._codeDomProducer.FullTargetDirectory, targetName);
                targetName = Path.GetFullPath(targetName);
            }

            string path = Path.GetDirectoryName(targetName);

            // ex: /bin/fr/foo.resources.dll
            string resourceDLL = Path.Combine(Path.Combine(path, culture.Name), Path.GetFileNameWithoutExtension(targetName) + ".resources.dll");

            ProduceResourceFile(this._codeDomProducer, this._codeDomProducer, culture, resourcePath, resourceDLL, null);
        }

        /// <summary>
        /// Writes one culture's resource file unless it was changed by hand and Overwrite is off,
        /// then, when compiling a culture other than the embedded one, links the file at path into
        /// a satellite assembly with al.exe. The linking step also runs when writing was skipped,
        /// so the file already at path is the one embedded.
        /// </summary>
        public static void ProduceResourceFile(CodeDomProducer codeDomProducer, IFileGenerator generator, CultureInfo culture, string path, string dllPath, MessageNameTranslateCallBack nameTranslator)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");

            if (generator == null)
                throw new ArgumentNullException("generator");

            if (culture == null)
                throw new ArgumentNullException("culture");

            if (path == null)
                throw new ArgumentNullException("path");

            if (dllPath == null)
                throw new ArgumentNullException("dllPath");

            // The folder is created and the path unprotected before the changed-file check, so
            // both writers below can open the path.
            BaseProducer.CreateFileDirectory(path, codeDomProducer);

            BaseProducer.PathUnprotect(path, codeDomProducer);

            bool produceResourceFiles = true;

            // GeneratedFile is created only to read HasBeenChanged and is disposed right after; a
            // changed file with Overwrite unset is left untouched but still reported through
            // AddToGeneratedFiles.
            using (GeneratedFile gf = new GeneratedFile(codeDomProducer.Project, path))
            {
                if (gf.HasBeenChanged)
                {
                    if ((codeDomProducer.ProductionFlags & ProductionFlags.Overwrite) != ProductionFlags.Overwrite)
                    {
                        codeDomProducer.Producer.OnInstanceProduction(codeDomProducer.Producer, gf.CreateFileSkipEvent("File has been changed and ProductionFlags.Overwrite is not set."));

                        generator.AddToGeneratedFiles(path);

                        produceResourceFiles = false;
                    }
                }
            }

            if (produceResourceFiles)
            {
                // The binary writer runs for the Resources format and also for every compiled
                // build; al.exe later embeds whatever file sits at this path.
                if (codeDomProducer.ResourceFileFormat == ResourceFileFormat.Resources || codeDomProducer.MustCompile)
                {
                    List<IDisposable> disposables = new List<IDisposable>();
                    IResourceWriter resWriter = null;

                    try
                    {
                        // resWriter starts null so the finally block only disposes a writer that
                        // was created; disposing it writes the file while the images in
                        // disposables are still alive, and they are disposed afterwards.
                        resWriter = new ResourceWriter(path);

                        WriterResources(codeDomProducer, disposables, culture, resWriter, nameTranslator);

                        // The path is reported as generated once every resource was added, before
                        // the writer is disposed in the finally block.
                        generator.AddToGeneratedFiles(path);
                    }
                    finally
                    {
                        if (resWriter != null)
                        {
                            resWriter.Dispose();
                        }

                        foreach (IDisposable disposable in disposables)
                        {
                            disposable.Dispose();
                        }
                    }
                }

                // Same steps with ResXResourceWriter, which writes the resources as XML at the
                // same path.
                if (codeDomProducer.ResourceFileFormat == ResourceFileFormat.ResX)
                {
                    List<IDisposable> disposables = new List<IDisposable>();
                    IResourceWriter resWriter = null;

                    try
                    {
                        resWriter = new ResXResourceWriter(path);

                        WriterResources(codeDomProducer, disposables, culture, resWriter, nameTranslator);

                        generator.AddToGeneratedFiles(path);
                    }
                    finally
                    {
                        if (resWriter != null)
                        {
                            resWriter.Dispose();
                        }

                        foreach (IDisposable disposable in disposables)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }

            // Satellite assemblies are built only when compiling and only for cultures whose name
            // differs from the embedded culture's.
            if (codeDomProducer.MustCompile && culture.Name != codeDomProducer.EmbeddedCulture.Name)
            {
                BaseProducer.CreateFileDirectory(dllPath, codeDomProducer);
                ProcessStartInfo regInfo = new ProcessStartInfo();
                // GetAlPath returns null when no al.exe is found; that, or an empty configured
                // path, ends in the cannotFindAl exception below.
                regInfo.FileName = GetAlPath(codeDomProducer);

                if (string.IsNullOrEmpty(regInfo.FileName))
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("cannotFindAl"));
                }

                // Example: path out\Acme.fr.Resources, culture fr and dllPath
                // bin\fr\App.resources.dll give /t:lib "/embed:out\Acme.fr.Resources"
                // "/culture:fr" "/out:bin\fr\App.resources.dll"; each value is quoted so paths
                // with spaces stay one argument.
                regInfo.Arguments = "/t:lib \"/embed:" + path + "\" \"/culture:" + culture.Name + "\" \"/out:" + dllPath + "\"";

                // The command line is announced as a process-execute event before al.exe starts.
                codeDomProducer.Producer.OnInstanceProduction(codeDomProducer, ProductionEventArgs.CreateProcessExecuteEvent(regInfo.FileName, regInfo.Arguments));

                regInfo.WindowStyle = ProcessWindowStyle.Normal;
                regInfo.CreateNoWindow = true;
                // UseShellExecute false is needed for CreateNoWindow to apply, so al.exe runs
                // without a console window.
                regInfo.UseShellExecute = false;

                Process process;

                try
                {
                    // A start failure, such as a path that is not a runnable file, is wrapped with
                    // the command line and the needSDK hint.
                    process = Process.Start(regInfo);
                }
                catch (Exception ex)
                {
                    throw new CodeFluentCodeDomProducerException(SR.GetString("cannotExecuteProcess2", regInfo.FileName, regInfo.Arguments, SR.GetString("needSDK")), ex);
                }

                // Blocks until al.exe exits, so cultures produced one after another link their
                // assemblies one at a time.
                process.WaitForExit();
            }
        }
        /// <summary>
        /// Search order: the configured AlPath, al.exe in the running CLR's directory, the Windows
        /// SDK folders under Program Files, and under WOW64 also those under the 64-bit Program
        /// Files folder. Returns null when none holds al.exe.
        /// </summary>
        public static string GetAlPath(CodeDomProducer codeDomProducer)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");

            string alPath = codeDomProducer.AlPath;

            if (!string.IsNullOrEmpty(alPath))
                return alPath;

            alPath = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), _al);

            if (File.Exists(alPath))
                return alPath;

            string programs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), _sdks);

            alPath = SearchAlPath(programs);

            if (alPath != null)
                return alPath;

            // A 32-bit process on 64-bit Windows gets the x86 Program Files folder from
            // GetFolderPath, so ProgramW6432 is read to reach the 64-bit one; outside WOW64 no
            // further folder is searched.
            if (!GalreToContext.IsWow64)
                return null;

            programs = Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432"), _sdks);

            return SearchAlPath(programs);
        }

        /// <summary>
        /// Returns the first &lt;sdk folder&gt;\&lt;version&gt;\Bin\al.exe that exists, in the
        /// order Directory.GetDirectories lists the subfolders; a missing root folder or no match
        /// returns null.
        /// </summary>
        private static string SearchAlPath(string programs)
        {
            if (Directory.Exists(programs))
            {
                foreach (string bin in Directory.GetDirectories(programs))
                {
                    FileInfo file = new FileInfo(Path.Combine(bin, Path.Combine("Bin", _al)));

                    if (file.Exists)
                    {
                        return file.FullName;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Set by the constructor and replaced during Produce by the producer's production target
        /// path.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Set when the embedded culture's resource file is produced; Produce treats null as
        /// meaning that file still has to be written.
        /// </summary>
        public string EmbeddedResourceFilePath { get; private set; }

        /// <summary>
        /// Returns a new array each time, so callers cannot change the list kept by this instance.
        /// </summary>
        public string[] ResourceFilesPaths
        {
            get
            {
                return this._resourcesPath.ToArray();
            }
        }

        public bool AddDebugInfo { get; private set; }
        /// <summary>
        /// Builds a call GetStringWithDefault(null, name, default, null): the text of a resource
        /// in the current UI culture, without format arguments.
        /// </summary>
        public static CodeExpression CreateGetStringWithDefaultExpression(CodeDomProducer producer, string name, string defaultValue)
        {
            return CreateGetStringWithDefaultExpression(producer, name, defaultValue, null);
        }

        /// <summary>
        /// Builds a call GetStringWithDefault(null, key of the node, default, null).
        /// </summary>
        public static CodeExpression CreateGetStringWithDefaultExpression(CodeDomProducer producer, Node node, string defaultValue)
        {
            return CreateGetStringWithDefaultExpression(producer, node, defaultValue, null);
        }

        /// <summary>
        /// With short keys enabled the node's ModelUniqueShortId is the key, otherwise
        /// ModelUniqueId, matching the keys WriterResources gives messages named after their parent
        /// node.
        /// </summary>
        public static CodeExpression CreateGetStringWithDefaultExpression(CodeDomProducer producer, Node node, string defaultValue, CodeExpression cultureExpression, params CodeExpression[] arguments)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            if (node == null)
                throw new ArgumentNullException("node");

            if (producer.ModelProducer.MustUseShortResourceKey)
            {
                return CreateGetStringWithDefaultExpression(producer, node.ModelUniqueShortId, defaultValue, cultureExpression, arguments);
            }

            return CreateGetStringWithDefaultExpression(producer, node.ModelUniqueId, defaultValue, cultureExpression, arguments);
        }

        /// <summary>
        /// Wraps the default string as a primitive literal; a null default becomes a null literal
        /// expression, which passes the null check of the next overload.
        /// </summary>
        public static CodeExpression CreateGetStringWithDefaultExpression(CodeDomProducer producer, string name, string defaultValue, CodeExpression cultureExpression, params CodeExpression[] arguments)
        {
            return CreateGetStringWithDefaultExpression(producer, name, CodeDomUtilities.CreateCodePrimitiveExpression(defaultValue), cultureExpression, arguments);
        }

        /// <summary>
        /// Builds a static call to the loader's GetStringWithDefault through the full name from
        /// GetManagerTypeName; name and default must be non-null, while a null culture expression
        /// is allowed.
        /// </summary>
        public static CodeExpression CreateGetStringWithDefaultExpression(CodeDomProducer producer, string name, CodeExpression defaultValue, CodeExpression cultureExpression, params CodeExpression[] arguments)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            if (name == null)
                throw new ArgumentNullException("name");

            if (defaultValue == null)
                throw new ArgumentNullException("defaultValue");

            // A missing culture expression becomes a null literal, so the generated lookup passes
            // null as its culture to ResourceManager.
            if (cultureExpression == null)
            {
                cultureExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);
            }

            // Without arguments the call gets four arguments, the last a null literal for args, so
            // the generated method returns the found text or the default unformatted.
            if (arguments == null || arguments.Length == 0)
            {
                return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(GetManagerTypeName(producer)), GetStringWithDefaultMethodName, cultureExpression, CodeDomUtilities.CreateCodePrimitiveExpression(name), defaultValue, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            }

            // With arguments the call lists culture, name, default and then each argument, for
            // example two arguments give five expressions; the generated method's params args
            // collects the trailing ones.
            CodeExpression[] expressions = new CodeExpression[arguments.Length + 3];
            expressions[0] = cultureExpression;
            expressions[1] = CodeDomUtilities.CreateCodePrimitiveExpression(name);
            expressions[2] = defaultValue;

            for (int i = 0; i < arguments.Length; i++)
            {
                expressions[i + 3] = arguments[i];
            }

            return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(GetManagerTypeName(producer)), GetStringWithDefaultMethodName, expressions);
        }

        /// <summary>
        /// Builds the public sealed loader type: a lazily created static instance holding a
        /// ResourceManager over its own assembly, static GetObject, GetString and
        /// GetStringWithDefault overloads, one property per selected global message, and
        /// GetUserMessage.
        /// </summary>
        public static CodeTypeDeclaration CreateResourceManagerType(CodeDomProducer codeDomProducer, string runtimeResourceBaseName)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");

            if (runtimeResourceBaseName == null)
            {
                runtimeResourceBaseName = codeDomProducer.RuntimeResourceBaseName;
            }

            CodeTypeDeclaration resourceManagerType = new CodeTypeDeclaration(codeDomProducer.RuntimeResourceLoaderTypeName);
            Helpers.AddGeneratedCodeAttribute(resourceManagerType, codeDomProducer.ProductionFlags);

            codeDomProducer.AddSignature(resourceManagerType);

            if (codeDomProducer.IsResourceManagerPartial)
            {
                resourceManagerType.IsPartial = true;
            }

            resourceManagerType.TypeAttributes = TypeAttributes.Public | TypeAttributes.Sealed;

            // fields
            CodeMemberField loaderField = new CodeMemberField(new CodeTypeReference(resourceManagerType.Name), "_loader");
            loaderField.Attributes = MemberAttributes.Static | MemberAttributes.Private;
            resourceManagerType.Members.Add(loaderField);

            CodeMemberField resources = new CodeMemberField(typeof(ResourceManager), "_resources");
            resources.Attributes = MemberAttributes.Private;
            resourceManagerType.Members.Add(resources);

            // constructors
            CodeConstructor loaderConstructor = new CodeConstructor();
            // The constructor is private, so instances come only from GetLoader.
            loaderConstructor.Attributes = MemberAttributes.Private;

            resourceManagerType.Members.Add(loaderConstructor);

            // The ResourceManager gets the base name and Assembly.GetExecutingAssembly() evaluated
            // inside the generated code, so it reads resources from the assembly the loader is
            // compiled into.
            loaderConstructor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), resources.Name), new CodeObjectCreateExpression(typeof(ResourceManager), CodeDomUtilities.CreateCodePrimitiveExpression(runtimeResourceBaseName), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(Assembly)), "GetExecutingAssembly"))));

            // The build marker is read once at construction. A missing embedded resource then
            // surfaces as a GalreToRuntimeException on first use, not as silent key fallbacks
            // later.
            if (codeDomProducer.MustAddRuntimeResourceCheck)
            {
                CodeTryCatchFinallyStatement tryStatement = new CodeTryCatchFinallyStatement();
                CodeCatchClause catchClause = new CodeCatchClause();
                // Only MissingManifestResourceException is caught and wrapped with the
                // missingResource text and the caught exception; any other exception from the
                // probe passes through unchanged.
                catchClause.CatchExceptionType = new CodeTypeReference(typeof(MissingManifestResourceException));

                catchClause.LocalName = "e";
                tryStatement.CatchClauses.Add(catchClause);

                // try: get resource
                tryStatement.TryStatements.Add(new CodeMethodInvokeExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), resources.Name), GetStringMethodName, CodeDomUtilities.CreateCodePrimitiveExpression(BuildResourceName)));

                catchClause.Statements.Add(CodeDomUtilities.CreateThrow(typeof(GalreToRuntimeException), CodeDomUtilities.CreateCodePrimitiveExpression(SR.GetString("missingResource")), new CodeArgumentReferenceExpression("e")));

                loaderConstructor.Statements.Add(tryStatement);
            }

            // GetLoader is created first; every accessor built below calls it by name.
            CreateGetLoaderMethod(resourceManagerType);

            CreateGetObjectMethods(resourceManagerType, GetObjectMethodName);

            CreateGetStringMethods(resourceManagerType, GetStringMethodName, false);

            CreateGetStringMethods(resourceManagerType, GetStringWithDefaultMethodName, true);

            CreateResourceProperties(codeDomProducer, resourceManagerType);

            CreateEndUserMessageMethods(resourceManagerType);

            return resourceManagerType;
        }
        /// <summary>
        /// Builds static GetUserMessage(culture, type, name, params args), which returns a
        /// localized user message for an exception type, falling back as described below.
        /// </summary>
        private static void CreateEndUserMessageMethods(CodeTypeDeclaration resourceManagerType)
        {
            CodeMemberMethod getUserMessage = new CodeMemberMethod();
            resourceManagerType.Members.Add(getUserMessage);
            getUserMessage.Name = GetUserMessageMethodName;
            getUserMessage.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            getUserMessage.ReturnType = new CodeTypeReference(typeof(string));
            getUserMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            getUserMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(UserExceptionType), "type"));
            getUserMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            getUserMessage.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object[]), "args"));
            getUserMessage.Parameters[3].CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(ParamArrayAttribute))));

            CodeVariableDeclarationStatement code = new CodeVariableDeclarationStatement(typeof(string), "code");
            getUserMessage.Statements.Add(code);

            // The key is built as "<UserMessagePrefix>.<type>.<name>", for example prefix "P",
            // type X and name "Foo" gives "P.X.Foo". If that key is missing, the lookup retries
            // with "<prefix>.<type>" alone. It then falls back to
            // GalreToRuntimeException.GetUserMessage.
            code.InitExpression = CodeDomUtilities.StringConcat(
                new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(GalreToRuntimeException)), "UserMessagePrefix"),
                new CodePrimitiveExpression("."),
                new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("type"), "ToString"),
                new CodePrimitiveExpression("."),
                new CodeArgumentReferenceExpression("name"));

            // Obtains the shared loader, creating it on the first call through GetLoader.
            getUserMessage.Statements.Add(new CodeVariableDeclarationStatement(new CodeTypeReference(resourceManagerType.Name),
                "loader", new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), "GetLoader")));

            // ResourceManager.GetString returns null for a key it cannot find, which is what the
            // null checks below test.
            getUserMessage.Statements.Add(
                new CodeVariableDeclarationStatement(typeof(string), "str", new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("loader"), "_resources"), GetStringMethodName, new CodeArgumentReferenceExpression("code"), new CodeArgumentReferenceExpression("culture"))));

            CodeConditionStatement condition = new CodeConditionStatement();
            getUserMessage.Statements.Add(condition);
            condition.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("str"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            condition.TrueStatements.Add(
                new CodeAssignStatement(new CodeVariableReferenceExpression(code.Name), CodeDomUtilities.StringConcat(
                new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(GalreToRuntimeException)), "UserMessagePrefix"),
                new CodePrimitiveExpression("."),
                    new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("type"), "ToString"))));

            condition.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("str"),
                new CodeMethodInvokeExpression(
                new CodePropertyReferenceExpression(
                new CodeVariableReferenceExpression("loader"), "_resources"),
                GetStringMethodName, new CodeArgumentReferenceExpression("code"), new CodeArgumentReferenceExpression("culture"))));

            CodeConditionStatement ifStr = new CodeConditionStatement();
            condition.TrueStatements.Add(ifStr);
            ifStr.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("str"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            ifStr.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression("str"), new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToRuntimeException)), "GetUserMessage", new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression("type"), new CodeArgumentReferenceExpression("args"))));

            // The text is formatted with culture and args whenever args is non-null; a call with
            // no extra arguments through params passes an empty array, so it still goes through
            // string.Format.
            CodeConditionStatement ifArgs = new CodeConditionStatement();
            getUserMessage.Statements.Add(ifArgs);
            ifArgs.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("args"), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
            ifArgs.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)), "Format", new CodeArgumentReferenceExpression("culture"), new CodeVariableReferenceExpression("str"), new CodeVariableReferenceExpression("args"))));
            ifArgs.FalseStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("str")));
        }
        /// <summary>
        /// Adds one static property per message flagged for the resource manager, marked global,
        /// and whose Class is a key of RuntimeResourceMessageClasses.
        /// </summary>
        private static void CreateResourceProperties(CodeDomProducer codeDomProducer, CodeTypeDeclaration resourceManagerType)
        {
            // avoid doublon in properties
            Hashtable globalMessages = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            foreach (Message message in codeDomProducer.Project.AllMessages)
            {
                if (message.AddToResourceManager && message.IsGlobal)
                {
                    if (codeDomProducer.RuntimeResourceMessageClasses.ContainsKey(message.Class))
                    {
                        if (!globalMessages.ContainsKey(message.Name))
                        {
                            CreateResourceProperty(codeDomProducer, resourceManagerType, message);

                            globalMessages.Add(message.Name, null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The property name is GetValidIdentifier(message.Name), while the lookup key inside the
        /// getter stays the raw message name.
        /// </summary>
        private static void CreateResourceProperty(CodeDomProducer codeDomProducer, CodeTypeDeclaration resourceManagerType, Message message)
        {
            CodeMemberProperty property = new CodeMemberProperty();
            property.Name = ConvertUtilities.GetValidIdentifier(message.Name);
            resourceManagerType.Members.Add(property);

            property.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            property.HasGet = true;
            property.HasSet = false;

            switch (message.UIType)
            {
                case UIType.Desktop:
                case UIType.SmartPhone:
                case UIType.Tablet:
                case UIType.Web:
                case UIType.Unknown:
                case UIType.Custom:
                case UIType.Service:
                    // File-based messages return GetObject(name, null) cast to byte[], the form
                    // WriterResources stores them in; a missing resource returns null.
                    property.Type = new CodeTypeReference(typeof(byte[]));

                    property.GetStatements.Add(new CodeMethodReturnStatement(new CodeCastExpression(typeof(byte[]).FullName,
                        new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(resourceManagerType.Name), GetObjectMethodName, CodeDomUtilities.CreateCodePrimitiveExpression(message.Name), CodeDomUtilities.CreateCodePrimitiveExpression(null)))));
                    break;

                case UIType.Icon:
                    // Icon properties are typed Bitmap, so System.Drawing.dll is added to the
                    // references of the generated code.
                    codeDomProducer.AddReferencedAssembly("System.Drawing.dll");
                    property.Type = new CodeTypeReference(typeof(Bitmap));

                    property.GetStatements.Add(new CodeMethodReturnStatement(new CodeCastExpression(typeof(Bitmap).FullName,
                        new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(resourceManagerType.Name), GetObjectMethodName, CodeDomUtilities.CreateCodePrimitiveExpression(message.Name), CodeDomUtilities.CreateCodePrimitiveExpression(null)))));
                    break;

                default:
                    property.Type = new CodeTypeReference(typeof(string));

                    // Text properties call GetString(name, name); that two-string overload routes
                    // to GetStringWithDefault, so a missing resource returns the message name
                    // itself.
                    property.GetStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(
                    new CodeTypeReferenceExpression(resourceManagerType.Name), GetStringMethodName, CodeDomUtilities.CreateCodePrimitiveExpression(message.Name), CodeDomUtilities.CreateCodePrimitiveExpression(message.Name))));
                    break;
            }
        }
        /// <summary>
        /// Generates double-checked lazy creation: test _loader, lock on the loader's Type with
        /// Monitor.Enter, test again, create, and call Monitor.Exit in finally. The second test
        /// stops two threads that both saw null from each creating an instance.
        /// </summary>
        private static void CreateGetLoaderMethod(CodeTypeDeclaration resourceManagerType)
        {
            CodeMemberMethod getLoader = new CodeMemberMethod();
            resourceManagerType.Members.Add(getLoader);
            getLoader.Name = "GetLoader";
            getLoader.Attributes = MemberAttributes.Static | MemberAttributes.Private;
            getLoader.ReturnType = new CodeTypeReference(resourceManagerType.Name);

            CodeConditionStatement ifLoaderNull = new CodeConditionStatement();
            ifLoaderNull.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), "_loader"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
            // The lock object is typeof of the loader type, which every caller obtains as the same
            // Type object.
            ifLoaderNull.TrueStatements.Add(new CodeVariableDeclarationStatement(typeof(Type), "type", new CodeTypeOfExpression(new CodeTypeReference(resourceManagerType.Name))));

            CodeTypeReferenceExpression monitor = new CodeTypeReferenceExpression(typeof(Monitor));
            ifLoaderNull.TrueStatements.Add(new CodeMethodInvokeExpression(monitor, "Enter", new CodeVariableReferenceExpression("type")));

            CodeTryCatchFinallyStatement tryStatement = new CodeTryCatchFinallyStatement();

            CodeConditionStatement innerIfLoaderNull = new CodeConditionStatement();
            innerIfLoaderNull.Condition = new CodeBinaryOperatorExpression(
                    new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), "_loader"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

            innerIfLoaderNull.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), "_loader"), new CodeObjectCreateExpression(new CodeTypeReference(resourceManagerType.Name))));

            tryStatement.TryStatements.Add(innerIfLoaderNull);

            // Exit in finally releases the lock even when the constructor throws, for example from
            // the build marker probe; _loader then stays null and the next call tries again.
            tryStatement.FinallyStatements.Add(new CodeMethodInvokeExpression(monitor, "Exit", new CodeVariableReferenceExpression("type")));

            ifLoaderNull.TrueStatements.Add(tryStatement);

            getLoader.Statements.Add(ifLoaderNull);

            getLoader.Statements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), "_loader")));
        }
        /// <summary>
        /// Generates GetObject(culture, name, defaultValue), returning
        /// ResourceManager.GetObject(name, culture) or defaultValue when that is null, and
        /// GetObject(name, defaultValue), which forwards with a null culture. defaultValue is typed
        /// string, so only a string or null can be supplied.
        /// </summary>
        private static void CreateGetObjectMethods(CodeTypeDeclaration resourceManagerTypeName, string methodName)
        {
            CodeMemberMethod getObjectCulture = new CodeMemberMethod();
            resourceManagerTypeName.Members.Add(getObjectCulture);
            getObjectCulture.Name = methodName;
            getObjectCulture.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            getObjectCulture.ReturnType = new CodeTypeReference(typeof(object));
            getObjectCulture.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            getObjectCulture.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            getObjectCulture.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "defaultValue"));

            getObjectCulture.Statements.Add(new CodeVariableDeclarationStatement(new CodeTypeReference(resourceManagerTypeName.Name), "loader", new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerTypeName.Name), "GetLoader")));

            getObjectCulture.Statements.Add(new CodeVariableDeclarationStatement(typeof(object), "obj", new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("loader"), "_resources"), GetObjectMethodName, new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("culture"))));

            CodeConditionStatement ifNull = new CodeConditionStatement();

            getObjectCulture.Statements.Add(ifNull);

            ifNull.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("obj"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

            ifNull.TrueStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression("defaultValue")));

            getObjectCulture.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("obj")));

            // GetObject(string name, defaultValue);
            CodeMemberMethod getObject = new CodeMemberMethod();
            resourceManagerTypeName.Members.Add(getObject);
            getObject.Name = methodName;
            getObject.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            getObject.ReturnType = new CodeTypeReference(typeof(object));
            getObject.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            getObject.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "defaultValue"));

            getObject.Statements.Add(
                new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerTypeName.Name), getObject.Name, CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("defaultValue"))));
        }
        /// <summary>
        /// Generates three static overloads named methodName. With useDefault false: (culture,
        /// name, params args), (name, args) and (name, defaultValue), the last routed to
        /// GetStringWithDefault. With useDefault true: (culture, name, defaultValue, params args),
        /// (name, defaultValue, args) and (name, defaultValue). Each one ends in a culture
        /// overload, which does the lookup.
        /// </summary>
        private static void CreateGetStringMethods(CodeTypeDeclaration resourceManagerType, string methodName, bool useDefault)
        {
            CodeMemberMethod getStringCulture = new CodeMemberMethod();
            resourceManagerType.Members.Add(getStringCulture);
            getStringCulture.Name = methodName;
            getStringCulture.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            getStringCulture.ReturnType = new CodeTypeReference(typeof(string));
            getStringCulture.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            getStringCulture.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));

            // if has default value
            if (useDefault)
            {
                getStringCulture.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "defaultValue"));
            }

            CodeParameterDeclarationExpression expr = new CodeParameterDeclarationExpression(typeof(object[]), "args");
            expr.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(ParamArrayAttribute))));
            getStringCulture.Parameters.Add(expr);

            getStringCulture.Statements.Add(new CodeVariableDeclarationStatement(
                new CodeTypeReference(resourceManagerType.Name),
                "loader", new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), "GetLoader")));

            // str is ResourceManager.GetString(name, culture), null when the key is missing.
            getStringCulture.Statements.Add(new CodeVariableDeclarationStatement(typeof(string), "str",
                new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("loader"), "_resources"), GetStringMethodName, new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("culture"))));

            CodeConditionStatement ifNull = new CodeConditionStatement();

            getStringCulture.Statements.Add(ifNull);

            ifNull.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression("str"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

            // Missing key with a default: the default is returned unformatted when it or args is
            // null, else formatted; default "Hello {0}" with args {"Bob"} gives "Hello Bob", and
            // with args null gives "Hello {0}".
            if (useDefault)
            {
                CodeConditionStatement ifDefault = new CodeConditionStatement();

                ifNull.TrueStatements.Add(ifDefault);

                ifDefault.Condition = new CodeBinaryOperatorExpression(
                    new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("defaultValue"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)),
                    CodeBinaryOperatorType.BooleanOr,
                    new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("args"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)));

                ifDefault.TrueStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression("defaultValue")));
                ifDefault.FalseStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)), "Format", new CodeArgumentReferenceExpression("culture"), new CodeVariableReferenceExpression("defaultValue"), new CodeArgumentReferenceExpression("args"))));
            }
            else
            {
                // Without a default a missing key returns the key itself, for example "Greeting";
                // the handler's GetMessage tests for exactly that result.
                ifNull.TrueStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression("name")));
            }

            // if there are some arguments
            CodeConditionStatement ifargs = new CodeConditionStatement();

            getStringCulture.Statements.Add(ifargs);

            // A found string is formatted only when args is non-null; "Bonjour {0}" with args
            // {"Bob"} gives "Bonjour Bob".
            ifargs.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("args"), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

            ifargs.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)), "Format", new CodeArgumentReferenceExpression("culture"), new CodeVariableReferenceExpression("str"), new CodeArgumentReferenceExpression("args"))));

            ifargs.FalseStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression("str")));

            // GetString(string name);
            CodeMemberMethod getString = new CodeMemberMethod();
            resourceManagerType.Members.Add(getString);
            getString.Name = methodName;
            getString.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            getString.ReturnType = new CodeTypeReference(typeof(string));
            getString.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));

            // if has default value
            if (useDefault)
            {
                getString.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "defaultValue"));
            }

            // This overload's args is a new parameter without ParamArrayAttribute, so callers pass
            // an array or null; it forwards to the culture overload with a null culture.
            expr = new CodeParameterDeclarationExpression(typeof(object[]), "args");
            getString.Parameters.Add(expr);

            if (useDefault)
            {
                getString.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), methodName,
                    CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("defaultValue"), new CodeArgumentReferenceExpression("args"))));
            }
            else
            {
                getString.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), methodName, CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("args"))));
            }

            // GetString(string name, string defaultValue);
            getString = new CodeMemberMethod();
            resourceManagerType.Members.Add(getString);
            getString.Name = methodName;
            getString.Attributes = MemberAttributes.Static | MemberAttributes.Public;
            getString.ReturnType = new CodeTypeReference(typeof(string));
            getString.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "name"));
            getString.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "defaultValue"));

            // The two-string form forwards null args, so with a default the found text or the
            // default comes back unformatted.
            if (useDefault)
            {
                getString.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), methodName,
                    CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("defaultValue"), CodeDomUtilities.CreateCodePrimitiveExpression(null))));
            }
            else
            {
                // For the plain GetString family the two-string form calls GetStringWithDefault,
                // so GetString(name, defaultValue) returns the default, not the key, when the
                // resource is missing.
                getString.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(resourceManagerType.Name), GetStringWithDefaultMethodName, CodeDomUtilities.CreateCodePrimitiveExpression(null), new CodeArgumentReferenceExpression("name"), new CodeArgumentReferenceExpression("defaultValue"), CodeDomUtilities.CreateCodePrimitiveExpression(null))));
            }
        }
    }
}
