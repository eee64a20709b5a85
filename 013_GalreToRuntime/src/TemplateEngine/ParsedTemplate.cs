using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Manages a parsed template.
	/// </summary>
	public class ParsedTemplate
	{
		private static RtfExtractTextOptions _unescapeOptions;

		/// <summary>
		/// Gets the unescape options used to unescape text when parsing the RTF content.
		/// </summary>
		public static RtfExtractTextOptions UnescapeOptions
		{
			get
			{
				return _unescapeOptions;
			}
		}

		static ParsedTemplate()
		{
			// In RTF templates these typographic characters become ASCII in code blocks, so quotes
			// and dashes typed by word processors still parse as script.
			_unescapeOptions = new RtfExtractTextOptions();
			_unescapeOptions.ReplacementCharacters['—'] = '-';
			_unescapeOptions.ReplacementCharacters['’'] = '\'';
			_unescapeOptions.ReplacementCharacters['«'] = '"';
			_unescapeOptions.ReplacementCharacters['»'] = '"';
		}

		private List<ParsedBlock> _blocks = new List<ParsedBlock>();
        private ScriptEngine _engine;

		/// <summary>
		/// Gets the script engine of the <see cref="ParsedTemplate"/>.
		/// </summary>
		/// <returns>Returns a <see cref="ScriptEngine"/> object.</returns>
		public ScriptEngine Engine
		{
			get
			{
				// The engine is created on first use: the template's preferred engine, else the
				// engine with this CLSID if installed, else "javascript".
				if (_engine == null)
				{
					if (!string.IsNullOrEmpty(Template.PreferredScriptEngineName))
						_engine = new ScriptEngine(Template.PreferredScriptEngineName);
					else if (ScriptEngine.GetVersion("{16d51579-a30b-4c8b-a276-0ff4dc41e755}") != null)
						_engine = new ScriptEngine("{16d51579-a30b-4c8b-a276-0ff4dc41e755}");
					else
						_engine = new ScriptEngine("javascript");
				}

				return _engine;
			}
		}

		/// <summary>
		/// Checks the Delimiters Tokens that were set by the user. Subclass them for extra Delimiters Tokens Checks.
		/// </summary>
		/// <returns>Return false when an invalid combination of 'Delimiters Tokens' were found</returns>
		public virtual bool CheckDelimitersTokens()
        {
            return true;
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="ParsedTemplate"/> class.
		/// </summary>
		/// <param name="template">Instance of <see cref="Template"/> object.</param>
		/// <param name="reader">Template input.</param>
		/// <param name="arguments">An array of arguments that can be passed to the template by using the instance.</param>
		public ParsedTemplate(Template template, TextReader reader, params string[] arguments)
		{
			if (template == null)
				throw new ArgumentNullException("template");

			if (reader == null)
				throw new ArgumentNullException("reader");

			Arguments = arguments;
			Template = template;
			// Must run after Template is set, as it reads the end token.
			_endTokenCharsAreIdentical = EndTokenCharsAreIdentical();
            if (!CheckDelimitersTokens())
                throw new TemplateException("Delimiter tokens contain invalid characters.");
            if (Template.RtfFormat)
				ParseRtf(reader);
			else
				Parse(reader);

			// Parsing must come first: it fills the blocks that the source code refers to by
			// index.
			SourceCode = BuildSourceCode();
			Script = Engine.Parse(SourceCode);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ParsedTemplate"/> class.
		/// </summary>
		/// <param name="template">Instance of <see cref="Template"/> object.</param>
		/// <param name="sourceCode">Source code that represents the template.</param>
		/// <param name="blocks">The list of block of the specified template (optional).</param>
		/// <param name="arguments">An array of arguments that can be passed to the template by using the instance.</param>
		public ParsedTemplate(Template template, string sourceCode, IEnumerable<ParsedBlock> blocks, params string[] arguments)
		{
			// Rebuilds a template from ready source code; the blocks must be in the same order the
			// source was built with, since WriteBlock finds them by index.
			if (template == null)
				throw new ArgumentNullException("template");

			if (sourceCode == null)
				throw new ArgumentNullException("sourceCode");

			Arguments = arguments;
			Template = template;

			if (blocks != null)
				_blocks.AddRange(blocks);

			_endTokenCharsAreIdentical = EndTokenCharsAreIdentical();
            if (!CheckDelimitersTokens())
                throw new TemplateException("Delimiter tokens contain invalid characters.");
			SourceCode = sourceCode;
			Script = Engine.Parse(SourceCode);
		}

		private bool _endTokenCharsAreIdentical = false;

		/// <summary>
		/// Checks if all tokens are the same char.
		/// </summary>
		/// <returns><strong>true</strong> if all chars are identical; otherwise, <strong>false</strong>.</returns>
		private bool EndTokenCharsAreIdentical()
		{
			if (Template.EndToken.Length <= 1)
				return false;

			char ch = Template.EndToken[0];

			for (int index = 1; index < Template.EndToken.Length; index++)
			{
				if (Template.EndToken[index] != ch)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Runs the template to a text.
		/// </summary>
		/// <param name="writer">The <see cref="TextWriter"/> object that contains the output.</param>
		/// <param name="context">Specifies the context arguments.</param>
		public virtual void Run(TextWriter writer, IDictionary<string, object> context)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			Output output = Template.CreateNewOutput(this, writer);
			// Slot 0 holds the output object; the other slots follow Arguments, and names missing
			// from context stay null.
			object[] arguments = new object[1 + (Arguments != null ? Arguments.Length : 0)]; // we do no count global OutputItemName here
			arguments[0] = output;

			if (Arguments != null && context != null)
			{
				for (int index = 0; index < Arguments.Length; index++)
				{
					object argumentValue;
					bool contains = context.TryGetValue(Arguments[index], out argumentValue);

					if (contains)
						arguments[index + 1] = argumentValue;
				}
			}

			try
			{
				Script.CallMethod(this.Template.RunMethodName, arguments);
			}
			catch (ScriptException ex)
			{
				TemplateException exception = new TemplateException(ex.Description, ex);

				// Script positions refer to the generated source, so the excerpt is cut from
				// SourceCode and its columns are made zero based.
				if (Template.HighlightedErrorLines > 0)
					exception.SourceCodeErrorHighlight = ExtractText(SourceCode, ex.Column - 1, ex.Line, Template.HighlightedErrorLines, ex.Description);

				throw exception;
			}
		}

		private string ExtractText(string text, int column, int line, int totalLines, string error)
		{
			using (StringReader reader = new StringReader(text))
			{
				return ExtractText(reader, column, line, totalLines, error);
			}
		}

		/// <summary>
		/// Returns up to totalLines lines of generated code around the failing line, numbered by
		/// subtracting the marker lines and block writes read so far, with a caret under the
		/// column; null when the failing line was not collected.
		/// </summary>
		private string ExtractText(TextReader reader, int column, int line, int totalLines, string error)
		{
			if (reader == null)
				throw new ArgumentNullException("stream");

			bool inCode = false;
			int _line = 1;
			int line2 = 0;
			List<Line> lines = new List<Line>();

			StringBuilder sb = new StringBuilder();

			while (true)
			{
				int i = reader.Read();

				if (i < 0)
				{
					if (sb.Length > 0)
					{
						if (inCode)
						{
							sb.AppendLine();
							lines.Add(new Line(sb.ToString(), _line));
						}
					}

					_line--;
					break;
				}
				else if (i == '\n' || i == '\r')
				{
					// Drops the oldest line first, keeping a sliding window near the error.
					if (lines.Count > totalLines) // do not allows too much lines
					{
						if (lines.Count > 0)
							lines.RemoveAt(0);
					}

					if (inCode)
					{
						sb.AppendLine();

						string item = sb.ToString();
						int? index = CodeBlock.GetBlockIndex(item);
						// A closing marker (negative index) ends a code section; the marker line
						// itself is not kept.
						if (index != null && index <= 0)
						{
							inCode = false;
							line2++;
						}
						else
							lines.Add(new Line(item, _line));
					}
					else
					{
						int? index = CodeBlock.GetBlockIndex(sb.ToString());

						if (index != null && index >= 0)
							inCode = true;
						else
							inCode = false;

						line2++;
					}

					sb.Length = 0;

					// Stops half a window after the error line, e.g. with 10 lines, 5 lines past
					// it.
					if (_line - line >= totalLines/2) // in order to not stop the process
						break;

					_line++;

					// CRLF and LFCR pairs count as one line break.
					if ((i == '\r' && (char)reader.Peek() == '\n') || (i == '\n' && (char)reader.Peek() == '\r'))
						reader.Read();
				}
				else
					sb.Append((char)i);
			}

			bool errorSet = false;

			StringBuilder sb2 = new StringBuilder();

			for (int index = 0; index < lines.Count; index++)
			{
				sb2.Append(lines[index].Num - line2);
				sb2.Append('\t');
				sb2.Append(lines[index].Text);

				if (lines[index].Num == line)
				{
					ExtractTextAppendError(sb2, error, lines[index].Text, column);
					errorSet = true;
				}
			}

			if (!errorSet && error != null)
				return null;

			return sb2.ToString();
		}

		private class Line
		{
			public string Text;
			public int Num;

			public Line(string text, int num)
			{
				Text = text;
				Num = num;
			}
		}

		private static void ExtractTextAppendError(StringBuilder sb, string error, string lastLine, int column)
		{
			if (error == null)
				return;

			sb.Append('\t');

			// last line
			// 0123456789
			// 		^
			if (lastLine == null || lastLine.Length < column)
				sb.Append(new string(' ', column));
			else
			{
				// keep \t chars
				for (int index = 0; index < column; index++)
				{
					if (lastLine[index] == '\t')
						sb.Append('\t');
					else
						sb.Append(' ');
				}
			}

			sb.Append("^--- ");
			sb.AppendLine(error);
			sb.AppendLine();
		}

		/// <summary>
		/// Gets the <see cref="Template"/> object.
		/// </summary>
		/// <value>The template.</value>
		public Template Template
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the <see cref="ParsedScript"/> object.
		/// </summary>
		/// <value>The <see cref="ParsedScript"/>.</value>
		public ParsedScript Script
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the source code compiled by the <see cref="Template"/>.
		/// </summary>
		/// <value>The source code.</value>
		public string SourceCode
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets an array of arguments that can be passed to the template by using the instance.
		/// </summary>
		/// <value>An array of arguments.</value>
		public string[] Arguments
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the Encoding to apply when calling the <see cref="RtfText.Escape"/> method.
		/// </summary>
		/// <seealso cref="RtfText.Escape"/>
		public Encoding RtfEscapeEncoding { get; set; }

		/// <summary>
		/// When compiling the template, this method builds the source of the class.
		/// </summary>
		/// <returns>Returns the source code.</returns>
		protected virtual string BuildSourceCode()
		{
			StringBuilder sb = new StringBuilder();

			// With ActiveX not allowed, the script blanks ActiveXObject before the run function is
			// defined.
			if (!this.Template.AllowActiveXObject)
				sb.AppendLine("ActiveXObject=null;"); // prevent ActiveXObject which is a sample of non-fully securable objects

			// Produces "function Run(out,a,b){...}"; the argument names are pasted as they are, so
			// each must be a valid script identifier.
			sb.Append(@"function ");
			sb.Append(this.Template.RunMethodName);
			sb.Append("(");
			sb.Append(this.Template.OutputItemName);

			if (Arguments != null)
			{
				foreach (string arg in Arguments)
				{
					sb.Append(',');
					sb.Append(arg);
				}
			}

			sb.Append("){");

			BuildParsedBlocksSourceCode(sb);

			sb.Append("}");

			return sb.ToString();
		}

		/// <summary>
		/// The list of generated <see cref="Blocks"/>.
		/// </summary>
		/// <value>The list of blocks.</value>
		public IList<ParsedBlock> Blocks
		{
			get
			{
				return _blocks;
			}
		}

		/// <summary>
		/// Sorts the blocks of the parse template by using the natural order defined in the <see cref="ParsedBlock.CompareTo"/> method.
		/// </summary>
		protected virtual void SortBlocks()
		{
			_blocks.Sort();
		}

		/// <summary>
		/// Builds the parsed blocks source code of the template.
		/// </summary>
		/// <param name="source">Builded source code.</param>
		protected virtual void BuildParsedBlocksSourceCode(StringBuilder source)
		{
			int index = 0;

			// Blocks are sorted before indexes are assigned, so Index follows creation order.
			SortBlocks();

			foreach (ParsedBlock block in _blocks)
			{
				block.Index = index;
				block.BuildSourceCode(source, this);
				index++;
			}
		}

		/// <summary>
		/// Parses the specified RTF content.
		/// </summary>
		/// <param name="reader">Content stream to parse.</param>
		protected virtual void ParseRtf(TextReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			RtfTextReader rtfReader = new RtfTextReader(reader);
			Parse(rtfReader);

			// An encoding set by the caller wins over the one read from the RTF header.
			if (RtfEscapeEncoding == null)
				RtfEscapeEncoding = rtfReader.EscapeEncoding;
		}

		/// <summary>
		/// Handles one character of the start/end token state machine: it moves between text and
		/// code, and puts a partially matched token back into the text when the match breaks.
		/// </summary>
		private void CheckChar(TextReader reader, char c, ref bool inCode, StringBuilder sb, StringBuilder startToken, StringBuilder endToken)
		{
			if (inCode)
			{
				// can code be escaped?
				char? escapedChar = RtfTextReader.GetCurrentEscapedChar(reader);

				// In RTF, a hex-escaped character inside code is read as its character; other
				// non-text RTF objects inside code are dropped.
				if (escapedChar != null)
				{
					c = escapedChar.Value;
					((RtfTextReader)reader).ReadNextObject(); // skip it
				}
				else if (!RtfTextReader.CurrentIsText(reader))
					return;

				if (c == Template.EndToken[endToken.Length])
				{
					// attemp to parse: ((( )))
					int p = reader.Peek();

					// if we have ')))' then append '(('+')'?
					if (_endTokenCharsAreIdentical && endToken.Length == Template.EndToken.Length - 1 && p >= 0 && (char)p == Template.EndToken[0] && RtfTextReader.PeekIsText(reader))
					{
						sb.Append(c);
						return;
					}

					endToken.Append(c);

					if (endToken.Length == Template.EndToken.Length)
					{
						// we are in 'code' text inside a token.

						// append text to blocks
						AddBlock(sb.ToString(), true);

						inCode = false;
						sb.Length = 0;
						startToken.Length = 0;
					}
				}
				else
				{
					#region case 'some text %>text'
					if (endToken.Length > 0)
					{
						// workaround for things like <** blabla **>
						sb.Append(endToken.ToString());
						endToken.Length = 0;
					}
					#endregion

					sb.Append(c);
					return;
				}
			}
			else if (c == Template.StartToken[startToken.Length]
				&& RtfTextReader.CurrentIsText(reader)) // CurrentIsText to be sure char read is normal char
			{
				// 'token' may be a control char (hex escaped)
				startToken.Append(c);

				if (startToken.Length == Template.StartToken.Length)
				{
					// we are in 'text' text outside token.

					// append text to blocks
					AddBlock(sb.ToString(), false);

					// mark that we are in code
					inCode = true;
					sb.Length = 0;
					endToken.Length = 0;
				}
			}
			else
			{
				#region case 'some text <%text'
				if (startToken.Length > 0)
				{
					// workaround for things like label < 1
					sb.Append(startToken.ToString());
					startToken.Length = 0;
				}
				#endregion

				sb.Append(c);
			}
		}

		/// <summary>
		/// Text left at the end, including an unclosed "&lt;%..." with its start token restored, is
		/// added to the last text block or starts a new one.
		/// </summary>
		private void Finish(bool inCode, StringBuilder sb, StringBuilder startToken, StringBuilder endToken)
		{
			string txt = inCode ? Template.StartToken + sb.ToString() + endToken : sb.ToString() + startToken;

			if (_blocks.Count > 0 && !(_blocks[_blocks.Count - 1] is CodeBlock))
			{
				_blocks[_blocks.Count - 1].Text += txt;
			}
			else
				AddBlock(txt, false);
		}

		/// <summary>
		/// Parses the specified template.
		/// </summary>
		/// <param name="reader">The template content.</param>
		protected virtual void Parse(TextReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			StringBuilder sb = new StringBuilder(); // the text of the TemplateBlock
			StringBuilder startToken = new StringBuilder(Template.StartToken.Length);
			StringBuilder endToken = new StringBuilder(Template.EndToken.Length);
			bool inCode = false;

			// parse the stream caracters by caracters
			while (true)
			{
				// read a caracter
				int i = reader.Read();

				if (i < 0)
					break;

				char c = (char)i;

				CheckChar(reader, c, ref inCode, sb, startToken, endToken);
			}

			Finish(inCode, sb, startToken, endToken);
		}

		/// <summary>
		/// Empty text adds no block; the creation index is the current block count, so it grows
		/// with document order.
		/// </summary>
		private void AddBlock(string text, bool code)
		{
			if (string.IsNullOrEmpty(text))
				return;

			int index = this._blocks.Count;

			ParsedBlock block;

			if (code)
			{
				if (Template.RtfFormat)
					block = Template.CreateNewCodeBlock(RtfText.Unescape(text, _unescapeOptions), index);
				else
					block = Template.CreateNewCodeBlock(text, index);
			}
			else
				block = Template.CreateNewParsedBlock(text, index);

			// The template's factory may return null to leave a block out.
			if (block != null)
				_blocks.Add(block);
		}
	}
}
