/*
 * Hosts a SyntaxEditor for a given language inside a plain WinForms control. Text reads and writes
 * the editor's text, and each document edit raises this control's TextChanged.
 */
using System;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;

namespace GalreTo.Model.Design
{
    public class LanguageAutoCompletionEditor : Control
	{
        private readonly SyntaxEditor _syntaxEditor;

		public LanguageAutoCompletionEditor(SyntaxLanguage language)
		{
            // A language is required, because the new document is given it before the editor is
            // shown.
            if (language == null)
                throw new ArgumentNullException(nameof(language));

            Document document = new Document();

            // Create a SyntaxEditor instance
            _syntaxEditor = new SyntaxEditor();
            _syntaxEditor.BracketHighlightingVisible = true;
            _syntaxEditor.Document = document;
            _syntaxEditor.Dock = DockStyle.Fill;
            _syntaxEditor.LineNumberMarginVisible = true;
            _syntaxEditor.IndicatorMarginVisible = false;
            _syntaxEditor.WordWrap = WordWrapType.Character;
            _syntaxEditor.WordWrapGlyphVisible = true;
            _syntaxEditor.SplitType = SyntaxEditorSplitType.Dynamic;
            _syntaxEditor.AcceptsTab = true;
            // Forwarding document changes to OnTextChanged lets consumers watch this wrapper's
            // TextChanged instead of reaching into the inner editor.
            _syntaxEditor.DocumentTextChanged += new DocumentModificationEventHandler(_syntaxEditor_DocumentTextChanged);

            // Set the document language
            document.Language = language;

            this.Controls.Add(_syntaxEditor);
            // The wrapper itself takes no tab stop. The docked editor fills it and is what the
            // user types into.
            this.TabStop = false;
		}

        private void _syntaxEditor_DocumentTextChanged(object sender, DocumentModificationEventArgs e)
        {
            OnTextChanged(e);
        }

        /// <summary>
        /// The control keeps no text of its own. Reads and writes go straight to the editor.
        /// </summary>
        public override string Text
        {
            get
            {
                return _syntaxEditor.Text;
            }
            set
            {
                _syntaxEditor.Text = value;
            }
        }
    }
}
