/*
 * Supplies a SyntaxEditor dynamic language for query text that belongs to a GalreTo entity. It
 * parses the text in the background to mark errors, and it builds IntelliPrompt member lists and
 * hover tooltips from the token stream and the entity's project model. Text edits go from
 * OnDocumentTextChanged through ParseAsync to a BackgroundWorker. The worker's completion writes
 * the error to ErrorControl and puts a wave line in a named span indicator layer, which the hover
 * handler later reads back. Key presses go through OnSyntaxEditorKeyTyped, which uses several
 * token scans to classify the caret position and then fills the list from the entity, the
 * project's entities and enumerations, and the declared parameters.
 */
using System;
using System.Collections.Generic;

internal class CfqlSyntaxLanguage : ActiproSoftware.SyntaxEditor.Addons.Dynamic.DynamicSyntaxLanguage
{
	/// <summary>
	/// Single worker shared by every parse request; while it is busy, new requests are dropped
	/// rather than queued.
	/// </summary>
	private System.ComponentModel.BackgroundWorker _parseWorker;

	/// <summary>
	/// Set once a path member list has been shown. While it stays true and the list is visible,
	/// later keystrokes leave the list alone so it can keep filtering. It is cleared by the abort
	/// key or when a rebuilt list comes out empty.
	/// </summary>
	private bool _isCompletingPath;

	/// <summary>
	/// Model entity that completion, type formatting and hover resolution work against; when it is
	/// null, most entity-based lists are skipped.
	/// </summary>
	private GalreTo.Model.Entity _entity;

	/// <summary>
	/// Receives the parse error text; it is written through BeginInvoke so the update runs on the
	/// control's thread.
	/// </summary>
	private System.Windows.Forms.Control _errorControl;

	private ActiproSoftware.SyntaxEditor.SyntaxEditor _editor;

	/// <summary>
	/// Copied onto the member list's Sorted flag on every keystroke, so a change takes effect on
	/// the next key press.
	/// </summary>
	private bool _sortMemberList;

	/// <summary>
	/// The embedded resource name is built from the executing assembly's simple name, so renaming
	/// the assembly changes the resource that the base constructor looks for.
	/// </summary>
	private static string LanguageDefinitionResourceName = string.Concat(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, ".Resources.ActiPro.CFQL.xml");

	public GalreTo.Model.Entity Entity
	{
		get
		{
			return _entity;
		}
		set
		{
			_entity = value;
		}
	}

	public System.Windows.Forms.Control ErrorControl
	{
		get
		{
			return _errorControl;
		}
		set
		{
			_errorControl = value;
		}
	}

	public ActiproSoftware.SyntaxEditor.SyntaxEditor Editor
	{
		get
		{
			return _editor;
		}
		set
		{
			_editor = value;
		}
	}

	public bool SortMemberList
	{
		get
		{
			return _sortMemberList;
		}
		set
		{
			_sortMemberList = value;
		}
	}

	/// <summary>
	/// These three overrides report IntelliPrompt quick info, member list and parameter info
	/// support to the base language.
	/// </summary>
	public override bool IntelliPromptQuickInfoSupported => true;

	public override bool IntelliPromptMemberListSupported => true;

	public override bool IntelliPromptParameterInfoSupported => true;

	/// <summary>
	/// Chains to the entity constructor with a null entity; Entity can be assigned later through
	/// the property.
	/// </summary>
	public CfqlSyntaxLanguage()
		: this(null)
	{
	}

	/// <summary>
	/// The base constructor loads the lexical definition from the embedded resource. Both worker
	/// handlers are attached here once, so every later ParseAsync call reuses the same worker.
	/// </summary>
	public CfqlSyntaxLanguage(GalreTo.Model.Entity entity)
		: base(System.Reflection.Assembly.GetExecutingAssembly(), LanguageDefinitionResourceName, 0)
	{
		Entity = entity;
		_parseWorker = new System.ComponentModel.BackgroundWorker();
		_parseWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(OnParseCompleted);
		_parseWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(OnParseDoWork);
	}

	/// <summary>
	/// Packs the entity and the text into a Pair, which is the argument type that OnParseDoWork
	/// casts back.
	/// </summary>
	public void ParseAsync(GalreTo.Model.Entity entity, string text)
	{
		// If a parse is still running, this text is not parsed, and the displayed result reflects
		// the last parse that ran.
		if (!_parseWorker.IsBusy)
		{
			StartParsing(new GalreTo.Runtime.Utilities.Pair<GalreTo.Model.Entity, string>(entity, text));
		}
	}

	/// <summary>
	/// Substitutes the project's default namespace for format placeholders in a type name. For
	/// example, "{0}.Customer" with namespace "Sales" gives "Sales.Customer". A null name or a
	/// missing entity or project returns the input unchanged.
	/// </summary>
	private string FormatTypeName(string typeName)
	{
		if (typeName == null || Entity == null || Entity.Project == null)
		{
			return typeName;
		}
		try
		{
			return string.Format(typeName, Entity.Project.DefaultNamespace);
		}
		catch
		{
			// string.Format throws on malformed braces; in that case the raw type name is shown
			// instead.
			return typeName;
		}
	}

	/// <summary>
	/// Repeats the busy check because RunWorkerAsync throws if the worker is already running.
	/// </summary>
	private void StartParsing(object argument)
	{
		if (!_parseWorker.IsBusy)
		{
			_parseWorker.RunWorkerAsync(argument);
		}
	}

	/// <summary>
	/// Parsing starts only when there is an entity, somewhere to report the result (ErrorControl or
	/// Editor), and non-empty text. Clearing the document therefore does not start a parse, and the
	/// previous error display stays.
	/// </summary>
	protected override void OnDocumentTextChanged(ActiproSoftware.SyntaxEditor.Document document, ActiproSoftware.SyntaxEditor.DocumentModificationEventArgs e)
	{
		if (Entity != null && (ErrorControl != null || Editor != null) && !string.IsNullOrEmpty(e.Document.Text))
		{
			ParseAsync(Entity, e.Document.Text);
		}
	}

	/// <summary>
	/// Runs on the worker thread. Success leaves Result null and failure stores the exception, so
	/// the completion handler tells the outcomes apart by Result alone.
	/// </summary>
	private void OnParseDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
	{
		GalreTo.Runtime.Utilities.Pair<GalreTo.Model.Entity, string> pair = (GalreTo.Runtime.Utilities.Pair<GalreTo.Model.Entity, string>)e.Argument;
		try
		{
			GalreTo.Model.Code.Body.ParseText(pair.First, pair.Second);
		}
		catch (System.Exception result)
		{
			// Any exception is captured instead of rethrown, so RunWorkerCompleted's own Error
			// property stays null and only Result carries the failure.
			e.Result = result;
			return;
		}
		e.Result = null;
	}

	/// <summary>
	/// Converts the parse outcome into text for ErrorControl and a single wave-line marker in the
	/// editor. A successful parse clears both: the text becomes empty and the layer is cleared.
	/// </summary>
	private void OnParseCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
	{
		if (ErrorControl != null)
		{
			// CrossAppDomainDelegate is used here only as a parameterless delegate type that
			// BeginInvoke can take.
			ErrorControl.BeginInvoke((System.CrossAppDomainDelegate)delegate
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				System.Exception ex = e.Result as System.Exception;
				GalreTo.Model.Parsing.CodeFluentParserException parserException = ex as GalreTo.Model.Parsing.CodeFluentParserException;
				if (parserException != null)
				{
					// Parser exceptions are reported by line number and line position, followed by
					// one line for each expected symbol; any other exception is reported by its
					// message.
					stringBuilder.AppendLine(SytaRa.License.Handler.GetValue<string>(1933, System.Reflection.Assembly.GetExecutingAssembly()) + parserException.LineNumber + SytaRa.License.Handler.GetValue<string>(1996, System.Reflection.Assembly.GetExecutingAssembly()) + parserException.LinePosition);
					if (parserException.ExpectedSymbols != null)
					{
						string[] expectedSymbols = parserException.ExpectedSymbols;
						foreach (string value in expectedSymbols)
						{
							stringBuilder.AppendLine(SytaRa.License.Handler.GetValue<string>(2086, System.Reflection.Assembly.GetExecutingAssembly()) + value);
						}
					}
				}
				else if (ex != null)
				{
					stringBuilder.Append(ex.Message);
				}
				ErrorControl.Text = stringBuilder.ToString();
			});
		}
		if (Editor != null)
		{
			// The layer is looked up by a fixed key, which the hover handler also uses to find the
			// marker.
			ActiproSoftware.SyntaxEditor.SpanIndicatorLayer spanIndicatorLayer = Editor.Document.SpanIndicatorLayers[SytaRa.License.Handler.GetValue<string>(2017, System.Reflection.Assembly.GetExecutingAssembly())];
			if (spanIndicatorLayer != null)
			{
				// Previous markers are removed before the new result is applied, so at most one
				// marker from this handler is in the layer after each parse.
				spanIndicatorLayer.Clear();
			}
			if (e.Result != null)
			{
				GalreTo.Model.Parsing.CodeFluentParserException codeFluentParserException = e.Result as GalreTo.Model.Parsing.CodeFluentParserException;
				if (codeFluentParserException != null)
				{
					// The layer is created only when there is a parser error to show, which is why
					// the lookup above can return null.
					if (spanIndicatorLayer == null)
					{
						spanIndicatorLayer = new ActiproSoftware.SyntaxEditor.SpanIndicatorLayer(SytaRa.License.Handler.GetValue<string>(2017, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2576, System.Reflection.Assembly.GetExecutingAssembly()));
						Editor.Document.SpanIndicatorLayers.Add(spanIndicatorLayer);
					}
					// The marker offset is LinePosition minus 2 into the whole buffer. For
					// example, LinePosition 5 marks one character at offset 3. Positions that fall
					// before the start of the buffer or past its end produce no marker.
					if (codeFluentParserException.LinePosition - 2 >= 0 && Editor.Document.GetCoreTextBuffer().Length > codeFluentParserException.LinePosition - 2)
					{
						ActiproSoftware.SyntaxEditor.WaveLineSpanIndicator waveLineSpanIndicator = new ActiproSoftware.SyntaxEditor.WaveLineSpanIndicator(System.Drawing.Color.Red);
						waveLineSpanIndicator.Tag = codeFluentParserException;
						// The exception is kept on the indicator's Tag so the hover handler can
						// build its tooltip from it.
						spanIndicatorLayer.Add(waveLineSpanIndicator, codeFluentParserException.LinePosition - 2, 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds a fixed set of function entries. Only the last entry has insert text that differs from
	/// its displayed name.
	/// </summary>
	private void AddFunctions(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList, bool prefixed)
	{
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(2364, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(2839, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(2827, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(1280, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(660, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(423, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(1540, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(114, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(2761, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(3082, System.Reflection.Assembly.GetExecutingAssembly()), null, prefixed);
		AddFunction(memberList, SytaRa.License.Handler.GetValue<string>(2102, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(2631, System.Reflection.Assembly.GetExecutingAssembly()), prefixed);
	}

	/// <summary>
	/// Builds one function entry. When insertText is null it defaults to the name, and when
	/// prefixed is true the handler's prefix is added in front, so callers in different contexts
	/// can share one list.
	/// </summary>
	private void AddFunction(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList, string name, string insertText, bool prefixed)
	{
		if (insertText == null)
		{
			insertText = name;
		}
		if (prefixed)
		{
			insertText = SytaRa.License.Handler.GetValue<string>(1204, System.Reflection.Assembly.GetExecutingAssembly()) + insertText;
		}
		// The description comes from the language definition's properties, under the same group
		// used for method-type descriptions.
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(name, SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), name), insertText, null));
	}

	/// <summary>
	/// Offered when the document's first tokens do not resolve to a method type. Each entry's
	/// description is read from the language properties; two of the description keys are the same
	/// words that GetMethodType maps to Load and SetLoad.
	/// </summary>
	private void AddMethodTypes(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList)
	{
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(1308, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1689, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(3230, System.Reflection.Assembly.GetExecutingAssembly()))));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(93, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1689, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(2780, System.Reflection.Assembly.GetExecutingAssembly()))));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(3325, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1689, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(1220, System.Reflection.Assembly.GetExecutingAssembly()))));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(614, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1689, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(1809, System.Reflection.Assembly.GetExecutingAssembly()))));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2100, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1689, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(832, System.Reflection.Assembly.GetExecutingAssembly()))));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2320, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1689, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(1101, System.Reflection.Assembly.GetExecutingAssembly()))));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(959, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(1689, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(69, System.Reflection.Assembly.GetExecutingAssembly()))));
	}

	/// <summary>
	/// Property keys are formed as group + separator + name. A missing property gives null, which
	/// the member list items accept as "no description".
	/// </summary>
	private string GetLanguageProperty(string group, string name)
	{
		ActiproSoftware.SyntaxEditor.SyntaxLanguageProperty syntaxLanguageProperty = base.Properties[group + SytaRa.License.Handler.GetValue<string>(1737, System.Reflection.Assembly.GetExecutingAssembly()) + name];
		if (syntaxLanguageProperty == null)
		{
			return null;
		}
		return syntaxLanguageProperty.Value;
	}

	/// <summary>
	/// Searches only the first lexical state's pattern groups and returns the first group with a
	/// matching token key, or null if none matches.
	/// </summary>
	private ActiproSoftware.SyntaxEditor.Addons.Dynamic.LexicalPatternGroup FindPatternGroup(string tokenKey)
	{
		foreach (ActiproSoftware.SyntaxEditor.Addons.Dynamic.LexicalPatternGroup item in ((ActiproSoftware.SyntaxEditor.Addons.Dynamic.DynamicLexicalState)base.LexicalStates[0]).LexicalPatternGroups)
		{
			if (item.TokenKey == tokenKey)
			{
				return item;
			}
		}
		return null;
	}

	private void AddKeywordsAndTypes(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList)
	{
		ActiproSoftware.SyntaxEditor.Addons.Dynamic.LexicalPatternGroup lexicalPatternGroup = FindPatternGroup(SytaRa.License.Handler.GetValue<string>(968, System.Reflection.Assembly.GetExecutingAssembly()));
		// Each pattern in the keyword group becomes an item that inserts the pattern text followed
		// by a space.
		foreach (ActiproSoftware.SyntaxEditor.Addons.Dynamic.LexicalPattern item in lexicalPatternGroup)
		{
			memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(item.Pattern, SytaRa.License.Handler.GetValue<int>(649, System.Reflection.Assembly.GetExecutingAssembly()), GetLanguageProperty(SytaRa.License.Handler.GetValue<string>(968, System.Reflection.Assembly.GetExecutingAssembly()), item.Pattern), item.Pattern, " "));
		}
		// Entity properties are listed sorted, with their formatted original type as the
		// description.
		if (Entity != null)
		{
			foreach (GalreTo.Model.Property entityProperty in (System.Collections.ObjectModel.Collection<GalreTo.Model.Property>)((GalreTo.Runtime.Utilities.SortableBindingList<GalreTo.Model.Property>)Entity.AllProperties).ToSortedList(SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly())))
			{
				memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(entityProperty.Name, SytaRa.License.Handler.GetValue<int>(1754, System.Reflection.Assembly.GetExecutingAssembly()), FormatTypeName(entityProperty.OriginalTypeName), entityProperty.Name, ""));
			}
		}
		AddEntities(memberList);
		AddEnumerations(memberList);
	}

	/// <summary>
	/// Fills the list used inside the two clause contexts: entity properties, prefixed parameters,
	/// a fixed series of words, enumerations and prefixed functions. Two more entries are added
	/// only when an order-by context is detected.
	/// </summary>
	private void AddClauseMembers(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor, ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList, GalreTo.Runtime.Utilities.Pair<string, string>[] parameters)
	{
		if (Entity != null)
		{
			foreach (GalreTo.Model.Property item in (System.Collections.ObjectModel.Collection<GalreTo.Model.Property>)((GalreTo.Runtime.Utilities.SortableBindingList<GalreTo.Model.Property>)Entity.AllProperties).ToSortedList(SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly())))
			{
				memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(item.Name, SytaRa.License.Handler.GetValue<int>(1754, System.Reflection.Assembly.GetExecutingAssembly()), FormatTypeName(item.OriginalTypeName), item.Name, ""));
			}
		}
		// Parameters are prefixed here because, in a clause, they are chosen without the parameter
		// trigger character having been typed.
		AddParameters(memberList, parameters, true);
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(1722, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(3334, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(3244, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(432, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(3010, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(1897, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2752, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(235, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2943, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(398, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(3351, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(973, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2888, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2765, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(3329, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(1629, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2869, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2166, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(111, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(1758, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(1989, System.Reflection.Assembly.GetExecutingAssembly()), 3));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2769, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly())));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2614, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(485, System.Reflection.Assembly.GetExecutingAssembly())));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2660, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(485, System.Reflection.Assembly.GetExecutingAssembly())));
		// IsInOrderByClause is true whenever its word appears anywhere before the caret, so these
		// two entries also appear in later clauses.
		if (IsInOrderByClause(syntaxEditor))
		{
			memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(3379, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly())));
			memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2358, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly())));
		}
		AddEnumerations(memberList);
		AddFunctions(memberList, prefixed: true);
	}

	/// <summary>
	/// Lists the project's enumerations by full CLR type name; nothing is added without an entity
	/// and project.
	/// </summary>
	private void AddEnumerations(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList)
	{
		if (Entity == null || Entity.Project == null)
		{
			return;
		}
		foreach (GalreTo.Model.Enumeration item in (System.Collections.ObjectModel.Collection<GalreTo.Model.Enumeration>)((GalreTo.Runtime.Utilities.SortableBindingList<GalreTo.Model.Enumeration>)Entity.Project.Enumerations).ToSortedList(SytaRa.License.Handler.GetValue<string>(1240, System.Reflection.Assembly.GetExecutingAssembly())))
		{
			memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(item.ClrFullTypeName, SytaRa.License.Handler.GetValue<int>(1622, System.Reflection.Assembly.GetExecutingAssembly())));
		}
	}

	/// <summary>
	/// Same as AddEnumerations but for the project's entities, with a different image index.
	/// </summary>
	private void AddEntities(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList)
	{
		if (Entity == null || Entity.Project == null)
		{
			return;
		}
		foreach (GalreTo.Model.Entity item in (System.Collections.ObjectModel.Collection<GalreTo.Model.Entity>)((GalreTo.Runtime.Utilities.SortableBindingList<GalreTo.Model.Entity>)Entity.Project.Entities).ToSortedList(SytaRa.License.Handler.GetValue<string>(1240, System.Reflection.Assembly.GetExecutingAssembly())))
		{
			memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(item.ClrFullTypeName, SytaRa.License.Handler.GetValue<int>(1002, System.Reflection.Assembly.GetExecutingAssembly())));
		}
	}

	/// <summary>
	/// Fallback list used when the caret is in neither of the clause contexts that IsInWhereClause
	/// and IsInOrderByClause detect.
	/// </summary>
	private void AddClauseKeywords(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList)
	{
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2064, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly())));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2769, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly())));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2244, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly())));
		memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(SytaRa.License.Handler.GetValue<string>(2320, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<int>(2120, System.Reflection.Assembly.GetExecutingAssembly())));
	}

	/// <summary>
	/// Adds one entry per declared parameter. The parameters array may be null, because
	/// TryGetParameters can return true without filling it.
	/// </summary>
	private void AddParameters(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList, GalreTo.Runtime.Utilities.Pair<string, string>[] parameters, bool prefixed)
	{
		if (parameters == null || parameters.Length == 0)
		{
			return;
		}
		GalreTo.Runtime.Utilities.Pair<string, string>[] array = parameters;
		foreach (GalreTo.Runtime.Utilities.Pair<string, string> pair in array)
		{
			// Pair.Second holds the declared type. When no type was declared, the description
			// falls back to the type of an entity property with the same name as the parameter.
			string text = pair.Second;
			if (string.IsNullOrEmpty(text) && Entity != null)
			{
				GalreTo.Model.Property property = Entity.AllProperties[pair.First];
				if (property != null)
				{
					text = FormatTypeName(property.OriginalTypeName);
				}
			}
			// The insert text keeps the full name, while the displayed name has a handler-supplied
			// substring removed.
			string autoCompleteText = pair.First;
			if (prefixed)
			{
				autoCompleteText = SytaRa.License.Handler.GetValue<string>(2092, System.Reflection.Assembly.GetExecutingAssembly()) + autoCompleteText;
			}
			// If removing that substring leaves nothing, the full name is shown so the entry is
			// never blank.
			string shownName = pair.First.Replace(SytaRa.License.Handler.GetValue<string>(1657, System.Reflection.Assembly.GetExecutingAssembly()), "");
			if (shownName.Length == 0)
			{
				shownName = pair.First;
			}
			memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(shownName, SytaRa.License.Handler.GetValue<int>(3049, System.Reflection.Assembly.GetExecutingAssembly()), text, autoCompleteText, null));
		}
	}

	/// <summary>
	/// Lists the members reachable through a path. An enumeration whose key matches the whole path
	/// gives its values. Otherwise the path is split on the separator character and followed
	/// property by property from Entity, and the persistent properties of the entity reached at the
	/// last segment are listed.
	/// </summary>
	private void AddPathMembers(ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList, string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return;
		}
		if (Entity == null || Entity.Project == null)
		{
			return;
		}
		// Enumerations are tried first, so a path that matches an enumeration key is never treated
		// as a property path.
		GalreTo.Model.Enumeration enumeration = Entity.Project.Enumerations[path];
		if (enumeration != null)
		{
			foreach (GalreTo.Model.EnumerationValue item in (System.Collections.ObjectModel.Collection<GalreTo.Model.EnumerationValue>)((GalreTo.Runtime.Utilities.SortableBindingList<GalreTo.Model.EnumerationValue>)enumeration.Values).ToSortedList(SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly())))
			{
				memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(item.Name, SytaRa.License.Handler.GetValue<int>(1622, System.Reflection.Assembly.GetExecutingAssembly()), item.TypedValue as string));
			}
			return;
		}
		// Each pass takes the next segment off the front of path. For example, "Owner" + separator
		// + "Address" resolves Owner first, then continues with Address.
		GalreTo.Model.Entity entity = Entity;
		while (true)
		{
			string propertyName;
			int separatorIndex = path.IndexOf((char)SytaRa.License.Handler.GetValue<int>(593, System.Reflection.Assembly.GetExecutingAssembly()));
			if (separatorIndex < 0)
			{
				propertyName = path;
			}
			else
			{
				propertyName = path.Substring(0, separatorIndex);
				path = path.Substring(separatorIndex + 1);
			}
			GalreTo.Model.Property property = entity.AllProperties[propertyName];
			// The walk stops if the property does not exist, if it is not persistent and does not
			// point to a lightweight project entity, or if it points to neither an entity nor a
			// set. In any of these cases nothing is added.
			if (property == null || (!property.IsPersistent && (property.ProjectEntity == null || !property.ProjectEntity.IsLightWeight)) || (property.ProjectEntity == null && property.ProjectSet == null))
			{
				break;
			}
			// A reference property leads to its entity; a set property leads to the set's item
			// entity.
			entity = property.ProjectEntity;
			if (entity == null)
			{
				entity = property.ProjectSet.ItemEntity;
			}
			// At the last segment, the members listed are those of the entity that segment points
			// to, not of the entity that owns it.
			if (separatorIndex < 0)
			{
				foreach (GalreTo.Model.Property entityProperty in (System.Collections.ObjectModel.Collection<GalreTo.Model.Property>)((GalreTo.Runtime.Utilities.SortableBindingList<GalreTo.Model.Property>)entity.AllProperties).ToSortedList(SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly())))
				{
					if (entityProperty.IsPersistent)
					{
						memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(entityProperty.Name, SytaRa.License.Handler.GetValue<int>(1754, System.Reflection.Assembly.GetExecutingAssembly()), FormatTypeName(entityProperty.OriginalTypeName), entityProperty.Name, ""));
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Handles every typed key. It first works out which token range an accepted item should
	/// replace, then picks exactly one list source by testing conditions in a fixed order, then
	/// either shows the list or aborts it and resets path mode.
	/// </summary>
	protected override void OnSyntaxEditorKeyTyped(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor, ActiproSoftware.SyntaxEditor.KeyTypedEventArgs e)
	{
		ActiproSoftware.SyntaxEditor.IntelliPromptMemberList memberList = syntaxEditor.IntelliPrompt.MemberList;
		// The sort setting and the default image list are applied before any early return, so they
		// are in place even for keys that do not rebuild the list.
		memberList.Sorted = SortMemberList;
		if (memberList.ImageList == null)
		{
			memberList.ImageList = ActiproSoftware.SyntaxEditor.SyntaxEditor.ReflectionImageList;
		}
		// One specific key dismisses the list and leaves path mode without building anything.
		if ((int)e.KeyData == SytaRa.License.Handler.GetValue<int>(1219, System.Reflection.Assembly.GetExecutingAssembly()))
		{
			if (memberList.Visible)
			{
				memberList.Abort();
			}
			_isCompletingPath = false;
			return;
		}
		// During path completion the visible list is left to filter as the user types; rebuilding
		// it here would reset the filter.
		if (_isCompletingPath && memberList.Visible)
		{
			return;
		}
		// Records whether a second specific key was pressed; it is one of the triggers for keyword
		// completion inside a parameter list.
		bool flag = (int)e.KeyData == SytaRa.License.Handler.GetValue<int>(240, System.Reflection.Assembly.GetExecutingAssembly());
		GalreTo.Model.Code.MethodType methodType = GetMethodType(syntaxEditor);
		ActiproSoftware.SyntaxEditor.IToken token = null;
		ActiproSoftware.SyntaxEditor.TextRange textRange = ActiproSoftware.SyntaxEditor.TextRange.Deleted;
		string key;
		// When the caret sits at a token start, the previous token decides the replacement range;
		// in the middle of a token, the whole current token is replaced. textRange stays Deleted
		// when neither applies, which makes the list open at the caret.
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
		{
			if (textStream.IsAtTokenStart)
			{
				if (textStream.Offset > 0)
				{
					textStream.GoToPreviousToken();
					token = textStream.Token;
					if (token.Key == SytaRa.License.Handler.GetValue<string>(733, System.Reflection.Assembly.GetExecutingAssembly()) || token.Key == SytaRa.License.Handler.GetValue<string>(2535, System.Reflection.Assembly.GetExecutingAssembly()) || token.Key == SytaRa.License.Handler.GetValue<string>(1843, System.Reflection.Assembly.GetExecutingAssembly()))
					{
						textRange = token.TextRange;
						// For these two token kinds the range starts one character in, so the
						// token's first character stays in the document when an item is accepted.
						if (token.Key == SytaRa.License.Handler.GetValue<string>(2535, System.Reflection.Assembly.GetExecutingAssembly()) || token.Key == SytaRa.License.Handler.GetValue<string>(1843, System.Reflection.Assembly.GetExecutingAssembly()))
						{
							textRange = new ActiproSoftware.SyntaxEditor.TextRange(textRange.StartOffset + 1, textRange.EndOffset);
						}
					}
				}
			}
			else
			{
				textStream.GoToCurrentTokenStart();
				textRange = textStream.Token.TextRange;
			}
			key = textStream.Token.Key;
		}
		// The list is cleared before one of the branches below refills it, so entries from the
		// previous keystroke never mix with new ones.
		memberList.Clear();
		// Branches are tested in this order: no method type yet, no parameter declaration,
		// parameter trigger, path separator or active path mode, then the remaining contexts when
		// the raw-section check is false.
		if (methodType == GalreTo.Model.Code.MethodType.Undefined)
		{
			AddMethodTypes(memberList);
		}
		else if (!TryGetParameters(syntaxEditor, out var parameters))
		{
			// Without a completed parameter declaration, keywords and types are offered only
			// inside the parameter list. This happens after a trigger character, the tracked key,
			// or a separator, or when the current token is not the in-between kind and is not an
			// identifier directly following a keyword.
			if (IsInsideParameterList(syntaxEditor, out var isAfterSeparator) && (e.KeyChar == SytaRa.License.Handler.GetValue<int>(2903, System.Reflection.Assembly.GetExecutingAssembly()) || e.KeyChar == SytaRa.License.Handler.GetValue<int>(2565, System.Reflection.Assembly.GetExecutingAssembly()) || flag || isAfterSeparator || (key != SytaRa.License.Handler.GetValue<string>(1251, System.Reflection.Assembly.GetExecutingAssembly()) && !IsIdentifierAfterKeyword(syntaxEditor))))
			{
				AddKeywordsAndTypes(memberList);
			}
		}
		else if (e.KeyChar == SytaRa.License.Handler.GetValue<int>(2950, System.Reflection.Assembly.GetExecutingAssembly()) || (token != null && token.Key == SytaRa.License.Handler.GetValue<string>(2535, System.Reflection.Assembly.GetExecutingAssembly())))
		{
			AddParameters(memberList, parameters, false);
		}
		else if (e.KeyChar == SytaRa.License.Handler.GetValue<int>(593, System.Reflection.Assembly.GetExecutingAssembly()) || _isCompletingPath)
		{
			// The path is taken from the text before the caret with the final typed character
			// dropped, and path mode is switched on so the next keystrokes do not rebuild the
			// list.
			string path = GetPathBeforeCaret(syntaxEditor);
			AddPathMembers(memberList, path);
			_isCompletingPath = true;
		}
		else if (!IsInRawSection(syntaxEditor))
		{
			// Functions are listed unprefixed when the trigger character is typed or follows a
			// token of the function kind.
			if (e.KeyChar == SytaRa.License.Handler.GetValue<int>(1406, System.Reflection.Assembly.GetExecutingAssembly()) || (token != null && token.Key == SytaRa.License.Handler.GetValue<string>(1843, System.Reflection.Assembly.GetExecutingAssembly())))
			{
				AddFunctions(memberList, prefixed: false);
			}
			else
			{
				// When the word before the current word matches this keyword, the entity's
				// persistent views are offered instead of clause members.
				string text = GetPreviousWord(syntaxEditor);
				if (string.Compare(text, SytaRa.License.Handler.GetValue<string>(2644, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
				{
					if (Entity != null && Entity.Project != null)
					{
						foreach (GalreTo.Model.View item in (System.Collections.ObjectModel.Collection<GalreTo.Model.View>)((GalreTo.Runtime.Utilities.SortableBindingList<GalreTo.Model.View>)Entity.Views).ToSortedList(SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly())))
						{
							if (item.IsPersistent)
							{
								memberList.Add(new ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem(item.Name, SytaRa.License.Handler.GetValue<int>(3069, System.Reflection.Assembly.GetExecutingAssembly())));
							}
						}
					}
				}
				else if (IsInWhereClause(syntaxEditor) || IsInOrderByClause(syntaxEditor))
				{
					// Either detected clause gives the same list; AddClauseMembers then uses the
					// order-by check again to add its extra entries.
					AddClauseMembers(syntaxEditor, memberList, parameters);
				}
				else
				{
					AddClauseKeywords(memberList);
				}
			}
		}
		// An item count of zero means no branch applied, so the list is hidden and path mode ends.
		if (memberList.Count > 0)
		{
			// A deleted range means no token was found to replace, so the list opens at the caret.
			if (textRange.IsDeleted)
			{
				memberList.Show();
			}
			else
			{
				memberList.Show(textRange.StartOffset, textRange.Length);
			}
			return;
		}
		if (memberList.Visible)
		{
			memberList.Abort();
		}
		_isCompletingPath = false;
	}

	/// <summary>
	/// Returns the word before the one at the caret. The scan steps over an identifier token if
	/// present, requires a token of the in-between kind, and then takes the previous non-whitespace
	/// token. Any other shape, or reaching the start of the document, returns null.
	/// </summary>
	private string GetPreviousWord(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor)
	{
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
		{
			if (!textStream.GoToPreviousToken())
			{
				return null;
			}
			if (textStream.Token.Key == SytaRa.License.Handler.GetValue<string>(733, System.Reflection.Assembly.GetExecutingAssembly()) && !textStream.GoToPreviousToken())
			{
				return null;
			}
			if (textStream.Token.Key != SytaRa.License.Handler.GetValue<string>(1251, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				return null;
			}
			if (!textStream.GoToPreviousNonWhitespaceToken())
			{
				return null;
			}
			return textStream.TokenText;
		}
	}

	/// <summary>
	/// Scans backward from the caret through every non-whitespace token and returns true if the
	/// keyword text appears anywhere before it, compared without case. Reaching the start of the
	/// document without a match returns false.
	/// </summary>
	private bool IsInWhereClause(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor)
	{
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
		{
			if (!textStream.GoToPreviousNonWhitespaceToken())
			{
				return false;
			}
			while (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(2266, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) != 0)
			{
				if (!textStream.GoToPreviousNonWhitespaceToken())
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Same backward scan as IsInWhereClause with a different keyword, so both can be true at once.
	/// </summary>
	private bool IsInOrderByClause(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor)
	{
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
		{
			if (!textStream.GoToPreviousNonWhitespaceToken())
			{
				return false;
			}
			while (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(466, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) != 0)
			{
				if (!textStream.GoToPreviousNonWhitespaceToken())
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Collects the run of letters, digits and separator characters that ends just before the caret
	/// and leaves out the last character. For example, with four path characters and a trailing
	/// separator before caret offset 6, num ends at -1 and the result is ToString(0, 5), the text
	/// without the trailing separator.
	/// </summary>
	private string GetPathBeforeCaret(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor)
	{
		System.Text.StringBuilder coreTextBuffer = syntaxEditor.Document.GetCoreTextBuffer();
		// At caret offset 0, the start is clamped so the loop begins at the first buffer
		// character.
		int num = syntaxEditor.Caret.Offset - 1;
		if (num < 0)
		{
			num = 0;
		}
		while (num >= 0 && (coreTextBuffer[num] == SytaRa.License.Handler.GetValue<int>(593, System.Reflection.Assembly.GetExecutingAssembly()) || char.IsLetterOrDigit(coreTextBuffer[num])))
		{
			num--;
		}
		// Math.Max keeps the length non-negative when the run is shorter than the single character
		// being dropped.
		return coreTextBuffer.ToString(num + 1, System.Math.Max(0, syntaxEditor.Caret.Offset - num - 2));
	}

	/// <summary>
	/// True when the caret follows an identifier that is preceded by an in-between token and then a
	/// token of the keyword group's key. Running out of tokens after either of the first two steps
	/// also counts as true.
	/// </summary>
	private bool IsIdentifierAfterKeyword(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor)
	{
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
		{
			if (!textStream.GoToPreviousToken())
			{
				return false;
			}
			if (textStream.Token.Key != SytaRa.License.Handler.GetValue<string>(733, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				return false;
			}
			if (!textStream.GoToPreviousToken())
			{
				return true;
			}
			if (textStream.Token.Key != SytaRa.License.Handler.GetValue<string>(1251, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				return false;
			}
			if (!textStream.GoToPreviousToken())
			{
				return true;
			}
			if (textStream.Token.Key == SytaRa.License.Handler.GetValue<string>(968, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Same backward keyword scan as IsInWhereClause; a match anywhere before the caret makes the
	/// remaining completion branches skip this position.
	/// </summary>
	private bool IsInRawSection(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor)
	{
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
		{
			if (!textStream.GoToPreviousNonWhitespaceToken())
			{
				return false;
			}
			while (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(1101, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) != 0)
			{
				if (!textStream.GoToPreviousNonWhitespaceToken())
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Walks backward from the caret until it finds the token that opens the parameter list (true)
	/// or the token that closes it (false). isAfterSeparator reflects only the first non-whitespace
	/// token before the caret.
	/// </summary>
	private bool IsInsideParameterList(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor, out bool isAfterSeparator)
	{
		isAfterSeparator = false;
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(syntaxEditor.Caret.Offset))
		{
			if (!textStream.GoToPreviousNonWhitespaceToken())
			{
				return false;
			}
			// Set before the walk, so it is meaningful even when the method returns false.
			isAfterSeparator = textStream.TokenText == SytaRa.License.Handler.GetValue<string>(1597, System.Reflection.Assembly.GetExecutingAssembly());
			while (textStream.Token.Key != SytaRa.License.Handler.GetValue<string>(2685, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				if (textStream.Token.Key == SytaRa.License.Handler.GetValue<string>(168, System.Reflection.Assembly.GetExecutingAssembly()))
				{
					return false;
				}
				if (!textStream.GoToPreviousNonWhitespaceToken())
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Scans forward from the start of the document for the token that closes the parameter list,
	/// then back to the token that opens it, and parses the text in between into (name, type)
	/// pairs.
	/// </summary>
	private bool TryGetParameters(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor, out GalreTo.Runtime.Utilities.Pair<string, string>[] parameters)
	{
		parameters = null;
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(0))
		{
			if (!textStream.GoToNextNonWhitespaceToken())
			{
				return false;
			}
			// Tracks whether any clause keyword came before the end of the document. If no closing
			// token exists, this flag alone decides the result, and parameters stays null.
			bool flag = false;
			while (textStream.Token.Key != SytaRa.License.Handler.GetValue<string>(168, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				if (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(2266, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
				{
					flag = true;
				}
				if (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(466, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
				{
					flag = true;
				}
				if (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(2644, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
				{
					flag = true;
				}
				// The raw-section keyword counts as a clause keyword only for method types other
				// than the one this value is compared with.
				if ((int)GetMethodType(syntaxEditor) != SytaRa.License.Handler.GetValue<int>(2626, System.Reflection.Assembly.GetExecutingAssembly()) && string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(1101, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
				{
					flag = true;
				}
				if (!textStream.GoToNextNonWhitespaceToken())
				{
					if (flag)
					{
						return true;
					}
					return false;
				}
			}
			// Remembers where the closing token starts, so the substring below ends just before
			// it.
			int offset = textStream.Offset;
			while (textStream.Token.Key != SytaRa.License.Handler.GetValue<string>(2685, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				if (!textStream.GoToPreviousNonWhitespaceToken())
				{
					// Reaching the start of the document without an opening token still returns
					// true, with parameters left null.
					return true;
				}
				// As the backward walk passes identifier tokens inside the list, it gives them a
				// custom highlighting style.
				if (textStream.Token.Key == SytaRa.License.Handler.GetValue<string>(733, System.Reflection.Assembly.GetExecutingAssembly()))
				{
					((ActiproSoftware.SyntaxEditor.Addons.Dynamic.DynamicToken)textStream.Token).CustomHighlightingStyle = base.HighlightingStyles[SytaRa.License.Handler.GetValue<string>(2836, System.Reflection.Assembly.GetExecutingAssembly())];
				}
			}
			List<GalreTo.Runtime.Utilities.Pair<string, string>> list = new List<GalreTo.Runtime.Utilities.Pair<string, string>>();
			// Takes the text strictly between the opening and closing tokens, excluding both.
			string text = syntaxEditor.Document.GetSubstring(textStream.Offset + 1, offset - textStream.Offset - 1);
			// When the inner text is wrapped in this pair of delimiters, they are removed before
			// splitting.
			if (text.StartsWith(SytaRa.License.Handler.GetValue<string>(962, System.Reflection.Assembly.GetExecutingAssembly())) && text.EndsWith(SytaRa.License.Handler.GetValue<string>(3114, System.Reflection.Assembly.GetExecutingAssembly())))
			{
				text = text.Substring(1, text.Length - 2);
			}
			// Splits on the same character that triggers keyword completion in
			// OnSyntaxEditorKeyTyped; empty entries are skipped.
			string[] array = text.Split((char)SytaRa.License.Handler.GetValue<int>(2903, System.Reflection.Assembly.GetExecutingAssembly()));
			foreach (string entry in array)
			{
				string trimmedEntry = entry.Trim();
				if (trimmedEntry.Length != 0)
				{
					// Each entry is split on spaces, tabs and line breaks with empty parts
					// removed. For example, "int count" becomes ["int", "count"].
					string[] words = trimmedEntry.Split(new char[4]
					{
						' ',
						'\n',
						'\r',
						'\t'
					}, StringSplitOptions.RemoveEmptyEntries);
					// With two or more words, the second word is the name and the first is the
					// type, so "int count" becomes Pair("count", "int"); any later words are
					// ignored.
					if (words.Length > 1)
					{
						list.Add(new GalreTo.Runtime.Utilities.Pair<string, string>(words[1], words[0]));
					}
					else if (words.Length > 0)
					{
						// A single word becomes a name with a null type, which AddParameters later
						// fills from an entity property of the same name.
						list.Add(new GalreTo.Runtime.Utilities.Pair<string, string>(words[0], null));
					}
				}
			}
			parameters = list.ToArray();
			return true;
		}
	}

	/// <summary>
	/// Reads the method type from the first token of the document, skipping one leading token of
	/// the in-between kind.
	/// </summary>
	private GalreTo.Model.Code.MethodType GetMethodType(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor)
	{
		GalreTo.Model.Code.MethodType result = GalreTo.Model.Code.MethodType.Undefined;
		using (ActiproSoftware.SyntaxEditor.TextStream textStream = syntaxEditor.Document.GetTextStream(0))
		{
			if (textStream.Token.Key == SytaRa.License.Handler.GetValue<string>(1251, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				textStream.GoToNextNonWhitespaceOrCommentToken();
			}
			// Only a token of the method-type group counts. Two words map directly to Load and
			// SetLoad, and any other text goes through ConvertUtilities.ChangeType with Undefined
			// as the fallback.
			if (textStream.Token.Key == SytaRa.License.Handler.GetValue<string>(2960, System.Reflection.Assembly.GetExecutingAssembly()))
			{
				if (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(2780, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
				{
					return GalreTo.Model.Code.MethodType.Load;
				}
				if (string.Compare(textStream.TokenText, SytaRa.License.Handler.GetValue<string>(3230, System.Reflection.Assembly.GetExecutingAssembly()), StringComparison.OrdinalIgnoreCase) == 0)
				{
					return GalreTo.Model.Code.MethodType.SetLoad;
				}
				return GalreTo.Runtime.Utilities.ConvertUtilities.ChangeType(textStream.TokenText, GalreTo.Model.Code.MethodType.Undefined);
			}
		}
		return result;
	}

	/// <summary>
	/// Reads the token's text straight from the core text buffer using its start offset and length.
	/// </summary>
	private string GetTokenText(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor, ActiproSoftware.SyntaxEditor.IToken token)
	{
		System.Text.StringBuilder coreTextBuffer = syntaxEditor.Document.GetCoreTextBuffer();
		return coreTextBuffer.ToString(token.StartOffset, token.Length);
	}

	/// <summary>
	/// When the hovered token contains the error marker's range, the tooltip shows the parser
	/// error. Otherwise, for an identifier, it rebuilds the dotted path that ends at the hovered
	/// token, resolves it through the entity's properties, and shows the type of the last property.
	/// </summary>
	protected override void OnSyntaxEditorViewMouseHover(ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor, ActiproSoftware.SyntaxEditor.EditorViewMouseEventArgs e)
	{
		base.OnSyntaxEditorViewMouseHover(syntaxEditor, e);
		if (Entity == null)
		{
			return;
		}
		// Uses the same layer key as OnParseCompleted and inspects only the first indicator, which
		// is the one that handler adds.
		ActiproSoftware.SyntaxEditor.SpanIndicatorLayer spanIndicatorLayer = Editor.Document.SpanIndicatorLayers[SytaRa.License.Handler.GetValue<string>(2017, System.Reflection.Assembly.GetExecutingAssembly())];
		if (spanIndicatorLayer != null && spanIndicatorLayer.Count > 0 && (spanIndicatorLayer[0] is ActiproSoftware.SyntaxEditor.WaveLineSpanIndicator waveLineSpanIndicator) && e.HitTestResult.Token != null && e.HitTestResult.Token.TextRange.Contains(waveLineSpanIndicator.TextRange) && waveLineSpanIndicator.Tag is GalreTo.Model.Parsing.CodeFluentParserException codeFluentParserException)
		{
			// With expected symbols, the tooltip is a fixed lead-in, an extra character when there
			// are several, another fixed text, and the symbols joined by a separator; otherwise it
			// is the exception message.
			if (codeFluentParserException.ExpectedSymbols != null && codeFluentParserException.ExpectedSymbols.Length > 0)
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(SytaRa.License.Handler.GetValue<string>(2794, System.Reflection.Assembly.GetExecutingAssembly()));
				if (codeFluentParserException.ExpectedSymbols.Length > 1)
				{
					stringBuilder.Append((char)SytaRa.License.Handler.GetValue<int>(1600, System.Reflection.Assembly.GetExecutingAssembly()));
				}
				stringBuilder.Append(SytaRa.License.Handler.GetValue<string>(1118, System.Reflection.Assembly.GetExecutingAssembly()));
				for (int i = 0; i < codeFluentParserException.ExpectedSymbols.Length; i++)
				{
					if (i > 0)
					{
						stringBuilder.Append(SytaRa.License.Handler.GetValue<string>(1048, System.Reflection.Assembly.GetExecutingAssembly()));
					}
					stringBuilder.Append(codeFluentParserException.ExpectedSymbols[i]);
				}
				e.ToolTipText = stringBuilder.ToString();
			}
			else
			{
				e.ToolTipText = codeFluentParserException.Message;
			}
		}
		else
		{
			// Only identifier tokens get a type tooltip.
			if (e.HitTestResult.Token == null || !(e.HitTestResult.Token.Key == SytaRa.License.Handler.GetValue<string>(733, System.Reflection.Assembly.GetExecutingAssembly())))
			{
				return;
			}
			string text = GetTokenText(syntaxEditor, e.HitTestResult.Token);
			using (ActiproSoftware.SyntaxEditor.TokenStream tokenStream = syntaxEditor.Document.GetTokenStream(e.HitTestResult.Token))
			{
				// Walks backward in pairs of tokens. Each pair must be a joining token with the
				// joining text followed by an identifier, and each identifier found is prepended
				// to the path. The walk stops at the first pair that does not fit.
				if (tokenStream.Position > 0)
				{
					while (true)
					{
						ActiproSoftware.SyntaxEditor.IToken token = tokenStream.ReadReverse();
						if (token.Key != SytaRa.License.Handler.GetValue<string>(363, System.Reflection.Assembly.GetExecutingAssembly()) || GetTokenText(syntaxEditor, token) != SytaRa.License.Handler.GetValue<string>(635, System.Reflection.Assembly.GetExecutingAssembly()))
						{
							break;
						}
						token = tokenStream.ReadReverse();
						if (token.Key != SytaRa.License.Handler.GetValue<string>(733, System.Reflection.Assembly.GetExecutingAssembly()))
						{
							break;
						}
						text = GetTokenText(syntaxEditor, token) + SytaRa.License.Handler.GetValue<string>(635, System.Reflection.Assembly.GetExecutingAssembly()) + text;
					}
				}
			}
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// Resolves the path segment by segment from Entity. A missing or non-persistent
			// property ends the walk without setting a tooltip.
			GalreTo.Model.Entity entity = Entity;
			while (true)
			{
				string propertyName;
				int num = text.IndexOf((char)SytaRa.License.Handler.GetValue<int>(593, System.Reflection.Assembly.GetExecutingAssembly()));
				if (num < 0)
				{
					propertyName = text;
				}
				else
				{
					propertyName = text.Substring(0, num);
					text = text.Substring(num + 1);
				}
				GalreTo.Model.Property property = entity.AllProperties[propertyName];
				if (property == null || !property.IsPersistent)
				{
					break;
				}
				// At the last segment, reference and set properties show their CLR type name, and
				// scalar properties show their formatted original type.
				if (num < 0)
				{
					if (property.ProjectSet != null || property.ProjectEntity != null)
					{
						e.ToolTipText = property.ClrFullTypeName;
					}
					else
					{
						e.ToolTipText = FormatTypeName(property.OriginalTypeName);
					}
					break;
				}
				// Before the last segment, the walk moves to the referenced entity or the set's
				// item entity.
				if (property.ProjectEntity != null)
				{
					entity = property.ProjectEntity;
				}
				else if (property.ProjectSet != null)
				{
					entity = property.ProjectSet.ItemEntity;
				}
			}
		}
	}
}
