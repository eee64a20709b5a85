/*
 * Provides a SyntaxEditor dynamic language that parses the edited text in the background and
 * offers context-sensitive completion and hover tips drawn from an entity model. Text changes call
 * RequestParse, which gives the entity and the text to a BackgroundWorker that runs
 * Body.ParseText. When the parse finishes, the error goes to an output control, to an editor as a
 * red wave line, or to both. On each typed key, the handler reads the tokens around the caret and
 * the document header, then builds one member list (attributes, keywords, parameters, path
 * members, metadata, views or operators) from the entity, its project and the language's lexical
 * patterns and properties. Mouse hover shows either the expected symbols of the marked parse error
 * or the type of a property path; the edited entity, the two error targets, the sort flag and a
 * path-mode flag are the state these calls share.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using SytaRa.License;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using System.Drawing;
using System.Reflection;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using SyntaxEditor = ActiproSoftware.SyntaxEditor.SyntaxEditor;
using GalreTo.Model.Parsing;
using Handler = SytaRa.License.Handler;
using GalreTo.Model.Code;

/// <summary>
/// Represents the ActiproSoftware SyntaxEditor Language.
/// </summary>
internal class GalreToDynamicLanguage : DynamicSyntaxLanguage
{
    /// <summary>
    /// Resource name of the embedded language definition, built from the executing assembly's name;
    /// the constructor passes it, together with that assembly, to the DynamicSyntaxLanguage base
    /// constructor.
    /// </summary>
    private static string languageResource = Assembly.GetExecutingAssembly().GetName().Name + ".Resources.ActiPro.CFQL.xml";
    /// <summary>
    /// Runs parses off the UI thread; its IsBusy state is the only guard against starting a second
    /// parse while one is still running.
    /// </summary>
    private BackgroundWorker _codeBackgroundWorker;

    /// <summary>
    /// Initializes a new <see cref="GalreToDynamicLanguage"/> instance.
    /// </summary>
    public GalreToDynamicLanguage() : this(null)
    {
    }

    /// <summary>
    /// Initializes a new <see cref="GalreToDynamicLanguage"/> instance.
    /// </summary>
    public GalreToDynamicLanguage(Entity entity) : base(Assembly.GetExecutingAssembly(), languageResource, 0)
    {
        // May be null, because the parameterless constructor passes null; the completion builders
        // and the hover handler check it before use, and OnDocumentTextChanged does not parse
        // while it is null.
        _entity = entity;

        // The handlers are wired once. DoWork runs on a pool thread, and RunWorkerCompleted is
        // raised on the thread that called RunWorkerAsync when that thread has a synchronization
        // context, such as the UI thread.
        _codeBackgroundWorker = new BackgroundWorker();
        _codeBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnCodeRunWorkerCompleted);
        _codeBackgroundWorker.DoWork += new DoWorkEventHandler(OnCodeBackgroundWorkerDoWork);
    }

    /// <summary>
    /// Copied into the member list's Sorted flag at the start of every key-typed event.
    /// </summary>
    private bool _sorted;
    /// <summary>
    /// Set once a path or enumeration list has been shown. While it is set and the list is visible,
    /// later keystrokes leave the list as it is instead of rebuilding it. It is cleared by the
    /// abort key or when a rebuilt list comes out empty.
    /// </summary>
    private bool _insideMetadata;

    private Entity _entity;

    private Control _compilationErrorControl;

    private SyntaxEditor _syntaxEditorForCompilationError;

    /// <summary>
    /// Gets or sets the entity.
    /// </summary>
    public Entity EditedEntity
    {
        // A new entity affects later completion lists and parses; a parse that is already running
        // keeps the entity it was started with.
        get
        {
            return _entity;
        }
        set
        {
            _entity = value;
        }
    }

    /// <summary>
    /// Gets or sets the <b>Windows</b> <see cref="Control"/> displaying the compilation error.
    /// </summary>
    public Control OutputControl
    {
        // After each parse this control's text is replaced: it becomes empty on success and holds
        // the error description on failure.
        get
        {
            return _compilationErrorControl;
        }
        set
        {
            _compilationErrorControl = value;
        }
    }

    /// <summary>
    /// Gets or sets the <see cref="SyntaxEditor"/> displaying the compilation error.
    /// </summary>
    public SyntaxEditor Editor
    {
        // When set, parse errors are marked in this editor's document, and the hover handler reads
        // that same editor's indicator layer.
        get
        {
            return _syntaxEditorForCompilationError;
        }
        set
        {
            _syntaxEditorForCompilationError = value;
        }
    }

    /// <summary>
    /// Gets or sets a boolean value indicating if the IntelliPrompt items should be sorted.
    /// </summary>
    public bool Sorted
    {
        // Applied to the member list on every typed key, so a change shows up in the next list
        // that is built.
        get
        {
            return _sorted;
        }
        set
        {
            _sorted = value;
        }
    }

    /// <summary>
    /// These three overrides tell SyntaxEditor, without conditions, that QuickInfo, member lists
    /// and parameter info are supported.
    /// </summary>
    public override bool IntelliPromptQuickInfoSupported
    {
        get
        {
            return true;
        }
    }

    public override bool IntelliPromptMemberListSupported
    {
        get
        {
            return true;
        }
    }

    public override bool IntelliPromptParameterInfoSupported
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Starts a background parse of the text against the entity unless a parse is already running.
    /// A request made while the worker is busy is dropped rather than queued, so the shown result
    /// can reflect earlier text until the next change starts a new parse.
    /// </summary>
    public void RequestParse(Entity entity, string text)
    {
        if (!_codeBackgroundWorker.IsBusy)
        {
            // The values are packed into a Pair because RunWorkerAsync carries one argument
            // object; DoWork unpacks First as the entity and Second as the text.
            OnCompile(new Pair<Entity, string>(entity, text));
        }
    }

    /// <summary>
    /// Treats the type name as a composite format string and fills {0} with the project's default
    /// namespace, so "{0}.Customer" with namespace "Sales" becomes "Sales.Customer". The type comes
    /// back unchanged when it is null, when there is no entity or project, or when formatting
    /// throws, for example on an unbalanced brace.
    /// </summary>
    private string GetExpressionType(string type)
    {
        if (type == null || _entity == null || _entity.Project == null)
            return type;

        try
        {
            return string.Format(type, _entity.Project.DefaultNamespace);
        }
        catch
        {
            return type;
        }
    }

    private void OnCompile(object argument)
    {
        // Checked again here because RunWorkerAsync throws InvalidOperationException when the
        // worker is already running.
        if (_codeBackgroundWorker.IsBusy)
            return;

        _codeBackgroundWorker.RunWorkerAsync(argument);
    }

    /// <summary>
    /// Parses on every text change, but only when an entity is set, at least one error target
    /// exists and the document is not empty; clearing all the text therefore leaves the last error
    /// on display.
    /// </summary>
    protected override void OnDocumentTextChanged(Document document, DocumentModificationEventArgs e)
    {
        if (_entity == null)
            return;

        if (_compilationErrorControl == null && _syntaxEditorForCompilationError == null)
            return;

        if (string.IsNullOrEmpty(e.Document.Text))
            return;

        RequestParse(_entity, e.Document.Text);
    }

    /// <summary>
    /// Runs on the worker thread. Any exception from Body.ParseText is stored in e.Result, and a
    /// null result means success. Catching here keeps the completed event's Error empty, so reading
    /// e.Result in the completed handler does not rethrow.
    /// </summary>
    private void OnCodeBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
    {
        Pair<Entity,string> d = (Pair<Entity, string>)e.Argument;

        try
        {
            Body.ParseText(d.First, d.Second);
        }
        catch (Exception ex)
        {
            e.Result = ex;
            return;
        }

        e.Result = null;
    }

    /// <summary>
    /// Reports the outcome to each target on its own. A CodeFluentParserException supplies position
    /// details and expected symbols; any other exception reaches only the output control, as its
    /// message.
    /// </summary>
    private void OnCodeRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        CodeFluentParserException parseException = null;

        #region Control Output
        if (_compilationErrorControl != null)
        {
            // BeginInvoke queues the update on the control's thread and returns at once. The
            // delegate builds the whole text first, so a single assignment replaces the previous
            // message.
            _compilationErrorControl.BeginInvoke((MethodInvoker)delegate()
            {
                StringBuilder message = new StringBuilder();

                Exception ex = e.Result as Exception;
                parseException = ex as CodeFluentParserException;
                if (parseException != null)
                {
                    // The first line joins two looked-up strings with the exception's line number
                    // and line position. Each expected symbol then gets its own line, preceded by
                    // a third looked-up string.
                    message.AppendLine(
                       Handler.GetValue<string>(310, Assembly.GetExecutingAssembly())
                       + parseException.LineNumber
                       + Handler.GetValue<string>(3055, Assembly.GetExecutingAssembly()) + parseException.LinePosition);
                    if (parseException.ExpectedSymbols != null)
                    {
                        foreach(string symbol in parseException.ExpectedSymbols)
                        {
                            message.AppendLine(Handler.GetValue<string>(2210, Assembly.GetExecutingAssembly())+ symbol);
                        }
                    }
                }
                else if (ex != null)
                {
                    message.Append(ex.Message);
                }
                _compilationErrorControl.Text = message.ToString();
            });
        }
        #endregion

        #region Editor Output
        if (_syntaxEditorForCompilationError != null)
        {
            // The layer is found under the same looked-up key that the hover handler uses. It is
            // cleared on every completion, so a successful parse removes the previous wave line.
            SpanIndicatorLayer layer = _syntaxEditorForCompilationError.Document.SpanIndicatorLayers[Handler.GetValue<string>(748, Assembly.GetExecutingAssembly())];
            if (layer != null)
                layer.Clear();

            if (e.Result != null)
            {
                parseException = e.Result as CodeFluentParserException;
                if (parseException != null)
                {
                    // Created on the first parse error and left in the document after that, so
                    // later completions reuse it.
                    if (layer == null)
                    {
                        layer = new SpanIndicatorLayer(Handler.GetValue<string>(748, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1675, Assembly.GetExecutingAssembly()));
                        _syntaxEditorForCompilationError.Document.SpanIndicatorLayers.Add(layer);
                    }

                    // The marker offset is LinePosition minus 2, applied to the whole text buffer,
                    // and the marker is added only when that offset lies inside the buffer.
                    // LinePosition 5 marks the one character at offset 3 if the buffer holds more
                    // than 3 characters; LinePosition 1 adds no marker.
                    if ((parseException.LinePosition - 2 >= 0) && _syntaxEditorForCompilationError.Document.GetCoreTextBuffer().Length > (parseException.LinePosition - 2))
                    {
                        WaveLineSpanIndicator indicator = new WaveLineSpanIndicator(Color.Red);
                        // The Tag keeps the exception so the hover handler can rebuild the
                        // expected-symbol tip from it.
                        indicator.Tag = parseException;
                        layer.Add(indicator, parseException.LinePosition - 2, 1);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Adds eleven fixed metadata names. Only the last one passes its own insertion text; the
    /// others insert their name. withColon is passed through, so every insertion text gets the same
    /// prefix.
    /// </summary>
    private void AddMetadataProperties(IntelliPromptMemberList list, bool withColon)
    {
        AddMetadataProperty(list, Handler.GetValue<string>(1057, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(1010, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(950, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(318, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(1979, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(278, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(2835, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(1108, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(526, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(520, Assembly.GetExecutingAssembly()), null, withColon);
        AddMetadataProperty(list, Handler.GetValue<string>(2098, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1969, Assembly.GetExecutingAssembly()), withColon);
    }

    /// <summary>
    /// The shown text is always name. The inserted text is nameWithColon, which defaults to name
    /// and gets a looked-up prefix when withColon is true. The description is the language property
    /// keyed by the same owner string AddAttributes uses, joined with this name.
    /// </summary>
    private void AddMetadataProperty(IntelliPromptMemberList list, string name, string nameWithColon, bool withColon)
    {
        if (nameWithColon == null)
            nameWithColon = name;

        if (withColon)
            nameWithColon = Handler.GetValue<string>(1829, Assembly.GetExecutingAssembly()) + nameWithColon;

        list.Add(new IntelliPromptMemberListItem(name, Handler.GetValue<int>(689, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), name), nameWithColon, null));
    }

    /// <summary>
    /// Lists seven attribute items and is used when no method type is recognized. Each description
    /// is read from the language properties under one owner string; the first two items use the
    /// same lookup strings that GetCurrentMethodType compares to return SetLoad and Load.
    /// </summary>
    private void AddAttributes(IntelliPromptMemberList list)
    {
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(656, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3094, Assembly.GetExecutingAssembly()))));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1020, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1324, Assembly.GetExecutingAssembly()))));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1923, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(730, Assembly.GetExecutingAssembly()))));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(803, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2883, Assembly.GetExecutingAssembly()))));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(860, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2399, Assembly.GetExecutingAssembly()))));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(500, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(888, Assembly.GetExecutingAssembly()))));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1446, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(865, Assembly.GetExecutingAssembly()))));
    }

    /// <summary>
    /// Looks up the language property whose name is owner, a looked-up separator and the second
    /// argument joined together. The second argument only forms part of that key, and the result is
    /// null when no such property exists.
    /// </summary>
    private string GetMetadataDescription(string owner, string defaultValue)
    {
        SyntaxLanguageProperty property = this.Properties[owner + Handler.GetValue<string>(2395, Assembly.GetExecutingAssembly()) + defaultValue];
        return property == null ? null : property.Value;
    }

    /// <summary>
    /// Searches only the pattern groups of the first lexical state and returns the first group
    /// whose token key matches, or null.
    /// </summary>
    private LexicalPatternGroup GetLexicalPatternGroup(string key)
    {
        foreach (LexicalPatternGroup group in ((DynamicLexicalState)this.LexicalStates[0]).LexicalPatternGroups)
        {
            if (group.TokenKey == key)
                return group;
        }
        return null;
    }

    /// <summary>
    /// Fills the list in this order: keyword patterns, the entity's properties sorted by a
    /// looked-up key, then every project entity and enumeration. The keyword group must exist in
    /// the first lexical state, because a null group makes the foreach throw.
    /// </summary>
    private void AddKeywords(IntelliPromptMemberList list)
    {
        LexicalPatternGroup group = GetLexicalPatternGroup(Handler.GetValue<string>(479, Assembly.GetExecutingAssembly()));

        foreach (LexicalPattern keyword in group)
        {
            // A keyword inserts its pattern followed by a space, while a property inserts only its
            // name. Each keyword's description comes from the property keyed by the keyword group
            // key and the pattern.
            list.Add(new IntelliPromptMemberListItem(keyword.Pattern, Handler.GetValue<int>(248, Assembly.GetExecutingAssembly()), GetMetadataDescription(Handler.GetValue<string>(479, Assembly.GetExecutingAssembly()), keyword.Pattern), keyword.Pattern, " "));
        }

        if (_entity != null)
        {
            foreach (Property p in _entity.AllProperties.ToSortedList(Handler.GetValue<string>(2081, Assembly.GetExecutingAssembly())))
            {
                list.Add(new IntelliPromptMemberListItem(p.Name, Handler.GetValue<int>(177, Assembly.GetExecutingAssembly()), GetExpressionType(p.OriginalTypeName), p.Name, ""));
            }
        }

        AddEntities(list);
        AddEnumerations(list);
    }

    /// <summary>
    /// Called when IsAfterImplement or IsAfterEventWith succeeds. It adds the entity's properties,
    /// the header parameters with a prefix, twenty-one fixed items with image index 3 and three
    /// more fixed items. Two further items are added only when IsAfterEventWith finds its marker,
    /// followed by the enumerations and the prefixed metadata properties.
    /// </summary>
    private void AddOperators(SyntaxEditor syntaxEditor, IntelliPromptMemberList list, Pair<string, string>[] parameters)
    {
        if (_entity != null)
        {
            foreach (Property p in _entity.AllProperties.ToSortedList(Handler.GetValue<string>(2081, Assembly.GetExecutingAssembly())))
            {
                list.Add(new IntelliPromptMemberListItem(p.Name, Handler.GetValue<int>(177, Assembly.GetExecutingAssembly()), GetExpressionType(p.OriginalTypeName), p.Name, ""));
            }
        }
        AddParameters(list, parameters, true);

        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2156, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2392, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(119, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2299, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2679, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2602, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2720, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2357, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1086, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(3081, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(247, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(3026, Assembly.GetExecutingAssembly()), 3));

        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1565, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2552, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1191, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(734, Assembly.GetExecutingAssembly()), 3));

        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2984, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1265, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1772, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly()), 3));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2920, Assembly.GetExecutingAssembly()), 3));

        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(298, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(689, Assembly.GetExecutingAssembly())));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(2415, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1793, Assembly.GetExecutingAssembly())));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(691, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(1793, Assembly.GetExecutingAssembly())));

        if (IsAfterEventWith(syntaxEditor))
        {
            list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(3441, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(689, Assembly.GetExecutingAssembly())));
            list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1038, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(689, Assembly.GetExecutingAssembly())));
        }

        AddEnumerations(list);
        AddMetadataProperties(list, true);
    }

    /// <summary>
    /// Adds each project enumeration by its full CLR type name, and adds nothing when there is no
    /// entity or project.
    /// </summary>
    private void AddEnumerations(IntelliPromptMemberList list)
    {
        if (_entity == null || _entity.Project == null)
            return;

        foreach (Enumeration e in _entity.Project.Enumerations.ToSortedList(Handler.GetValue<string>(1267, Assembly.GetExecutingAssembly())))
        {
            list.Add(new IntelliPromptMemberListItem(e.ClrFullTypeName, Handler.GetValue<int>(3, Assembly.GetExecutingAssembly())));
        }
    }

    /// <summary>
    /// Same pattern as AddEnumerations, for project entities, using a different image index.
    /// </summary>
    private void AddEntities(IntelliPromptMemberList list)
    {
        if (_entity == null || _entity.Project == null)
            return;

        foreach (Entity e in _entity.Project.Entities.ToSortedList(Handler.GetValue<string>(1267, Assembly.GetExecutingAssembly())))
        {
            list.Add(new IntelliPromptMemberListItem(e.ClrFullTypeName, Handler.GetValue<int>(2641, Assembly.GetExecutingAssembly())));
        }
    }

    /// <summary>
    /// Fallback list of four fixed items, used when no other completion context applies.
    /// </summary>
    private void AddOperatorsWithoutParameters(IntelliPromptMemberList list)
    {
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(3418, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(689, Assembly.GetExecutingAssembly())));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(298, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(689, Assembly.GetExecutingAssembly())));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(1421, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(689, Assembly.GetExecutingAssembly())));
        list.Add(new IntelliPromptMemberListItem(Handler.GetValue<string>(500, Assembly.GetExecutingAssembly()), Handler.GetValue<int>(689, Assembly.GetExecutingAssembly())));
    }

    /// <summary>
    /// Each pair holds a parameter name in First and an optional type in Second. A missing type is
    /// taken from the entity property with the same name, if there is one. The list shows the name
    /// with a looked-up substring removed, or the full name if that removal leaves nothing, and
    /// inserts the name, prefixed when prefix is true.
    /// </summary>
    private void AddParameters(IntelliPromptMemberList list, Pair<string, string>[] parameters, bool prefix)
    {
        if (parameters == null || parameters.Length == 0)
            return;
        
        foreach (Pair<string, string> p in parameters)
        {
            string type = p.Second;

            if (string.IsNullOrEmpty(type) && _entity != null)
            {
                Property property = _entity.AllProperties[p.First];
                if (property != null)
                {
                    type = GetExpressionType(property.OriginalTypeName);
                }
            }

            string name = p.First;
            if (prefix) name = Handler.GetValue<string>(431, Assembly.GetExecutingAssembly()) + name;
            
            string note = p.First.Replace(Handler.GetValue<string>(1745, Assembly.GetExecutingAssembly()), "");
            if (note.Length == 0)
                note = p.First;
            
            list.Add(new IntelliPromptMemberListItem(note, Handler.GetValue<int>(816, Assembly.GetExecutingAssembly()), type, name, null));
        }
    }

    /// <summary>
    /// An expression that names a project enumeration lists that enumeration's values, with
    /// TypedValue as the description when it is a string. Otherwise the expression is read as
    /// property names joined by a separator character and walked from the edited entity. A
    /// two-segment path moves to the entity its first property refers to, then to the one its
    /// second property refers to, and lists that entity's persistent properties.
    /// </summary>
    private void AddEnumerationValues(IntelliPromptMemberList list, string expression)
    {
        if (string.IsNullOrEmpty(expression))
            return;

        if (_entity == null || _entity.Project == null)
            return;

        Enumeration enumeration = _entity.Project.Enumerations[expression];
        if (enumeration != null)
        {
            foreach (EnumerationValue value in enumeration.Values.ToSortedList(Handler.GetValue<string>(2081, Assembly.GetExecutingAssembly())))
            {
                list.Add(new IntelliPromptMemberListItem(value.Name, Handler.GetValue<int>(3, Assembly.GetExecutingAssembly()), value.TypedValue as string));
            }
            return;
        }

        Entity entity = _entity;
        while (true)
        {
            // Takes the next segment and shortens expression. A negative pos marks the last
            // segment, and the loop ends after this step.
            int pos = expression.IndexOf((char)Handler.GetValue<int>(338, Assembly.GetExecutingAssembly()));
            string name;
            if (pos < 0)
                name = expression;
            else
            {
                name = expression.Substring(0, pos);
                expression = expression.Substring(pos + 1);
            }

            Property property = entity.AllProperties[name];
            // Each segment must name a property that is persistent or refers to a light-weight
            // entity, and it must refer to an entity or a set; otherwise nothing is added.
            if (property == null || (!property.IsPersistent && !(property.ProjectEntity != null && property.ProjectEntity.IsLightWeight)) || (property.ProjectEntity == null && property.ProjectSet == null))
                return;
            
            // A direct entity reference is used first; otherwise the set's item entity becomes the
            // next step.
            entity = property.ProjectEntity;
            if (entity == null)
                entity = property.ProjectSet.ItemEntity;

            if (pos < 0)
                break;
        }

        // Only the persistent properties of the final entity are offered.
        foreach (Property p in entity.AllProperties.ToSortedList(Handler.GetValue<string>(2081, Assembly.GetExecutingAssembly())))
        {
            if (p.IsPersistent)
                list.Add(new IntelliPromptMemberListItem(p.Name, Handler.GetValue<int>(177, Assembly.GetExecutingAssembly()), GetExpressionType(p.OriginalTypeName), p.Name, ""));
        }
    }

    /// <summary>
    /// Rebuilds the member list after each typed key. It applies the sort flag and the image list,
    /// handles the abort key, and leaves an open path list alone. It then finds the replacement
    /// range around the caret, chooses a list from the method type and the header context, and
    /// either shows that list or aborts it.
    /// </summary>
    protected override void OnSyntaxEditorKeyTyped(SyntaxEditor syntaxEditor, KeyTypedEventArgs e)
    {
        IntelliPromptMemberList list = syntaxEditor.IntelliPrompt.MemberList;
        list.Sorted = _sorted;
        if (list.ImageList == null)
            list.ImageList = SyntaxEditor.ReflectionImageList;

        // The key matched here aborts any open list and ends path mode; no list is built for it.
        if (e.KeyData == (Keys)Handler.GetValue<int>(2518, Assembly.GetExecutingAssembly()))
        {
            if (list.Visible)
                list.Abort();
            _insideMetadata = false;
            return;
        }

        // While a path list from an earlier key is still visible, it is left as it is rather than
        // rebuilt.
        if (_insideMetadata && list.Visible)
            return;

        bool backspace = e.KeyData == (Keys)Handler.GetValue<int>(1141, Assembly.GetExecutingAssembly());
        MethodType methodType = GetCurrentMethodType(syntaxEditor);

        IToken token = null;
        // TextRange.Deleted stands for "no range"; in that case Show is called without offsets.
        TextRange tokenTextRange = TextRange.Deleted;
        string tokenKey = null;
        
        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            // At a token boundary, the range comes from the previous token, but only for three
            // token keys; for two of those keys the range starts one character later, leaving the
            // first character outside the replaced text. Inside a token, the whole current token
            // is the range.
            if (s.IsAtTokenStart)
            {
                if (s.Offset > 0)
                {
                    s.GoToPreviousToken();
                    token = s.Token;
                    if (token.Key == Handler.GetValue<string>(3412, Assembly.GetExecutingAssembly()) || token.Key == Handler.GetValue<string>(1381, Assembly.GetExecutingAssembly()) || token.Key == Handler.GetValue<string>(1269, Assembly.GetExecutingAssembly()))
                    {
                        tokenTextRange = token.TextRange;
                        if (token.Key == Handler.GetValue<string>(1381, Assembly.GetExecutingAssembly()) || token.Key == Handler.GetValue<string>(1269, Assembly.GetExecutingAssembly()))
                            tokenTextRange = new TextRange(tokenTextRange.StartOffset + 1, tokenTextRange.EndOffset);
                    }
                }
            }
            else
            {
                s.GoToCurrentTokenStart();
                tokenTextRange = s.Token.TextRange;
            }

            // This is the key of the token the stream ends on; the keyword branch compares it with
            // the key that GetLastToken and InsideFunctionCallDot also check.
            tokenKey = s.Token.Key;
        }

        list.Clear();
        // With no recognized method type, only attribute names are offered.
        if (methodType == MethodType.Undefined)
        {
            AddAttributes(list);
        }
        else
        {
            Pair<string, string>[] parameters;

            // When it returns true, IsAfterAssignment also returns the parameter pairs that the
            // later branches pass to AddParameters and AddOperators.
            if (!IsAfterAssignment(syntaxEditor, out parameters))
            {
                bool insideBetween;

                // Keywords are offered only when InsideBetween finds its start token and at least
                // one of these holds: one of two looked-up characters was typed, backspace was
                // pressed, the nearest token matched the between text, or the current token key
                // differs from the checked key and the caret is not right after a function-call
                // pattern.
                if (InsideBetween(syntaxEditor, out insideBetween) && (e.KeyChar == Handler.GetValue<int>(2002, Assembly.GetExecutingAssembly()) || e.KeyChar == Handler.GetValue<int>(458, Assembly.GetExecutingAssembly()) || backspace || insideBetween || (tokenKey != Handler.GetValue<string>(2529, Assembly.GetExecutingAssembly()) && !InsideFunctionCallDot(syntaxEditor))))
                {
                    AddKeywords(list);
                }
            }
            else if (e.KeyChar == Handler.GetValue<int>(2188, Assembly.GetExecutingAssembly()) || (token != null && token.Key == Handler.GetValue<string>(1381, Assembly.GetExecutingAssembly())))
            {
                // Parameters are listed without prefix after a looked-up typed character, or right
                // after a token with one of the two keys that shorten the range.
                AddParameters(list, parameters, false);
            }
            else if (e.KeyChar == Handler.GetValue<int>(338, Assembly.GetExecutingAssembly()) || _insideMetadata)
            {
                // The path stops just before the typed character, so the separator itself is left
                // out; path mode then stays on until the abort key or an empty list ends it.
                string path = GetNamespacePath(syntaxEditor);
                AddEnumerationValues(list, path);
                _insideMetadata = true;
            }
            else if (!InsideFunctionCall(syntaxEditor))
            {
                // Metadata names are listed without prefix after a looked-up typed character, or
                // after a token with the other key that shortens the range.
                if (e.KeyChar == Handler.GetValue<int>(1460, Assembly.GetExecutingAssembly()) || (token != null && token.Key == Handler.GetValue<string>(1269, Assembly.GetExecutingAssembly())))
                {
                    AddMetadataProperties(list, false);
                }
                else
                {
                    string lastToken = GetLastToken(syntaxEditor);
                    // When the word found by GetLastToken equals a looked-up string, ignoring
                    // case, the entity's persistent views are offered instead.
                    if (string.Compare(lastToken, Handler.GetValue<string>(2712, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (_entity != null && _entity.Project != null)
                        {
                            foreach (GalreTo.Model.View view in _entity.Views.ToSortedList(Handler.GetValue<string>(2081, Assembly.GetExecutingAssembly())))
                            {
                                if (view.IsPersistent)
                                    list.Add(new IntelliPromptMemberListItem(view.Name, Handler.GetValue<int>(800, Assembly.GetExecutingAssembly())));
                            }
                        }
                    }
                    else if (IsAfterImplement(syntaxEditor) || IsAfterEventWith(syntaxEditor))
                    {
                        AddOperators(syntaxEditor, list, parameters);
                    }
                    else
                    {
                        AddOperatorsWithoutParameters(list);
                    }
                }
            }
        }

        // A non-empty list replaces the token range when one was found. An empty list closes any
        // open list and ends path mode.
        if (list.Count > 0)
        {
            if (tokenTextRange.IsDeleted)
                list.Show();
            else
                list.Show(tokenTextRange.StartOffset, tokenTextRange.Length);
        }
        else
        {
            if (list.Visible)
                list.Abort();
            _insideMetadata = false;
        }
    }

    /// <summary>
    /// Steps back one token, and once more if that token has a particular key. It then requires a
    /// token with the key GetCurrentMethodType skips at document start, and returns the text of the
    /// non-whitespace token before it. It returns null when any step runs out of tokens or finds
    /// the wrong key.
    /// </summary>
    private string GetLastToken(SyntaxEditor syntaxEditor)
    {
        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            if (!s.GoToPreviousToken())
                return null;

            if (s.Token.Key == Handler.GetValue<string>(3412, Assembly.GetExecutingAssembly()))
                if (!s.GoToPreviousToken())
                    return null;

            if (s.Token.Key != Handler.GetValue<string>(2529, Assembly.GetExecutingAssembly()))
                return null;

            if (!s.GoToPreviousNonWhitespaceToken())
                return null;

            return s.TokenText;
        }
    }

    /// <summary>
    /// Returns the nearest non-whitespace token before the caret, or null at the start of the
    /// document.
    /// </summary>
    private IToken GetLastNonWhitespaceToken(SyntaxEditor syntaxEditor)
    {
        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            if (!s.GoToPreviousNonWhitespaceToken())
                return null;

            return s.Token;
        }
    }

    /// <summary>
    /// True when any non-whitespace token between the caret and the document start has a given
    /// text, ignoring case; the scan is not limited to the current statement. IsAfterEventWith and
    /// InsideFunctionCall use the same scan with other strings.
    /// </summary>
    private bool IsAfterImplement(SyntaxEditor syntaxEditor)
    {
        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            if (!s.GoToPreviousNonWhitespaceToken())
                return false;

            while (true)
            {
                if (string.Compare(s.TokenText, Handler.GetValue<string>(1761, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    break;
                if (!s.GoToPreviousNonWhitespaceToken())
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Same backward scan as IsAfterImplement with a different marker; IsAfterAssignment also
    /// treats both markers as header words.
    /// </summary>
    private bool IsAfterEventWith(SyntaxEditor syntaxEditor)
    {
        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            if (!s.GoToPreviousNonWhitespaceToken())
                return false;

            while (true)
            {
                if (string.Compare(s.TokenText, Handler.GetValue<string>(2663, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    break;
                if (!s.GoToPreviousNonWhitespaceToken())
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Walks left from the character before the caret over letters, digits and the separator
    /// character, then returns that run without its last character, which is the character just
    /// typed. For a run at offsets 4 to 9 with the caret at 10, start stops at 3 and the result
    /// covers offsets 4 to 8, a length of 10 - 3 - 2 = 5.
    /// </summary>
    private string GetNamespacePath(SyntaxEditor syntaxEditor)
    {
        StringBuilder buffer = syntaxEditor.Document.GetCoreTextBuffer();

        int start = syntaxEditor.Caret.Offset - 1;

        // The clamp stops the first test from reading index -1 when the caret is at offset 0.
        if (start < 0)
            start = 0;

        while (start >= 0)
        {
            if (!(buffer[start] == Handler.GetValue<int>(338, Assembly.GetExecutingAssembly()) || char.IsLetterOrDigit(buffer[start])))
                break;

            start--;
        }

        return buffer.ToString(start + 1, Math.Max(0, syntaxEditor.Caret.Offset - start - 2));
    }

    /// <summary>
    /// Checks the three tokens before the caret. The nearest must have one key and the next
    /// another, and the third must carry the keyword group key used by AddKeywords. Running out of
    /// tokens after either of the first two matches counts as true.
    /// </summary>
    private bool InsideFunctionCallDot(SyntaxEditor syntaxEditor)
    {
        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            if (!s.GoToPreviousToken())
                return false;

            if (s.Token.Key != Handler.GetValue<string>(3412, Assembly.GetExecutingAssembly()))
                return false;

            if (!s.GoToPreviousToken())
                return true;

            if (s.Token.Key != Handler.GetValue<string>(2529, Assembly.GetExecutingAssembly()))
                return false;

            if (!s.GoToPreviousToken())
                return true;

            if (s.Token.Key == Handler.GetValue<string>(479, Assembly.GetExecutingAssembly()))
                return true;

            return false;
        }
    }

    /// <summary>
    /// True when the looked-up text appears anywhere before the caret. AddAttributes uses the same
    /// string as a description key, and IsAfterAssignment uses it as one of its header words.
    /// </summary>
    private bool InsideFunctionCall(SyntaxEditor syntaxEditor)
    {
        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            if (!s.GoToPreviousNonWhitespaceToken())
                return false;

            while (true)
            {
                if (string.Compare(s.TokenText, Handler.GetValue<string>(888, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    break;

                if (!s.GoToPreviousNonWhitespaceToken())
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Walks back from the caret until it reaches a token with the start key and returns true. It
    /// returns false if a token with the end key, or the document start, comes first. The out flag
    /// only tells whether the nearest non-whitespace token's text equals a looked-up string, and it
    /// is set even when the method returns false.
    /// </summary>
    private bool InsideBetween(SyntaxEditor syntaxEditor, out bool insideBetween)
    {
        insideBetween = false;

        using (TextStream s = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
        {
            if (!s.GoToPreviousNonWhitespaceToken())
                return false;

            insideBetween = s.TokenText == Handler.GetValue<string>(2311, Assembly.GetExecutingAssembly());

            while (s.Token.Key != Handler.GetValue<string>(1516, Assembly.GetExecutingAssembly()))
            {
                if (s.Token.Key == Handler.GetValue<string>(1113, Assembly.GetExecutingAssembly()))
                    return false;
                if (!s.GoToPreviousNonWhitespaceToken())
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Scans the header from the document start up to the first token with the end key, the same
    /// key InsideBetween stops at. Header words set equals, but equals decides the result only when
    /// the document ends before that token; once the token is found, the result is true. It then
    /// walks back to the nearest start-key token and splits the text between the two tokens into
    /// parameter pairs.
    /// </summary>
    private bool IsAfterAssignment(SyntaxEditor syntaxEditor, out Pair<string, string>[] parameters)
    {
        parameters = null;

        using (TextStream s = syntaxEditor.Document.GetTextStream(0))
        {
            if (!s.GoToNextNonWhitespaceToken())
                return false;

            bool equals = false;
            
            // get header
            while (s.Token.Key != Handler.GetValue<string>(1113, Assembly.GetExecutingAssembly()))
            {
                if (string.Compare(s.TokenText, Handler.GetValue<string>(1761, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    equals = true;

                if (string.Compare(s.TokenText, Handler.GetValue<string>(2663, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    equals = true;

                if (string.Compare(s.TokenText, Handler.GetValue<string>(2712, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    equals = true;

                // The fourth header word counts only when the current method type differs from a
                // looked-up value; GetCurrentMethodType is evaluated again for each header token.
                if ((int)GetCurrentMethodType(syntaxEditor) != Handler.GetValue<int>(270, Assembly.GetExecutingAssembly()) && string.Compare(s.TokenText, Handler.GetValue<string>(888, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    equals = true;

                if (!s.GoToNextNonWhitespaceToken())
                {
                    if (equals)
                        return true;
                    return false;
                }
            }

            // parse parameters type
            int endEqualsOffset = s.Offset;
            while (s.Token.Key != Handler.GetValue<string>(1516, Assembly.GetExecutingAssembly()))
            {
                // If the document start is reached without finding a start token, the method
                // returns true with parameters still null.
                if (!s.GoToPreviousNonWhitespaceToken())
                    return true;

                // Side effect: tokens with this key in the parameter area get a named custom
                // highlighting style as the walk passes over them.
                if (s.Token.Key == Handler.GetValue<string>(3412, Assembly.GetExecutingAssembly()))
                    ((DynamicToken)s.Token).CustomHighlightingStyle = this.HighlightingStyles[Handler.GetValue<string>(1733, Assembly.GetExecutingAssembly())];
            }

            List<Pair<string, string>> result = new List<Pair<string, string>>();

            // Takes the text strictly between the start token and the end token. A start token at
            // offset 10 and an end token at 20 give the nine characters at offsets 11 to 19.
            string text = syntaxEditor.Document.GetSubstring(s.Offset + 1, endEqualsOffset - s.Offset - 1);

            // When the text begins and ends with the two looked-up strings, exactly one character
            // is removed from each end.
            if (text.StartsWith(Handler.GetValue<string>(141, Assembly.GetExecutingAssembly())) && text.EndsWith(Handler.GetValue<string>(2090, Assembly.GetExecutingAssembly())))
                text = text.Substring(1, text.Length - 2);

            foreach (string t in text.Split(new char[] { (char)Handler.GetValue<int>(2002, Assembly.GetExecutingAssembly()) }, StringSplitOptions.RemoveEmptyEntries))
            {
                string parameter = t.Trim();
                if (parameter.Length == 0)
                    continue;

                // Within a piece, the first word is the type and the second is the name, so "int
                // count" becomes name "count" with type "int". Further words are ignored, and a
                // single word gives a name with no type.
                string[] parts = parameter.Split(new char[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 1)
                {
                    result.Add(new Pair<string, string>(parts[1], parts[0]));
                }
                else if (parts.Length > 0)
                {
                    result.Add(new Pair<string, string>(parts[0], null));
                }
            }

            parameters = result.ToArray();
            return true;
        }
    }

    /// <summary>
    /// Reads the first token of the document, moving past it to the next non-whitespace,
    /// non-comment token when it has a given key. When that token carries the method key, two texts
    /// map to Load and SetLoad, ignoring case. Any other text goes to ConvertUtilities.ChangeType
    /// with Undefined passed as the default.
    /// </summary>
    private MethodType GetCurrentMethodType(SyntaxEditor syntaxEditor)
    {
        MethodType methodType = MethodType.Undefined;

        using (TextStream s = syntaxEditor.Document.GetTextStream(0))
        {
            if (s.Token.Key == Handler.GetValue<string>(2529, Assembly.GetExecutingAssembly()))
                s.GoToNextNonWhitespaceOrCommentToken();

            if (s.Token.Key == Handler.GetValue<string>(2283, Assembly.GetExecutingAssembly()))
            {
                if (string.Compare(s.TokenText, Handler.GetValue<string>(1324, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    return MethodType.Load;
                if (string.Compare(s.TokenText, Handler.GetValue<string>(3094, Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
                    return MethodType.SetLoad;

                return ConvertUtilities.ChangeType<MethodType>(s.TokenText, MethodType.Undefined);
            }
        }

        return methodType;
    }

    /// <summary>
    /// Copies the token's span out of the core text buffer.
    /// </summary>
    private string GetToken(SyntaxEditor syntaxEditor, IToken token)
    {
        StringBuilder buffer = syntaxEditor.Document.GetCoreTextBuffer();
        return buffer.ToString(token.StartOffset, token.Length);
    }

    /// <summary>
    /// Hover tips come from two sources, tried in order: the parse error marker first, then a
    /// property path under the mouse. Nothing is shown when there is no edited entity.
    /// </summary>
    protected override void OnSyntaxEditorViewMouseHover(SyntaxEditor syntaxEditor, EditorViewMouseEventArgs e)
    {
        base.OnSyntaxEditorViewMouseHover(syntaxEditor, e);

        if (_entity == null)
            return;

        // Only the first indicator of the error layer is checked. The layer belongs to the error
        // editor, which can be a different control from the one being hovered.
        SpanIndicatorLayer layer = _syntaxEditorForCompilationError == null ? null : _syntaxEditorForCompilationError.Document.SpanIndicatorLayers[Handler.GetValue<string>(748, Assembly.GetExecutingAssembly())];
        if (layer != null && layer.Count > 0)
        {
            WaveLineSpanIndicator indicator = layer[0] as WaveLineSpanIndicator;
            if (indicator != null && e.HitTestResult.Token != null)
            {
                // The hovered token must contain the whole marked range.
                if (e.HitTestResult.Token.TextRange.Contains(indicator.TextRange))
                {
                    CodeFluentParserException details = indicator.Tag as CodeFluentParserException;
                    if (details != null)
                    {
                        if (details.ExpectedSymbols != null && details.ExpectedSymbols.Length > 0)
                        {
                            // The tip is a looked-up opening, one extra character only when more
                            // than one symbol is expected, another looked-up part, then the
                            // symbols joined by a separator. An exception without expected symbols
                            // shows its message instead.
                            StringBuilder tip = new StringBuilder(Handler.GetValue<string>(2493, Assembly.GetExecutingAssembly()));
                            if (details.ExpectedSymbols.Length > 1)
                                tip.Append((char)Handler.GetValue<int>(1071, Assembly.GetExecutingAssembly()));
                            tip.Append(Handler.GetValue<string>(3236, Assembly.GetExecutingAssembly()));
                            for (int i = 0; i < details.ExpectedSymbols.Length; i++)
                            {
                                if (i > 0)
                                    tip.Append(Handler.GetValue<string>(2564, Assembly.GetExecutingAssembly()));
                                tip.Append(details.ExpectedSymbols[i]);
                            }
                            e.ToolTipText = tip.ToString();
                        }
                        else
                        {
                            e.ToolTipText = details.Message;
                        }
                        return;
                    }
                }
            }
        }

        // For a token with this key, the path is extended to the left. Each preceding joining
        // token with the looked-up text, when it is itself preceded by a token with the same key,
        // is prepended, so three such tokens with two joins become one path string.
        if (e.HitTestResult.Token != null && e.HitTestResult.Token.Key == Handler.GetValue<string>(3412, Assembly.GetExecutingAssembly()))
        {
            string tok = GetToken(syntaxEditor, e.HitTestResult.Token);

            using (TokenStream s = syntaxEditor.Document.GetTokenStream(e.HitTestResult.Token))
            {
                // Reading in reverse starts only when a token exists before the hovered one.
                if (s.Position > 0)
                {
                    while (true)
                    {
                        IToken t = s.ReadReverse();
                        if (t.Key != Handler.GetValue<string>(2147, Assembly.GetExecutingAssembly()))
                            break;
                        if (GetToken(syntaxEditor, t) != Handler.GetValue<string>(2581, Assembly.GetExecutingAssembly()))
                            break;

                        t = s.ReadReverse();
                        if (t.Key != Handler.GetValue<string>(3412, Assembly.GetExecutingAssembly()))
                            break;
                        tok = GetToken(syntaxEditor, t) + Handler.GetValue<string>(2581, Assembly.GetExecutingAssembly()) + tok;
                    }
                }
            }

            if (!string.IsNullOrEmpty(tok))
            {
                Entity entity = _entity;
                Property property;
                // Walks the path from the edited entity in the same way as AddEnumerationValues,
                // but every segment must be a persistent property, and nothing is shown as soon as
                // one is not.
                while (true)
                {
                    int pos = tok.IndexOf((char)Handler.GetValue<int>(338, Assembly.GetExecutingAssembly()));
                    string name;
                    if (pos < 0)
                        name = tok;
                    else
                    {
                        name = tok.Substring(0, pos);
                        tok = tok.Substring(pos + 1);
                    }

                    property = entity.AllProperties[name];
                    if (property == null || !property.IsPersistent)
                        return;

                    if (pos < 0)
                        break;

                    // A segment that refers to neither an entity nor a set leaves the next lookup
                    // on the current entity.
                    if (property.ProjectEntity != null)
                        entity = property.ProjectEntity;
                    else if (property.ProjectSet != null)
                        entity = property.ProjectSet.ItemEntity;
                }

                // The last property shows its full CLR type name when it refers to an entity or a
                // set. Otherwise it shows its original type name, with the namespace filled in by
                // GetExpressionType.
                if (property.ProjectSet != null || property.ProjectEntity != null)
                    e.ToolTipText = property.ClrFullTypeName;
                else
                    e.ToolTipText = GetExpressionType(property.OriginalTypeName);
            }
        }
    }
}
