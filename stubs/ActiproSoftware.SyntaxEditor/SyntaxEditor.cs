// Stand-in for ActiproSoftware SyntaxEditor 4: the SyntaxEditor control, its caret and IntelliPrompt member list
// (ActiproSoftware.SyntaxEditor.dll is not served by any registry; only the members GalreTo.Model calls).
// A plain multiline TextBox does the editing; the document and its language get the text, key and hover events.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
    public enum WordWrapType { None, Word, Character }

    public enum SyntaxEditorSplitType { None, Dynamic, Fixed }

    public class KeyTypedEventArgs : EventArgs
    {
        public KeyTypedEventArgs(char keyChar, Keys keyData) { KeyChar = keyChar; KeyData = keyData; }
        public char KeyChar { get; }
        /// <summary>The key (with modifiers) that typed the character.</summary>
        public Keys KeyData { get; }
    }

    public class HitTestResult
    {
        public HitTestResult(IToken token) { Token = token; }
        public IToken Token { get; }
    }

    public class EditorViewMouseEventArgs : EventArgs
    {
        public EditorViewMouseEventArgs(HitTestResult hitTestResult) { HitTestResult = hitTestResult; }
        public HitTestResult HitTestResult { get; }
        public string ToolTipText { get; set; }
    }

    public class Caret
    {
        private readonly SyntaxEditor _editor;
        internal Caret(SyntaxEditor editor) { _editor = editor; }
        public int Offset
        {
            get { return _editor.TextBox.SelectionStart; }
            set { _editor.TextBox.SelectionStart = value; }
        }
    }

    public class IntelliPromptMemberListItem
    {
        public IntelliPromptMemberListItem(string text, int imageIndex) : this(text, imageIndex, null, null, null) { }
        public IntelliPromptMemberListItem(string text, int imageIndex, string description) : this(text, imageIndex, description, null, null) { }
        public IntelliPromptMemberListItem(string text, int imageIndex, string description, string autoCompletePreText, string autoCompletePostText)
        {
            Text = text;
            ImageIndex = imageIndex;
            Description = description;
            AutoCompletePreText = autoCompletePreText;
            AutoCompletePostText = autoCompletePostText;
        }

        public string Text { get; }
        public int ImageIndex { get; }
        public string Description { get; }
        public string AutoCompletePreText { get; }
        public string AutoCompletePostText { get; }
        public override string ToString() => Text;
    }

    /// <summary>Completion list shown under the text; choosing an item replaces the given range with its text.</summary>
    public class IntelliPromptMemberList : List<IntelliPromptMemberListItem>
    {
        private readonly SyntaxEditor _editor;
        private ListBox _box;
        private int _start;
        private int _length;

        internal IntelliPromptMemberList(SyntaxEditor editor) { _editor = editor; }

        public bool Sorted { get; set; }
        /// <summary>
        /// Kept but never drawn: list entries show only their Text, so ImageIndex and Description
        /// go unused here, where SyntaxEditor shows each item's icon and a description tip.
        /// </summary>
        public ImageList ImageList { get; set; }
        public bool Visible => _box != null && _box.Visible;

        public void Show() => Show(_editor.Caret.Offset, 0);

        public void Show(int offset, int length)
        {
            _start = offset;
            _length = length;
            if (Sorted)
                Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.OrdinalIgnoreCase));
            if (_box == null)
            {
                // The box stays at its default place in the editor's top-left corner, where
                // SyntaxEditor opens the list at the caret.
                _box = new ListBox { Height = 120, Width = 240 };
                _box.DoubleClick += (s, e) => Complete();
                _box.KeyDown += (s, e) =>
                {
                    if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab) { Complete(); e.Handled = true; }
                    else if (e.KeyCode == Keys.Escape) { Abort(); e.Handled = true; }
                };
                _editor.Controls.Add(_box);
            }
            _box.Items.Clear();
            _box.Items.AddRange(ToArray());
            _box.BringToFront();
            // Nothing is preselected, and typing in the editor does not move the selection, unlike
            // SyntaxEditor, which selects the matching item as the user types.
            _box.Visible = true;
        }

        private void Complete()
        {
            var item = _box.SelectedItem as IntelliPromptMemberListItem;
            Abort();
            if (item == null)
                return;
            string insert = (item.AutoCompletePreText ?? item.Text) + item.AutoCompletePostText;
            string text = _editor.Text;
            int start = Math.Min(Math.Max(0, _start), text.Length);
            int length = Math.Min(_length, text.Length - start);
            _editor.Text = text.Substring(0, start) + insert + text.Substring(start + length);
            _editor.Caret.Offset = start + insert.Length;
        }

        public void Abort()
        {
            if (_box != null)
                _box.Visible = false;
        }
    }

    public class IntelliPrompt
    {
        internal IntelliPrompt(SyntaxEditor editor) { MemberList = new IntelliPromptMemberList(editor); }
        public IntelliPromptMemberList MemberList { get; }
    }

    public class SyntaxEditor : Control
    {
        private static ImageList _reflectionImageList;
        private readonly TextBox _textBox;
        private Document _document;
        private bool _updating;
        private Keys _lastKeyData;

        public SyntaxEditor()
        {
            _textBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f) };
            _textBox.TextChanged += OnTextBoxTextChanged;
            _textBox.KeyDown += (s, e) => _lastKeyData = e.KeyData;
            _textBox.KeyPress += OnTextBoxKeyPress;
            _textBox.MouseHover += OnTextBoxMouseHover;
            Controls.Add(_textBox);
            Caret = new Caret(this);
            IntelliPrompt = new IntelliPrompt(this);
            Document = new Document();
        }

        /// <summary>Lays the text box out again once created: Mono's text box cuts itself to one line when its handle is made.</summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            PerformLayout();
        }

        /// <summary>Images for member list items (blank placeholders).</summary>
        public static ImageList ReflectionImageList
        {
            get
            {
                if (_reflectionImageList == null)
                    _reflectionImageList = new ImageList();
                return _reflectionImageList;
            }
        }

        public event DocumentModificationEventHandler DocumentTextChanged;

        internal TextBox TextBox => _textBox;
        public Caret Caret { get; }
        public IntelliPrompt IntelliPrompt { get; }
        /// <summary>
        /// These flags and SplitType are only stored: the text box draws no bracket highlights,
        /// margins, wrap glyphs or split panes, which SyntaxEditor shows when they are set.
        /// </summary>
        public bool BracketHighlightingVisible { get; set; }
        public bool LineNumberMarginVisible { get; set; }
        public bool IndicatorMarginVisible { get; set; }
        public bool WordWrapGlyphVisible { get; set; }
        public SyntaxEditorSplitType SplitType { get; set; }

        public bool AcceptsTab
        {
            get { return _textBox.AcceptsTab; }
            set { _textBox.AcceptsTab = value; }
        }

        public WordWrapType WordWrap
        {
            // Character wrapping falls back to word wrapping, so Character reads back as Word,
            // where SyntaxEditor wraps at any character for that value.
            get { return _textBox.WordWrap ? WordWrapType.Word : WordWrapType.None; }
            set { _textBox.WordWrap = value != WordWrapType.None; }
        }

        public Document Document
        {
            get { return _document; }
            set
            {
                if (_document != null)
                    _document.TextChanged -= OnDocumentTextChanged;
                _document = value ?? new Document();
                _document.TextChanged += OnDocumentTextChanged;
                SyncTextBox();
            }
        }

        public override string Text
        {
            get { return _document.Text; }
            set { _document.Text = value; }
        }

        private void SyncTextBox()
        {
            if (_textBox.Text == _document.Text)
                return;
            _updating = true;
            try { _textBox.Text = _document.Text; }
            finally { _updating = false; }
        }

        private void OnDocumentTextChanged(object sender, DocumentModificationEventArgs e)
        {
            SyncTextBox();
            DocumentTextChanged?.Invoke(this, e);
            OnTextChanged(e);
        }

        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            if (!_updating)
                _document.Text = _textBox.Text;
        }

        private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (_document.Language == null)
                return;
            char ch = e.KeyChar;
            Keys keyData = _lastKeyData;
            // the language sees the key once the text holds it
            BeginInvoke(new MethodInvoker(() => _document.Language.OnSyntaxEditorKeyTyped(this, new KeyTypedEventArgs(ch, keyData))));
        }

        private void OnTextBoxMouseHover(object sender, EventArgs e)
        {
            if (_document.Language == null)
                return;
            Point p = _textBox.PointToClient(Cursor.Position);
            int offset = _textBox.GetCharIndexFromPosition(p);
            var tokens = _document.Tokens;
            IToken token = tokens.Count == 0 ? null : tokens[_document.IndexAt(offset)];
            var args = new EditorViewMouseEventArgs(new HitTestResult(token));
            _document.Language.OnSyntaxEditorViewMouseHover(this, args);
            if (!string.IsNullOrEmpty(args.ToolTipText))
                new ToolTip().Show(args.ToolTipText, _textBox, p.X, p.Y + 16, 3000);
        }
    }
}
