// Stand-in for ActiproSoftware SyntaxEditor 4: Document, tokens, text/token streams and span indicators
// (ActiproSoftware.SyntaxEditor.dll is not served by any registry; only the members GalreTo.Model calls).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace ActiproSoftware.SyntaxEditor
{
    public delegate void DocumentModificationEventHandler(object sender, DocumentModificationEventArgs e);

    public class DocumentModificationEventArgs : EventArgs
    {
        public DocumentModificationEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    /// <summary>A text range [StartOffset, EndOffset).</summary>
    public struct TextRange
    {
        public static readonly TextRange Deleted = new TextRange(-1, -1);

        public TextRange(int startOffset, int endOffset) { StartOffset = startOffset; EndOffset = endOffset; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public int Length => EndOffset - StartOffset;
        /// <summary>True for <see cref="Deleted"/>, the range that stands for no range.</summary>
        public bool IsDeleted => StartOffset < 0;
        public bool Contains(TextRange range) => range.StartOffset >= StartOffset && range.EndOffset <= EndOffset;
    }

    public interface IToken
    {
        string Key { get; }
        int StartOffset { get; }
        int EndOffset { get; }
        int Length { get; }
        TextRange TextRange { get; }
        bool IsWhitespace { get; }
        bool IsComment { get; }
    }

    /// <summary>The text, its language and the tokens the language makes of it.</summary>
    public class Document
    {
        private readonly StringBuilder _buffer = new StringBuilder();
        private readonly SpanIndicatorLayerCollection _layers = new SpanIndicatorLayerCollection();
        private SyntaxLanguage _language;
        private List<IToken> _tokens;

        public event DocumentModificationEventHandler TextChanged;

        public SyntaxLanguage Language
        {
            get { return _language; }
            set { _language = value; _tokens = null; }
        }

        public string Text
        {
            get { return _buffer.ToString(); }
            set
            {
                string text = value ?? string.Empty;
                if (text == _buffer.ToString())
                    return;
                _buffer.Clear().Append(text);
                _tokens = null;
                var e = new DocumentModificationEventArgs(this);
                if (_language != null)
                    _language.OnDocumentTextChanged(this, e);
                TextChanged?.Invoke(this, e);
            }
        }

        public SpanIndicatorLayerCollection SpanIndicatorLayers => _layers;

        public StringBuilder GetCoreTextBuffer() => _buffer;

        public string GetSubstring(int offset, int length) => _buffer.ToString(offset, length);

        internal List<IToken> Tokens
        {
            get
            {
                if (_tokens == null)
                    _tokens = _language != null ? _language.Lex(_buffer.ToString()) : Addons.Dynamic.DefaultLexer.Lex(_buffer.ToString(), null);
                return _tokens;
            }
        }

        /// <summary>Index of the token holding the offset (the last one at the end of the text).</summary>
        internal int IndexAt(int offset)
        {
            var tokens = Tokens;
            for (int i = 0; i < tokens.Count; i++)
            {
                if (offset < tokens[i].EndOffset)
                    return i;
            }
            return tokens.Count - 1;
        }

        public TextStream GetTextStream(int offset) => new TextStream(this, offset);

        public TokenStream GetTokenStream(IToken token) => new TokenStream(this, Tokens.IndexOf(token));
    }

    /// <summary>Walks the tokens of a document from an offset.</summary>
    public class TextStream : IDisposable
    {
        private readonly Document _document;
        private int _index;
        private int _offset;

        internal TextStream(Document document, int offset)
        {
            _document = document;
            _offset = offset;
            _index = document.IndexAt(offset);
        }

        private List<IToken> Tokens => _document.Tokens;

        public IToken Token => _index >= 0 && _index < Tokens.Count ? Tokens[_index] : EmptyToken.Instance;
        public string TokenText => Token.Length > 0 ? _document.GetSubstring(Token.StartOffset, Token.Length) : string.Empty;
        public int Offset => _offset;
        public bool IsAtTokenStart => _index < 0 || _index >= Tokens.Count || _offset == Tokens[_index].StartOffset;

        private bool Go(int index)
        {
            if (index < 0 || index >= Tokens.Count)
                return false;
            _index = index;
            _offset = Tokens[index].StartOffset;
            return true;
        }

        public void GoToCurrentTokenStart() => Go(_index);
        public bool GoToPreviousToken() => Go(_index - 1);
        public bool GoToNextToken() => Go(_index + 1);

        public bool GoToPreviousNonWhitespaceToken()
        {
            for (int i = _index - 1; i >= 0; i--)
            {
                if (!Tokens[i].IsWhitespace)
                    return Go(i);
            }
            return false;
        }

        public bool GoToNextNonWhitespaceToken()
        {
            for (int i = _index + 1; i < Tokens.Count; i++)
            {
                if (!Tokens[i].IsWhitespace)
                    return Go(i);
            }
            return false;
        }

        public bool GoToNextNonWhitespaceOrCommentToken()
        {
            for (int i = _index + 1; i < Tokens.Count; i++)
            {
                if (!Tokens[i].IsWhitespace && !Tokens[i].IsComment)
                    return Go(i);
            }
            return false;
        }

        public void Dispose() { }
    }

    /// <summary>Reads tokens back and forth from a token.</summary>
    public class TokenStream : IDisposable
    {
        private readonly Document _document;

        internal TokenStream(Document document, int index)
        {
            _document = document;
            Position = Math.Max(0, index);
        }

        public int Position { get; set; }

        public IToken Read() => Position < _document.Tokens.Count ? _document.Tokens[Position++] : EmptyToken.Instance;

        public IToken ReadReverse() => Position > 0 ? _document.Tokens[--Position] : EmptyToken.Instance;

        public void Dispose() { }
    }

    internal sealed class EmptyToken : IToken
    {
        public static readonly EmptyToken Instance = new EmptyToken();
        public string Key => string.Empty;
        public int StartOffset => 0;
        public int EndOffset => 0;
        public int Length => 0;
        public TextRange TextRange => new TextRange(0, 0);
        public bool IsWhitespace => false;
        public bool IsComment => false;
    }

    public abstract class SpanIndicator
    {
        public object Tag { get; set; }
        public TextRange TextRange { get; internal set; }
    }

    public class WaveLineSpanIndicator : SpanIndicator
    {
        public WaveLineSpanIndicator(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class SpanIndicatorLayer : List<SpanIndicator>
    {
        public SpanIndicatorLayer(string key, int displayPriority) { Key = key; DisplayPriority = displayPriority; }
        public string Key { get; }
        public int DisplayPriority { get; }

        public void Add(SpanIndicator indicator, int offset, int length)
        {
            indicator.TextRange = new TextRange(offset, offset + length);
            Add(indicator);
        }
    }

    public class SpanIndicatorLayerCollection : List<SpanIndicatorLayer>
    {
        public SpanIndicatorLayer this[string key] => Find(l => l.Key == key);
    }
}
