/*
 * Holds the settings that RtfReader.ExtractText and RtfText.Unescape read while turning RTF into
 * plain text: which destination words cause their group to be skipped, a per-character
 * substitution map, what to write for paragraph breaks, and which escape forms to decode.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace GalreTo.Runtime.TemplateEngine
{
    public class RtfExtractTextOptions
    {
        private List<String> _discardedControlWords;
        private Dictionary<Char, Char> _replacementCharacters;

        public RtfExtractTextOptions()
        {
            this.ParReplacement = Environment.NewLine;
            this.UnescapeHexa = true;
            this.UnescapeUnicode = true;
            this.UnescapeSpecial = true;
            this.RemoveCrLf = true;
            // ExtractText skips the whole group opened by any of these control word names.
            // DiscardedControlWords exposes the list itself, so callers can add or remove names.
            _discardedControlWords = new List<String>();
            _discardedControlWords.Add("fonttbl");
            _discardedControlWords.Add("info");
            _discardedControlWords.Add("stylesheet");
            _discardedControlWords.Add("colortbl");
            _discardedControlWords.Add("pict");
            _discardedControlWords.Add("nonshppict");
            _replacementCharacters = new Dictionary<Char, Char>();
        }

        public IList<String> DiscardedControlWords
        {
            get { return _discardedControlWords; }
        }
        public IDictionary<Char, Char> ReplacementCharacters
        {
            get { return _replacementCharacters; }
        }

        public Encoding UnescapeEncoding { get; set; }
        public String ParReplacement { get; set; }
        public Boolean RemoveCrLf { get; set; }
        public Boolean UnescapeUnicode { get; set; }
        public Boolean UnescapeSpecial { get; set; }
        public Boolean UnescapeHexa { get; set; }
    }
}
