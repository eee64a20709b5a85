/*
 * Turns text templates into output by parsing them into literal text blocks and code blocks, then
 * compiling or scripting them. Load reads a file, stream, reader or string into LoadText, which
 * picks options from the file extension, rewrites XML or reads Razor directives, and splits the
 * text into Blocks and Directives. Build turns C# or Visual Basic templates into a CodeDom class,
 * whose name comes from a CRC of the path and the text, and compiles it into a dll cached in a
 * temp directory. It joins JScript and VBScript templates into one script instead. Run passes the
 * writer, the context dictionary, the template and each Parameter directive's value to that
 * class's Run method, or hosts the script in the ActiveX script control. Calls must go Load, then
 * Build, then Run: Build throws if nothing is loaded, and Run throws if nothing is built.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Resources;

using Microsoft.CSharp;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// A class that provides a templating system for various text based files.
    /// </summary>
    /// <seealso cref="CodeFluent.Model.Common.Templating.TemplateStack"/>
    public class Template
    {
        #region Members Constants

        /// <summary>
        /// The unique key that forms the template stack of the current output.
        /// </summary>
        /// <remarks>If you want to retrieve the current template stack produced in output, use <see cref="Template.GetStack"/> method.</remarks>
        /// <seealso cref="CodeFluent.Model.Common.Templating.TemplateStack"/>
        public const string TemplateStackDictionaryKeyName = "TemplateStack";

        private const string NamespacePrefix = ".Temp";
        /// <summary>
        /// Name of the generated entry point: SetupRunMethod gives the CodeDom method this name and
        /// RunAssembly calls it by reflection under the same name, so the two must stay in step.
        /// </summary>
        private const string MethodName = "Run";
        /// <summary>
        /// Prefix for generated class names, so that the digit string from GetTypeName still makes
        /// a valid identifier.
        /// </summary>
        private const string ClassPrefix = "CF_";

        /// <summary>
        /// Default string used to determine the beginning of a template block.
        /// </summary>
        public const string DefaultStartToken = "[%";

        /// <summary>
        /// Default string used to determine the beginning of a directive block.
        /// </summary>
        public const string DefaultDirectiveToken = "@";

        /// <summary>
        /// Default string used to determine the end of a template block.
        /// </summary>
        public const string DefaultEndToken = "%]";

        /// <summary>
        /// Written by AddComments as the last header comment of the generated type, followed by the
        /// template's file path.
        /// </summary>
        internal const string TemplateFilePathMarker = "OriginalFilePath:";

        #endregion

        #region Members Variables

        /// <summary>
        /// Null means app settings have not been read yet; after the first read it holds the
        /// setting, or an empty string if the setting is absent.
        /// </summary>
        private static string _defaultProviderOptions;
        /// <summary>
        /// A value of -1 means the app setting has not been read yet; the getter replaces it with
        /// the configured number, or 0.
        /// </summary>
        private static int _outputDebugInformation = -1;
        /// <summary>
        /// Same -1 "not yet read" marker as above, for the EmbedSource app setting.
        /// </summary>
        private static int _embedSource = -1;

        /// <summary>
        /// Generated source text. Build fills it, or the Code getter reads it back from
        /// TempFilePath when the build came from a cached dll.
        /// </summary>
        private string _code;

        /// <summary>
        /// Raw template text. It is kept when EmbedSource is on so it can be written as a resource,
        /// and for Razor it holds the text after directive lines were removed, which BuildRazorUnit
        /// feeds to the Razor engine.
        /// </summary>
        private string _source;
        private string _endToken;
        private string _directiveToken;
        private string _startToken;
        /// <summary>
        /// Cached language; Undefined makes the Language getter read it again from the Template
        /// directive, and LoadText resets it.
        /// </summary>
        private Language _language;
        /// <summary>
        /// Cached Template directive, either parsed or synthesized; LoadText clears it so a reload
        /// picks up the new text's directive.
        /// </summary>
        private Directive _templateDirective;
        private string _filePath;
        private string _tempDirectoryPath;
        /// <summary>
        /// Lazily cached TempNamespace value; cleared on each LoadText.
        /// </summary>
        private string _tempNamespace;
        /// <summary>
        /// Set by SetupRunMethod with _runType; FixLoopMode later swaps this method for a
        /// loop-wrapped copy, so it must run after BuildUnit.
        /// </summary>
        private CodeMemberMethod _runMethod;
        private CodeTypeDeclaration _runType;
        /// <summary>
        /// Name of the XML processing instruction that ConvertXml turns into code blocks, so XML
        /// templates write &lt;?code ... ?&gt; instead of raw tokens.
        /// </summary>
        private readonly string _xmlProcessingInstruction;
        private object _instance;
        /// <summary>
        /// Lazily built loop settings; null forces the Loop getter to read the Template directive
        /// again.
        /// </summary>
        private LoopDef _loopDef;
        /// <summary>
        /// Directives that came from template text, as opposed to those added through the
        /// Add...Directive methods; LoadText removes only these, so references added in code
        /// survive a reload.
        /// </summary>
        private readonly List<Directive> _parsedDirectives = new List<Directive>();

        #endregion

        #region Events

        /// <summary>
        /// Occurs when a type is created for the template engine.
        /// </summary>
        public event TypeCreateHandler TypeCreate;

        /// <summary>
        /// Occurs when the template engine tries to load a temporary assembly file.
        /// </summary>
        public event AssemblyLoadHandler AssemblyLoad;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Template"/> class.
        /// </summary>
        public Template()
        {
            // Undefined marks that no Load has run yet; every Load overload records its options
            // only while this is still Undefined, so LoadOptions keeps the first options ever
            // passed, even across reloads.
            LoadOptions = TemplateOptions.Undefined;

            // Default tokens; ComputeAutoOptions switches them to <% and %> for ASP.NET
            // extensions, and that change stays on this instance.
            _endToken = DefaultEndToken;
            _startToken = DefaultStartToken;
            _directiveToken = DefaultDirectiveToken;
            _xmlProcessingInstruction = "code";

            // Collections start empty so the properties are never null before a load; LoadText
            // replaces them on each parse.
            TextBlocks = new BlockCollection();
            CodeBlocks = new BlockCollection();
            Blocks = new BlockCollection();
            Directives = new DirectiveCollection();

            IsLoaded = false;
            IsBuilt = false;

            // Compile errors are reported with file excerpts by default, with no limit on their
            // count.
            ExtractFileDetails = true;
            MaximumExtractedFileDetails = int.MaxValue;

            // Extra XML file extensions come from the app setting named after this type's full
            // name plus ".XmlExtensions", and ComputeAutoOptions checks them before its built-in
            // list.
            XmlExtensions = ConvertUtilities.SplitToList<string>(ConfigurationManager.AppSettings[typeof(Template).FullName + ".XmlExtensions"]).ToArray();
            
            // Every template references the assembly that defines IXmlLineInfo by default, and the
            // runtime assembly that defines the GalreToGeneratedAttribute every compiled template carries.
            AddReferenceDirective(typeof(IXmlLineInfo));
            AddReferenceDirective(typeof(GalreToGeneratedAttribute));
        }

        #endregion

        #region Load

        /// <summary>
        /// Loads a template from the specified file path with automatic file encoding detection.
        /// </summary>
        /// <param name="filePath">Path of the file to load as template.</param>
        /// <param name="options">Template options used to load the template.</param>
        public void Load(string filePath, TemplateOptions options)
        {
            // override only if not already set
            if (LoadOptions == TemplateOptions.Undefined)
            {
                // Only records the options; the overload called next repeats the same check, which
                // does nothing once the options are set.
                LoadOptions = options;
            }

            // Encoding.Default is only the fallback: the chain ends in a StreamReader with byte
            // order mark detection on, so a BOM overrides it.
            Load(filePath, options, Encoding.Default);
        }

        /// <summary>
        /// Adds a concrete flag for each Auto flag whose file extension matches, using _filePath;
        /// with no file path the options come back unchanged. Example: options XmlAuto with file
        /// "schema.xsd" gives XmlAuto plus Xml. With AspNetParser and "page.aspx" the result gains
        /// AspNet and the tokens become &lt;% %&gt;. All comparisons ignore case.
        /// </summary>
        private TemplateOptions ComputeAutoOptions(TemplateOptions options)
        {
            if (_filePath == null)
            {
                return options;
            }

            if ((options & TemplateOptions.XmlAuto) == TemplateOptions.XmlAuto)
            {
                string extension = Path.GetExtension(_filePath);
                // Configured extensions are checked first; several matches just set the same flag
                // again.
                if (XmlExtensions != null && XmlExtensions.Length > 0)
                {
                    for (int i = 0; i < XmlExtensions.Length; i++)
                    {
                        if (string.Compare(extension, XmlExtensions[i], true, CultureInfo.CurrentCulture) == 0)
                        {
                            options |= TemplateOptions.Xml;
                        }
                    }
                }
                // The built-in extension list is only consulted when the configured list did not
                // already select XML.
                if ((options & TemplateOptions.Xml) != TemplateOptions.Xml)
                {
                    if (string.Compare(extension, ".xml", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".wsdl", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".wxi", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".wxl", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".wxs", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".wixlib", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".vcproj", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".vbproj", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".xsl", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".xslt", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".xsd", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".resx", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".rdl", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".cfp", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".cfxproj", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".xaml", true, CultureInfo.CurrentCulture) == 0 ||
                        string.Compare(extension, ".config", true, CultureInfo.CurrentCulture) == 0)
                    {
                        options |= TemplateOptions.Xml;
                    }
                }
                else
                {
                    // Errors from the registry content-type lookup are swallowed, so looking up
                    // options never fails here.
                    try
                    {
                        if (ContentType.IsXml(ContentType.GetRegistryContentType(extension)))
                        {
                            options |= TemplateOptions.Xml;
                        }
                    }
                    catch {}
                }
            }
            if ((options & TemplateOptions.RtfAuto) == TemplateOptions.RtfAuto)
            {
                string extension = Path.GetExtension(_filePath);
                if (string.Compare(extension, ".rtf", true, CultureInfo.CurrentCulture) == 0)
                {
                    options |= TemplateOptions.Rtf;
                }
            }
            // A PDF match is recorded here, but LoadText then throws NotSupportedException for it.
            if ((options & TemplateOptions.PdfAuto) == TemplateOptions.PdfAuto)
            {
                string extension = Path.GetExtension(_filePath);
                if (string.Compare(extension, ".pdf", true, CultureInfo.CurrentCulture) == 0)
                {
                    options |= TemplateOptions.Pdf;
                }
            }
            if ((options & TemplateOptions.RazorAuto) == TemplateOptions.RazorAuto)
            {
                string extension = Path.GetExtension(_filePath);
                if (string.Compare(extension, ".rzt", true, CultureInfo.CurrentCulture) == 0)
                {
                    options |= TemplateOptions.Razor;
                }
            }
            // ASP.NET pages use <% %> delimiters, so the tokens are replaced before parsing; this
            // must happen before Parse, which reads StartToken and EndToken.
            if ((options & TemplateOptions.AspNetParser) == TemplateOptions.AspNetParser)
            {
                string extension = Path.GetExtension(_filePath);
                if (string.Compare(extension, ".aspx", true, CultureInfo.CurrentCulture) == 0 ||
                    string.Compare(extension, ".asmx", true, CultureInfo.CurrentCulture) == 0 ||
                    string.Compare(extension, ".ascx", true, CultureInfo.CurrentCulture) == 0)
                {
                    _startToken = "<%";
                    _endToken = "%>";

                    options |= TemplateOptions.AspNet;
                }
            }
            return options;
        }

        /// <summary>
        /// Loads a template from the specified file path in the specified encoding.
        /// </summary>
        /// <param name="filePath">Path of the file to load as template.</param>
        /// <param name="options">Template options used to load the template.</param>
        /// <param name="encoding">Encoding used by the specified file.</param>
        public void Load(string filePath, TemplateOptions options, Encoding encoding)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");   
            }

            // override only if not already set
            if (LoadOptions == TemplateOptions.Undefined)
            {
                LoadOptions = options;
            }
            
            // Relative paths are made absolute against the current directory, so FilePath,
            // DirectoryPath, reference lookup and the CRC in GetTypeName all use one stable
            // absolute path.
            if (!Path.IsPathRooted(filePath))
            {
                _filePath = Path.GetFullPath(filePath);
            }
            else
            {
                _filePath = filePath;
            }

            try
            {
                // FileShare.ReadWrite lets the template be read while another process still holds
                // it open for writing.
                using (FileStream fileStream = new FileStream(_filePath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                {
                    Load(fileStream, options, encoding);
                }
            }
            catch (NotSupportedException ex)
            {
                // FileStream throws NotSupportedException for badly formed paths; it is rethrown
                // as a template exception that names the path.
                throw new CodeFluentTemplateException(SR.GetString("invalidTemplatePath", _filePath, ex));
            }
        }

        /// <summary>
        /// Loads a template from the specified stream with automatic stream encoding detection.
        /// </summary>
        /// <param name="stream">Stream to use as template.</param>
        /// <param name="options">Template options used to load the template.</param>
        public void Load(Stream stream, TemplateOptions options)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // override only if not already set
            if (LoadOptions == TemplateOptions.Undefined)
            {
                LoadOptions = options;
            }

            Load(stream, options, Encoding.Default);
        }

        /// <summary>
        /// Loads a template from the specified stream with automatic stream encoding detection.
        /// </summary>
        /// <param name="stream">Stream to use as template.</param>
        /// <param name="options">Template options used to load the template.</param>
        /// <param name="encoding">Encoding used by the specified stream.</param>
        public void Load(Stream stream, TemplateOptions options, Encoding encoding)
        {
            // override only if not already set
            if (LoadOptions == TemplateOptions.Undefined)
            {
                LoadOptions = options;
            }

            // Passes true so that a byte order mark in the stream wins over the given encoding.
            Load(stream, options, encoding, true);
        }

        /// <summary>
        /// Loads a template from the specified stream with automatic stream encoding detection.
        /// </summary>
        /// <param name="stream">Stream to use as template.</param>
        /// <param name="options">Template options used to load the template.</param>
        /// <param name="encoding">Encoding used by the specified stream.</param>
        /// <param name="detectEncodingFromByteOrderMarks">Whether encoding is detected from byte order marks.</param>
        public void Load(Stream stream, TemplateOptions options, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // override only if not already set
            if (LoadOptions == TemplateOptions.Undefined)
            {
                LoadOptions = options;
            }

            // The reader is disposed, and with it the stream, once the text has been read.
            using (StreamReader reader = new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks))
            {
                Load(reader, options);

                // Must come after Load(reader), which sets CurrentEncoding to Unicode; after
                // ReadToEnd the reader reports the encoding it actually detected.
                CurrentEncoding = reader.CurrentEncoding;
            }
        }      

        /// <summary>
        /// Loads a text file from a text reader.
        /// </summary>
        /// <param name="reader">Reader used to open the text file.</param>
        /// <param name="options">Template options used to load the template.</param>
        /// <remarks>The encoding of the text reader cannot be detected. Use the <see cref="Load(Stream, TemplateOptions, Encoding)"/> method instead.</remarks>
        /// <seealso cref="Load(Stream, TemplateOptions, Encoding)"/>
        public void Load(TextReader reader, TemplateOptions options)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // override only if not already set
            if (LoadOptions == TemplateOptions.Undefined)
            {
                LoadOptions = options;
            }

            // A plain TextReader cannot report its source encoding, so Unicode is recorded; the
            // stream overload replaces this afterwards.
            CurrentEncoding = Encoding.Unicode;

            LoadText(reader.ReadToEnd(), options);
        }

        /// <summary>
        /// Loads a text file from a text representation.
        /// </summary>
        /// <param name="text">String representing the template.</param>
        /// <param name="options">Template options used to load the template.</param>
        public virtual void LoadText(string text, TemplateOptions options)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
           
            // Raw text is kept only when source embedding is on; Razor loading replaces it below
            // with the text stripped of directives.
            if (EmbedSource > 0)
            {
                _source = text;
            }

            // Both flags drop before parsing, so a parse that throws leaves the template neither
            // loaded nor built.
            IsBuilt = false;
            IsLoaded = false;

            // New collections discard the old blocks; only directives taken from the previous text
            // are removed, so those added in code stay.
            TextBlocks = new BlockCollection();
            CodeBlocks = new BlockCollection();
            Blocks = new BlockCollection();
            foreach (Directive parsed in _parsedDirectives)
            {
                Directives.Remove(parsed);
            }
            _parsedDirectives.Clear();
            // Cached values derived from directives are cleared so they are computed again from
            // the new text.
            _templateDirective = null;
            _language = Language.Undefined;
            _loopDef = null;
            _tempNamespace = null;

            CurrentEncoding = Encoding.Unicode;

            // override only if not already set
            if (LoadOptions == TemplateOptions.Undefined)
            {
                LoadOptions = options;
            }

            // Detected options come from the options passed now, not from LoadOptions, so a later
            // reload with other options changes them.
            Options = ComputeAutoOptions(options);

            // Runs after Options is set, because a template with the Razor option defaults to the
            // Razor engine when its directive names none.
            this.DetermineEngine(text);

            // Razor keeps the whole text as one unit, so directive lines are taken out first and
            // the rest goes to the Razor engine.
            if (Engine == TemplateEngine.Razor)
            {
                Options |= TemplateOptions.Razor;
                text = ReadRazorDirectives(text);
            }

            if ((Options & TemplateOptions.Pdf) == TemplateOptions.Pdf)
            {
                throw new NotSupportedException();
            }

            // XML conversion runs before parsing, so <?code ... ?> instructions become ordinary
            // token-delimited code blocks.
            if ((Options & TemplateOptions.Xml) == TemplateOptions.Xml)
            {
                text = ConvertXml(text);
            }
             
            // RTF takes precedence over Razor and the default parser, and forces Engine to Rtf,
            // which the Template directive cannot select.
            if ((Options & TemplateOptions.Rtf) == TemplateOptions.Rtf)
            {
                ParseRtf(text);
                Engine = TemplateEngine.Rtf;
            }
            else if ((Options & TemplateOptions.Razor) == TemplateOptions.Razor)
            {
                // Razor text is not split into blocks; its checksum is computed here because
                // Parse, which normally sets it, does not run.
                _source = text;
                CheckSum = Crc32.Compute(text);
            }
            else
            {
                Parse(text);
            }

            // Set last: TemplateDirective and Language throw InvalidOperationException until this
            // is true.
            IsLoaded = true;
        }

        private static bool IsRazorDirective(string line)
        {
            string s = "@ Template ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            s = "@ Reference ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            s = "@ Namespace ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            s = "@ NamespaceMember ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            s = "@ Parameter ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            s = "@ Remark ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            s = "@ Member ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            s = "@ Encoding ";
            if (line.StartsWith(s, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits Razor text into directives and body: each directive line that parses is added to
        /// Directives and tracked as parsed, and every other line is copied with
        /// Environment.NewLine, so line endings are normalized.
        /// </summary>
        private string ReadRazorDirectives(string text)
        {
            StringBuilder sb = new StringBuilder();
            using (StringReader sr = new StringReader(text))
            {
                while (true)
                {
                    string line = sr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    if (IsRazorDirective(line))
                    {
                        // Substring(1) drops the leading "@" so the directive parser sees "
                        // Template ...", " Reference ..." and so on.
                        Directive directive = CreateDirective(line.Substring(1));
                        if (directive != null)
                        {
                            Directives.Add(directive);
                            _parsedDirectives.Add(directive);
                        }
                        else
                        {
                            // A directive-looking line that fails to parse stays in the Razor
                            // text, appended without a line break.
                            sb.Append(line);
                        }
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Chooses the engine from the first line that Nullify(true) does not turn into null; only
        /// an "@ Template" directive on that line can change Engine from Default, and a text with
        /// no such line keeps Default.
        /// </summary>
        private void DetermineEngine(string text)
        {
            Engine = TemplateEngine.Default;

            using (StringReader sr = new StringReader(text))
            {
                string line;
                do
                {
                    line = sr.ReadLine();
                    if (line == null)
                    {
                        return;
                    }
                    line = line.Nullify(true);
                }
                while (line == null);

                if (line.StartsWith("@ Template ", StringComparison.OrdinalIgnoreCase))
                {
                    Directive directive = CreateDirective(line.Substring(1));
                    if (directive != null)
                    {
                        TemplateEngine def;

                        // The fallback for the Engine attribute depends on options: Razor when the
                        // Razor option is set, otherwise Default.
                        if ((Options & TemplateOptions.Razor) == TemplateOptions.Razor)
                        {
                            def = TemplateEngine.Razor;
                        }
                        else
                        {
                            def = TemplateEngine.Default;
                        }
                        Engine = directive.GetAttributeValue<TemplateEngine>("Engine", def);

                        if (Engine == TemplateEngine.Rtf)
                        {
                            Engine = TemplateEngine.Default; // RTF is not selectable through the directive
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a debugger attached, parse errors propagate so they can be inspected; otherwise an
        /// XmlException gives null, which callers treat as "not a directive". Other exception types
        /// always propagate.
        /// </summary>
        private Directive CreateDirective(string text)
        {
            if (Debugger.IsAttached)
            {
                return new Directive(this, text);
            }

            try
            {
                return new Directive(this, text);
            }
            catch (XmlException)
            {
                return null;
            }
        }
        #endregion

        #region Build & Run

        /// <summary>
        /// Lowers a requested compiler version the running CLR cannot host: the leading "v" is
        /// removed and the rest parsed as a Version. On a CLR below 4 any major version above 3
        /// becomes "v3.5", so "v4.0" on CLR 2 gives "v3.5". A missing, empty or unparsable value is
        /// left alone.
        /// </summary>
        private static void VerifyCompilerVersion(IDictionary<string, string> providerOptions)
        {
            if (providerOptions == null)
            {
                return;
            }
            if (!providerOptions.ContainsKey("CompilerVersion"))
            {
                return;
            }
            string compilerVersion = providerOptions["CompilerVersion"];
            if (string.IsNullOrEmpty(compilerVersion))
            {
                return;
            }
            if (compilerVersion.StartsWith("v", StringComparison.OrdinalIgnoreCase))
            {
                compilerVersion = compilerVersion.Substring(1);
            }
            if (string.IsNullOrEmpty(compilerVersion))
            {
                return;
            }
            Version version;
            if (!ConvertUtilities.TryChangeType(compilerVersion, out version))
            {
                return;
            }
            if (ClrVersionMajor < 4 && version.Major > 3)
            {
                providerOptions["CompilerVersion"] = "v3.5";
            }
        }

        /// <summary>
        /// Builds the C# provider that FixLoopMode uses to print statements, with the same provider
        /// options as Build, so loop code is printed under the same compiler version it will be
        /// compiled with.
        /// </summary>
        private CSharpCodeProvider CreateCSharpCodeProvider35()
        {
            NameValueCollectionCollection providerOptionsCollection = new NameValueCollectionCollection(TemplateDirective.GetAttributeValue<string>("providerOptions", DefaultProviderOptions));
            IDictionary<string, string> providerOptions = providerOptionsCollection.ToDictionary<string>();
            // Loop mode may emit "var" as the item type, so a compiler version is forced when none
            // is given: v4.0 on CLR 4 or later, v3.5 otherwise.
            if (LoopMode)
            {
                if (!providerOptions.ContainsKey("CompilerVersion"))
                {
                    if (ClrVersionMajor > 3)
                    {
                        providerOptions.Add("CompilerVersion", "v4.0");
                    }
                    else
                    {
                        providerOptions.Add("CompilerVersion", "v3.5");
                    }
                }
            }
            VerifyCompilerVersion(providerOptions);
            // Passing the dictionary through Activator selects the CSharpCodeProvider constructor
            // that takes provider options.
            return (CSharpCodeProvider)Activator.CreateInstance(typeof(CSharpCodeProvider), providerOptions);
        }

        /// <summary>
        /// Builds the current template.
        /// </summary>
        public virtual void Build()
        {
            // Build needs parsed blocks and directives; once built it returns at once, so
            // RefreshCache only affects the first build after a load.
            if (IsLoaded == false)
            {
                throw new InvalidOperationException();
            }

            if (IsBuilt)
            {
                return;
            }

            // The providerOptions attribute of the Template directive, or the app-wide default, is
            // parsed into a name/value dictionary for the CodeDom provider.
            NameValueCollectionCollection providerOptionsCollection = new NameValueCollectionCollection(TemplateDirective.GetAttributeValue<string>("providerOptions", DefaultProviderOptions));
            IDictionary<string, string> providerOptions = providerOptionsCollection.ToDictionary<string>();
            
            if (LoopMode)
            {
                if (!providerOptions.ContainsKey("CompilerVersion"))
                {
                    if (ClrVersionMajor > 3)
                    {
                        providerOptions.Add("CompilerVersion", "v4.0");
                    }
                    else
                    {
                        providerOptions.Add("CompilerVersion", "v3.5");
                    }
                }
            }
            VerifyCompilerVersion(providerOptions);
            switch (Language)
            {
                case Language.CSharp:
                    // The options constructor is used only when there are options and framework 3
                    // or later exists; otherwise a default provider is created and the options are
                    // dropped.
                    if (providerOptions.Count > 0 && ConvertUtilities.LatestFrameworkVersion.Major >= 3)
                    {
                        BuildCodeDomType((CSharpCodeProvider)Activator.CreateInstance(typeof(CSharpCodeProvider), providerOptions), (Options & TemplateOptions.RefreshCache) == TemplateOptions.RefreshCache);
                    }
                    else
                    {
                        BuildCodeDomType(new CSharpCodeProvider(), (Options & TemplateOptions.RefreshCache) == TemplateOptions.RefreshCache);
                    }
                    
                    break;
                case Language.VisualBasic:
                    if (providerOptions.Count > 0 && ConvertUtilities.LatestFrameworkVersion.Major >= 3)
                    {
                        BuildCodeDomType((Microsoft.VisualBasic.VBCodeProvider)Activator.CreateInstance(typeof(Microsoft.VisualBasic.VBCodeProvider), providerOptions), (Options & TemplateOptions.RefreshCache) == TemplateOptions.RefreshCache);
                    }
                    else
                    {
                        BuildCodeDomType(new Microsoft.VisualBasic.VBCodeProvider(), (Options & TemplateOptions.RefreshCache) == TemplateOptions.RefreshCache);
                    }
                    break;
                // Script languages are not compiled: their blocks are joined into script text that
                // RunActiveXScripting runs later.
                case Language.JScript:
                    BuildActiveXScriptingOutput();
                    break;
                case Language.VBScript:
                    BuildActiveXScriptingOutput();
                    break;
            }

            IsBuilt = true;
        }

        /// <summary>
        /// Extra extensions treated as XML when XmlAuto is set, read once in the constructor from
        /// the app setting.
        /// </summary>
        public string[] XmlExtensions
        {
            get; private set;
        }

        /// <summary>
        /// Static and shared by every template: read once from the app setting named after this
        /// type plus ".DefaultProviderOptions", and used when a Template directive has no
        /// providerOptions attribute.
        /// </summary>
        public static string DefaultProviderOptions
        {
            get
            {
                if (_defaultProviderOptions == null)
                {
                    _defaultProviderOptions = ConfigurationManager.AppSettings[typeof(Template).FullName + ".DefaultProviderOptions"];
                    if (_defaultProviderOptions == null)
                    {
                        _defaultProviderOptions = string.Empty;
                    }
                }
                return _defaultProviderOptions;
            }
            set { _defaultProviderOptions = value; }
        }

        /// <summary>
        /// Gets or sets the output option to output the template source code in the generated temp file.
        /// </summary>
        /// <value>A number 0 by default. If non 0, the source is embedded.</value>
        public static int EmbedSource
        {
            // Static, so the setting applies to every template; any value of 0 or less means no
            // source is embedded.
            get
            {
                if (_embedSource < 0)
                {
                    _embedSource = ConvertUtilities.ToInt32(ConfigurationManager.AppSettings[typeof(Template).FullName + ".EmbedSource"], 0);
                }

                return _embedSource;
            }
            set { _embedSource = value; }
        }

        /// <summary>
        /// When true, the compile report lists each error with an excerpt of its file; when false
        /// it holds the compiler's raw output lines.
        /// </summary>
        public bool ExtractFileDetails
        {
            get; set;
        }

        /// <summary>
        /// Caps how many compiler messages go into the detailed report when ExtractFileDetails is
        /// on.
        /// </summary>
        public int MaximumExtractedFileDetails
        {
            get; set;
        }

        /// <summary>
        /// Gets the options that was detected on Load.
        /// </summary>
        public TemplateOptions Options
        {
            get; private set;
        }

        /// <summary>
        /// Gets the options that was used on Load.
        /// </summary>
        public TemplateOptions LoadOptions
        {
          get; private set;
        }

        /// <summary>
        /// Format string that script languages use to write text block {0}, the block's index in
        /// Blocks; null for C# and Visual Basic, which write text through generated CodeDom
        /// statements. Example: JScript and index 3 give "Output.WriteBlock(3);".
        /// </summary>
        internal string OutputBlockCommand
        {
            get
            {
                switch (Language)
                {
                    case Language.CSharp:
                    case Language.VisualBasic:
                        return null;
                    case Language.JScript:
                        return "Output.WriteBlock(" + "{0}" + ");" + Environment.NewLine;
                    case Language.VBScript:
                        return "Output.WriteBlock " + "{0}" + Environment.NewLine;
                }

                return null;
            }
        }

        /// <summary>
        /// Format string wrapping an output expression for script languages. Example: VBScript and
        /// "x" give "Output.Write x". Null for compiled languages.
        /// </summary>
        internal string OutputCommand
        {
            get
            {
                switch (Language)
                {
                    case Language.CSharp:
                    case Language.VisualBasic:
                        return null;
                    case Language.JScript:
                        return "Output.Write(" + "{0}" + ");" + Environment.NewLine;
                    case Language.VBScript:
                        return "Output.Write " + "{0}" + Environment.NewLine;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets whether templates engine outputs debug information or not.
        /// </summary>
        /// <value>The value is 0 by default. If non 0, debug information is output.</value>
        public static int OutputDebugInformation
        {
            // Static; any value above 0 appends a template and compilation debug section to the
            // .out report in BuildCodeDomType.
            get
            {
                if (_outputDebugInformation < 0)
                {
                    _outputDebugInformation = ConvertUtilities.ToInt32(ConfigurationManager.AppSettings[typeof(Template).FullName + ".OutputDebugInformation"], 0);
                }

                return _outputDebugInformation;
            }
            set { _outputDebugInformation = value; }
        }

        /// <summary>
        /// Gets the first template of the current template stack from the specified dictionary.
        /// </summary>
        /// <param name="dictionary">A dictionary used to retrieve the current template stack.</param>
        /// <returns>The first template in the current template stack, null if the current template stack does not exist of if there is no template in the stack.</returns>
        public static Template GetFirstTemplate(IDictionary dictionary)
        {
            // Thin wrapper over GetStack: null when there is no dictionary or no stack, otherwise
            // the stack's First.
            TemplateStack stack = GetStack(dictionary);
            if (stack == null)
            {
                return null;
            }
            return stack.First;
        }

        /// <summary>
        /// Gets the last template of the current template stack from the specified dictionary.
        /// </summary>
        /// <param name="dictionary">A dictionary used to retrieve the current template stack.</param>
        /// <returns>The last template in the current template stack, null if the current template stack does not exist of if there is no template in the stack.</returns>
        public static Template GetLastTemplate(IDictionary dictionary)
        {
            TemplateStack stack = GetStack(dictionary);
            if (stack == null)
            {
                return null;
            }
            return stack.Last;
        }

        /// <summary>
        /// Retreive the current template stack from the specified dictionary.
        /// </summary>
        /// <param name="dictionary">A dictionary of object used as the template context.</param>
        /// <returns>The current template stack or null if it does not exist.</returns>
        public static TemplateStack GetStack(IDictionary dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }

            // The "as" cast means a value of another type under the key counts as no stack, rather
            // than throwing.
            TemplateStack stack = dictionary[TemplateStackDictionaryKeyName] as TemplateStack;
            if (stack == null)
            {
                return null;
            }

            return stack; 
        }

        /// <summary>
        /// If IsBuilt is true, runs the current template.
        /// </summary>
        /// <returns>The result of the template.</returns>
        public string Run()
        {
            // The cast picks the dictionary overload rather than the TextWriter one, which is
            // ambiguous for a bare null.
            return Run((IDictionary)null);
        }

        /// <summary>
        /// If IsBuilt is true, runs the current template.
        /// </summary>
        /// <param name="dictionary">A dictionary of object used as the template context.</param>
        /// <returns>The result of the template.</returns>
        public string Run(IDictionary dictionary)
        {
            StringBuilder sb = new StringBuilder();

            // Output is collected in a StringBuilder and returned as one string after the template
            // has run.
            using (StringWriter writer = new StringWriter(sb))
            {
                Run(writer, dictionary);
                return sb.ToString();
            }
        }

        /// <summary>
        /// If IsBuilt is true, runs the current template.
        /// </summary>
        /// <param name="writer">The TextWriter object used to receive the output of the template.</param>
        public void Run(TextWriter writer)
        {
            Run(writer, null);
        }

        /// <summary>
        /// Runs the current template.
        /// </summary>
        /// <param name="writer">The TextWriter object used to receive the output of the template.</param>
        /// <param name="dictionary">A dictionary of object used as the template context.</param>
        public virtual void Run(TextWriter writer, IDictionary dictionary)
        {
            // Run requires Load and then Build; RunAssembly relies on _instance and
            // RunActiveXScripting on _code, which only Build sets.
            if (IsLoaded == false)
            {
                throw new InvalidOperationException();
            }

            if (IsBuilt == false)
            {
                throw new InvalidOperationException();
            }

            // With a context dictionary, a TemplateStack is created under
            // TemplateStackDictionaryKeyName if absent and this template is added, so templates
            // run with the same dictionary can find the first and last one through
            // GetFirstTemplate and GetLastTemplate.
            if (dictionary != null)
            {
                TemplateStack stack = GetStack(dictionary);
                if (stack == null)
                {
                    stack = new TemplateStack();
                    dictionary.Add(TemplateStackDictionaryKeyName, stack);
                }
                stack.Add(this);
            }

            switch (Language)
            {
                case Language.CSharp:
                case Language.VisualBasic:
                    RunAssembly(writer, dictionary);
                    break;
                case Language.JScript:
                case Language.VBScript:
                    RunActiveXScripting(writer, Language.ToString(), dictionary);
                    break;
            }
        }

        /// <summary>
        /// Gets the path of the physical file generated by this instance of the template.
        /// </summary>
        public string TempFilePath
        {
            // Set by BuildCodeDomType to the generated source file's path, even when a cached dll
            // is reused.
            get; private set;
        }

        /// <summary>
        /// Gets whether the template is wrapped inside a try/catch block.
        /// </summary>
        /// <value>The value is true by default, unless a debugger is attached.</value>
        public bool TryCatch
        {
          // Reading the attribute goes through TemplateDirective, so it throws before a load; in
          // loop mode AddStatements never adds the try/catch, whatever this returns.
          get { return TemplateDirective.GetAttributeValue<bool>("TryCatch", !Debugger.IsAttached); }
        }

        public static string GetDefaultTempNamespace()
        {
            return "CFTemplating.Temp";
        }
        
        /// <summary>
        /// Gets the namespace in which templates are generated on compilation.
        /// </summary>
        /// <value>The default is CFTemplating.Temp.</value>
        public string TempNamespace
        {
            // Cached on first read from the TempNamespace attribute; LoadText clears it so a
            // reloaded directive can change it.
            get { return _tempNamespace ?? (_tempNamespace = TemplateDirective.GetAttributeValue<string>("TempNamespace", GetDefaultTempNamespace())); }
        }

        /// <summary>
        /// Major version of the running CLR, used to choose and cap compiler versions.
        /// </summary>
        private static int ClrVersionMajor
        {
            get
            {
                return System.Environment.Version.Major;
            }
        }

        public static string GetDefaultTempDirectoryPath()
        {
            // Puts cached dlls under the temp folder, in a subfolder named after the namespace
            // plus the CLR version, then a folder for the runtime context's build number, so
            // different runtimes or builds never share compiled templates.
            return Path.Combine(Path.Combine(Path.GetTempPath(), GetDefaultTempNamespace() + Environment.Version), GalreToContext.GalreToBuildNumber.ToString());
        }
       
        /// <summary>
        /// Gets the path of the directory where physical files are generated by this instance of the template.
        /// </summary>
        /// <value>
        /// The default temporary directory is {TemporaryDirectoryPath}CFTemplating.Temp{ClrVersion}\{BuildNumber}
        /// </value>
        /// <remarks>The TemporaryDirectoryPath is Path.GetTempPath() unless overridden by the TempDirectoryPath attribute of the Template directive.</remarks> 
        public string TempDirectoryPath
        {
            get
            {
                // The field is tested instead of the TemplateDirective property so that reading
                // this before a load does not throw. The default is returned without caching, so a
                // later read after load can still take the directive's TempDirectoryPath
                // attribute. Once cached, the value is not cleared by LoadText.
                if (_tempDirectoryPath == null)
                {
                    string defaultTempDirectoryPath = GetDefaultTempDirectoryPath();

                    if (_templateDirective != null)
                    {
                        _tempDirectoryPath = TemplateDirective.GetAttributeValue<string>("TempDirectoryPath", defaultTempDirectoryPath);
                    }
                    else
                    {
                        return defaultTempDirectoryPath;
                    }
                }
               
                return _tempDirectoryPath; 
            }
            // Value is passed through Nullify(true); a result of null clears the cache so the
            // getter computes it again.
            set { _tempDirectoryPath = value.Nullify(true); }
        }

        /// <summary>
        /// Gets whether the template has been built and can be run.
        /// </summary>
        /// <seealso cref="CodeFluent.Model.Common.Templating.Template.Build"/>
        public bool IsBuilt
        {
          get; private set;
        }

        /// <summary>
        /// Gets whether the template has been loaded.
        /// </summary>
        /// <seealso cref="CodeFluent.Model.Common.Templating.Template.Load(System.IO.Stream,CodeFluent.Model.Common.Templating.TemplateOptions)"/>
        public bool IsLoaded
        {
          get; private set;
        }

        /// <summary>
        /// Gets the name of the class used to generate global code in the namespace.
        /// </summary>
        /// <value>The default is Nested.</value>
        /// <remarks>This property only applies if the Template directives contains a NamespaceMember directive.</remarks>
        /// <seealso cref="CodeFluent.Model.Common.Templating.Template.Directives"/>
        public string NamespaceNestedClassName
        {
            // Name of the static class that AddNamespaceCodes wraps each NamespaceMember code
            // snippet in.
            get { return TemplateDirective.GetAttributeValue<string>("NamespaceNestedClassName", "Nested"); }
        }

        /// <summary>
        /// Gets whether the template is allowed to display button dialog boxes or other user interface (form ...) elements.
        /// </summary>
        /// <value>The value is false by default.</value>
        public bool AllowsUI
        {
            // Passed to the script control's AllowUI property before a JScript or VBScript
            // template runs.
            get { return TemplateDirective.GetAttributeValue<bool>("AllowUI", false); }
        }

        /// <summary>
        /// Gets the instance of the generated template class or null if it is not built.
        /// </summary>
        public object Instance
        {
            // Set by BuildCodeDomType from either the cached or the fresh assembly; RunAssembly
            // invokes Run on it.
            get { return _instance; }
        }

        /// <summary>
        /// Gets the engine used to generate output.
        /// </summary>
        public TemplateEngine Engine
        {
            // Chosen in LoadText by DetermineEngine, forced to Rtf for RTF templates, and written
            // into the generated type's comments.
            get; private set;
        }

        /// <summary>
        /// Gets or sets the string used to determine the end of a template block.
        /// </summary>
        /// <value>The string indicating the end of a template block.</value>
        public string EndToken
        {
            get
            {
                return _endToken;
            }
            // Rejects null or blank tokens. In RTF mode braces and backslashes are rejected as
            // well, because ParseRtf treats those as RTF syntax and would never match them as
            // text. The stored token is trimmed.
            set
            {
                if (value == null || value.Trim().Length == 0)
                {
                    throw new ArgumentNullException("value");
                }

                if ((Options & TemplateOptions.Rtf) == TemplateOptions.Rtf && value.IndexOfAny(new char[] {'{', '}', '\\'}) >= 0)
                {
                    throw new ArgumentException(null, "value");
                }

                _endToken = value.Trim();
            }
        }

        /// <summary>
        /// Gets or sets the string used to determine the beginning of a template block.
        /// </summary>
        /// <value>The string indicating the beginning of a template block.</value>
        public string StartToken
        {
            get { return _startToken; }
            // Same rules as EndToken: not blank, no RTF syntax characters in RTF mode, stored
            // trimmed.
            set
            {
                if (value == null || value.Trim().Length == 0)
                {
                  throw new ArgumentNullException("value");
                }

                if ((Options & TemplateOptions.Rtf) == TemplateOptions.Rtf && value.IndexOfAny(new char[] { '{', '}', '\\' }) >= 0)
                {
                    throw new ArgumentException(null, "value");
                }

                _startToken = value.Trim();
            }
        }

        /// <summary>
        /// Gets or sets the string used to determine the beginning of a directive block.
        /// </summary>
        /// <value>The string indicating the beginning of a directive block. The default is @ .</value>
        public string DirectiveToken
        {
            get { return _directiveToken; }
            // Only blank values are rejected; AddCodeBlock compares this token, ignoring case, at
            // the start of each code block to spot directives.
            set
            {
                if (value == null || value.Trim().Length == 0)
                {
                    throw new ArgumentNullException("value");
                }
                _directiveToken = value.Trim();
            }
        }
 
        /// <summary>
        /// Contains the PageDirectives defined in the template files.
        /// </summary>
        public DirectiveCollection Directives
        {
            // Holds both directives parsed from the text and those added in code; Build,
            // AddParameters and RunAssembly all read this one collection.
            get; private set;
        }

        /// <summary>
        /// Add a directive to specify that the input dictionary object must exist in the Run method.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        public Directive AddParameterDirective(string name, Type type)
        {
            // Defaults: not nullable, type checked.
            return AddParameterDirective(name, type, false);
        }

        /// <summary>
        /// Add a directive to specify that the input dictionary object must exist in the Run method.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="nullable">Specify that a check must be performed to authorize null reference.</param>
        public Directive AddParameterDirective(string name, Type type, bool nullable)
        {
            // Type checking defaults to on: RunAssembly rejects a context value whose type neither
            // matches nor is assignable.
            return AddParameterDirective(name, type, nullable, true);
        }

        /// <summary>
        /// Add a directive to specify that the input dictionary object must exist in the Run method.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        /// <param name="nullable">Specify that a check must be performed to authorize null reference.</param>
        /// <param name="checkType">Specify that a check must be performed to accept only objects of the specified type.</param>
        public Directive AddParameterDirective(string name, Type type, bool nullable, bool checkType)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // The type is stored by FullName; generic names contain commas, which AddParameters
            // sends through ParsedType to get language syntax.
            return AddParameterDirective(name, type.FullName, nullable, checkType);
        }

        /// <summary>
        /// Add a directive to specify that the input dictionary object must exist in the Run method.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="typeName">The type name of the parameter.</param>
        public Directive AddParameterDirective(string name, string typeName)
        {
            return AddParameterDirective(name, typeName, false);
        }

        /// <summary>
        /// Add a directive to specify that the input dictionary object must exist in the Run method.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="typeName">The type name of the parameter.</param>
        /// <param name="nullable">Specify that a check must be performed to authorize null reference.</param>
        public Directive AddParameterDirective(string name, string typeName, bool nullable)
        {
            return AddParameterDirective(name, typeName, nullable, true);
        }

        /// <summary>
        /// Add a directive to specify that the input dictionary object must exist in the Run method.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="typeName">The type name of the parameter.</param>
        /// <param name="nullable">Specify that a check must be performed to authorize null reference.</param>
        /// <param name="checkType">Specify that a check must be performed to accept only objects of the specified type.</param>
        public Directive AddParameterDirective(string name, string typeName, bool nullable, bool checkType)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // Flags are stored as bool.ToString() text, "True" or "False", and RunAssembly reads
            // them back as booleans.
            Directive d = new Directive("Parameter");
            d.Attributes.Add(new DirectiveAttribute("Name", name));
            d.Attributes.Add(new DirectiveAttribute("TypeName", typeName));
            d.Attributes.Add(new DirectiveAttribute("Nullable", nullable.ToString()));
            d.Attributes.Add(new DirectiveAttribute("CheckType", checkType.ToString()));

            List<Directive> list = new List<Directive>();

            // Any existing Parameter with the same name, ignoring case, is collected first and
            // removed afterwards (the collection cannot change while it is enumerated), so the
            // last call for a name wins.
            foreach (Directive pd in Directives)
            {
                if (pd.Name == "Parameter" && string.Compare(name, pd.GetAttributeValue<string>("Name", null), true, CultureInfo.CurrentCulture) == 0)
                {
                    list.Add(pd);
                }
            }

            foreach (Directive pd in list)
            {
                Directives.Remove(pd);
            }

            Directives.Add(d);

            return d;
        }

        /// <summary>
        /// Add a directive to specify that a namespace is necessary in the context of the template.
        /// </summary>
        /// <param name="type">The type which namespace is necessary in the context of the template.</param>
        public Directive AddNamespaceDirective(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // Only the namespace name is used; AddNamespaces turns it into an import of the
            // generated compile unit.
            return AddNamespaceDirective(type.Namespace);
        }

        /// <summary>
        /// Add a directive to specify that a namespace is necessary in the context of the template.
        /// </summary>
        /// <param name="name">The namespace necessary in the context of the template.</param>
        public Directive AddNamespaceDirective(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Directive d = new Directive("Namespace");
            d.Attributes.Add(new DirectiveAttribute("Name", name));
            Directives.Add(d);

            return d;
        }

        /// <summary>
        /// Add a directive to specify that an assembly is necessary in the context of the template.
        /// </summary>
        /// <param name="assembly">The assembly necessary in the context of the template.</param>
        public Directive AddReferenceDirective(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            Uri u = new Uri(assembly.CodeBase);

            return AddReferenceDirective(u.LocalPath);
        }

        /// <summary>
        /// Add a directive to specify that an assembly is necessary in the context of the template.
        /// </summary>
        /// <param name="type">The type used to load the containing assembly necessary in the context of the template.</param>
        public Directive AddReferenceDirective(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return AddReferenceDirective(type.Assembly);
        }

        /// <summary>
        /// Add a directive to specify that an assembly is necessary in the context of the template.
        /// </summary>
        /// <param name="name">An assembly file path necessary in the context of the template.</param>
        public Directive AddReferenceDirective(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Directive d = new Directive("Reference");
            d.Attributes.Add(new DirectiveAttribute("Name", name));
            // Reference directives are added without checking for an existing one of the same
            // name.
            Directives.Add(d);

            return d;
        }

        #endregion

        #region Parse

        /// <summary>
        /// Gets the code CodeBlocks of the current template.
        /// </summary>
        /// <remarks>Blocks are embedded within <em>[%</em> and <em>%]</em> brackets.</remarks>
        public BlockCollection CodeBlocks
        {
            get; private set;
        }

        /// <summary>
        /// Gets all the blocks of the current template.
        /// </summary>
        /// <remarks>Blocks are embedded within <em>[%</em> and <em>%]</em> brackets.</remarks>
        public BlockCollection Blocks
        {
            get; private set;
        }
  
        /// <summary>
        /// Gets the text CodeBlocks of the current template.
        /// </summary>
        public BlockCollection TextBlocks
        {
            get; private set;
        }

        /// <summary>
        /// Gets the path to the directory of the last loaded file.
        /// </summary>
        /// <seealso cref="Load(string,TemplateOptions)"/>
        public string DirectoryPath
        {
            // Null until a file path is known, whether from Load(string, ...) or the FilePath
            // setter.
            get
            {
                if (_filePath == null)
                {
                    return null;
                }
                return Path.GetDirectoryName(_filePath);
            }
        }

        /// <summary>
        /// Gets the default extension used to store the template file. If the template filename contains .tpl or .rzt, the inner file extension is returned.
        /// </summary>
        public string FileExtension
        {
            // For double extensions the inner one is returned: "page.aspx.tpl" gives ".aspx", and
            // "view.html.rzt" gives ".html". "x.tpl" gives an empty string, since "x" has no
            // extension.
            get
            {
                if (_filePath == null)
                {
                    return null;
                }

                string extension = Path.GetExtension(_filePath);
                if (extension == null)
                {
                    return extension;
                }

                if (string.Compare(extension, ".tpl", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return Path.GetExtension(Path.GetFileNameWithoutExtension(_filePath));
                }

                if (string.Compare(extension, ".rzt", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return Path.GetExtension(Path.GetFileNameWithoutExtension(_filePath));
                }

                return extension;
            }
        }

        /// <summary>
        /// Gets or sets the path of the last file loaded.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            // Changing the path does not reload; it affects the next extension detection in
            // LoadText and the type name and file names of the next Build.
            set
            {
                if (_filePath == value)
                {
                    return;
                }

                _filePath = value;
            }
        }

        public string Code
        {
            get
            {
                // After a build that reused a cached dll, _code is null and is read from the
                // source file that an earlier build wrote at TempFilePath.
                if (_code == null && TempFilePath != null)
                {
                    using (StreamReader sr = File.OpenText(TempFilePath))
                    {
                        _code = sr.ReadToEnd();
                    }
                }

                return _code;
            }
        }

        /// <summary>
        /// Returns the real encoding of the current template.
        /// </summary>
        /// <param name="defaultEncoding">The default encoding.</param>
        /// <returns>The real encoding taking in account the Encoding directive.</returns>
        public Encoding GetTemplateEncoding(Encoding defaultEncoding)
        {
            // Honors an Encoding directive's Name attribute through Encoding.GetEncoding, which
            // throws for unknown names; with no directive or no Name attribute the given default
            // comes back. Example: Name="utf-8" gives UTF-8.
            if (defaultEncoding == null)
            {
                throw new ArgumentNullException("defaultEncoding");
            }

            if (IsLoaded == false)
            {
                throw new InvalidOperationException();
            }

            Directive directive = Directives["Encoding"];
            if (directive == null)
            {
                return defaultEncoding;    
            }

            DirectiveAttribute attribute = directive.Attributes["Name"];
            if (attribute == null)
            {
                return defaultEncoding;
            }

            return Encoding.GetEncoding(attribute.Value);
        }
        
        /// <summary>
        /// Gets the Template Directive of the current template.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the template has not been loaded yet.</exception>
        public Directive TemplateDirective
        {
            get
            {
                // Resolved once per load: the first "Template" directive, or, if there is none, a
                // directive made from the current DirectiveToken that selects C#. Requires
                // IsLoaded, so every property read through it throws before a load.
                if (_templateDirective == null)
                {
                    if (IsLoaded == false)
                    {
                        throw new InvalidOperationException();
                    }

                    _templateDirective = Directives["Template"];
                    if (_templateDirective == null)
                    {
                        // With default tokens this builds the text @ Template Language="CSharp"
                        // and wraps it in a code block spanning the whole string.
                        string text = DirectiveToken + " Template Language=\"" + Language.CSharp + "\"";
                        Block b = new Block(this, text, 0, 0, text.Length, true);

                        try
                        {
                            _templateDirective = new Directive(this, b.Text);
                        }
                        catch (Exception ex)
                        {
                          // A synthesized directive that fails to parse (for example because of an
                          // unusual DirectiveToken) is reported with its text.
                          throw new CodeFluentTemplateException(SR.GetString("templateDefError", b.Text), ex); 
                        }
                    }
                }

                return _templateDirective;
            }
        }

        /// <summary>
        /// Gets whether the template outputs to a default stream or not.
        /// </summary>
        /// <remarks>Returns always false when the template is producing files.</remarks>
        /// <value>The value is true by default.</value>
        public bool HasOutput
        {
            get
            {
                // In loop mode each item is written to its own file, so there is no single default
                // output stream.
                if (LoopMode)
                {
                    return false;
                }
                return TemplateDirective.GetAttributeValue<bool>("Output", true);
            }
        }

        /// <summary>
        /// Gets the Crc32 of the current template.
        /// </summary>
        [CLSCompliant(false)]
        public uint CheckSum // DateModified is not reliable, could be shared...
        {
          // CRC32 of the text as parsed (after XML conversion or Razor directive removal), set by
          // Parse, ParseRtf or the Razor branch; it makes up the last digits of the generated
          // class name.
          get; private set;
        }

        /// <summary>
        /// Gets the current encoding of the last file loaded.
        /// </summary>
        public Encoding CurrentEncoding
        {
          // Set by the Load chain: the detected encoding for streams, Unicode for readers and
          // plain strings.
          get; private set; 
        }

        /// <summary>
        /// Gets the scripting language used in the template.
        /// </summary>
        /// <remarks>By default, C# is returned.</remarks>
        /// <seealso cref="Build"/>
        public GalreTo.Model.Common.Templating.Language Language
        {
            get
            {
                // Undefined is the "not yet read" marker; LoadText resets it so each load reads
                // the Language attribute again, defaulting to C#.
                if (_language == Language.Undefined)
                {
                    _language = TemplateDirective.GetAttributeValue<Language>("Language", Language.CSharp);
                }

                return _language;
            }
        }
        
        /// <summary>
        /// Returns false past the end of the text, so an instruction name at the very end is not
        /// taken as an opening tag.
        /// </summary>
        private static bool IsXmlWhitespace(string text, int offset)
        {
            if (offset >= text.Length)
            {
                return false;
            }

            char c = text[offset];
            return c == '\r' || c == '\n' || c == '\t' || c == ' ';
        }

        /// <summary>
        /// Ordinal comparison at a given offset without allocating a substring; false whenever the
        /// match would run past the end.
        /// </summary>
        private static bool StringContains(string text, int offset, string equals)
        {
            if (offset + equals.Length > text.Length)
            {
                return false;
            }

            for (int i = 0; i < equals.Length; i++)
            {
                if (equals[i] != text[i + offset])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns &lt;?code ... ?&gt; processing instructions into token-delimited blocks, copying
        /// everything else as is. The opening tag must be followed by a whitespace character, which
        /// is consumed, and "??&gt;&gt;" inside an instruction stands for a literal "?&gt;".
        /// Example: "&lt;a&gt;&lt;?code Writer.Write(1); ?&gt;&lt;/a&gt;" becomes
        /// "&lt;a&gt;[%Writer.Write(1); %]&lt;/a&gt;". An instruction left open at the end is
        /// closed anyway.
        /// </summary>
        private string ConvertXml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder result = new StringBuilder(text.Length);

            string xmlProcessingInstructionOpenTag = "<?" + _xmlProcessingInstruction;

            int i = 0;
            bool mode = false;
            StringBuilder directive = new StringBuilder();

            do
            {
                if (mode == false)
                {
                    // "<?codex" and similar names fail the whitespace test and are copied through
                    // one character at a time.
                    if (StringContains(text, i, xmlProcessingInstructionOpenTag))
                    {
                        if (IsXmlWhitespace(text, i + xmlProcessingInstructionOpenTag.Length))
                        {
                            mode = true;
                            i += xmlProcessingInstructionOpenTag.Length + 1;
                            directive.Length = 0;
                        }
                        else
                        {
                            result.Append(text[i]);
                            i++;
                        }
                    }
                    else
                    {
                        result.Append(text[i]);
                        i++;
                    }
                }
                else // mode == true
                {
                    // "?>" is tested before "??>>"; at the first "?" of "??>>" the next character
                    // is "?", so the plain close does not match there and the escape is seen
                    // first.
                    if (StringContains(text, i, "?>"))
                    {
                        mode = false;
                        i += 2;

                        result.Append(_startToken);
                        result.Append(directive.ToString());
                        result.Append(_endToken);
                    }
                    else if (StringContains(text, i, "??>>"))
                    {
                        directive.Append("?>");
                        i += 4;
                    }
                    else
                    {
                        directive.Append(text[i]);
                        i++;
                    }
                }
            }
            while (i < text.Length);

            if (mode == true)
            {
                result.Append(_startToken);
                result.Append(directive.ToString());
                result.Append(_endToken);
            }

            return result.ToString();
        }

        /// <summary>
        /// Alternates between text and code by searching for StartToken and EndToken. Example: "Hi
        /// [% int x = 1; %]there" gives text "Hi ", code " int x = 1; " and text "there". A code
        /// block left open runs to the end of the text. Empty code between tokens adds nothing. The
        /// directive flag from a code block tells the following text block to drop a leading
        /// newline.
        /// </summary>
        private void Parse(string text)
        {
            bool mode = false;
            int i = 0;
            bool lastWasDirective = false;

            // Checksum of the exact text being parsed, so any change to the template gives a new
            // class name and forces a recompile.
            CheckSum = Crc32.Compute(text);

            while (i < text.Length)
            {
                if (mode == true)
                {
                    int start = text.IndexOf(EndToken, i);
                    if (start < 0)
                    {
                        lastWasDirective = AddCodeBlock(text, -1, i, text.Length - i);
                        i = text.Length;
                    }
                    else
                    {
                        mode = false;

                        if (start - i > 0)
                        {
                            // Only non-empty code spans are added; the flag records whether the
                            // span was a directive, for the next text block.
                            lastWasDirective = AddCodeBlock(text, -1, i, start - i);
                        }

                        i = start + EndToken.Length;
                    }
                }
                else
                {
                    int start = text.IndexOf(StartToken, i);
                    if (start < 0)
                    {
                        if (text.Length - i > 0)
                        {
                            // Trailing text after the last token; the directive flag is consumed
                            // once a text block has been added.
                            AddTextBlock(text, -1, i, text.Length - i, lastWasDirective);
                            lastWasDirective = false;
                        }

                        i = text.Length;
                    }
                    else
                    {
                        mode = true;

                        if (start - i > 0)
                        {
                            AddTextBlock(text, -1, i, start - i, lastWasDirective);
                            lastWasDirective = false;
                        }

                        i = start + StartToken.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Finds tokens in RTF with a small state machine (Group, ControlWord, Text, EscapedText),
        /// so only visible text characters are matched against the tokens and markup never is. psb
        /// holds a partial token match and scsb the decoded code text. Text blocks are slices of
        /// the raw RTF between token positions, so formatting is kept. Raw CR and LF are skipped.
        /// </summary>
        private void ParseRtf(string text)
        {
            Stack nestStack = new Stack();
            RtfParseState state = RtfParseState.Group;
            StringBuilder psb = new StringBuilder();
            StringBuilder scsb = new StringBuilder();

            bool mode = false;
            int i = 0;
            int start = 0;
            int scStart = 0;
            bool lastWasDirective = false;

            CheckSum = Crc32.Compute(text);
        
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    i++;
                    continue;
                }

                switch (state)
                {
                    case RtfParseState.Group:
                        if (c == '{')
                        {
                            // Entering a group saves the current state so the matching close brace
                            // can restore it.
                            nestStack.Push(state);
                        }
                        else if (c == '\\')
                        {
                            state = RtfParseState.ControlWord;
                        }
                        break;
                    case RtfParseState.ControlWord:
                        // A backslash right after a control word starts another one, as in "\b\i",
                        // so the state stays ControlWord.
                        if (c == '\\')
                        {
                        }
                        else if (c == '{')
                        {
                            state = RtfParseState.Group;
                        }
                        else if (c == '}')
                        {
                            if (nestStack.Count > 0)
                            {
                                state = (RtfParseState)nestStack.Pop();
                            }
                            else
                            {
                                state = RtfParseState.Group;
                            }
                        }
                        else if (!char.IsLetterOrDigit(c))
                        {
                            state = RtfParseState.Text;
                        }
                        break;
                    case RtfParseState.Text:
                        if (c == '\\')
                        {
                            state = RtfParseState.EscapedText;
                        }
                        else if (c == '{')
                        {
                            state = RtfParseState.Group;
                        }
                        else if (c == '}')
                        {
                            if (nestStack.Count > 0)
                            {
                                state = (RtfParseState)nestStack.Pop();
                            }
                            else
                            {
                                state = RtfParseState.Group;
                            }
                        }
                        else if (mode)
                        {
                            // In code mode each character is compared with EndToken at the current
                            // match length. Example with "%]": "%" gives a partial match, then "]"
                            // completes it and the collected scsb becomes a code block.
                            if (c == _endToken[psb.Length])
                            {
                                psb.Append(c);

                                if (psb.Length == _endToken.Length)
                                {
                                    lastWasDirective = AddCodeBlock(scsb, -1);

                                    // The next text block starts right after the end token's last
                                    // character.
                                    start = i + 1;
                                    mode = false;
                                    psb.Length = 0;
                                }
                            }
                            else
                            {
                                // A broken partial match is not a token after all, so the held
                                // characters go back into the code text, followed by the current
                                // one.
                                scsb.Append(psb);
                                scsb.Append(c);
                                psb.Length = 0;
                            }
                        }
                        else
                        {
                            if (c == _startToken[psb.Length])
                            {
                                if (psb.Length == 0)
                                {
                                    // Raw index of the token's first character, so the text block
                                    // stops before the token even if RTF markup sits between its
                                    // characters.
                                    scStart = i;
                                }

                                psb.Append(c);

                                if (psb.Length == _startToken.Length)
                                {
                                    // Text from the end of the previous code block up to the start
                                    // token goes out as a raw RTF block.
                                    AddTextBlock(text, -1, start, scStart - start, lastWasDirective);

                                    mode = true;

                                    scsb.Length = 0;
                                    psb.Length = 0;
                                }
                            }
                            else
                            {
                                psb.Length = 0;
                            }
                        }
                        break;
                    // Escapes inside text: \{ \} and \\ are literal characters; \'hh is a
                    // hex-coded character that is decoded, with its two digits skipped. Any other
                    // character after the backslash begins a control word.
                    case RtfParseState.EscapedText:
                        // \{ \} \\
                        if ( c == '{' || c == '}' ||  c == '\\')
                        {
                            state = RtfParseState.Text;
                            if (mode)
                            {
                                scsb.Append(c);
                            }
                        }
                        else if (c == '\'' && i + 2 < text.Length)
                        {
                            state = RtfParseState.Text;
                            if (mode)
                            {
                                scsb.Append(
                                    FromHexaRtf(text[i + 1], text[i + 2])
                                    );
                            }
                            i += 2;
                        }
                        else
                        {
                            state = RtfParseState.ControlWord;
                            // Steps back one so that the loop's i++ brings the same character
                            // round again, this time in ControlWord state.
                            i--;
                        }
                        break;
                    default:
                        throw new CodeFluentTemplateException();
                }
  
                i++;
            }

            // Whatever follows the last token is flushed: an open code block becomes code,
            // otherwise the rest of the RTF becomes text.
            if (mode)
            {
                AddCodeBlock(scsb, -1);
            }
            else
            {
                AddTextBlock(text, -1, start, i - start, lastWasDirective);
            }
        }

        /// <summary>
        /// Joins two hex digits into one character. Example: '4' and '1' give 4*16+1 = 65, the
        /// letter 'A'.
        /// </summary>
        private static char FromHexaRtf(char hi, char lo)
        {
            byte bhi = ConvertUtilities.GetHexaByte(hi);
            byte bin = ConvertUtilities.GetHexaByte(lo);

            char c = (char)((bhi * 16) + bin);
            if (c == '\x94')
            {
                return '"'; // RTF double quote, ansi charset
            }

            return c;
        }

        /// <summary>
        /// Keeps directive lines from leaving blank lines in the output. After a directive, one
        /// leading newline is dropped, and if this is the first text block, every leading newline
        /// is dropped. At least two characters are compared, so "\r\n" can match even when the
        /// block is shorter. Example: "[%@ Template %]\r\nHello" gives the text "Hello". A
        /// whitespace-only block after a directive is discarded; other whitespace is kept.
        /// </summary>
        private void AddTextBlock(string text, int line, int index, int length, bool lastWasDirective)
        {
            if (lastWasDirective && text.Substring(index, Math.Min(Math.Max(length, 2), text.Length - index)).StartsWith(Environment.NewLine))
            {
                index += Environment.NewLine.Length;
                length -= Environment.NewLine.Length;
            }
            if (this.TextBlocks.Count == 0)
            {
                if (lastWasDirective)
                {
                    while (index <= (text.Length - Math.Max(length, 2)) && text.Substring(index, Math.Max(length, 2)).StartsWith(Environment.NewLine))
                    {
                        index += Environment.NewLine.Length;
                        length -= Environment.NewLine.Length;
                    }
                }
            }
            // The block is created with line -1, because no caller tracks line numbers.
            Block b = new Block(this, text, line, index, length, false);
            if (b.Text.Trim().Length > 0 || !lastWasDirective)
            {
                TextBlocks.Add(b);
                Blocks.Add(b);
            }
        }

        /// <summary>
        /// RTF code text is decoded into a builder, so the block covers the whole builder text from
        /// index 0.
        /// </summary>
        private bool AddCodeBlock(StringBuilder sb, int line)
        {
            return AddCodeBlock(sb.ToString(), line, 0, sb.Length);
        }

        /// <summary>
        /// Returns true only when the block was taken as a directive, which drives the next text
        /// block's newline trimming. A zero-length block is ignored.
        /// </summary>
        private bool AddCodeBlock(string text, int line, int index, int length)
        {
            if (length == 0)
            {
                return false;
            }

            Block b = new Block(this, text, line, index, length, true);

            // Code starting with DirectiveToken, ignoring case, is parsed as a directive and
            // tracked as parsed, so LoadText can remove it on reload.
            if (ConvertUtilities.StartsWith(text, DirectiveToken, index, true))
            {
                try
                {
                    Directive d = new Directive(this, b.Text);
                    Directives.Add(d);
                    _parsedDirectives.Add(d);
                    return true;
                }
                catch (XmlException)
                {
                    CodeBlocks.Add(b);
                    Blocks.Add(b);
                    return false;
                }
            }
            
            CodeBlocks.Add(b);
            Blocks.Add(b);
            return false;
        }
        
        #endregion

        #region Set
        
        /// <summary>
        /// Builds a class name that stays the same while the path and text stay the same, which
        /// lets BuildCodeDomType reuse the cached dll. The path's CRC and the text's checksum are
        /// joined as decimal strings and left-padded with zeros to 20 digits (twice the 10 digits
        /// of uint.MaxValue). Example: path CRC 123 and checksum 456 give "CF_" followed by 14
        /// zeros and "123456".
        /// </summary>
        private string GetTypeName()
        {
            string result;

            if (FilePath != null)
            {
                result = Crc32.Compute(FilePath) + CheckSum.ToString();
            }
            else
            {
                result = CheckSum.ToString();
            }

            int maxPadding = 2 * uint.MaxValue.ToString().Length;
            if (result.Length < maxPadding)
            {
                result = new string('0', maxPadding - result.Length) + result;
            }

            return ClassPrefix + result;
        }

        private Assembly LoadAssembly(string outputPath)
        {
            // Copied to a local so that a handler unsubscribing in between cannot cause a null
            // call; a handler can supply an assembly through e.Assembly to replace the default
            // load.
            AssemblyLoadHandler assemblyLoad = AssemblyLoad;
            if (assemblyLoad != null)
            {
                AssemblyLoadEventArgs e = new AssemblyLoadEventArgs(outputPath);
                assemblyLoad(this, e);
                if (e.Assembly != null)
                {
                    return e.Assembly;
                }
            }

            // Loads by the assembly name read from the file rather than by path.
            return Assembly.Load(AssemblyName.GetAssemblyName(outputPath));
        }

        /// <summary>When overridden in a derived class, allows you to produce a different CodeDom unit for Razor templates.</summary>
        protected virtual CodeCompileUnit BuildRazorUnit()
        {
            // Razor is reached only by reflection, so this assembly needs no compile-time
            // reference to System.Web.Razor; the true argument makes a missing type throw. It
            // generates a unit with the Razor engine, finds the generated type, attaches the base
            // type and turns Execute into this template's Run method.
            Type engineType = AssemblyUtilities.GetType("System.Web.Razor.RazorTemplateEngine, System.Web.Razor", true);
            Type rtypeEngineHost = AssemblyUtilities.GetType("System.Web.Razor.RazorEngineHost", true, engineType.Assembly);
            Type rtypeCSharpLanguage = AssemblyUtilities.GetType("System.Web.Razor.CSharpRazorCodeLanguage", true, engineType.Assembly);
            Type rtypeVBLanguage = AssemblyUtilities.GetType("System.Web.Razor.VBRazorCodeLanguage", true, engineType.Assembly);

            object language;

            // Only C# and Visual Basic have Razor code languages; other languages fail here.
            switch (Language)
            {
                case Language.CSharp:
                    language = Activator.CreateInstance(rtypeCSharpLanguage);
                    break;
                case Language.VisualBasic:
                    language = Activator.CreateInstance(rtypeVBLanguage);
                    break;
                default:
                    throw new CodeFluentTemplateException(SR.GetString("razorUnsupportedLanguage"));
            }

            object host = Activator.CreateInstance(rtypeEngineHost, new object[] { language });

            object generatedClassContext = rtypeEngineHost.GetProperty("GeneratedClassContext").GetValue(host, null);

            string executeMethodName = (string)generatedClassContext.GetType().GetProperty("ExecuteMethodName").GetValue(generatedClassContext, null);
            string writeMethodName = (string)generatedClassContext.GetType().GetProperty("WriteMethodName").GetValue(generatedClassContext, null);
            string writeLiteralMethodName = (string)generatedClassContext.GetType().GetProperty("WriteToMethodName").GetValue(generatedClassContext, null);
            string writeToMethodName = (string)generatedClassContext.GetType().GetProperty("WriteToMethodName").GetValue(generatedClassContext, null);
            string templateTypeName = (string)generatedClassContext.GetType().GetProperty("TemplateTypeName").GetValue(generatedClassContext, null);
            string baseClassName = (string)generatedClassContext.GetType().GetProperty("TemplateTypeName").GetValue(generatedClassContext, null);
            string defineSectionMethodName = (string)generatedClassContext.GetType().GetProperty("DefineSectionMethodName").GetValue(generatedClassContext, null);
       
            // Defaults for method names the host context may leave unset.
            if (writeLiteralMethodName == null)
            {
                writeLiteralMethodName = "WriteLiteral";
            }
            if (defineSectionMethodName == null)
            {
                defineSectionMethodName = "DefineSection";
            }

            // The host's class context is replaced with a new one built from the collected names,
            // since the existing one is not modified in place.
            object newContext = Activator.CreateInstance(generatedClassContext.GetType(), executeMethodName, writeMethodName, writeLiteralMethodName, writeToMethodName, templateTypeName, baseClassName, defineSectionMethodName);
            rtypeEngineHost.GetProperty("GeneratedClassContext").SetValue(host, newContext, null);

            // Namespace and class name match what BuildCodeDomType later uses to create the
            // instance, so the generated type can be found.
            string typeName = GetTypeName();
            string templateName = TempNamespace;
            string path = FilePath;

            object engine = Activator.CreateInstance(engineType, host);

            object res;

            // _source holds the Razor text after directive lines were removed in LoadText.
            using (StringReader sw = new StringReader(_source))
            {
                res = engineType.InvokeMember("GenerateCode", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, engine, new object[] { sw, typeName, templateName, path });
            }

            CodeCompileUnit unit = (CodeCompileUnit)res.GetType().GetProperty("GeneratedCode").GetValue(res, null);

            CodeTypeDeclaration ctDec = null;
            CodeNamespace nsDec = null;
            // Searches for the namespace named TempNamespace and the class named from GetTypeName;
            // finding neither is an error reported below.
            foreach (CodeNamespace ns in unit.Namespaces)
            {
                if (ns.Name == templateName)
                {
                    nsDec = ns;
                    foreach (CodeTypeDeclaration decl in ns.Types)
                    {
                        if (decl.Name == typeName)
                        {
                            ctDec = decl;
                            break;
                        }
                    }
                }
            }

            string nsType = templateName + "." + typeName;
            if (ctDec == null)
            {
                throw new CodeFluentTemplateException(SR.GetString("razorTypeNotFound", nsType));
            }

            // Without an Inherits attribute the generated class derives from
            // RazorTemplateExecutor; the BaseWriter assignment added below relies on the base type
            // having that property.
            string bname = BaseTypeName;
            if (bname == null)
            {
                bname = typeof(RazorTemplateExecutor).FullName;
            }

            ctDec.BaseTypes.Add(bname);

            CodeMemberMethod execute = null;

            // The Razor-generated Execute method becomes the body that RunAssembly invokes.
            foreach (CodeTypeMember decl in ctDec.Members)
            {
                CodeMemberMethod member = decl as CodeMemberMethod;
                if (member != null && member.Name == "Execute")
                {
                    execute = member;
                    break;
                }
            }

            if (execute == null)
            {
                throw new CodeFluentTemplateException(SR.GetString("razorMethodNotFound", "Execute", nsType));
            }

            AddNamespaces(nsDec);
            AddNamespaceCodes(unit);
        
            // Renames Execute to Run and gives it the Writer, Context and Template parameters plus
            // one per Parameter directive, so Razor and plain templates are called the same way.
            SetupRunMethod(ctDec, execute);

            // Placed first so that BaseWriter points at the caller's writer before any generated
            // write runs.
            execute.Statements.Insert(0, new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "BaseWriter"), new CodeArgumentReferenceExpression("Writer")));

            AddMembers(ctDec);
            AddComments(ctDec);

            // Subscribers can inspect or change the unit, namespace and type before compiling.
            TypeCreateHandler typeCreate = TypeCreate;
            if (typeCreate != null)
            {
                typeCreate(this, new TypeCreateEventArgs(unit, nsDec, ctDec));
            }

            return unit;
        }

        /// <summary>
        /// The Inherits attribute of the Template directive, or null; read through
        /// TemplateDirective, so it throws before a load.
        /// </summary>
        private string BaseTypeName
        {
            get
            {
                Directive directive = this.TemplateDirective;
                if (directive != null)
                {
                    return directive.GetAttributeValue<string>("Inherits", null);
                }
                return null;
            }
        }

        /// <summary>When overridden in a derived class, allows you to produce a different CodeDom unit following your personal Template processing.</summary>
        protected virtual CodeCompileUnit BuildUnit()
        {
            // Builds one namespace named TempNamespace that holds the class named by GetTypeName,
            // optionally with a base type, and a Run method filled from Blocks. Namespace
            // directives become imports, NamespaceMember directives become extra namespaces, and
            // Member directives add raw members. TypeCreate is raised last, after the unit is
            // complete.
            if ((this.Options & TemplateOptions.Razor) == TemplateOptions.Razor)
            {
                return BuildRazorUnit();
            }

            CodeNamespace ns = new CodeNamespace(TempNamespace);
            CodeTypeDeclaration type = new CodeTypeDeclaration(GetTypeName());
            CodeCompileUnit unit = new CodeCompileUnit();
            unit.Namespaces.Add(ns);

            AddNamespaces(ns);
            // Namespace code is added before the template type; it lives in namespaces of its own,
            // beside TempNamespace.
            AddNamespaceCodes(unit);

            ns.Types.Add(type);

            string bname = BaseTypeName;
            if (bname != null)
            {
                type.BaseTypes.Add(bname);
            }

            CodeMemberMethod run = new CodeMemberMethod();
            SetupRunMethod(type, run);
            type.Members.Add(run);

            // Statements are added after SetupRunMethod, so the Run method already has its
            // parameters, which eval blocks refer to by name.
            AddStatements(run);

            AddMembers(type);
            AddComments(type);
            
            if (this.TypeCreate != null)
            {
            this.TypeCreate(this, new TypeCreateEventArgs(unit, ns, type));
            }

            return unit;
        }

        /// <summary>Initializes the specified object with the output writer, the context and the template if it implements ITemplate.</summary>
        public static void Initialize(object obj, TextWriter writer, IDictionary context, Template template)
        {
            // Called from generated code when the template has a base type: objects implementing
            // ITemplate receive the writer, context and template, and any other object is ignored.
            ITemplate t = obj as ITemplate;
            if (t == null)
            {
                return;
            }
            t.Initialize(writer, context, template);
        }

        /// <summary>
        /// Header comments of the generated type record the build version, checksum, options,
        /// engine, encoding, loop mode and, after the path marker, the template's file path.
        /// </summary>
        private void AddComments(CodeTypeDeclaration type)
        {
            type.Comments.Add(new CodeCommentStatement("CodeFluent Build:" + GalreToContext.GalreToVersion));
            type.Comments.Add(new CodeCommentStatement("CheckSum:" + CheckSum + " DetectedOptions:" + Options + " LoadOptions:" + LoadOptions));
            type.Comments.Add(new CodeCommentStatement("Engine:" + Engine + " CurrentEncoding:" + CurrentEncoding + " LoopMode:" + LoopMode));
            type.Comments.Add(new CodeCommentStatement(TemplateFilePathMarker + this.FilePath)); // Single-line comment
        }

        /// <summary>
        /// The first three parameters are always Writer, Context and Template, followed by one per
        /// Parameter directive in collection order; RunAssembly builds its argument array in the
        /// same order. The method and type are kept for FixLoopMode.
        /// </summary>
        private void SetupRunMethod(CodeTypeDeclaration type, CodeMemberMethod run)
        {
            run.Name = MethodName;
            run.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            run.Parameters.Add(new CodeParameterDeclarationExpression(typeof(TextWriter), "Writer"));
            run.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "Context"));
            run.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Template), "Template"));

            AddParameters(run);

            _runMethod = run;
            _runType = type;
        }

        /// <summary>
        /// Gets if this instance of the template is set in loop mode.
        /// </summary>
        /// <remarks>This property only applies if the Template directive defines the enumerable and enumerableTargetPathFunc attributes.</remarks>
        /// <seealso cref="CodeFluent.Model.Common.Templating.Template.TemplateDirective"/>
        public bool LoopMode
        {
            get
            {
                // True only when the Loop getter kept an Enumerable, which requires both the
                // enumerable and the enumerableTargetPathFunc attributes.
                return !string.IsNullOrEmpty(Loop.Enumerable);
            }
        }

        /// <summary>
        /// Loop settings from the Template directive: the collection expression, the expression
        /// giving each item's target path, and the item variable's name and type.
        /// </summary>
        private class LoopDef
        {
            public string Enumerable;
            public string TargetPathFunc;
            public string ItemName;
            public string ItemTypeName;
        }

        private LoopDef Loop
        {
            get
            {
                if (_loopDef == null)
                {
                    _loopDef = new LoopDef();
                    _loopDef.Enumerable = TemplateDirective.GetAttributeValue<string>("enumerable", null);
                    // An enumerable without a target path function is discarded by replacing the
                    // settings with an empty LoopDef, so LoopMode stays false.
                    if (!string.IsNullOrEmpty(_loopDef.Enumerable))
                    {
                        _loopDef.TargetPathFunc = TemplateDirective.GetAttributeValue<string>("enumerableTargetPathFunc", null);
                        if (!string.IsNullOrEmpty(_loopDef.TargetPathFunc))
                        {
                          _loopDef.ItemName = TemplateDirective.GetAttributeValue<string>("enumerableItemName", null);
                          _loopDef.ItemTypeName = TemplateDirective.GetAttributeValue<string>("enumerableItemTypeName", null);
                          // "var" becomes null here; FixLoopMode turns a null type back into
                          // "var", so both spellings emit the same loop.
                          if (_loopDef.ItemTypeName == "var")
                          {
                              _loopDef.ItemTypeName = null;
                          }
                        }
                        else
                        {
                          _loopDef = new LoopDef();
                        }
                    }
                }
                return _loopDef;
            }
        }

        /// <summary>
        /// Compiles the template into TempDirectoryPath, or reuses a dll built earlier. File names
        /// are the class name plus the template extension plus a suffix. Example: C# template
        /// "page.aspx.tpl" gives "CF_...tpl.cs" as source, "CF_...tpl.dll" and "CF_...tpl.out". A
        /// template with no path uses ".null" as its extension.
        /// </summary>
        private void BuildCodeDomType(CodeDomProvider provider, bool refresh)
        {
            string type = GetTypeName();
            
            string extension;
            if (_filePath != null)
            {
                extension = Path.GetExtension(_filePath);
            }
            else
            {
                extension = ".null";
            }

            string code = type;

            TempFilePath = Path.Combine(TempDirectoryPath, code + extension + "." + provider.FileExtension);
            string outputPath = Path.Combine(TempDirectoryPath, code + extension + ".dll");
            string outputFilePath = Path.Combine(TempDirectoryPath, code + extension + ".out");

            // A dll with this name was built from the same path and text, so unless a refresh was
            // asked for it is loaded and instantiated without generating or compiling anything.
            if (IOUtilities.FileExists(outputPath) && refresh == false)
            {
                Assembly assembly = LoadAssembly(outputPath);

                _instance = assembly.CreateInstance(TempNamespace + "." + type);
                if (_instance == null)
                {
                    throw new CodeFluentTemplateException(SR.GetString("cannotCreateInstance", TempNamespace + "." + type, new Uri(assembly.CodeBase).LocalPath));
                }

                IsBuilt = true;
                return;
            }

            CodeCompileUnit unit = BuildUnit();

            // Marks the assembly with the version, file path and CompiledWithTemplateEngine flag;
            // GetTemplateType only searches assemblies with this flag.
            unit.AssemblyCustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(GalreToGeneratedAttribute)), new CodeAttributeArgument(new CodePrimitiveExpression(GalreToContext.GalreToVersion)), new CodeAttributeArgument(new CodePrimitiveExpression(FilePath)), new CodeAttributeArgument(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(GalreToGeneratedAttributeOptions)), "CompiledWithTemplateEngine"))));

            // Must follow BuildUnit, which sets _runMethod and _runType; only C# gets the loop
            // rewrite, because it prints the body as C# text.
            if (LoopMode && Language == Language.CSharp)
            {
                FixLoopMode(Loop);
            }

            if (Directory.Exists(TempDirectoryPath) == false)
            {
                Directory.CreateDirectory(TempDirectoryPath);
            }

            StringBuilder source = new StringBuilder();

            using (StringWriter sw = new StringWriter(source))
            {
                using (IndentedTextWriter tw = new IndentedTextWriter(sw))
                {
                    CodeGeneratorOptions options = new CodeGeneratorOptions();
                    // "C" bracing puts braces on lines of their own in the generated source.
                    options.BracingStyle = "C";

                    provider.GenerateCodeFromCompileUnit(unit, tw, options);
                }
            }

            _code = source.ToString();

            // The source is written as UTF-8 and compiled from that file, so compiler messages
            // point at a real file that the error report can quote.
            using (StreamWriter sw = new StreamWriter(TempFilePath, false, Encoding.UTF8))
            {
                sw.Write(_code);
            }

            // References come from GetReferencedAssemblies; debug information is on unless
            // includeDebugInformation is false.
            CompilerParameters options2 = new CompilerParameters(GetReferencedAssemblies(), outputPath, TemplateDirective.GetAttributeValue<bool>("includeDebugInformation", true));

            string resPath = null;
            // With embedding on, the template text goes into a .resources file under the key
            // "source"; any old file is deleted first, and the /res option below compiles it into
            // the dll.
            if (EmbedSource > 0)
            {
                resPath = Path.ChangeExtension(outputPath, ".resources");
                IOUtilities.PathDelete(resPath, true);
                using (ResourceWriter writer = new ResourceWriter(resPath))
                {
                    writer.AddResource("source", _source);
                }
            }

            // Debug and report files left by an earlier compile of the same name are removed; the
            // .out path here is the same file the new report is written to.
            string pdbPath = Path.ChangeExtension(outputPath, ".pdb");
            if (IOUtilities.FileExists(pdbPath))
            {
                IOUtilities.PathDelete(pdbPath, true);
            }

            string outPath = Path.ChangeExtension(outputPath, ".out");
            if (IOUtilities.FileExists(outPath))
            {
                IOUtilities.PathDelete(outPath, true);
            }
            
            options2.GenerateInMemory = TemplateDirective.GetAttributeValue<bool>("generateInMemory", true);

            string defaultCompiler;
            if (EmbedSource > 0)
            {
                // The /res switch becomes the default compiler options; a compilerOptions
                // attribute replaces it completely, and the resource is then not embedded.
                defaultCompiler = " /res:\"" + resPath + "\"";
            }
            else
            {
                defaultCompiler = null;
            }

            string compilerOptions = TemplateDirective.GetAttributeValue<string>("compilerOptions", defaultCompiler);
            if (compilerOptions != null)
            {
                options2.CompilerOptions = compilerOptions;
            }
            options2.WarningLevel = TemplateDirective.GetAttributeValue<int>("warningLevel", -1, CultureInfo.CurrentCulture);
            // Warnings count as errors unless treatWarningsAsErrors is false, so a template that
            // produces a warning fails to build by default.
            options2.TreatWarningsAsErrors = TemplateDirective.GetAttributeValue<bool>("treatWarningsAsErrors", true);
            
            CompilerResults results = provider.CompileAssemblyFromFile(options2, TempFilePath);

            // Write in the output text file the report messages with detailed file path/lines/errors if any
            source = new StringBuilder();

            // Each message gives its kind, file, line and a 0-based column (the compiler's column
            // minus 1), then an excerpt from the file. If any message has no file name, the whole
            // report is replaced by the compiler's raw output.
            if (ExtractFileDetails)
            {
                bool showOutput = false;
                int i = 0;

                foreach (CompilerError message in results.Errors)
                {
                    if (i >= MaximumExtractedFileDetails)
                    {
                        break;
                    }

                    if (message.IsWarning)
                    {
                        source.Append("Warning ");
                    }
                    else
                    {
                        source.Append("Error ");
                    }

                    source.Append(" in File '");
                    source.Append(message.FileName);
                    source.Append("', Ln ");
                    source.Append(message.Line);
                    source.Append(", Col ");
                    source.Append(message.Column - 1);
                    source.Append(Environment.NewLine);

                    if (message.FileName.Nullify(true) == null)
                    {
                        showOutput = true;
                    }
                    else
                    {
                        source.Append(ConvertUtilities.ExtractFileText(message.FileName, null, message.Column - 1, message.Line, 10, message.ErrorText));
                    }

                    source.Append(Environment.NewLine);
                    i++;
                }

                if (showOutput)
                {
                    source.Length = 0;
                    foreach (string s in results.Output)
                    {
                        source.Append(s);
                        source.Append(Environment.NewLine);
                    }
                }
            }
            else
            {
                foreach (string s in results.Output)
                {
                    source.Append(s);
                    source.Append(Environment.NewLine);
                }
            }

            // The debug section lists the template's settings and every directive, then the
            // provider, the compiler parameters and their collections.
            if (OutputDebugInformation > 0)
            {
                source.AppendLine("---------- Template Debug Information ----------");
                source.AppendLine("Engine=" + Engine);
                source.AppendLine("AllowsUI=" + AllowsUI);
                source.AppendLine("CurrentEncoding=" + (CurrentEncoding != null ? CurrentEncoding.WebName : null));
                source.AppendLine("DefaultProviderOptions=" + DefaultProviderOptions);
                source.AppendLine("ProviderOptions=" + TemplateDirective.GetAttributeValue<string>("providerOptions", DefaultProviderOptions));
                source.AppendLine("HasOutput=" + HasOutput);
                source.AppendLine("Language=" + Language);
                source.AppendLine("Options=" + Options);
                source.AppendLine("TempDirectoryPath=" + TempDirectoryPath);
                source.AppendLine("TempFilePath=" + TempFilePath);
                source.AppendLine("TempNamespace=" + TempNamespace);
                source.AppendLine("TryCatch=" + TryCatch);
                source.AppendLine("Template Directive=" + TemplateDirective.DisplayName);
                source.AppendLine("Directives (" + Directives.Count + ")");
                foreach (Directive directive in Directives)
                {
                    source.AppendLine(" " + directive.DisplayName);
                }
                source.AppendLine("---------- Compilation Debug Information ----------");
                source.AppendLine("CodeDomProvider=" + provider.GetType().AssemblyQualifiedName);
                source.AppendLine("CodeDomProvider.LanguageOptions=" + provider.LanguageOptions);
                source.AppendLine("Results.NativeCompilerReturnValue=" + results.NativeCompilerReturnValue);
                source.AppendLine("Options.CompilerOptions=" + options2.CompilerOptions);
                source.AppendLine("Options.GenerateExecutable=" + options2.GenerateExecutable);
                source.AppendLine("Options.GenerateInMemory=" + options2.GenerateInMemory);
                source.AppendLine("Options.IncludeDebugInformation=" + options2.IncludeDebugInformation);
                source.AppendLine("Options.MainClass=" + options2.MainClass);
                source.AppendLine("Options.OutputAssembly=" + options2.OutputAssembly);
                source.AppendLine("Options.TreatWarningsAsErrors=" + options2.TreatWarningsAsErrors);
                source.AppendLine("Options.UserToken=" + options2.UserToken.ToInt32());
                source.AppendLine("Options.WarningLevel=" + options2.WarningLevel);
                source.AppendLine("Options.Win32Resource=" + options2.Win32Resource);
                source.AppendLine("Options.EmbeddedResources (" + (options2.EmbeddedResources == null ? 0 : options2.EmbeddedResources.Count) + ")");
                if (options2.EmbeddedResources != null)
                {
                    foreach (string s in options2.EmbeddedResources)
                    {
                        source.Append(" ");
                        source.AppendLine(s);
                    }
                }
                source.AppendLine("Options.LinkedResources (" + (options2.LinkedResources == null ? 0 : options2.LinkedResources.Count) + ")");
                if (options2.LinkedResources != null)
                {
                    foreach (string s in options2.LinkedResources)
                    {
                        source.Append(" ");
                        source.AppendLine(s);
                    }
                }
                source.AppendLine("Options.TempFiles (" + (options2.TempFiles == null ? 0 : options2.TempFiles.Count) + ")");
                if (options2.TempFiles != null)
                {
                    foreach (string s in options2.TempFiles)
                    {
                        source.Append(" ");
                        source.AppendLine(s);
                    }
                }
                source.AppendLine("Options.ReferencedAssemblies (" + (options2.ReferencedAssemblies == null ? 0 : options2.ReferencedAssemblies.Count) + ")");
                if (options2.ReferencedAssemblies != null)
                {
                    foreach (string s in options2.ReferencedAssemblies)
                    {
                        source.Append(" ");
                        source.AppendLine(s);
                    }
                }
            }

            // The report is saved only when it has visible text, and the saveOutputs attribute can
            // turn saving off.
            if (TemplateDirective.GetAttributeValue<bool>("saveOutputs", true) && source.ToString().Trim().Length > 0)
            {
                using (StreamWriter sw = new StreamWriter(outputFilePath, false))
                {
                    sw.Write(source.ToString());
                }
            }

            // A failed compile throws with the file path, the language and the full report, after
            // the report has been written to disk.
            if (results.NativeCompilerReturnValue != 0)
            {
                throw new CodeFluentTemplateException(SR.GetString("codeFluentTemplateException5", FilePath, Language.ToString(), source.ToString()));
            }

            // The class is looked up by namespace and name in the new assembly; a null result
            // means the type could not be found or created.
            _instance = results.CompiledAssembly.CreateInstance(TempNamespace + "." + type);
            if (_instance == null)
            {
                throw new CodeFluentTemplateException(SR.GetString("cannotCreateInstance", TempNamespace + "." + type, new Uri(results.CompiledAssembly.CodeBase).LocalPath));
            }

            IsBuilt = true;
        }

        /// <summary>
        /// Rewrites Run so its whole body runs once for each item in the loop's collection. The
        /// existing statements are printed as C# and wrapped in a foreach that computes
        /// __targetPath, stores Item and TargetPath in Context, and points Writer at a new file.
        /// Example: enumerable "Model.Entities", item name "Entity" and path function
        /// "PathOf(Entity)" give foreach(var Entity in Model.Entities) { string __targetPath =
        /// PathOf(Entity); ... }.
        /// </summary>
        private void FixLoopMode(LoopDef loop)
        {
            if (string.IsNullOrEmpty(loop.ItemName))
            {
                loop.ItemName = "Item";
            }

            if (string.IsNullOrEmpty(loop.ItemTypeName))
            {
                loop.ItemTypeName = "var";
            }

            CSharpCodeProvider provider = CreateCSharpCodeProvider35();

            using (StringWriter sw35 = new StringWriter())
            {
                CodeGeneratorOptions options = new CodeGeneratorOptions();
                options.BracingStyle = "C";

                // In loop mode AddStatements adds no try/catch, so these are the template's plain
                // statements.
                foreach (CodeStatement stmt in _runMethod.Statements)
                {
                    provider.GenerateCodeFromStatement(stmt, sw35, options);
                }

                string generated = sw35.ToString();

                CodeMemberMethod run2 = new CodeMemberMethod();
                run2.Name = _runMethod.Name;

                // The old method is removed and a copy with the same signature is added, whose
                // body is just the generated snippet.
                _runType.Members.Remove(_runMethod);

                StringBuilder parameters = new StringBuilder();
                int i = 0;
                foreach (CodeParameterDeclarationExpression pdec in _runMethod.Parameters)
                {
                    // Each parameter is copied with its type, name, direction and attributes, so
                    // RunAssembly's argument array still fits.
                    CodeParameterDeclarationExpression pdec2 = new CodeParameterDeclarationExpression(pdec.Type, pdec.Name);
                    pdec2.Direction = pdec.Direction;
                    pdec2.CustomAttributes = pdec.CustomAttributes;
                    run2.Parameters.Add(pdec2);

                    if (i > 2)
                    {
                        if (i >= 3)
                        {
                            parameters.Append(", ");
                        }
                        parameters.Append(pdec.Name);
                    }
                    i++;
                }

                run2.Attributes = _runMethod.Attributes;
                run2.ReturnType = _runMethod.ReturnType;

                _runType.Members.Add(run2);

                // With a "Producer" parameter, each file goes through GeneratedFile and production
                // events; without one, a plain StreamWriter is opened at the target path.
                Directive directive = GetParameterDirective("Producer");

                StringBuilder foreachCode = new StringBuilder();
                foreachCode.AppendLine("foreach(" + loop.ItemTypeName + " " + loop.ItemName + " in " + loop.Enumerable + ")");
                foreachCode.AppendLine("{");
                foreachCode.AppendLine("\tstring __targetPath = " + loop.TargetPathFunc + ";");
                foreachCode.AppendLine("\tContext[\"Item\"] = " + loop.ItemName + ";");
                foreachCode.AppendLine("\tContext[\"TargetPath\"] = __targetPath;");
                if (directive != null)
                {
                    foreachCode.AppendLine("\tusing (GalreTo.Producers.CodeDom.GeneratedFile __file = new GalreTo.Producers.CodeDom.GeneratedFile(Producer.Project, __targetPath))");
                    foreachCode.AppendLine("\t{");

                    // When the file asks to be skipped for this item, a skip event is raised, the
                    // path is still recorded as generated, and the loop moves on without running
                    // the body.
                    foreachCode.AppendLine("\t\tif (__file.Skip(" + loop.ItemName + "))");
                    foreachCode.AppendLine("\t\t{");
                    foreachCode.AppendLine("\t\t\tProducer.RaiseProduction(Producer, __file.CreateFileSkipEvent());");
                    foreachCode.AppendLine("\t\t\tProducer.AddToGeneratedFiles(__targetPath);");
                    foreachCode.AppendLine("\t\t\tcontinue;");
                    foreachCode.AppendLine("\t\t}");
                    foreachCode.AppendLine("\t\tProducer.RaiseProduction(Producer, GalreTo.Model.ProductionEventArgs.CreateFileTemplateGenerateEvent(__targetPath, Template.FilePath));");

                    foreachCode.AppendLine("\t\t__file.Open(Producer, Producer.OutputEncoding);");
                    // Writer is reassigned so that the body's writes go to this item's file rather
                    // than to the writer passed to Run.
                    foreachCode.AppendLine("\t\tWriter = __file.Writer;");
                    foreachCode.Append(generated);
                    foreachCode.AppendLine("\t}");
                }
                else
                {
                    foreachCode.AppendLine("\tusing (System.IO.StreamWriter __file = new System.IO.StreamWriter(__targetPath))");
                    foreachCode.AppendLine("\t{");
                    foreachCode.AppendLine("\t\tWriter = __file;");
                    foreachCode.Append(generated);
                    foreachCode.AppendLine("\t}");
                }
                foreachCode.AppendLine("}");

                run2.Statements.Add(new CodeSnippetStatement(foreachCode.ToString()));
            }
        }

        /// <summary>
        /// Namespace directives (the name is matched ignoring case) become imports of the template
        /// namespace; those with a NamespaceCode attribute are skipped.
        /// </summary>
        private void AddNamespaces(CodeNamespace ns)
        {
            foreach (Directive directive in Directives)
            {
                if (string.Compare(directive.Name, "Namespace", true, CultureInfo.CurrentCulture) == 0 && directive.GetAttributeValue<string>("NamespaceCode", null) == null)
                {
                    string name = directive.GetAttributeValue<string>("Name", null);
                    if (name != null)
                    {
                        ns.Imports.Add(new CodeNamespaceImport(name));
                    }
                }
            }
        }

        /// <summary>
        /// The assembly running this code is always referenced first. A Reference name that is
        /// neither an existing file nor a rooted path is looked for next to the entry assembly,
        /// then next to this assembly, then next to the template. Otherwise it is passed on
        /// unchanged for the compiler to resolve. Example: "Helpers.dll" found beside the template
        /// becomes that full path.
        /// </summary>
        private string[] GetReferencedAssemblies()
        {
            // always reference the executing assembly
            List<string> assemblies = new List<string>();

            Uri u = new Uri(Assembly.GetExecutingAssembly().CodeBase);
            assemblies.Add(u.LocalPath);

            foreach (Directive directive in Directives)
            {
                if (string.Compare(directive.Name, "Reference", true, CultureInfo.CurrentCulture) == 0)
                {
                    string name = directive.GetAttributeValue<string>("Name", null);
                    if (name != null)
                    {
                        if (!IOUtilities.FileExists(name) && !Path.IsPathRooted(name))
                        {
                            string c = null;

                            // GetEntryAssembly can be null, for example when the process was
                            // started by unmanaged code, so that probe is skipped then.
                            if (Assembly.GetEntryAssembly() != null)
                            {
                                c = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), name);
                                if (!IOUtilities.FileExists(c))
                                {
                                    c = null;
                                }
                            }

                            if (c == null)
                            {
                                c = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), name);
                                if (!IOUtilities.FileExists(c))
                                {
                                    c = null;
                                }
                            }

                            if (c == null && this.FilePath != null)
                            {
                                c = Path.Combine(Path.GetDirectoryName(this.FilePath), name);
                                if (!IOUtilities.FileExists(c))
                                {
                                    c = null;
                                }
                            }

                            if (c != null)
                            {
                                name = c;
                            }
                        }

                        assemblies.Add(name);
                    }
                }
            }

            return assemblies.ToArray();
        }

        /// <summary>
        /// The directive name is matched ignoring case, but the parameter name must match exactly;
        /// the first match is returned.
        /// </summary>
        private Directive GetParameterDirective(string name)
        {
            foreach (Directive d in Directives)
            {
                if (string.Compare(d.Name, "Parameter", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    string pname = d.GetAttributeValue<string>("Name", null);
                    if (pname != null && name == pname)
                    {
                        return d;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds one Run parameter per Parameter directive that has both Name and TypeName, the same
        /// directives RunAssembly reads, so parameters and arguments stay aligned. Simple type
        /// names are used as written. Names with ',', '&lt;' or '(' are parsed and written in the
        /// template language's syntax.
        /// </summary>
        private void AddParameters(CodeMemberMethod run)
        {
            foreach (Directive directive in Directives)
            {
                if (string.Compare(directive.Name, "Parameter", true, CultureInfo.CurrentCulture) == 0)
                {
                    string name = directive.GetAttributeValue<string>("Name", null);
                    if (name != null)
                    {
                        string type = directive.GetAttributeValue<string>("TypeName", null);
                        if (type != null)
                        {
                            int i = type.IndexOfAny(new char[] {',', '<', '('});
                            if (i < 0)
                            {
                                run.Parameters.Add(new CodeParameterDeclarationExpression(type, name));
                            }
                            else
                            {
                                AssemblyUtilities.ParsedType.OutputOptions op;

                                switch (Language)
                                {
                                    case Language.VisualBasic:
                                        op = AssemblyUtilities.ParsedType.OutputOptions.VisualBasic;
                                        break;
                                    default:
                                        op = AssemblyUtilities.ParsedType.OutputOptions.CSharp;
                                        break;
                                }

                                AssemblyUtilities.ParsedType pt = AssemblyUtilities.ParsedType.Parse(type);
                                run.Parameters.Add(new CodeParameterDeclarationExpression(pt.ToString(op), name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each NamespaceMember directive with NamespaceCode and Name text adds its own namespace
        /// with the imports from Usings and a public static class named NamespaceNestedClassName
        /// holding the raw code.
        /// </summary>
        private void AddNamespaceCodes(CodeCompileUnit unit)
        {
            foreach (Directive directive in Directives.Get("NamespaceMember"))
            {
                string code = directive.GetAttributeValue<string>("NamespaceCode", null).Nullify(true);
                if (code != null)
                {
                    string name = directive.GetAttributeValue<string>("Name", null).Nullify(true);
                    if (name != null)
                    {
                        CodeNamespace ns = new CodeNamespace(name);
                        unit.Namespaces.Add(ns);

                        string[] usings = directive.GetAttributeValue<string[]>("Usings", null);
                        if (usings != null && usings.Length > 0)
                        {
                            foreach (string s in usings)
                            {
                                ns.Imports.Add(new CodeNamespaceImport(s));
                            }
                        }

                        CodeTypeDeclaration type = new CodeTypeDeclaration(NamespaceNestedClassName);
                        type.IsClass = true;
                        type.Attributes = MemberAttributes.Public | MemberAttributes.Static;
                        ns.Types.Add(type);
                        type.Members.Add(new CodeSnippetTypeMember(code));
                    }
                }
            }
        }

        /// <summary>
        /// Member directives with MemberCode text add raw members to the template class, where Run
        /// can use them.
        /// </summary>
        private void AddMembers(CodeTypeDeclaration type)
        {
            foreach (Directive directive in Directives.Get("Member"))
            {
                string code = directive.GetAttributeValue<string>("MemberCode", null).Nullify(true);
                if (code != null)
                {
                    type.Members.Add(new CodeSnippetTypeMember(code));
                }
            }
        }

        /// <summary>
        /// Fills Run from Blocks in order. Output command blocks become Writer.Write(expression),
        /// eval blocks become Writer.Write of an Evaluate call, and other code is inserted word for
        /// word. Text blocks become Writer.Write(Template.Blocks[i].Text), so literal text is read
        /// at run time from the Template instance rather than compiled in.
        /// </summary>
        private void AddStatements(CodeMemberMethod run)
        {
            CodeStatementCollection stmts;

            // Unless TryCatch is off or the template loops, any exception from the body is
            // rethrown as a runtime template exception that carries the Template argument and the
            // original exception.
            if (TryCatch && LoopMode == false)
            {
                CodeTryCatchFinallyStatement ts = new CodeTryCatchFinallyStatement();
                CodeCatchClause catch1 = new CodeCatchClause("e", new CodeTypeReference(typeof(Exception)));
                catch1.Statements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(CodeFluentTemplateRuntimeException), new CodeArgumentReferenceExpression("Template"), new CodeArgumentReferenceExpression("e"))));
                ts.CatchClauses.Add(catch1);

                stmts = ts.TryStatements;
                run.Statements.Add(ts);
            }
            else
            {
                stmts = run.Statements;
            }

            // properly initialize the template
            string b = BaseTypeName;
            if (b != null)
            {
                // GetType() names the runtime class of this Template, so generated code calls
                // Initialize through the class that built it, subclasses included.
                stmts.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(GetType()), "Initialize", new CodeThisReferenceExpression(), new CodeVariableReferenceExpression("Writer"), new CodeVariableReferenceExpression("Context"), new CodeVariableReferenceExpression("Template")));
            }

            for (int i = 0; i < Blocks.Count; i++)
            {
                Block block = Blocks[i];
                if (block.IsCode)
                {
                    if (block.IsOutputCommand)
                    {
                        stmts.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("Writer"), "Write", new CodeSnippetExpression(block.Text)));
                    }
                    else if (block.IsEvalCommand && block.Text != null)
                    {
                        // "Entity.Name.Length" becomes
                        // Writer.Write(ConvertUtilities.Evaluate(Entity, "Name.Length", null)), so
                        // the part before the first dot must be a Run parameter. Text without a
                        // dot, or starting with one, is written as a plain expression.
                        int index = block.Text.IndexOf('.');
                        if (index > 0)
                        {
                            string variableName = block.Text.Substring(0, index);
                            string properties = block.Text.Substring(index + 1);
                            stmts.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("Writer"), "Write", new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "Evaluate", new CodeArgumentReferenceExpression(variableName), new CodePrimitiveExpression(properties), new CodePrimitiveExpression(null))));
                        }
                        else
                        {
                            stmts.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("Writer"), "Write", new CodeSnippetExpression(block.Text)));
                        }
                    }
                    else
                    {
                        stmts.Add(new CodeSnippetStatement(block.Text));
                    }
                }
                else
                {
                    // The index i ties the generated code to this Blocks list; since the class
                    // name includes the text checksum, a cached class always belongs to the same
                    // parse.
                    stmts.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression("Writer"), "Write", new CodePropertyReferenceExpression(new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("Template"), "Blocks"), new CodePrimitiveExpression(i)), "Text")));
                }
            }
        }

        /// <summary>
        /// Builds the argument list that SetupRunMethod declared: writer, dictionary, this, then
        /// each Parameter value looked up by name in the dictionary. A null value fails unless the
        /// parameter is Nullable. A non-null value, when CheckType is on, must have the declared
        /// full type name or be assignable to that type. Example: TypeName "System.Int32" with
        /// dictionary["Count"] = 5 passes on an exact name match.
        /// </summary>
        private void RunAssembly(TextWriter writer, IDictionary dictionary)
        {
            // Make sure the parameter are of same type
            List<string> parameterNames = new List<string>();
            Hashtable checkNames = new Hashtable();
            Hashtable nullables = new Hashtable();
            Hashtable checkTypes = new Hashtable();

            foreach (Directive d in Directives)
            {
                if (string.Compare(d.Name, "Parameter", true, CultureInfo.CurrentCulture) == 0)
                {
                    string name = d.GetAttributeValue<string>("Name", null);
                    if (name != null)
                    {
                        string tname = d.GetAttributeValue<string>("TypeName", null);
                        if (tname != null)
                        {
                            // For repeated names the later directive's flags overwrite earlier
                            // ones, while the first type name and position are kept.
                            nullables[name] = d.GetAttributeValue<bool>("Nullable", false);
                            checkTypes[name] = d.GetAttributeValue<bool>("CheckType", true);
                            if (!checkNames.ContainsKey(name))
                            {
                                checkNames.Add(name, tname);
                                parameterNames.Add(name);
                            }
                        }
                    }
                }
            }

            // Add the TextWriter parameter to the output stream and other default parameters
            object[] parameters = new object[3 + parameterNames.Count];
            int pi = 0;
            parameters[pi++] = writer;
            parameters[pi++] = dictionary;
            parameters[pi++] = this;

            // With no dictionary every parameter value is null, so any parameter that is not
            // nullable fails here.
            for (int i = 0; i < parameterNames.Count; i++)
            {
                if (dictionary != null)
                {
                    parameters[pi + i] = dictionary[parameterNames[i]];
                }
                else
                {
                    parameters[pi + i] = null;
                }

                string dtype = (string)checkNames[parameterNames[i]];

                if (parameters[pi + i] != null)
                {
                    if ((bool)checkTypes[parameterNames[i]])
                    {
                        if (parameters[pi + i].GetType().FullName != dtype)
                        {
                            bool show = true;

                            // If the assignability check itself throws, the value counts as not
                            // assignable and a type mismatch is reported.
                            try
                            {
                                if (AssemblyUtilities.IsAssignableFrom(dtype, parameters[pi + i].GetType()) == true)
                                {
                                    show = false;
                                }
                            }
                            catch {}

                            if (show)
                            {
                                throw new CodeFluentTemplateException(SR.GetString("codeFluentTemplateException7", FilePath, parameterNames[i], parameters[pi + i].GetType().FullName, dtype));
                            }
                        }
                    }
                }
                else
                {
                    if ((bool)nullables[parameterNames[i]] == false)
                    {
                        throw new CodeFluentTemplateException(SR.GetString("codeFluentTemplateException8", FilePath, parameterNames[i], dtype));
                    }
                }
            }

            // With a debugger attached, Run is called without the wrappers below, so exceptions
            // reach the debugger as reflection raises them.
            if (Debugger.IsAttached)
            {
                if (_instance.GetType() == null)
                {
                    throw new CodeFluentTemplateException(SR.GetString("codeFluentTemplateException11", FilePath));
                }
                _instance.GetType().InvokeMember(MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, _instance, parameters);
                return;
            }

            try
            {
                if (_instance.GetType() == null)
                {
                    throw new CodeFluentTemplateException(SR.GetString("codeFluentTemplateException12", FilePath));
                }
                _instance.GetType().InvokeMember(MethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, _instance, parameters);
            }
            catch (MissingMethodException ex)
            {
                string msg = GalreToRuntimeException.GetAllMessages(ex);
                if (parameters != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (object o in parameters)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }
                        sb.Append(string.Format("{0}", o));
                        sb.Append(" (");
                        if (o != null)
                        {
                            sb.Append(o.GetType().FullName);
                        }
                        else
                        {
                            sb.Append("null");
                        }
                        sb.Append(" )");
                    }
                    if (sb.Length > 0)
                    {
                        msg += " List of parameters: [" + sb.ToString() + "]";
                    }
                }
                throw new CodeFluentTemplateException(SR.GetString("codeFluentTemplateException13", FilePath, MethodName, msg), ex);
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the template, the path, the method name and
                // the arguments.
                throw new CodeFluentTemplateException(this, FilePath, MethodName, parameters, ex);
            }
        }

        /// <summary>
        /// Joins the blocks into one script: output commands through OutputCommand, code as written
        /// and ending in a newline, and text as a call that passes the block index to
        /// Output.WriteBlock. Example: text block 0 in JScript gives "Output.WriteBlock(0);" and a
        /// newline.
        /// </summary>
        private void BuildActiveXScriptingOutput()
        {
            StringBuilder code = new StringBuilder();

            for (int i = 0; i < Blocks.Count; i++)
            {
                Block block = Blocks[i];
                if (block.IsCode)
                {
                    if (block.IsOutputCommand)
                    {
                        code.Append(string.Format(OutputCommand, block.Text));
                    }
                    else
                    {
                        code.Append(block.Text);
                        if (!block.Text.EndsWith(Environment.NewLine))
                        {
                            code.Append(Environment.NewLine);
                        }
                    }
                }
                else
                {
                    code.Append(string.Format(OutputBlockCommand, i));
                }
            }

            _code = code.ToString();

            IsBuilt = true;
        }

        /// <summary>
        /// Hosts the script in the COM script control. The language is set from the enum name,
        /// "JScript" or "VBScript". The Output object and each context entry are added under their
        /// keys, then AddCode runs the script's top-level code. Script errors are read from the
        /// control's Error object so the exception can report source, line, column and number.
        /// </summary>
        private void RunActiveXScripting(TextWriter writer, string progid, IDictionary dictionary)
        {
            // scriptControl ProgID is "scriptcontrol" and its CLSID is msscript.ocx.
            Type scriptControlType = Type.GetTypeFromProgID("scriptcontrol", true);
            object scriptControl = Activator.CreateInstance(scriptControlType);

            scriptControlType.InvokeMember("AllowUI", BindingFlags.Public | BindingFlags.SetProperty, null, scriptControl, new object[] {AllowsUI});
            scriptControlType.InvokeMember("Language", BindingFlags.Public | BindingFlags.SetProperty, null, scriptControl, new object[] {progid});

            Output output = new Output(this, writer);
            scriptControlType.InvokeMember("AddObject", BindingFlags.Public | BindingFlags.InvokeMethod, null, scriptControl, new object[] {"Output", output, true});

            if (dictionary != null)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    string key = entry.Key.ToString();
                    // "Output" is reserved for the writer object, so a context entry with that
                    // key, in any case, is not exposed.
                    if (string.Compare(key, "Output", true, CultureInfo.CurrentCulture) != 0)
                    {
                        try
                        {
                            scriptControlType.InvokeMember("AddObject", BindingFlags.Public | BindingFlags.InvokeMethod, null, scriptControl, new object[] {key, entry.Value, true});
                        }
                        catch (TargetInvocationException)
                        {
                            string typeFullName;
                            if (entry.Value != null)
                            {
                                typeFullName = entry.Value.GetType().FullName;
                            }
                            else
                            {
                                typeFullName = "<null>";
                            }
                            throw new CodeFluentTemplateException(SR.GetString("cannotAddObject", Language.ToString(), key, typeFullName, entry.Value));
                        }
                    }
                }
            }

            try
            {
                scriptControlType.InvokeMember("AddCode", BindingFlags.Public | BindingFlags.InvokeMethod, null, scriptControl, new object[] {_code});
            }
            catch (TargetInvocationException tex)
            {
                if (tex.InnerException is COMException)
                {
                    object error = scriptControlType.InvokeMember("Error", BindingFlags.Public | BindingFlags.GetProperty, null, scriptControl, null);
                    if (error != null)
                    {
                        Type errorType = error.GetType();
                        string src;
                        string desc;
                        string text;
                        int line;
                        int column;
                        int number;

                        // If reading the error fields fails, the original COM error is reported
                        // instead.
                        try
                        {
                            src = (string)errorType.InvokeMember("Source", BindingFlags.Public | BindingFlags.GetProperty, null, error, null);
                            desc = (string)errorType.InvokeMember("Description", BindingFlags.Public | BindingFlags.GetProperty, null, error, null);
                            text = (string)errorType.InvokeMember("Text", BindingFlags.Public | BindingFlags.GetProperty, null, error, null);
                            line = (int)errorType.InvokeMember("Line", BindingFlags.Public | BindingFlags.GetProperty, null, error, null);
                            column = (int)errorType.InvokeMember("Column", BindingFlags.Public | BindingFlags.GetProperty, null, error, null);
                            number = (int)errorType.InvokeMember("Number", BindingFlags.Public | BindingFlags.GetProperty, null, error, null);
                        }
                        catch
                        {
                            throw new CodeFluentTemplateException(this, (COMException)tex.InnerException);
                        }

                        // The exception overload without source text is chosen when the control
                        // gave no offending text.
                        if (text == null || text.Trim().Length == 0)
                        {
                            throw new CodeFluentTemplateException(this, src, desc, line, column, number);
                        }
                       
                        throw new CodeFluentTemplateException(this, src, desc, line, column, number, text);
                    }

                    throw new CodeFluentTemplateException(this, (COMException)tex.InnerException);
                }

                throw new CodeFluentTemplateException(tex.InnerException);
            }
        }
               
        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the first <code>Type</code> instance generated for the template that is found in the AppDomain using the specified full name.
        /// </summary>
        /// <param name="typeName">A <code>string</code> containing the namespace-qualified name of the type for which to search.</param>
        /// <exception cref="ArgumentNullException"><paramref name="typeName"/> is <code>null</code>.</exception>
        public static Type GetTemplateType(string typeName)
        {
            // Scans every assembly loaded in the AppDomain, searching only those whose first
            // generated-code attribute carries CompiledWithTemplateEngine. The first type whose
            // full name matches exactly is returned, or null when none does. Example input:
            // "CFTemplating.Temp.CF_00000000000000123456".
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            // the type can be found in multiple assemblies (AppPools) or worse, in the same AppDomain...
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                object[] attributes = a.GetCustomAttributes(typeof(GalreToGeneratedAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    GalreToGeneratedAttribute tempAttribute = (GalreToGeneratedAttribute)attributes[0];
                    if ((tempAttribute.Options & GalreToGeneratedAttributeOptions.CompiledWithTemplateEngine) == GalreToGeneratedAttributeOptions.CompiledWithTemplateEngine)
                    {
                        Type[] types = a.GetTypes();

                        foreach (Type type in types)
                        {
                            if (type.FullName == typeName)
                            {
                                return type;
                            }
                        }
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
