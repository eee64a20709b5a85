// Stand-in for ActiproSoftware SyntaxEditor 4: SyntaxLanguage and its property/style/state collections
// (ActiproSoftware.SyntaxEditor.dll is not served by any registry; only the members GalreTo.Model calls).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ActiproSoftware.SyntaxEditor
{
    /// <summary>A language: splits text into tokens and receives the editor's events.</summary>
    public abstract class SyntaxLanguage
    {
        private readonly SyntaxLanguagePropertyCollection _properties = new SyntaxLanguagePropertyCollection();
        /// <summary>
        /// Styles added here are kept but never drawn: the stub editor shows plain text in a
        /// TextBox, where SyntaxEditor colours each token by its style.
        /// </summary>
        private readonly HighlightingStyleCollection _highlightingStyles = new HighlightingStyleCollection();
        private readonly List<object> _lexicalStates = new List<object>();

        public virtual bool IntelliPromptQuickInfoSupported => false;
        public virtual bool IntelliPromptMemberListSupported => false;
        public virtual bool IntelliPromptParameterInfoSupported => false;

        public SyntaxLanguagePropertyCollection Properties => _properties;
        public HighlightingStyleCollection HighlightingStyles => _highlightingStyles;
        public IList<object> LexicalStates => _lexicalStates;

        /// <summary>Splits the text into tokens covering it entirely.</summary>
        public abstract List<IToken> Lex(string text);

        protected internal virtual void OnDocumentTextChanged(Document document, DocumentModificationEventArgs e) { }
        protected internal virtual void OnSyntaxEditorKeyTyped(SyntaxEditor syntaxEditor, KeyTypedEventArgs e) { }
        protected internal virtual void OnSyntaxEditorViewMouseHover(SyntaxEditor syntaxEditor, EditorViewMouseEventArgs e) { }
    }

    public class SyntaxLanguageProperty
    {
        public SyntaxLanguageProperty(string key, string value) { Key = key; Value = value; }
        public string Key { get; }
        public string Value { get; set; }
    }

    public class SyntaxLanguagePropertyCollection : List<SyntaxLanguageProperty>
    {
        /// <summary>The property with that key, or null.</summary>
        public SyntaxLanguageProperty this[string key] => Find(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
    }

    public class HighlightingStyle
    {
        public HighlightingStyle(string key, Color foreColor) { Key = key; ForeColor = foreColor; }
        public string Key { get; }
        public Color ForeColor { get; set; }
    }

    public class HighlightingStyleCollection : List<HighlightingStyle>
    {
        public HighlightingStyle this[string key] => Find(s => string.Equals(s.Key, key, StringComparison.OrdinalIgnoreCase));
    }
}
