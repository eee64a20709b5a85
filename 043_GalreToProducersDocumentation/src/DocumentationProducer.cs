using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.Documentation.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Producers.Documentation
{
    /// <summary>
    /// Documents the code the model producer generates: every type and member that has no XML
    /// documentation comment yet gets a summary, written by the configured rules file or, without
    /// one, built from the member's kind and name ("Gets or sets the name of the customer.").
    /// </summary>
    [Producer(Constants.DocumentationProducerNamespaceUri, Constants.DocumentationProducerNamespacePrefix)]
    [DisplayName("Documentation")]
    [Category("Business Layer Producers")]
    public class DocumentationProducer : BaseProducer
    {
        /// <summary>
        /// The name under which the rules script receives the documented type or member.
        /// </summary>
        public const string EntityArgumentName = "Entity";

        private static readonly string[] _defaultAbbreviations = { "id=identifier", "ids=identifiers", "db=database", "num=number", "qty=quantity", "desc=description", "info=information", "config=configuration", "max=maximum", "min=minimum", "msg=message", "addr=address", "pwd=password", "app=application" };
        private static readonly string[] _defaultNotPrecededByThe = { "a", "an", "the", "this", "that", "these", "those", "my", "your", "its", "our", "their", "all", "any", "each", "every", "some", "no", "none", "is", "has", "can", "must", "should", "by", "of", "for", "to", "from", "with", "in", "on", "at" };
        private static readonly string[] _defaultFollowedByOf = { "count", "number", "list", "collection", "name", "identifier", "type", "value", "values", "length", "size", "index", "key", "keys", "date", "time", "state", "status", "code", "description", "title", "set", "table", "total", "sum", "average", "version" };
        private static readonly string[] _defaultAdjectivesFollowedByOf = { "first", "last", "next", "previous", "current", "default", "main", "total", "maximum", "minimum", "new", "old", "parent", "child", "top", "bottom" };

        private Dictionary<string, string> _abbreviations;
        private HashSet<string> _notPrecededByThe;
        private HashSet<string> _followedByOf;
        private HashSet<string> _adjectivesFollowedByOf;
        private ExistingDocumentationManager _existingDocumentationManager;
        private ScriptEvaluator _rules;
        private readonly List<CodeDomProducer> _documentedProducers = new List<CodeDomProducer>();

        protected override string NamespaceUri
        {
            get
            {
                return Constants.DocumentationProducerNamespaceUri;
            }
        }

        protected override string PreferredPrefix
        {
            get
            {
                return Constants.DocumentationProducerNamespacePrefix;
            }
        }

        /// <summary>
        /// Gets the culture the documentation is written in.
        /// </summary>
        [Browsable(false)]
        public CultureInfo Culture
        {
            get
            {
                return Project != null && Project.Culture != null ? Project.Culture : CultureInfo.InvariantCulture;
            }
        }

        /// <summary>
        /// Gets or sets the path of the rules file that writes the documentation; without one the
        /// built-in sentences are used.
        /// </summary>
        [Category("Documentation")]
        [DisplayName("Rules File Path")]
        [Description("Defines the rules file that writes the documentation comments. If not specified, built-in sentences are used.")]
        public virtual string RulesFilePath
        {
            get
            {
                string path = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "rulesFilePath", (string)null), true);
                return path != null ? GetFullRelativeDirectoryPath(path) : null;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "rulesFilePath", value);
                _rules = null;
                OnPropertyChanged("RulesFilePath");
            }
        }

        /// <summary>
        /// Gets the documentation already written for framework types, used for the members that
        /// implement their interfaces.
        /// </summary>
        [Browsable(false)]
        internal ExistingDocumentationManager ExistingDocumentationManager
        {
            get
            {
                if (_existingDocumentationManager == null)
                {
                    _existingDocumentationManager = new ExistingDocumentationManager(this);
                }
                return _existingDocumentationManager;
            }
        }

        /// <summary>
        /// Initializes the producer: it documents the code of every CodeDom producer of the project
        /// from the moment that producer is initialized.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="producer">The producer.</param>
        public override void Initialize(Project project, Producer producer)
        {
            base.Initialize(project, producer);

            LoadWords();
            CodeDomProducer modelProducer = GetProducer(project, ModelProducerName, typeof(CodeDomProducer), false) as CodeDomProducer;
            if (modelProducer != null)
            {
                Attach(modelProducer);
            }
            project.Producing += OnProjectProducing;
        }

        /// <summary>
        /// Stops documenting.
        /// </summary>
        public override void Terminate()
        {
            if (Project != null)
            {
                Project.Producing -= OnProjectProducing;
            }
            foreach (CodeDomProducer producer in _documentedProducers)
            {
                producer.CodeDomProduction -= OnCodeDomProduction;
            }
            _documentedProducers.Clear();
            base.Terminate();
        }

        /// <summary>
        /// Produces: the documentation is written while the model producer builds its units, so
        /// only the settings are reported here.
        /// </summary>
        public override void Produce()
        {
            base.Produce();
            RaiseParameterValue("RulesFilePath", RulesFilePath);
        }

        private void OnProjectProducing(object sender, ProductionEventArgs e)
        {
            if (e.Dictionary == null || !e.Dictionary.Contains("instance"))
            {
                return;
            }

            Producer producer = e.Dictionary["instance"] as Producer;
            if (producer == null)
            {
                return;
            }

            CodeDomProducer codeDomProducer = producer.Instance as CodeDomProducer;
            if (codeDomProducer != null)
            {
                Attach(codeDomProducer);
            }
        }

        private void Attach(CodeDomProducer producer)
        {
            if (_documentedProducers.Contains(producer))
            {
                return;
            }
            _documentedProducers.Add(producer);
            producer.CodeDomProduction += OnCodeDomProduction;
        }

        private void OnCodeDomProduction(object sender, CodeDomProductionEventArgs e)
        {
            switch (e.EventType)
            {
                case CodeDomProductionEventType.EntityCommitting:
                case CodeDomProductionEventType.SetCommitting:
                case CodeDomProductionEventType.EnumerationCommitting:
                    CodeCompileUnit unit = e.Argument as CodeCompileUnit;
                    if (unit != null)
                    {
                        Document(unit);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a documentation comment to every type and member of the unit that has none.
        /// </summary>
        /// <param name="unit">The unit.</param>
        public virtual void Document(CodeCompileUnit unit)
        {
            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            foreach (CodeNamespace ns in unit.Namespaces)
            {
                foreach (CodeTypeDeclaration type in ns.Types)
                {
                    Document(type);
                }
            }
        }

        private void Document(CodeTypeDeclaration type)
        {
            if (!HasDocumentation(type.Comments))
            {
                AddDocumentation(type.Comments, new EntityType(this, type, null), null);
            }

            foreach (CodeTypeMember member in type.Members)
            {
                CodeTypeDeclaration nestedType = member as CodeTypeDeclaration;
                if (nestedType != null)
                {
                    Document(nestedType);
                    continue;
                }

                if (member is CodeSnippetTypeMember || HasDocumentation(member.Comments))
                {
                    continue;
                }

                CodeMemberMethod method = member as CodeMemberMethod;
                AddDocumentation(member.Comments, new EntityType(this, type, member), method != null ? method.Parameters : null);
            }
        }

        private static bool HasDocumentation(CodeCommentStatementCollection comments)
        {
            foreach (CodeCommentStatement comment in comments)
            {
                if (comment.Comment != null && comment.Comment.DocComment)
                {
                    return true;
                }
            }
            return false;
        }

        private void AddDocumentation(CodeCommentStatementCollection comments, EntityType entity, CodeParameterDeclarationExpressionCollection parameters)
        {
            string summary = GetSummary(entity);
            if (string.IsNullOrEmpty(summary))
            {
                return;
            }

            // A rules file may write the whole comment, tags included; the built-in text is a
            // bare summary.
            if (!summary.TrimStart().StartsWith("<", StringComparison.Ordinal))
            {
                summary = "<summary>" + Environment.NewLine + EscapeXml(summary) + Environment.NewLine + "</summary>";
                if (parameters != null)
                {
                    StringBuilder sb = new StringBuilder(summary);
                    foreach (CodeParameterDeclarationExpression parameter in parameters)
                    {
                        sb.Append(Environment.NewLine);
                        sb.Append("<param name=\"" + EscapeXml(parameter.Name) + "\">" + EscapeXml(Capitalize("the " + new ExtendedName(this, parameter.Name).SeparateWords + ".")) + "</param>");
                    }
                    summary = sb.ToString();
                }
            }

            foreach (string line in summary.Replace("\r\n", "\n").Split('\n'))
            {
                comments.Add(new CodeCommentStatement(line, true));
            }
        }

        /// <summary>
        /// Gets the summary of a type or member: the rules file's output, else a built-in
        /// sentence.
        /// </summary>
        /// <param name="entity">The documented type or member.</param>
        /// <returns>The summary.</returns>
        protected virtual string GetSummary(EntityType entity)
        {
            ScriptEvaluator rules = GetRules();
            if (rules != null)
            {
                return ConvertUtilities.Nullify(rules.Evaluate(EntityArgumentName, entity) as string, true);
            }

            if (entity.HasInterfaceImplementationDocumentation)
            {
                return entity.InterfaceImplementationDocumentation;
            }

            if (entity.HasMessageValue)
            {
                return entity.MessageValue;
            }

            if (entity.IsDeclaration)
            {
                string kind = entity.IsEnum ? "enumeration" : entity.IsInterface ? "interface" : entity.IsStruct ? "structure" : "class";
                return Capitalize("defines the " + entity.Name.SeparateWords + " " + kind + ".");
            }

            if (entity.IsConstructor || entity.IsStaticConstructor)
            {
                return "Initializes a new instance of the " + entity.OwnerType.Name.AsSee + " class.";
            }

            if (entity.IsProperty)
            {
                string verb = entity.HasGet && entity.HasSet ? "gets or sets" : entity.HasSet ? "sets" : "gets";
                return Capitalize(verb + " the " + entity.Name.Reordered.SeparateWords + ".");
            }

            if (entity.IsEvent)
            {
                return Capitalize("occurs on " + entity.Name.SeparateWords + ".");
            }

            if (entity.IsMethod)
            {
                return Capitalize(entity.Name.Verbs.SeparateWords + ".");
            }

            return Capitalize("the " + entity.Name.SeparateWords + ".");
        }

        private ScriptEvaluator GetRules()
        {
            if (_rules == null)
            {
                string path = RulesFilePath;
                if (path == null)
                {
                    return null;
                }

                XmlDocument document = new XmlDocument();
                try
                {
                    document.Load(path);
                }
                catch (Exception ex)
                {
                    throw new CodeFluentDocumentationProducerException(SR.GetString("invalidRulesFile", path), ex);
                }

                string dumpPath = DumpPath != null ? Path.Combine(DumpPath, Path.GetFileNameWithoutExtension(path) + ".js") : null;
                _rules = new RulesCompiler(this, path).Compile(document.DocumentElement, dumpPath, XmlUtilities.GetAttribute(Element, "scriptTimeout", int.MinValue, CultureInfo.InvariantCulture), EntityArgumentName);
            }
            return _rules;
        }

        private string Capitalize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToUpper(text[0], Culture) + text.Substring(1);
        }

        private static string EscapeXml(string text)
        {
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        #region Words

        private void LoadWords()
        {
            _abbreviations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in Concat(_defaultAbbreviations, XmlUtilities.GetAttribute(Element, "abbreviations", (string)null), ';'))
            {
                int index = pair.IndexOf('=');
                if (index > 0)
                {
                    _abbreviations[pair.Substring(0, index).Trim()] = pair.Substring(index + 1).Trim();
                }
            }

            _notPrecededByThe = new HashSet<string>(Concat(_defaultNotPrecededByThe, XmlUtilities.GetAttribute(Element, "wordsNotPrecededByThe", (string)null), ','), StringComparer.OrdinalIgnoreCase);
            _followedByOf = new HashSet<string>(Concat(_defaultFollowedByOf, XmlUtilities.GetAttribute(Element, "wordsFollowedByOf", (string)null), ','), StringComparer.OrdinalIgnoreCase);
            _adjectivesFollowedByOf = new HashSet<string>(Concat(_defaultAdjectivesFollowedByOf, XmlUtilities.GetAttribute(Element, "adjectivesFollowedByOf", (string)null), ','), StringComparer.OrdinalIgnoreCase);
        }

        private static IEnumerable<string> Concat(string[] defaults, string configured, char separator)
        {
            List<string> list = new List<string>(defaults);
            if (!string.IsNullOrEmpty(configured))
            {
                foreach (string item in configured.Split(separator))
                {
                    if (item.Trim().Length > 0)
                    {
                        list.Add(item.Trim());
                    }
                }
            }
            return list;
        }

        private void EnsureWords()
        {
            if (_abbreviations == null)
            {
                LoadWords();
            }
        }

        /// <summary>
        /// Gets the full form of an abbreviated word ("id" gives "identifier"); other words are
        /// returned as they are.
        /// </summary>
        /// <param name="word">The word.</param>
        /// <returns>The expanded word.</returns>
        public virtual string ExpandAbbreviations(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return word;
            }

            EnsureWords();
            string expanded;
            return _abbreviations.TryGetValue(word, out expanded) ? expanded : word;
        }

        /// <summary>
        /// Determines whether "the" can be put in front of a word: not in front of articles,
        /// pronouns, quantifiers, verbs like "is" or prepositions.
        /// </summary>
        /// <param name="word">The word.</param>
        /// <returns><c>true</c> if "the" can come before the word.</returns>
        public virtual bool CanBePrecededByThe(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return false;
            }

            EnsureWords();
            return !_notPrecededByThe.Contains(word);
        }

        /// <summary>
        /// Determines whether a noun can be followed by "of", so "CustomerName" reads "name of the
        /// customer".
        /// </summary>
        /// <param name="word">The word.</param>
        /// <returns><c>true</c> if the word can be followed by "of".</returns>
        public virtual bool CanBeFollowedByOf(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return false;
            }

            EnsureWords();
            return _followedByOf.Contains(word);
        }

        /// <summary>
        /// Determines whether an adjective stays in front of the noun it qualifies when that noun
        /// is followed by "of", so "FirstItemName" reads "first name of the item".
        /// </summary>
        /// <param name="word">The word.</param>
        /// <returns><c>true</c> if the word is such an adjective.</returns>
        public virtual bool CanAdjectiveBeFollowedByOf(string word)
        {
            if (string.IsNullOrEmpty(word))
            {
                return false;
            }

            EnsureWords();
            return _adjectivesFollowedByOf.Contains(word);
        }

        #endregion
    }
}
