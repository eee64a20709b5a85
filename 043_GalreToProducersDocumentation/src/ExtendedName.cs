#pragma warning disable IDE1006

using System;
using System.Linq;
using System.Text;
using System.CodeDom;

namespace GalreTo.Producers.Documentation
{
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model;
    using GalreTo.Producers.Documentation.Resources;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Represents an extended name.
    /// </summary>
    [ComVisible(true)]
    public class ExtendedName
    {
        /// <summary>
        /// The name is never null: a null passed to the constructor becomes an empty string, so
        /// every property can work on it without null checks.
        /// </summary>
        private readonly string _name;
        private readonly DocumentationProducer _producer;
        /// <summary>
        /// The cached values below are built on first use and kept; the name is fixed when the
        /// object is created, so they never go stale.
        /// </summary>
        private ExtendedName _verbs;
        private string _separateWords;
        private string _sentence;
        private string[] _wordsArray;
        private ExtendedName _currentWord;
        private ExtendedName _firstWord;
        private ExtendedName _lastWord;
        private ExtendedName _exceptFirst;
        private ExtendedName _exceptLast;
        private ExtendedName _reordered;
        /// <summary>
        /// Starts at -1 so the first read of Word always builds a word, since Current can never be
        /// -1 at that point without failing on the array.
        /// </summary>
        private int _currentWordIndex = -1;

        internal ExtendedName(DocumentationProducer producer, string name)
        {
            _name = name ?? string.Empty;
            _producer = producer;
        }

        /// <summary>
        /// Returns the string form of an identifier.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Gets the name marked as see.
        /// </summary>
        /// <value>
        /// Returns &lt;see cref="MyIdentifier" /&gt; if Value is equal to "MyIdentifier".
        /// </value>
        public string AsSee
        {
            get
            {
                return "<see cref=\"" + _name + "\"/>";
            }
        }

        /// <summary>
        /// Gets value marked as seealso.
        /// </summary>
        /// <value>
        /// Returns &lt;seealso cref="MyIdentifier" /&gt; if Value is equal to "MyIdentifier".
        /// </value>
        public string AsSeeAlso
        {
            get
            {
                return "<seealso cref=\"" + _name + "\"/>";
            }
        }

        /// <summary>
        /// Gets the identifier in PascalCase form.
        /// </summary>
        /// <value>
        /// Returns a PascalCase identifier.
        /// </value>
        public string PascalCase
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                    return string.Empty;

                // Only the first character changes, using the producer's culture; for example
                // "myName" becomes "MyName" and the rest is left as it is.
                return char.ToUpper(_name[0], _producer.Culture) + _name.Substring(1);
            }
        }

        /// <summary>
        /// Gets the verbs used in an identifier.
        /// </summary>
        /// <value>
        /// Returns an identifier whose first word is pluralized.
        /// </value>
        /// <remarks>
        /// The first word is pluralized and a "The" is added before the second or the third word if that word can be preceded by "The".
        /// </remarks>
        public ExtendedName Verbs
        {
            get
            {
                if (_verbs == null)
                {
                    // Index of the first word still to copy after the pluralized first word; it
                    // moves to 2 when the second word has already been written before "The".
                    int i = 1; // check if i-th word is a verb
                    if (this.Count > 0)
                    {
                        StringBuilder words = new StringBuilder();

                        // pluralize
                        string first = this.WordsArray[0];
                        // A "y" after a vowel only takes "s", while a "y" after a consonant
                        // becomes "ies". A word of two letters or fewer always takes the "ies"
                        // branch, so "by" becomes "bies".
                        if (first.EndsWith("y"))
                        {
                            if (first.Length > 2 && "AEIOUYaeiouy".IndexOf(first[first.Length - 2]) >= 0)
                            {
                                // show => shows
                                first += "s";
                            }
                            else
                            {
                                // empty => empties
                                first = first.Substring(0, first.Length - 1) + "ies";
                            }
                        }
                        else if (first.EndsWith("o") || first.EndsWith("h") || first.EndsWith("s") || first.EndsWith("x"))
                        {
                            // add an "e" if word ends with "o", "h", "s" or "x"
                            first += "es";
                        }
                        else
                        {
                            first += "s";
                        }
                        // Each word is uncameled before it is appended, so the joined result
                        // becomes an identifier again whose word breaks can be split apart later.
                        words.Append(ConvertUtilities.Uncamel(first));

                        // "The" goes in before the second word, or else before the third word; it
                        // is added at most once. For example, words "get", "x", "name" give
                        // "Gets", "X", "The", "Name" when only "name" accepts "The".
                        if (this.Count >= 2 && _producer.CanBePrecededByThe(this.WordsArray[1]))
                        {
                            words.Append("The");
                        }
                        else if (this.Count >= 3 && _producer.CanBePrecededByThe(this.WordsArray[2]))
                        {
                            i = 2;
                            words.Append(ConvertUtilities.Uncamel(this.WordsArray[1]));
                            words.Append("The");
                        }

                        for (; i < this.Count; i++)
                            words.Append(ConvertUtilities.Uncamel(this.WordsArray[i]));

                        this._verbs = new ExtendedName(_producer, words.ToString());
                    }
                    else
                    {
                        // A name with no words is its own verb form, so the result is cached and
                        // never null.
                        this._verbs = this;
                    }
                }

                return _verbs;
            }
        }

        /// <summary>
        /// Gets a new name composed of all words separated with a space and all in lower-cased form.
        /// </summary>
        public string SeparateWords
        {
            get
            {
                if (_separateWords == null)
                {
                    // Lowering the rest and then camelling gives a fully lower-cased phrase, and
                    // escaped Unicode and hexadecimal sequences become real characters.
                    _separateWords = ConvertUtilities.Decamelize(_name, ConvertUtilities.DecamelizeOptions.ForceRestLower | ConvertUtilities.DecamelizeOptions.UnescapeUnicode | ConvertUtilities.DecamelizeOptions.UnescapeHexadecimal);
                    _separateWords = ConvertUtilities.Camel(_separateWords);

                    // abbreviations ;-)
                    string[] wordsArray = SeparateWords.Split(' ');
                    for (int i = 0; i < wordsArray.Length; i++)
                    {
                        // Each word is expanded separately, so an abbreviation is matched only
                        // when it is a whole word.
                        wordsArray[i] = _producer.ExpandAbbreviations(wordsArray[i]);
                    }

                    _separateWords = string.Join(" ", wordsArray);
                }

                return _separateWords;
            }
        }

        /// <summary>
        /// Gets the sentence in camel form.
        /// </summary>
        public string CamelSentence
        {
            get
            {
                return ConvertUtilities.Camel(this.Sentence);
            }
        }

        /// <summary>
        /// Gets a new name composed of all words separated with a space, with only the first letter upper-cased.
        /// </summary>
        public string Sentence
        {
            get
            {
                if (_sentence == null)
                {
                    _sentence = ConvertUtilities.Decamelize(_name, ConvertUtilities.DecamelizeOptions.ForceFirstUpper | ConvertUtilities.DecamelizeOptions.ForceRestLower | ConvertUtilities.DecamelizeOptions.UnescapeUnicode | ConvertUtilities.DecamelizeOptions.UnescapeHexadecimal);
                }
                return _sentence;
            }
        }

        /// <summary>
        /// Abbreviations are expanded a second time here, on words that SeparateWords has already
        /// expanded.
        /// </summary>
        private string[] WordsArray
        {
            get
            {
                if (_wordsArray == null)
                {
                    // abbreviations ;-)
                    this._wordsArray = SeparateWords.Split(' ');
                    for (int i = 0; i < _wordsArray.Length; i++)
                    {
                        _wordsArray[i] = _producer.ExpandAbbreviations(_wordsArray[i]);
                    }
                }
                return _wordsArray;
            }
        }

        /// <summary>
        /// Gets the number of words in an identifier.
        /// </summary>
        public int Count
        {
            get
            {
                // An empty name still splits into one empty word, because Split on an empty string
                // returns a single element.
                return WordsArray.Length;
            }
        }

        /// <summary>
        /// Gets or sets the current word in a sentence.
        /// </summary>
        public int Current { get; set; }

        /// <summary>
        /// Gets the current word in this sentence.
        /// </summary>
        public ExtendedName Word
        {
            get
            {
                // The word is rebuilt only when Current has changed since the last read; an index
                // outside the array throws.
                if (_currentWord == null || _currentWordIndex != Current)
                {
                    _currentWordIndex = Current;
                    _currentWord = new ExtendedName(_producer, WordsArray[Current]);
                }

                return _currentWord;
            }
        }

        /// <summary>
        /// Gets the first word in this sentence.
        /// </summary>
        public ExtendedName FirstWord
        {
            get
            {
                if (_firstWord == null)
                {
                    _firstWord = new ExtendedName(_producer, this.WordsArray[0]);
                }

                return _firstWord;
            }
        }

        /// <summary>
        /// Gets the last word in this sentence.
        /// </summary>
        public ExtendedName LastWord
        {
            get
            {
                if (_lastWord == null)
                {
                    // With a single word, FirstWord and LastWord hold the same text but are
                    // separate objects.
                    _lastWord = new ExtendedName(_producer, this.WordsArray[this.WordsArray.Length - 1]);
                }

                return _lastWord;
            }
        }

        /// <summary>
        /// Gets a sentence with an optional "The" before it.
        /// </summary>
        /// <value>
        /// Returns "The " followed by the separate words if the first word can be preceded by "The"; otherwise, the sentence.
        /// </value>
        public string TheAndSentence
        {
            get
            {
                string result = string.Empty;
                if (this.Count > 0)
                {
                    // Only the first word decides whether an article goes in front. With the
                    // article the rest stays lower-case; without it the capitalised Sentence is
                    // used.
                    if (_producer.CanBePrecededByThe(WordsArray[0]))
                    {
                        result = "The " + this.SeparateWords;
                    }
                    else
                    {
                        result = this.Sentence;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets value with an optional "the" before it.
        /// </summary>
        /// <value>
        /// Returns "the " followed by the separate words if the first word can be preceded by "the"; otherwise, the separate words.
        /// </value>
        public string TheAndSeparateWords
        {
            get
            {
                string result = string.Empty;
                if (this.Count > 0)
                {
                    if (_producer.CanBePrecededByThe(WordsArray[0]))
                    {
                        result = "the " + this.SeparateWords;
                    }
                    else
                    {
                        result = this.SeparateWords;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Gets all the words except the first one.
        /// </summary>
        /// <remarks>
        /// This properties returns an empty identifier if there is only one word.
        /// </remarks>
        public ExtendedName ExceptFirst
        {
            get
            {
                if (this._exceptFirst == null)
                {
                    StringBuilder sb = new StringBuilder();
                    // Words are glued back together in camel form, so the new name can be split
                    // again. A name of one word gives an empty name.
                    for (int i = 1; i < this.Count; i++)
                    {
                        sb.Append(ConvertUtilities.Uncamel(this.WordsArray[i]));
                    }
                    this._exceptFirst = new ExtendedName(_producer, sb.ToString());
                }
                return _exceptFirst;
            }
        }

        /// <summary>
        /// Gets all the words except the last one.
        /// </summary>
        /// <remarks>
        /// This property returns an empty identifier if there is only one word.
        /// </remarks>
        public ExtendedName ExceptLast
        {
            get
            {
                if (this._exceptLast == null)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < this.Count - 1; i++)
                    {
                        sb.Append(ConvertUtilities.Uncamel(this.WordsArray[i]));
                    }
                    this._exceptLast = new ExtendedName(_producer, sb.ToString());
                }
                return _exceptLast;
            }
        }

        /// <summary>
        /// Gets the reordered form of this identifier.
        /// </summary>
        /// <value>
        /// Returns the same identifier if CanBeReordered is false. Else, the identifier is reordered in this form:
        /// LastNounOrStuffOfTheRestOfIdentifier
        /// </value>
        public ExtendedName Reordered
        {
            get
            {
                if (this._reordered == null)
                {
                    if (!this.CanBeReordered)
                    {
                        this._reordered = this;
                    }
                    else
                    {
                        string lastWord = WordsArray[Count - 1];
                        StringBuilder sb = new StringBuilder();

                        // This branch needs more than two words: with exactly two, CanBeReordered
                        // has already turned down an adjective in front.
                        if (_producer.CanAdjectiveBeFollowedByOf(WordsArray[0]) && this.Count > 2)
                        {
                            sb.Append(WordsArray[0]);
                            sb.Append(' ');
                            sb.Append(lastWord);
                            sb.Append(" of ");
                            if (_producer.CanBePrecededByThe(WordsArray[1]))
                            {
                                // add "the"
                                sb.Append("the ");
                            }
                            // The words between the adjective and the last word keep their order;
                            // for example "first item list" becomes "first list of the item".
                            for (int i = 1; i <= Count - 2; i++)
                            {
                                sb.Append(WordsArray[i]);
                                sb.Append(' ');
                            }
                        }
                        else if (this.Count > 2 && _producer.CanAdjectiveBeFollowedByOf(WordsArray[Count - 2]))
                        {
                            sb.Append(WordsArray[Count - 2]);
                            sb.Append(' ');
                            sb.Append(lastWord);
                            sb.Append(" of ");
                            if (_producer.CanBePrecededByThe(WordsArray[0]))
                            {
                                // add "the"
                                sb.Append("the ");
                            }
                            for (int i = 0; i <= Count - 3; i++)
                            {
                                sb.Append(WordsArray[i]);
                                sb.Append(' ');
                            }
                        }
                        else
                        {
                            sb.Append(lastWord);
                            sb.Append(" of ");
                            if (_producer.CanBePrecededByThe(this.WordsArray[0]))
                            {
                                // add "the"
                                sb.Append("the ");
                            }
                            for (int i = 0; i <= Count - 2; i++)
                            {
                                sb.Append(WordsArray[i]);
                                sb.Append(' ');
                            }
                        }
                        // Trailing spaces from the loops are trimmed and double spaces collapsed,
                        // so Split gives no empty words.
                        string reorderedString = sb.ToString().Replace("  ", " ").Trim();
                        string[] words = reorderedString.Split(' ');
                        sb = new StringBuilder();
                        foreach (string word in words)
                        {
                            // Each word is uncameled and the words are joined with no separator,
                            // giving a camel identifier; "of" and "the" become "Of" and "The".
                            sb.Append(ConvertUtilities.Uncamel(word));
                        }
                        this._reordered = new ExtendedName(_producer, sb.ToString());
                    }
                }
                return _reordered;
            }
        }

        /// <summary>
        /// Gets a value indicating if this identifier can be reordered.
        /// </summary>
        /// <value>
        /// False if there is only one word in the identifier.
        /// </value>
        public bool CanBeReordered
        {
            get
            {
                // There must be at least two words and the last must accept "of". With exactly two
                // words, the first must not be an adjective that takes "of", since then there
                // would be nothing left to put after "of".
                return this.Count > 1 && _producer.CanBeFollowedByOf(WordsArray[Count - 1]) && (this.Count > 2 || !_producer.CanAdjectiveBeFollowedByOf(WordsArray[0]));
            }
        }
    }
}
