// Stand-in for ActiproSoftware SyntaxEditor 4 dynamic languages (ActiproSoftware.SyntaxEditor.Addons.Dynamic):
// a language read from an XML definition of pattern groups, and the lexer that applies it.
// Not served by any registry; only the members GalreTo.Model calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace ActiproSoftware.SyntaxEditor.Addons.Dynamic
{
    public class LexicalPattern
    {
        public LexicalPattern(string pattern) { Pattern = pattern; }
        public string Pattern { get; }
    }

    /// <summary>Explicit patterns (words or symbols) or one regular expression that yield tokens of one key.</summary>
    public class LexicalPatternGroup : List<LexicalPattern>
    {
        public LexicalPatternGroup(string tokenKey, bool isRegex, bool caseSensitive)
        {
            TokenKey = tokenKey;
            IsRegex = isRegex;
            CaseSensitive = caseSensitive;
        }

        public string TokenKey { get; }
        public bool IsRegex { get; }
        public bool CaseSensitive { get; }
        public string StyleKey { get; set; }

        /// <summary>Length of the longest pattern matching at the index, 0 if none.</summary>
        internal int Match(string text, int index)
        {
            int best = 0;
            foreach (LexicalPattern pattern in this)
            {
                int length = 0;
                if (IsRegex)
                {
                    Match m = new Regex(@"\G(?:" + pattern.Pattern + ")", CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).Match(text, index);
                    if (m.Success)
                        length = m.Length;
                }
                else if (string.Compare(text, index, pattern.Pattern, 0, pattern.Pattern.Length, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == 0
                    && index + pattern.Pattern.Length <= text.Length)
                {
                    length = pattern.Pattern.Length;
                    // a word pattern must not stop inside a longer word
                    if (char.IsLetterOrDigit(pattern.Pattern[length - 1]) && index + length < text.Length && IsWordChar(text[index + length]))
                        length = 0;
                }
                best = Math.Max(best, length);
            }
            return best;
        }

        internal static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }

    public class DynamicLexicalState
    {
        public DynamicLexicalState(string key) { Key = key; }
        public string Key { get; }
        public List<LexicalPatternGroup> LexicalPatternGroups { get; } = new List<LexicalPatternGroup>();
    }

    public class DynamicToken : IToken
    {
        public DynamicToken(string key, int startOffset, int endOffset)
        {
            Key = key;
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public string Key { get; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public int Length => EndOffset - StartOffset;
        public TextRange TextRange => new TextRange(StartOffset, EndOffset);
        public bool IsWhitespace => Key == DefaultLexer.WhitespaceKey || Key == DefaultLexer.LineTerminatorKey;
        public bool IsComment => Key != null && Key.IndexOf("Comment", StringComparison.OrdinalIgnoreCase) >= 0;
        public HighlightingStyle CustomHighlightingStyle { get; set; }
    }

    /// <summary>
    /// A language read from an XML definition: &lt;Properties&gt;&lt;Property Key Value/&gt;, &lt;Styles&gt;&lt;Style Key ForeColor/&gt;,
    /// &lt;States&gt;&lt;State Key&gt;&lt;PatternGroups&gt; of ExplicitPatternGroup (PatternValue or ExplicitPatterns text, words
    /// separated by blanks) and RegexPatternGroup (PatternValue) with TokenKey, Style and CaseSensitivity.
    /// </summary>
    public class DynamicSyntaxLanguage : SyntaxLanguage
    {
        public DynamicSyntaxLanguage()
        {
            LexicalStates.Add(new DynamicLexicalState("DefaultState"));
        }

        /// <summary>Loads the definition from a manifest resource of the assembly.</summary>
        public DynamicSyntaxLanguage(Assembly assembly, string resourceName, int encryptionKey)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException("The language definition resource was not found.", resourceName);
                Load(stream);
            }
        }

        private void Load(Stream stream)
        {
            var doc = new XmlDocument();
            doc.Load(stream);
            XmlElement root = doc.DocumentElement;
            foreach (XmlElement p in root.SelectNodes("//*[local-name()='Properties']/*[local-name()='Property']"))
                Properties.Add(new SyntaxLanguageProperty(p.GetAttribute("Key"), p.GetAttribute("Value")));
            foreach (XmlElement s in root.SelectNodes("//*[local-name()='Styles']/*[local-name()='Style']"))
            {
                Color color = Color.Black;
                if (s.HasAttribute("ForeColor"))
                    color = Color.FromName(s.GetAttribute("ForeColor"));
                HighlightingStyles.Add(new HighlightingStyle(s.GetAttribute("Key"), color));
            }
            foreach (XmlElement st in root.SelectNodes("//*[local-name()='States']/*[local-name()='State']"))
            {
                var state = new DynamicLexicalState(st.GetAttribute("Key"));
                foreach (XmlElement g in st.SelectNodes("*[local-name()='PatternGroups']/*"))
                {
                    bool regex = g.LocalName == "RegexPatternGroup";
                    bool caseSensitive = !string.Equals(g.GetAttribute("CaseSensitivity"), "Sensitive", StringComparison.OrdinalIgnoreCase) ? false : true;
                    var group = new LexicalPatternGroup(g.GetAttribute("TokenKey"), regex, caseSensitive) { StyleKey = g.GetAttribute("Style") };
                    if (g.HasAttribute("PatternValue"))
                        group.Add(new LexicalPattern(g.GetAttribute("PatternValue")));
                    foreach (XmlElement list in g.SelectNodes("*[local-name()='ExplicitPatterns']"))
                    {
                        foreach (string word in list.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            group.Add(new LexicalPattern(word));
                    }
                    state.LexicalPatternGroups.Add(group);
                }
                LexicalStates.Add(state);
            }
            if (LexicalStates.Count == 0)
                LexicalStates.Add(new DynamicLexicalState("DefaultState"));
        }

        public override List<IToken> Lex(string text)
        {
            return DefaultLexer.Lex(text, (DynamicLexicalState)LexicalStates[0]);
        }
    }

    /// <summary>
    /// Splits text into tokens: blanks, line ends, then the longest match of the state's pattern groups,
    /// else a word, number, quoted string or single character.
    /// </summary>
    internal static class DefaultLexer
    {
        internal const string WhitespaceKey = "WhitespaceToken";
        internal const string LineTerminatorKey = "LineTerminatorToken";

        public static List<IToken> Lex(string text, DynamicLexicalState state)
        {
            var tokens = new List<IToken>();
            int i = 0;
            while (i < text.Length)
            {
                int start = i;
                string key;
                char c = text[i];
                if (c == '\r' || c == '\n')
                {
                    i += (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                    key = LineTerminatorKey;
                }
                else if (char.IsWhiteSpace(c))
                {
                    while (i < text.Length && char.IsWhiteSpace(text[i]) && text[i] != '\r' && text[i] != '\n')
                        i++;
                    key = WhitespaceKey;
                }
                else
                {
                    int best = 0;
                    key = null;
                    if (state != null)
                    {
                        foreach (LexicalPatternGroup group in state.LexicalPatternGroups)
                        {
                            int length = group.Match(text, i);
                            if (length > best)
                            {
                                best = length;
                                key = group.TokenKey;
                            }
                        }
                    }
                    if (best > 0)
                    {
                        i += best;
                    }
                    else if (LexicalPatternGroup.IsWordChar(c))
                    {
                        bool number = char.IsDigit(c);
                        while (i < text.Length && (LexicalPatternGroup.IsWordChar(text[i]) || (number && text[i] == '.')))
                            i++;
                        key = number ? "NumberToken" : "IdentifierToken";
                    }
                    else if (c == '"' || c == '\'')
                    {
                        i++;
                        while (i < text.Length && text[i] != c && text[i] != '\n')
                            i++;
                        if (i < text.Length && text[i] == c)
                            i++;
                        key = "StringToken";
                    }
                    else
                    {
                        i++;
                        key = "DefaultToken";
                    }
                }
                tokens.Add(new DynamicToken(key, start, i));
            }
            return tokens;
        }
    }
}
